/*
 * Lets internal code set ForceUpdateRound, which IUpdateStepConfig exposes only for reading.
 */
namespace APIUpdater.Framework.Configuration
{
	public interface IUpdateStepConfigInternal
	{
		bool ForceUpdateRound { set; }
	}
}
