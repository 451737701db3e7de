using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using MelbeVik.API.Steam;
using MelbeVik.Helpers;
using Steamworks;
using Xunit;

namespace MelbeVik.Tests
{
	/// <summary>
	/// One class, so its tests run one at a time: they share standard output and Steam's state.
	/// </summary>
	public class SteamCommunityAPITests
	{
		private const BindingFlags Private = BindingFlags.Instance | BindingFlags.NonPublic;

		/// <summary>
		/// The lines that the action logs, each as "LEVEL message", without the time.
		/// </summary>
		private static string[] LogOf(Action action)
		{
			var output = new StringWriter();
			var stdout = Console.Out;
			Console.SetOut(output);
			try
			{
				action();
			}
			finally
			{
				Console.SetOut(stdout);
			}
			return output.ToString().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries)
				.Select(line => line.Substring(line.IndexOf(' ') + 1)).ToArray();
		}

		private static void Call(SteamCommunityAPI api, string method, params object[] args)
		{
			typeof(SteamCommunityAPI).GetMethod(method, Private).Invoke(api, args);
		}

		[Fact]
		public void NoTokenNorGameIdBeforeStartUp()
		{
			var api = new SteamCommunityAPI();

			Assert.Null(api.GetSessionToken());
			Assert.Equal(string.Empty, api.GetUserGameId());
		}

		[Fact]
		public void FreeWithoutStartUpLogsThatSteamNeverStarted()
		{
			Assert.Equal(new[] { "INFO Steam begin shutdown", "INFO Steam never initialized", "INFO Steam shutdown done" },
				LogOf(new SteamCommunityAPI().Free));
		}

		/// <summary>
		/// PreGraphicsInit's WPF line doesn't load under Mono, so this starts where it goes on once
		/// SteamAPI.Init succeeded; Steam is only brought up afterwards, so the first ticket request fails.
		/// </summary>
		[Fact]
		public void StartUpRetriesTheTicketUntilItArrivesAndFreeEndsIt()
		{
			Environment.SetEnvironmentVariable("SteamAppId", "480");
			var api = new SteamCommunityAPI();
			typeof(SteamCommunityAPI).GetField("m_SteamInit", Private).SetValue(api, true);

			Assert.Contains("ERROR Steam error: Failed to authenticate Steam user session, retrying...",
				LogOf(() => Call(api, "OnInitialised")));
			Assert.Null(api.GetSessionToken());
			Assert.True(SteamAPI.Init());

			Assert.True(SpinWait.SpinUntil(() => api.GetSessionToken() != null, 5000));
			Assert.True(Convert.FromBase64String(api.GetSessionToken()).Length >= 32);
			Assert.Equal("480", api.GetUserGameId());
			api.Free();
			Assert.Equal(string.Empty, api.GetUserGameId());
		}

		[Fact]
		public void LobbyInviteStartsTheGameWithTheLobbyIdAndIsIgnoredWhileItRuns()
		{
			var api = new SteamCommunityAPI();
			var invite = new GameLobbyJoinRequested_t { m_steamIDLobby = 109775241021923456UL };
			string received = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../stubs/game.args");
			File.Delete(received);
			Assert.False(GameHelper.IsGameRunning);

			string[] log = LogOf(() =>
			{
				Call(api, "OnGameLobbyJoinRequested", invite);
				Assert.True(GameHelper.IsGameRunning);
				Call(api, "OnGameLobbyJoinRequested", invite);
			});

			Assert.Equal(new[] { "INFO Joining lobby 109775241021923456", "INFO Joining lobby ignored because game is running" }, log);
			Assert.True(SpinWait.SpinUntil(() => !GameHelper.IsGameRunning, 5000));
			Assert.Equal(new[] { "+connect_lobby", "109775241021923456" }, File.ReadAllLines(received));
		}
	}
}
