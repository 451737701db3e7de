/*
 * Connects the launcher to Steam. PreGraphicsInit initializes the Steam API and checks that the
 * user is logged on. OnInitialised then registers the callbacks, requests an auth session ticket,
 * sets rich presence and starts a timer that pumps Steam callbacks. The ticket bytes go into
 * m_Session when requested, but they are only marked ready when the ticket response reports OK, so
 * GetSessionToken returns null until then. Free sets m_Shutdown under m_TheadSync, disposes the
 * timers and shuts Steam down if it was initialized, and every timer body checks that flag under
 * the same lock.
 */
using System;
using MelbeVik.Helpers;
using Shared.Helpers;
using System.Threading;
using Steamworks;
using Shared.Properties;
using System.Windows.Interop;
using System.Windows.Media;

namespace MelbeVik.API.Steam
{
	internal sealed class SteamCommunityAPI : ICommunityAPI
	{
		public string CommunityID => "steam";

		private static readonly object m_TheadSync = new object();
		private bool m_SteamInit;
		private bool m_Shutdown;
		private SteamSession m_Session;
		private Timer m_CallbackTimer;
		private Timer m_InitTimer;
		private Timer m_SessionTimer;
		private Callback<GetAuthSessionTicketResponse_t> m_GetAuthSessionTicketResponse;
		private Callback<GameLobbyJoinRequested_t> m_GameLobbyJoinRequested_t;

		public bool PreGraphicsInit()
		{
			LogHelper.Write(eLogLevel.INFO, "Platform Steam");

			m_Shutdown = false;
			// Forces WPF software rendering for the whole process; it is set before any windows
			// render.
			RenderOptions.ProcessRenderMode = RenderMode.SoftwareOnly;
			m_SteamInit = SteamAPI.Init();
			if (!m_SteamInit)
			{
				OnErrorOccurred("Steam initialization failed, abort Steam");
				// m_SteamInit is false here, so Free only marks shutdown and logs; after the logon
				// check below it is true, so Free also calls SteamAPI.Shutdown.
				Free();
				return false;
			}

			if (!SteamUser.BLoggedOn())
			{
				OnErrorOccurred("User appears to be offline, abort Steam");
				Free();
				return false;
			}

			OnInitialised();
			return true;
		}

		public void Free()
		{
			LogHelper.Write(eLogLevel.INFO, "Steam begin shutdown");
			// Taking the lock waits for any running timer body to finish, so no pump or retry
			// overlaps the teardown.
			lock (m_TheadSync)
			{
				m_Shutdown = true;

				m_InitTimer?.Dispose();
				m_InitTimer = null;
				m_SessionTimer?.Dispose();
				m_SessionTimer = null;
				m_CallbackTimer?.Dispose();
				m_CallbackTimer = null;

				if (m_SteamInit)
				{
					m_SteamInit = false;
					m_GetAuthSessionTicketResponse?.Unregister();
					m_GetAuthSessionTicketResponse = null;
					m_GameLobbyJoinRequested_t?.Unregister();
					m_GameLobbyJoinRequested_t = null;
					SteamAPI.Shutdown();
				}
				else
				{
					LogHelper.Write(eLogLevel.INFO, "Steam never initialized");
				}
			}
			LogHelper.Write(eLogLevel.INFO, "Steam shutdown done");
		}

		public string GetSessionToken()
		{
			// Null until the ticket response has reported OK, or when Steam returned a zero-length
			// ticket.
			var ticket = GetSessionTicket()?.m_Ticket;
			return ticket != null ? Convert.ToBase64String(ticket) : null;
		}

		public string GetUserGameId()
		{
			// Returns an empty string rather than null when Steam is not initialized.
			if (!m_SteamInit)
			{
				return string.Empty;
			}

			return SteamUtils.GetAppID().ToString();
		}

		private void RetryInitSteam()
		{
			lock (m_TheadSync)
			{
				if (m_Shutdown)
				{
					return;
				}

				m_InitTimer = new Timer(e =>
				{
					lock (m_TheadSync)
					{
						if (m_Shutdown)
						{
							return;
						}
						m_SteamInit = SteamAPI.Init();
						if (m_SteamInit)
						{
							OnInitialised();
						}
						else
						{
							RetryInitSteam();
						}
					}
				}, null, TimeSpan.FromMilliseconds(1000), Timeout.InfiniteTimeSpan);
			}
		}

		private void OnInitialised()
		{
			m_GetAuthSessionTicketResponse = Callback<GetAuthSessionTicketResponse_t>.Create(OnGetAuthSessionTicketResponse);
			m_GameLobbyJoinRequested_t = Callback<GameLobbyJoinRequested_t>.Create(OnGameLobbyJoinRequested);

			TryBeginSession();
			SteamFriends.SetRichPresence("steam_display", "#InLauncher");
			SteamFriends.SetRichPresence("game_state", Resources.rich_presence_display);

			TimeSpan callbackInterval = TimeSpan.FromMilliseconds(80);
			// Pumps Steam every 80 ms on a thread-pool thread, so the handlers run there and not
			// on the UI thread; under the lock, so pumps never overlap nor run after Free.
			m_CallbackTimer = new Timer(e =>
			{
				lock (m_TheadSync)
				{
					if (!m_Shutdown)
					{
						SteamAPI.RunCallbacks();
					}
				}
			}, null, callbackInterval, callbackInterval);
			LogHelper.Write(eLogLevel.INFO, "Steam initialized");
		}

		private void TryBeginSession()
		{
			// True only means the request was issued; success arrives later through
			// OnGetAuthSessionTicketResponse.
			if (BeginSession())
			{
				return;
			}
			OnErrorOccurred("Failed to authenticate Steam user session, retrying...");

			lock (m_TheadSync)
			{
				if (!m_SteamInit || m_Shutdown)
				{
					return;
				}

				// One-shot timer that retries after one second; the nested lock is reentrant, and
				// each new failure schedules another retry.
				m_SessionTimer = new Timer(e =>
				{
					lock (m_TheadSync)
					{
						if (m_SteamInit && !m_Shutdown)
						{
							TryBeginSession();
						}
					}
				}, null, TimeSpan.FromMilliseconds(1000), Timeout.InfiniteTimeSpan);
			}
		}

		private SteamSession? GetSessionTicket()
		{
			return m_Session.m_Ready ? m_Session : (SteamSession?)null;
		}

		private static void OnErrorOccurred(string error)
		{
			LogHelper.Write(eLogLevel.ERROR, "Steam error: {0}", error);
		}

		private bool BeginSession()
		{
			try
			{
				// The 1024-byte buffer is trimmed to the reported length, so a 240-byte ticket
				// becomes a 240-element array.
				var ticket = new byte[1024];
				var authTicket = SteamUser.GetAuthSessionTicket(ticket, ticket.Length, out uint ticketLength);
				if (authTicket == HAuthTicket.Invalid)
				{
					return false;
				}
				if (ticketLength > 0U)
				{
					Array.Resize(ref ticket, (int)ticketLength);
				}
				else
				{
					ticket = null;
				}

				m_Session = new SteamSession(authTicket, ticket);
				LogHelper.Write(eLogLevel.INFO, "Steam authentication requested");
				return true;
			}
			catch (Exception e)
			{
				LogHelper.Write(eLogLevel.ERROR, "Steam session error: {0}", e.Message);
			}
			return false;
		}

		private void OnGetAuthSessionTicketResponse(GetAuthSessionTicketResponse_t param)
		{
			// On failure m_Ready stays false, so GetSessionToken keeps returning null.
			if (param.m_eResult != EResult.k_EResultOK)
			{
				OnErrorOccurred("Steam authentication failed: " + param.m_eResult);
				return;
			}
			LogHelper.Write(eLogLevel.INFO, "Steam authenticated");
			// m_Session is a struct field, so these assignments change the stored value itself.
			m_Session.m_AuthTicket = param.m_hAuthTicket;
			m_Session.m_Ready = true;
		}

		private void OnGameLobbyJoinRequested(GameLobbyJoinRequested_t param)
		{
			if (GameHelper.IsGameRunning)
			{
				LogHelper.Write(eLogLevel.INFO, "Joining lobby ignored because game is running");
			}
			else
			{
				LogHelper.Write(eLogLevel.INFO, "Joining lobby " + param.m_steamIDLobby);
				// The lobby id is passed as the argument after +connect_lobby.
				GameHelper.RunGame(new[] { "+connect_lobby", param.m_steamIDLobby.ToString() });
			}
		}
	}
}
