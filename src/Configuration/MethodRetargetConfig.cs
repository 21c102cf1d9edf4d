/*
 * Retargets a call by swapping its declaring type with its first parameter type. For example, a
 * method on A taking B becomes a method on B taking A, while the name, return type and generic
 * arguments stay the same.
 */
using System.Collections.Generic;
using System.Linq;

namespace APIUpdater.Framework.Configuration
{
    public class MethodRetargetConfig : MemberReferenceReplacementConfig
    {
        public MethodRetargetConfig(string source, string target, APIUpdaterType updaterType)
            : base(source, target, updaterType)
        { }

        public MethodRetargetConfig(string source, string target) : this(source, target, APIUpdaterType.All)
        { }

        public override T Accept<T>(IUpdateStepConfigVisitor<T> visitor)
        {
            return visitor.Visit(this);
        }

        /// <summary>
        /// Records the argument index and returns this, so the call can be chained onto the
        /// constructor.
        /// </summary>
        public MethodRetargetConfig ExchangingCallTargetWithArgument(short argumentIndex)
        {
            ArgumentToReplace = argumentIndex;
            return this;
        }

        public override IEntityReference Updated {
            get {
                // Source must list at least one parameter type, since First throws on an empty
                // sequence; the result is always marked as a method.
                var result = new MemberReferenceSpec(Source.ParameterTypes.First(), Source.MemberName, Source.ElementType, true, Source.DeclaringType);
                result.GenericArguments = new List<string>(Source.GenericArguments);
                return result;
            }
        }

        public short ArgumentToReplace { get; private set; }
    }
}
