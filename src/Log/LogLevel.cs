/*
 * Log severity levels, declared from the most severe, Error, down to Debug.
 */
namespace APIUpdater.Framework.Log
{
	public enum LogLevel
	{
		Error,
		Warning,
		Info,
		Debug
	}
}
