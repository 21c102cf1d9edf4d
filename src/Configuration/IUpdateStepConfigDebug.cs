/*
 * Debug text that can be read and written on an update step configuration.
 */
namespace APIUpdater.Framework.Configuration
{
	public interface IUpdateStepConfigDebug
	{
		string DebugInformation { get; set; }
	}
}
