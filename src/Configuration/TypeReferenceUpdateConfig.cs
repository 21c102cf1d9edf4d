/*
 * Configures a type rename or move from a source type reference to a target one; the updated
 * reference is the target itself.
 */
using System.Linq;

namespace APIUpdater.Framework.Configuration
{
    public class TypeReferenceUpdateConfig : AbstractTypeBasedUpdateConfig
    {
        public TypeReferenceUpdateConfig(TypeReferenceSpec source, TypeReferenceSpec target, APIUpdaterType updateType) : base(source, updateType)
        {
            Target = target;
        }

        public TypeReferenceUpdateConfig(TypeReferenceSpec source, TypeReferenceSpec target) : this(source, target, APIUpdaterType.All)
        {
            
        }
        /// <summary>
        /// String forms are parsed with ParseType on both sides, and forms without an update type
        /// use APIUpdaterType.All.
        /// </summary>
        public TypeReferenceUpdateConfig(string source, string target, APIUpdaterType updateType) : this(ReferenceParser.ParseType(source), ReferenceParser.ParseType(target), updateType)
        {
        }
        

        public TypeReferenceUpdateConfig(string source, string target) : this(source, target, APIUpdaterType.All)
        {
            
        }

        public TypeReferenceSpec Target { get; private set; }

        public override IEntityReference Updated => Target;

        /// <summary>
        /// Renders as 'Source -&gt; Target' followed by any debug text in parentheses.
        /// </summary>
        public override string ToString()
        {
            return $"{Source} -> {Target}{FormatDebugInformation()}";
        }

        public override T Accept<T>(IUpdateStepConfigVisitor<T> visitor)
        {
            return visitor.Visit(this);
        }
    }
}
