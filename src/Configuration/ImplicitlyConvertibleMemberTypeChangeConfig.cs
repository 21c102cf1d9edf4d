/*
 * Describes a member whose type changes to another type that converts implicitly to the old one.
 * It checks that convertibility when the entry is built and produces the rewritten member
 * reference on request.
 */
using System;
using APIUpdater.Framework.Util;

namespace APIUpdater.Framework.Configuration
{
    public class ImplicitlyConvertibleMemberTypeChangeConfig : UpdateStepConfig<MemberReferenceSpec>
    {
        private readonly Type targetType;

        public ImplicitlyConvertibleMemberTypeChangeConfig(string source, Type targetType) : base(source)
        {
            this.targetType = targetType;
            // Resolves the source member's current type from its parsed fully qualified name so
            // the target can be checked against it; a target that IsCastableTo rejects makes the
            // constructor throw ArgumentException.
            var sourceType = Type.GetType(Source.ElementType.FullyQualifiedName);

            if (!targetType.IsCastableTo(sourceType))
                throw new ArgumentException(string.Format("Type '{0}' cannot be implicitly converted to '{1}'", targetType.FullName, Source.ElementType));
        }

        public Type TargetType { get { return targetType; } }

        public override string ToString()
        {
            return string.Format("{0} -> {1}{2}", Source, targetType,
                                 FormatDebugInformation());
        }

        public override T Accept<T>(IUpdateStepConfigVisitor<T> visitor)
        {
            return visitor.Visit(this);
        }

        public override IEntityReference Updated {
            get {
                // Keeps the declaring type and member name and swaps only the element type.
                // Generic arguments are copied into a new list, so edits to the result do not
                // reach Source.
                var result = new MemberReferenceSpec(Source.DeclaringType, Source.MemberName, ReferenceParser.ParseType(TargetType.FullName));
                result.GenericArguments = new System.Collections.Generic.List<string>(Source.GenericArguments);
                return result;
            }
        }
    }
}
