/*
 * Receives log messages at a given level, with format arguments, from the updater.
 */
namespace APIUpdater.Framework.Log
{
	public interface IAPIUpdaterListener
	{
		void Log(LogLevel level, string message, params object[] args);
	}
}
