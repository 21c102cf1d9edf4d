/*
 * Holds a line and column pair with value equality and ordering. Positions compare by line first
 * and then by column, so (2,1) sorts after (1,80).
 */
using System;

namespace APIUpdater.Framework.Core.Replacements
{
    /// <summary>
    /// Line and column are 1-based, so default(SourcePosition) stands for no position.
    /// </summary>
    public struct SourcePosition : IEquatable<SourcePosition>, IComparable<SourcePosition>
    {
        public SourcePosition(int line, int column)
        {
            Line = line;
            Column = column;
        }

        public int Line { get; }
        public int Column { get; }

        public int CompareTo(SourcePosition other)
        {
            return Line != other.Line ? Line.CompareTo(other.Line) : Column.CompareTo(other.Column);
        }

        public bool Equals(SourcePosition other)
        {
            return Line == other.Line && Column == other.Column;
        }

        public override bool Equals(object obj)
        {
            return obj is SourcePosition other && Equals(other);
        }

        public override int GetHashCode()
        {
            // Multiplying by 397 before the XOR keeps swapped pairs apart: (1,2) hashes to
            // 397^2=399, while (2,1) hashes to 794^1=795.
            return (Line * 397) ^ Column;
        }

        public static bool operator ==(SourcePosition lhs, SourcePosition rhs) => lhs.Equals(rhs);
        public static bool operator !=(SourcePosition lhs, SourcePosition rhs) => !lhs.Equals(rhs);

        public override string ToString()
        {
            return $"({Line},{Column})";
        }
    }
}
