/*
 * An entity reference that can test whether another reference matches it.
 */
namespace APIUpdater.Framework.Configuration
{
	public interface IEntityReference
	{
		bool Matches(IEntityReference other);
	}
}
