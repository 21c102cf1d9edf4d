/*
 * Holds a start and an end SourcePosition as one span. A span from (1,1) to (2,5) prints as
 * "(1,1)-(2,5)".
 */
namespace APIUpdater.Framework.Core.Replacements
{
    /// <summary>
    /// End is exclusive.
    /// </summary>
    public struct SourceRange
    {
        public SourceRange(SourcePosition start, SourcePosition end)
        {
            Start = start;
            End = end;
        }

        public SourcePosition Start { get; }
        public SourcePosition End { get; }

        public override string ToString()
        {
            return $"{Start}-{End}";
        }
    }
}
