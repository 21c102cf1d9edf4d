using System;

namespace APIUpdater.Framework.Configuration
{
    public class PropertyCasing : UpdateStepConfig<MemberReferenceSpec>
    {
        public PropertyCasing(string source)
            : base(source)
        {
        }
        
        public override IEntityReference Updated
        {
            get
            {
                // Only the first character is uppercased, using the current culture; the rest is
                // kept, e.g. "enabled" becomes "Enabled". An empty member name throws here.
                string upper = char.ToUpper(Source.MemberName[0]) + Source.MemberName.Substring(1);
                // The renamed spec keeps the declaring type and element type, and takes no
                // parameters.
                return new MemberReferenceSpec(Source.DeclaringType, upper, Source.ElementType, false, new TypeReferenceSpec[0]);
            }
        }

        /// <summary>
        /// Returns a <see cref="System.String"/> that represents the current <see cref="PropertyCasing"/>.
        /// </summary>
        /// <returns>A <see cref="System.String"/> that represents the current <see cref="PropertyCasing"/>.</returns>
        public override string ToString()
        {
            // Updated is rebuilt on each access, so two calls give distinct but equal-valued
            // specs.
            return Source + " -> " + Updated;
        }

        public override T Accept<T>(IUpdateStepConfigVisitor<T> visitor)
        {
            return visitor.Visit(this);
        }
    }
}
