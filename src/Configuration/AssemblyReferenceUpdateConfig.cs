/*
 * Update-step configuration that pairs a regular expression, matched against assembly names, with
 * a replacement assembly name. It reports the Assemblies updater type and carries no member-level
 * source or updated entity. It never forces an extra update round, and it dispatches to visitors
 * through the Visit overload for this type.
 */
using System;
using System.Text.RegularExpressions;
using Mono.Cecil;

namespace APIUpdater.Framework.Configuration
{
    public class AssemblyReferenceUpdateConfig : IUpdateStepConfig
    {
        /// <summary>
        /// The string form compiles the source as a regular expression and builds the target name
        /// with a fixed version of 1.0.
        /// </summary>
        public AssemblyReferenceUpdateConfig(string source, string target) : this(new Regex(source), new AssemblyNameReference(target, new Version(1,0)))
        {}

        public AssemblyReferenceUpdateConfig(Regex source, AssemblyNameReference target)
        {
            Source = source;
            Target = target;
        }

        public Regex Source { get; private set; }
        public AssemblyNameReference Target { get; private set; }

        public override string ToString()
        {
            return string.Format("{0} -> {1}", Source, Target);
        }

        public APIUpdaterType UpdaterType { get { return APIUpdaterType.Assemblies; } }
        /// <summary>
        /// Neither entity applies to assembly retargeting, so both return the null member spec.
        /// </summary>
        public IEntityReference UntypedSource { get { return MemberReferenceSpec.Null; } }
        public IEntityReference Updated { get { return MemberReferenceSpec.Null; } }
        public bool ForceUpdateRound { get { return false; } }
        public V Accept<V>(IUpdateStepConfigVisitor<V> visitor)
        {
            return visitor.Visit(this);
        }
    }
}
