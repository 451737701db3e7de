using System;
using MelbeVik.API;
using MelbeVik.API.Steam;
using Shared.Helpers;

namespace MelbeVik
{
	internal static class Program
	{
		/// <summary>
		/// Starts the platform link before any graphics, runs until Enter, then frees it.
		/// </summary>
		[STAThread]
		private static void Main()
		{
			ICommunityAPI communityAPI = new SteamCommunityAPI();
			if (communityAPI.PreGraphicsInit())
			{
				LogHelper.Write(eLogLevel.INFO, "Community {0}, game id {1}", communityAPI.CommunityID, communityAPI.GetUserGameId());
			}

			// Steam's callbacks go on arriving on the API's own timer meanwhile.
			Console.ReadLine();
			LogHelper.Write(eLogLevel.INFO, "Session token: {0}", communityAPI.GetSessionToken());
			communityAPI.Free();
		}
	}
}
