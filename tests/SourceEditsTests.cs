/*
 * Exercises UpdateCollectorBase, where edits are recorded under an update id and applied in one
 * pass by ApplyOn. Positions are one-based line and column pairs, ranges end before their end
 * column, and Document.GetOffset turns them into character offsets. The Collector subclass knows a
 * single id, "main", and can call OffsetLastBy(0) after each edit to exercise the mapper hook.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using APIUpdater.Framework.Core.Replacements;
using APIUpdater.Framework.Log;
using Xunit;

namespace APIUpdater.Framework.Tests
{
    public class SourceEditsTests
    {
        private class Collector : UpdateCollectorBase<string>
        {
            /// <summary>
            /// Only "main" has a list; UpdatesFor returns null for any other id, which recording
            /// then turns into an ArgumentException.
            /// </summary>
            private readonly Dictionary<string, IList<SourceUpdate>> updates = new Dictionary<string, IList<SourceUpdate>> { ["main"] = new List<SourceUpdate>() };

            public Collector() : base(new TextWriterLogger(TextWriter.Null, LogLevel.Debug, "test"))
            {
            }

            /// <summary>
            /// When set, PostUpdate shifts the mapper's last entry by zero, which must leave the
            /// result unchanged.
            /// </summary>
            public bool OffsetLastAfterEachUpdate { get; set; }

            protected override IList<SourceUpdate> UpdatesFor(string updateId)
            {
                return updates.TryGetValue(updateId, out var list) ? list : null;
            }

            protected override void PostUpdate(StringBuilder buffer, Document doc, IUpdateOffsetMapper mapper, SourceUpdate update)
            {
                if (OffsetLastAfterEachUpdate)
                    mapper.OffsetLastBy(0);
            }
        }

        private static SourceRange Range(int line, int column, int endLine, int endColumn)
        {
            return new SourceRange(new SourcePosition(line, column), new SourcePosition(endLine, endColumn));
        }

        [Fact]
        public void Replacements_ApplyInEitherOrderOfRecording()
        {
            var doc = new Document("foo.Bar(1); foo.Baz(2);");
            var inOrder = new Collector();
            // Columns are one-based and the end column exclusive: (1,5)-(1,8) covers "Bar".
            inOrder.Replace(Range(1, 5, 1, 8), "Qux", "main", null);
            inOrder.Replace(Range(1, 17, 1, 20), "Quux", "main", null);
            var reversed = new Collector();
            reversed.Replace(Range(1, 17, 1, 20), "Quux", "main", null);
            reversed.Replace(Range(1, 5, 1, 8), "Qux", "main", null);

            // Recording order does not change the result: both collectors yield the same text.
            Assert.Equal("foo.Qux(1); foo.Quux(2);", inOrder.ApplyOn(doc, "main"));
            Assert.Equal("foo.Qux(1); foo.Quux(2);", reversed.ApplyOn(doc, "main"));
        }

        [Fact]
        public void RemoveInsertAndReplace_AcrossMixedLineEnds()
        {
            var collector = new Collector();
            collector.Remove(Range(1, 1, 1, 5), "main", null);
            collector.Insert(new SourcePosition(2, 1), "// x\n", "main", null);
            collector.Replace(Range(2, 5, 2, 6), "c", "main", null);

            Assert.Equal("a;\r\n// x\nint c;\n", collector.ApplyOn(new Document("int a;\r\nint b;\n"), "main"));
        }

        [Fact]
        public void ReplaceEndingWhereInsertBegins_KeepsTheInsertedText()
        {
            var collector = new Collector();
            collector.Replace(Range(1, 1, 1, 4), "xyz", "main", null);
            collector.Insert(new SourcePosition(1, 4), "!", "main", null);

            // The insert at (1,4) sits exactly where the replaced "abc" ends; "xyz!;" shows it
            // survives and follows the replacement.
            Assert.Equal("xyz!;", collector.ApplyOn(new Document("abc;"), "main"));
        }

        [Fact]
        public void Moves_SwapArgumentsAcrossEachOther()
        {
            var collector = new Collector();
            // Each move takes one character and drops it at the other's place: a at column 6 goes
            // to column 10, just before ')', and b at column 9 goes to column 6.
            collector.Move(Range(1, 6, 1, 7), new SourcePosition(1, 10), "main", null);
            collector.Move(Range(1, 9, 1, 10), new SourcePosition(1, 6), "main", null);

            Assert.Equal("Call(b, a);", collector.ApplyOn(new Document("Call(a, b);"), "main"));
        }

        [Fact]
        public void ApplyOn_LeavesTheDocumentAloneAndRepeats()
        {
            var doc = new Document("foo.Bar(1);");
            var collector = new Collector { OffsetLastAfterEachUpdate = true };
            collector.Replace(Range(1, 5, 1, 8), "Qux", "main", null);
            collector.Insert(new SourcePosition(1, 1), "x.", "main", null);
            collector.Remove(Range(1, 9, 1, 10), "main", null);
            collector.Move(Range(1, 10, 1, 11), new SourcePosition(1, 8), "main", null);

            var first = collector.ApplyOn(doc, "main");

            // Traced: "x." goes in at the start, Bar becomes Qux, the "1" at column 9 is removed
            // and the ")" at column 10 moves to column 8, before "(", giving "x.foo.Qux)(;".
            Assert.Equal("x.foo.Qux)(;", first);
            // A second apply gives the same text and the document keeps its original text, so
            // ApplyOn builds a new string each time.
            Assert.Equal(first, collector.ApplyOn(doc, "main"));
            Assert.Equal("foo.Bar(1);", doc.Text);
        }

        [Fact]
        public void RecordingUnderAnUnknownId_Throws()
        {
            Assert.Throws<ArgumentException>(() => new Collector().Insert(new SourcePosition(1, 1), "x", "other", null));
        }

        [Fact]
        public void GetOffset_OutsideTheText_ThrowsUnlessItMayFail()
        {
            var doc = new Document("ab\r\nc");

            Assert.Equal(4, doc.GetOffset(2, 1));
            Assert.Equal(2, doc.GetOffset(1, 3));
            Assert.Equal(-1, doc.GetOffset(1, 4, mayFail: true));
            Assert.Throws<ArgumentOutOfRangeException>(() => doc.GetOffset(3, 1));
        }
    }
}
