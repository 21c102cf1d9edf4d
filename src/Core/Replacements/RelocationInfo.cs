namespace APIUpdater.Framework.Core.Replacements
{
    /// <summary>
    /// Offsets of the original document from startOffset to endOffset move by displacement in the
    /// edited buffer.
    /// </summary>
    public class RelocationInfo
    {
        public int startOffset;
        public int displacement;
        public int endOffset;

        public RelocationInfo(int startOffset, int displacement, int endOffset)
        {
            this.startOffset = startOffset;
            this.displacement = displacement;
            this.endOffset = endOffset;
        }
    }
}
