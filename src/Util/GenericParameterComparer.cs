/*
 * Treats two generic parameters as equal when both are null or both have the same name, ignoring
 * owner and position; the hash uses only the name, matching Equals.
 */
using System.Collections.Generic;
using Mono.Cecil;

namespace APIUpdater.Framework.Util;

internal class GenericParameterComparer : IEqualityComparer<GenericParameter>
{
    public static IEqualityComparer<GenericParameter> Instance = new GenericParameterComparer();

    private GenericParameterComparer()
    {
    }

    public bool Equals(GenericParameter x, GenericParameter y)
    {
        // XOR is true when exactly one side is null.
        if (x == null ^ y == null)
        {
            return false;
        }

        if (x == null && y == null)
        {
            return true;
        }

        return x.Name == y.Name;
    }

    public int GetHashCode(GenericParameter obj)
    {
        return obj.Name.GetHashCode();
    }
}
