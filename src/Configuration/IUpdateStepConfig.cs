/*
 * One update step: its updater kind, source and updated references, force-round flag, and visitor
 * dispatch.
 */
namespace APIUpdater.Framework.Configuration
{
	public interface IUpdateStepConfig
	{
		APIUpdaterType UpdaterType { get; }
		IEntityReference UntypedSource { get; }
		IEntityReference Updated { get; }
		bool ForceUpdateRound { get; }
		V Accept<V>(IUpdateStepConfigVisitor<V> visitor);
	}
}
