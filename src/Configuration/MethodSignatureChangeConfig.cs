/*
 * Describes a method whose new signature drops parameters by index. The updates string is split on
 * commas, and only the entries starting with "!" are read as zero-based indexes to remove. Updated
 * rebuilds the source member spec without those parameters, copying its generic arguments.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mono.Cecil.Cil;

namespace APIUpdater.Framework.Configuration
{
    public class MethodSignatureChangeConfig : UpdateStepConfig<MemberReferenceSpec>
    {
        public MethodSignatureChangeConfig(String source, String updates) : base(source)
        {
            String[] removalString = updates.Split(',');
            // This is a deferred LINQ query, so Int32.Parse runs, and may throw, each time
            // Removals is enumerated, not in the constructor.
            Removals = removalString.Where(update => update.StartsWith("!")).Select(removal => Int32.Parse(removal.Substring(1)));
        }

        public override IEntityReference Updated
        {
            get
            {
                var updated = new MemberReferenceSpec(
                    Source.DeclaringType,
                    Source.MemberName,
                    Source.ElementType,
                    Source.IsMethod,
                    Source.ParameterTypes.Where((p, i) => !Removals.Contains(i)).ToArray()); 

                // A new list is built so that changes to the updated spec do not reach Source's
                // generic arguments.
                updated.GenericArguments = new List<string>(Source.GenericArguments);
                
                return updated;
            }
        }

        public IEnumerable<Int32> Removals { get; private set; }

        public override string ToString()
        {
            return String.Format("{0} removed parameters: {1}{2}", Source, String.Join(",", Removals), FormatDebugInformation());
        }

        public override T Accept<T>(IUpdateStepConfigVisitor<T> visitor)
        {
            return visitor.Visit(this);
        }
    }
}
