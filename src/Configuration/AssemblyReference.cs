/*
 * Value type describing one compiler reference as an assembly path plus an optional list of
 * aliases. Equality compares the path, then the aliases in order. ToString renders the aliases
 * joined by commas, then '=', then the path.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace APIUpdater.Framework.Configuration
{
    public struct AssemblyReference : IEquatable<AssemblyReference>
    {
        public string AssemblyPath { get; internal set; }
        public IList<string> Aliases { get; internal set; }

        public static AssemblyReference FromPath(string path)
        {
            return new AssemblyReference()
            {
                AssemblyPath = path
            };
        }

        public bool Equals(AssemblyReference other)
        {
            if (AssemblyPath != other.AssemblyPath)
                return false;

            // A null alias list equals only another null list. When both are null, the paths
            // already matched, so the references are equal.
            if ((Aliases == null) ^ (other.Aliases == null))
                return false;

            if (Aliases == null)
                return true;

            if (Aliases.Count != other.Aliases.Count)
                return false;

            return Aliases.SequenceEqual(other.Aliases);
        }

        public override bool Equals(object obj)
        {
            return obj is AssemblyReference && Equals((AssemblyReference) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Uses only the path and the alias count, which equal references always share, so
                // the hash stays consistent with Equals.
                return ((AssemblyPath != null ? AssemblyPath.GetHashCode() : 0)*397) ^ (Aliases != null ? Aliases.Count : 0);
            }
        }

        public override string ToString()
        {
            // For aliases ["A","B"] and path "x.dll" this yields "A,B=x.dll". With null or no
            // aliases it is just the path.
            return (
                (Aliases?.Count > 0 ? Aliases.Aggregate((acc, curr) => acc + "," + curr) + "=" : string.Empty)
                + AssemblyPath);
        }
    }
}
