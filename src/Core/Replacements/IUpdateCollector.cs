/*
 * Records edits to source text (replace, insert, remove, move). Each edit may be tagged with an
 * update id and a context object, and each call returns the SourceUpdate it creates.
 */
namespace APIUpdater.Framework.Core.Replacements
{
	public interface IUpdateCollector<T>
	{
		SourceUpdate Replace(SourceRange range, string content, T updateId = default(T), object context = null);
		SourceUpdate Insert(SourcePosition position, string newContent, T updateId = default(T), object context = null);
		SourceUpdate Remove(SourceRange range, T updateId = default(T), object context = null);
		SourceUpdate Move(SourceRange range, SourcePosition newPosition, T updateId = default(T), object context = null);
	}
}
