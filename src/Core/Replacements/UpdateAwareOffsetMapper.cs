/*
 * Translates positions in an original document into offsets in its edited text. Each edit
 * registers a relocation made of a start offset, an end offset and a displacement. Map converts a
 * line and column to an offset, then adds the displacement of every relocation whose span covers
 * it. Relocations are sorted by start lazily, on the first Map after an Add, and OffsetLastBy can
 * adjust the most recent one only before that sort.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace APIUpdater.Framework.Core.Replacements
{
    public class UpdateAwareOffsetMapper : IUpdateOffsetMapper
    {
        private readonly Document doc;
        private bool sortRequired;

        private readonly List<RelocationInfo> relocation = new List<RelocationInfo>();
        /// <summary>
        /// Kept so that the debug Dump can look up the source range behind each relocation.
        /// </summary>
        private readonly IDictionary<RelocationInfo, SourceRange> relocationToRange = new Dictionary<RelocationInfo, SourceRange>();

        public UpdateAwareOffsetMapper(Document doc)
        {
            this.doc = doc;
        }

        public void Add(int line, int column, int displacement, SourcePosition end)
        {
            // A default end position becomes int.MaxValue, so the relocation shifts every offset
            // from its start to the end of the document.
            var rinfo = new RelocationInfo(doc.GetOffset(line, column), displacement, end == default(SourcePosition) ? int.MaxValue : doc.GetOffset(end.Line, end.Column));
            relocation.Add(rinfo);
            relocationToRange[rinfo] = new SourceRange(new SourcePosition(line, column), end);
            sortRequired = true;
        }

        public int Map(SourcePosition toBeMapped, bool inclusive, bool mayFail)
        {
            SortRelocationsAsNeeded();

            var offset = doc.GetOffset(toBeMapped.Line, toBeMapped.Column, mayFail);
            var mappedOffset = offset;
            // Inclusive mapping shifts an offset equal to the start; exclusive mapping does not.
            // With start 10, displacement 3 and no end, offset 10 maps to 13 inclusive but stays
            // 10 exclusive, while 15 maps to 18 either way.
            Func<RelocationInfo, bool> leavesOffsetUnshifted = ri => offset < ri.startOffset || offset > ri.endOffset;
            if (!inclusive)
                leavesOffsetUnshifted = ri => offset <= ri.startOffset || offset > ri.endOffset;

            foreach (var reloc in relocation)
            {
                if (leavesOffsetUnshifted(reloc))
                    continue;

                mappedOffset += reloc.displacement;
            }
            return mappedOffset;
        }

        private void SortRelocationsAsNeeded()
        {
            if (!sortRequired)
                return;

            relocation.Sort((x, y) => x.startOffset - y.startOffset);
            sortRequired = false;
        }

        public void OffsetLastBy(int amount)
        {
            // Only valid right after Add, before Map sorts the list. After a sort, the last
            // element may no longer be the latest relocation.
            if (!sortRequired)
                throw new InvalidOperationException();

            relocation[relocation.Count - 1].displacement -= amount;
        }

        /// <summary>
        /// Compiled in only for DEBUG builds; calls to it are removed elsewhere.
        /// </summary>
        [Conditional("DEBUG")]
        public void Dump(TextWriter writer)
        {
            foreach (var r in relocation)
            {
                var range = relocationToRange[r];
            }
        }
    }
}
