/*
 * Configures a member replacement whose source string is parsed as a member reference and whose
 * Updated form keeps the source's declaring type, name and element type.
 */
using System;

namespace APIUpdater.Framework.Configuration
{
    public class StringBasedMethodReplacerConfig : UpdateStepConfig<MemberReferenceSpec>
    {
        public StringBasedMethodReplacerConfig(string source, string targetNamespace = "") : base(source)
        {
            TargetNamespace = targetNamespace;
        }

        public override T Accept<T>(IUpdateStepConfigVisitor<T> visitor)
        {
            return visitor.Visit(this);
        }

        public string TargetNamespace { get; private set; }
        public override IEntityReference Updated
        {
            get
            {
                // The updated member is marked as having parameters but lists none, and carries
                // one generic argument named 'T'.
                var updated = new MemberReferenceSpec(Source.DeclaringType, Source.MemberName, Source.ElementType, true, Array.Empty<TypeReferenceSpec>());
                updated.GenericArguments = new[] {"T"};
                return updated;
            }
        }
    }
}
