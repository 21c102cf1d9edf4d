/*
 * Describes replacing a property read with a call to a generic method. Updated turns the source
 * member into a parameterless method named "GetComponent" on the same declaring type with the same
 * element type, and gives it the single generic argument "T". ToString shows the source and this
 * rewritten form.
 */
using System;

namespace APIUpdater.Framework.Configuration
{
    public class PropertyGetReplacementConfig : UpdateStepConfig<MemberReferenceSpec>
    {
        public string PropertyType { get; private set; }

        public PropertyGetReplacementConfig(string source, string propertyType) : base(source)
        {
            PropertyType = propertyType;
        }

        public override IEntityReference Updated
        {
            get
            {
                var updated = new MemberReferenceSpec(
                                                Source.DeclaringType,
                                                "GetComponent",
                                                Source.ElementType,
                                                true, Array.Empty<TypeReferenceSpec>());

                // The literal "T" is the generic argument name, and PropertyType is not used to
                // build it.
                updated.GenericArguments = new string[] { "T" };

                return updated;
            }
        }

        public override string ToString()
        {
            return String.Format("{0} -> {1}{2}", Source, Updated, FormatDebugInformation());
        }

        public override T Accept<T>(IUpdateStepConfigVisitor<T> visitor)
        {
            return visitor.Visit(this);
        }
    }
}
