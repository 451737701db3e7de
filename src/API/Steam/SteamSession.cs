/*
 * Holds one auth ticket handle and its bytes; m_Ready starts false until Steam confirms the
 * ticket.
 */
using Steamworks;

namespace MelbeVik.API.Steam
{
	struct SteamSession
	{
		public HAuthTicket m_AuthTicket;
		public byte[] m_Ticket;
		public bool m_Ready;

		public SteamSession(HAuthTicket authTicket, byte[] ticket)
		{
			m_AuthTicket = authTicket;
			m_Ticket = ticket;
			m_Ready = false;
		}
	}
}
