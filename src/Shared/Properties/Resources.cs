namespace Shared.Properties
{
	/// <summary>
	/// Texts that the launcher shows to others.
	/// </summary>
	internal static class Resources
	{
		/// <summary>
		/// Rich presence that the player's friends see while the player is in the launcher.
		/// </summary>
		public static string rich_presence_display => "In the launcher";
	}
}
