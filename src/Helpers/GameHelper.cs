using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;

namespace MelbeVik.Helpers
{
	/// <summary>
	/// Starts the game named by the GamePath app setting and tells whether it still runs.
	/// </summary>
	internal static class GameHelper
	{
		private static Process m_Game;

		public static bool IsGameRunning => m_Game != null && !m_Game.HasExited;

		public static void RunGame(string[] args)
		{
			// A relative GamePath counts from the launcher's own folder.
			string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ConfigurationManager.AppSettings["GamePath"]);
			m_Game = Process.Start(new ProcessStartInfo(path, string.Join(" ", args)) { UseShellExecute = false });
		}
	}
}
