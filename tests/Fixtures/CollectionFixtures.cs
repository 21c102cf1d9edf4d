/*
 * Declares the fixture types that CollectionTests collects from the compiled test assembly.
 * Obsolete messages in the marker form name the replacements for a type and for each kind of
 * member, and one message lacks the marker. Another target lives only in a base class, and one
 * type carries MovedFrom.
 */
using System;
using APIUpdater.Framework.Configuration;
using UnityEngine.Scripting.APIUpdating;

namespace UnityEngine.Scripting.APIUpdating
{
    // The attribute that ConfigurationCollector finds by this full name.
    public class MovedFromAttribute : Attribute
    {
        /// <summary>
        /// The bodies stay empty because the constructor arguments are kept in the assembly
        /// metadata, where Cecil reads them.
        /// </summary>
        public MovedFromAttribute(string sourceNamespace)
        {
        }

        public MovedFromAttribute(bool autoUpdateAPI, string sourceNamespace, string sourceAssembly, string sourceClassName)
        {
        }
    }
}

namespace Fixtures.Collection
{
    [Obsolete("Renamed " + ScriptUpdatingConstants.ObsoleteAPIMarker + " -> NewWidget")]
    public class OldWidget
    {
    }

    public class NewWidget
    {
    }

    public class HostBase
    {
        public void Reset()
        {
        }
    }

    public class Host : HostBase
    {
        [Obsolete("Renamed " + ScriptUpdatingConstants.ObsoleteAPIMarker + " -> Size")]
        public int Length;
        /// <summary>
        /// Each renamed member has its target declared right beside it, so every target resolves
        /// within Host.
        /// </summary>
        public int Size;

        [Obsolete("Renamed " + ScriptUpdatingConstants.ObsoleteAPIMarker + " -> Name")]
        public string Title { get; set; }
        public string Name { get; set; }

        [Obsolete("Renamed " + ScriptUpdatingConstants.ObsoleteAPIMarker + " -> Resize(System.Int32)")]
        public void Grow(int by)
        {
        }

        public void Resize(int by)
        {
        }

        [Obsolete("Renamed " + ScriptUpdatingConstants.ObsoleteAPIMarker + " -> Changed")]
        public event EventHandler Modified;
        public event EventHandler Changed;

        /// <summary>
        /// Reset is inherited from HostBase rather than declared on Host, which makes the tests
        /// expect the rule to point at HostBase.
        /// </summary>
        [Obsolete("Renamed " + ScriptUpdatingConstants.ObsoleteAPIMarker + " -> Reset()")]
        public void Clear()
        {
        }

        /// <summary>
        /// There is no marker in this message, so no target can be read from it.
        /// </summary>
        [Obsolete("Use something else")]
        public void Legacy()
        {
        }
    }

    /// <summary>
    /// Only the old namespace, OldNs, is given, and the type keeps its name.
    /// </summary>
    [MovedFrom("OldNs")]
    public class Relocated
    {
    }
}
