/*
 * Generic form that exposes a Target typed as an IEntityReference T.
 */
namespace APIUpdater.Framework.Configuration
{
	public interface IUpdateWithTarget<T> where T : IEntityReference
	{
		T Target { get; }
	}
}
