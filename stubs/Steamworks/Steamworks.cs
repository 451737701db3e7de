// Stand-in for Steam: the Steamworks.NET binding and the Steam client behind it, which these
// machines lack. Only the members that MelbeVik calls, doing their work in this process.
using System;
using System.Collections.Generic;

namespace Steamworks
{
	public struct HAuthTicket
	{
		public static readonly HAuthTicket Invalid = new HAuthTicket(0);
		public uint m_HAuthTicket;

		public HAuthTicket(uint value)
		{
			m_HAuthTicket = value;
		}

		public static bool operator ==(HAuthTicket x, HAuthTicket y) => x.m_HAuthTicket == y.m_HAuthTicket;
		public static bool operator !=(HAuthTicket x, HAuthTicket y) => !(x == y);
		public override bool Equals(object other) => other is HAuthTicket ticket && ticket == this;
		public override int GetHashCode() => m_HAuthTicket.GetHashCode();
	}

	public enum EResult
	{
		k_EResultOK = 1,
	}

	public struct GetAuthSessionTicketResponse_t
	{
		public HAuthTicket m_hAuthTicket;
		public EResult m_eResult;
	}

	public struct GameLobbyJoinRequested_t
	{
		public ulong m_steamIDLobby;
	}

	/// <summary>
	/// A handler for callbacks of type T, called from SteamAPI.RunCallbacks until unregistered.
	/// </summary>
	public sealed class Callback<T>
	{
		private Action<object> m_Dispatch;

		public static Callback<T> Create(Action<T> handler)
		{
			var callback = new Callback<T> { m_Dispatch = o => { if (o is T param) handler(param); } };
			lock (SteamAPI.m_Sync)
			{
				SteamAPI.m_Handlers.Add(callback.m_Dispatch);
			}
			return callback;
		}

		public void Unregister()
		{
			lock (SteamAPI.m_Sync)
			{
				SteamAPI.m_Handlers.Remove(m_Dispatch);
			}
		}
	}

	public static class SteamAPI
	{
		internal static readonly object m_Sync = new object();
		internal static readonly List<Action<object>> m_Handlers = new List<Action<object>>();
		internal static readonly Queue<object> m_Pending = new Queue<object>();
		internal static bool m_Initialised;
		internal static uint m_AppId;

		/// <summary>
		/// Succeeds when the environment variable SteamAppId holds an app id.
		/// </summary>
		public static bool Init()
		{
			lock (m_Sync)
			{
				m_Initialised = uint.TryParse(Environment.GetEnvironmentVariable("SteamAppId"), out m_AppId);
				return m_Initialised;
			}
		}

		public static void Shutdown()
		{
			lock (m_Sync)
			{
				m_Initialised = false;
				m_Pending.Clear();
			}
		}

		/// <summary>
		/// Hands each queued callback to the handlers registered for its type.
		/// </summary>
		public static void RunCallbacks()
		{
			object[] pending;
			Action<object>[] handlers;
			lock (m_Sync)
			{
				pending = m_Pending.ToArray();
				m_Pending.Clear();
				handlers = m_Handlers.ToArray();
			}
			foreach (var param in pending)
			{
				foreach (var handler in handlers)
				{
					handler(param);
				}
			}
		}
	}

	public static class SteamUser
	{
		private static readonly Random m_Random = new Random();
		private static uint m_LastTicket;

		public static bool BLoggedOn() => SteamAPI.m_Initialised;

		/// <summary>
		/// Writes a fresh random ticket and queues its response; Invalid while Steam isn't up.
		/// </summary>
		public static HAuthTicket GetAuthSessionTicket(byte[] pTicket, int cbMaxTicket, out uint pcbTicket)
		{
			lock (SteamAPI.m_Sync)
			{
				pcbTicket = 0;
				if (!SteamAPI.m_Initialised)
				{
					return HAuthTicket.Invalid;
				}
				pcbTicket = (uint)Math.Min(cbMaxTicket, m_Random.Next(32, 96));
				for (int i = 0; i < pcbTicket; i++)
				{
					pTicket[i] = (byte)m_Random.Next(256);
				}
				var ticket = new HAuthTicket(++m_LastTicket);
				SteamAPI.m_Pending.Enqueue(new GetAuthSessionTicketResponse_t { m_hAuthTicket = ticket, m_eResult = EResult.k_EResultOK });
				return ticket;
			}
		}
	}

	public static class SteamUtils
	{
		public static uint GetAppID() => SteamAPI.m_AppId;
	}

	public static class SteamFriends
	{
		private static readonly Dictionary<string, string> m_RichPresence = new Dictionary<string, string>();

		public static void SetRichPresence(string pchKey, string pchValue)
		{
			lock (SteamAPI.m_Sync)
			{
				m_RichPresence[pchKey] = pchValue;
			}
		}
	}
}
