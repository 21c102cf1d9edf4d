/*
 * Records displacements at line and column positions and maps a source position to an offset.
 */
namespace APIUpdater.Framework.Core.Replacements
{
	public interface IUpdateOffsetMapper
	{
		void Add(int line, int column, int displacement, SourcePosition end = default(SourcePosition));
		void OffsetLastBy(int amount);
		int Map(SourcePosition toBeMapped, bool inclusive = true, bool mayFail = false);
	}
}
