namespace Shared.Helpers
{
	/// <summary>
	/// Levels that a log line can have.
	/// </summary>
	public enum eLogLevel
	{
		INFO,
		ERROR
	}
}
