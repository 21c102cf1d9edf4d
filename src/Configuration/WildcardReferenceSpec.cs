/*
 * Gives a wildcard type spec whose serialized form carries no data: GetObjectData swaps in the
 * proxy type, and on reading the proxy's GetRealObject returns TypeReferenceSpec.Wildcard in place
 * of a new object.
 */
using System;
using System.Runtime.Serialization;

namespace APIUpdater.Framework.Configuration;

[Serializable]
public class WildcardTypeReferenceSpec : TypeReferenceSpec, ISerializable
{
    [NonSerialized]
    public static readonly TypeReferenceSpec Instance = new WildcardTypeReferenceSpec("*", "*", "*");

    private WildcardTypeReferenceSpec(string assembly, string ns, string typename)
        : base(assembly, ns, typename)
    {
    }

    public void GetObjectData(SerializationInfo info, StreamingContext context)
    {
        info.SetType(typeof(WildcardTypeReferenceSpecProxy));
    }
}

[Serializable]
internal class WildcardTypeReferenceSpecProxy : IObjectReference
{
    public object GetRealObject(StreamingContext context)
    {
        return TypeReferenceSpec.Wildcard;
    }
}
