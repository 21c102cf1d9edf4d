using System.Text;

namespace APIUpdater.Framework.Core.Replacements
{
    /// <summary>
    /// One recorded edit. ApplyTo maps its original positions into the buffer, edits the buffer and
    /// then tells the mapper, last, what it shifted.
    /// </summary>
    public abstract class SourceUpdate
    {
        protected SourceUpdate(SourcePosition start, object context)
        {
            Start = start;
            Context = context;
        }

        public SourcePosition Start { get; }
        public object Context { get; }

        public abstract void ApplyTo(StringBuilder buffer, IUpdateOffsetMapper mapper);

        /// <summary>
        /// The end is mapped exclusively, so an edit that begins at the end of this range keeps its
        /// text.
        /// </summary>
        protected static void ReplaceRange(StringBuilder buffer, IUpdateOffsetMapper mapper, SourceRange range, string content)
        {
            var start = mapper.Map(range.Start);
            var end = mapper.Map(range.End, inclusive: false);
            buffer.Remove(start, end - start).Insert(start, content);
            mapper.Add(range.End.Line, range.End.Column, content.Length - (end - start));
        }
    }

    public class Replace : SourceUpdate
    {
        public Replace(SourceRange range, string content, object context) : base(range.Start, context)
        {
            Range = range;
            Content = content;
        }

        public SourceRange Range { get; }
        public string Content { get; }

        public override void ApplyTo(StringBuilder buffer, IUpdateOffsetMapper mapper)
        {
            ReplaceRange(buffer, mapper, Range, Content);
        }

        public override string ToString()
        {
            return $"Replace {Range} with '{Content}'";
        }
    }

    public class Remove : SourceUpdate
    {
        public Remove(SourceRange range, object context) : base(range.Start, context)
        {
            Range = range;
        }

        public SourceRange Range { get; }

        public override void ApplyTo(StringBuilder buffer, IUpdateOffsetMapper mapper)
        {
            ReplaceRange(buffer, mapper, Range, string.Empty);
        }

        public override string ToString()
        {
            return $"Remove {Range}";
        }
    }

    public class Insert : SourceUpdate
    {
        public Insert(SourcePosition position, string content, object context) : base(position, context)
        {
            Content = content;
        }

        public string Content { get; }

        /// <summary>
        /// Mapped exclusively, so inserts at one position keep the order in which they were recorded.
        /// </summary>
        public override void ApplyTo(StringBuilder buffer, IUpdateOffsetMapper mapper)
        {
            buffer.Insert(mapper.Map(Start, inclusive: false), Content);
            mapper.Add(Start.Line, Start.Column, Content.Length);
        }

        public override string ToString()
        {
            return $"Insert '{Content}' at {Start}";
        }
    }

    public class Move : SourceUpdate
    {
        public Move(SourceRange range, SourcePosition newPosition, object context) : base(range.Start, context)
        {
            Range = range;
            NewPosition = newPosition;
        }

        public SourceRange Range { get; }
        public SourcePosition NewPosition { get; }

        /// <summary>
        /// Records three shifts, each from its position on: the text between the range and the new
        /// position moves by the range's length, the range itself by the distance it travels.
        /// </summary>
        public override void ApplyTo(StringBuilder buffer, IUpdateOffsetMapper mapper)
        {
            var start = mapper.Map(Range.Start);
            var end = mapper.Map(Range.End, inclusive: false);
            var destination = mapper.Map(NewPosition);
            var length = end - start;
            var text = buffer.ToString(start, length);
            buffer.Remove(start, length);

            if (destination < start)
            {
                buffer.Insert(destination, text);
                mapper.Add(NewPosition.Line, NewPosition.Column, length);
                mapper.Add(Range.Start.Line, Range.Start.Column, destination - start - length);
                mapper.Add(Range.End.Line, Range.End.Column, start - destination);
            }
            else
            {
                buffer.Insert(destination - length, text);
                mapper.Add(Range.Start.Line, Range.Start.Column, destination - end);
                mapper.Add(Range.End.Line, Range.End.Column, end - destination - length);
                mapper.Add(NewPosition.Line, NewPosition.Column, length);
            }
        }

        public override string ToString()
        {
            return $"Move {Range} to {NewPosition}";
        }
    }
}
