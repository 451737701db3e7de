using System;

namespace Shared.Helpers
{
	/// <summary>
	/// Writes one line a call to standard output: time, level and the formatted message.
	/// </summary>
	internal static class LogHelper
	{
		/// <summary>
		/// Timer threads log too; the lock keeps their lines whole.
		/// </summary>
		private static readonly object m_Sync = new object();

		public static void Write(eLogLevel level, string format, params object[] args)
		{
			string line = string.Format("{0:HH:mm:ss.fff} {1} {2}", DateTime.Now, level, string.Format(format, args));
			lock (m_Sync)
			{
				Console.WriteLine(line);
			}
		}
	}
}
