/*
 * Maps one member reference to another, built either from parsed specs or from strings parsed with
 * ParseMember. Updated is simply Target, and entries built without an updater type apply to
 * APIUpdaterType.All.
 */
using APIUpdater.Framework.Util;

namespace APIUpdater.Framework.Configuration
{
    public class MemberReferenceReplacementConfig : UpdateStepConfig<MemberReferenceSpec>
    {
        /// <summary>
        /// Target has a public setter, so Updated reflects whatever was assigned last.
        /// </summary>
        public MemberReferenceSpec Target { get; set; }

        public override IEntityReference Updated { get { return Target; } }

        public MemberReferenceReplacementConfig(MemberReferenceSpec source, MemberReferenceSpec target, APIUpdaterType updaterType)
            : base(source, updaterType)
        {
            Target = target;
        }

        public MemberReferenceReplacementConfig(string source, string target, APIUpdaterType updaterType) : this(source.ParseMember(), target.ParseMember(), updaterType)
        { }

        public MemberReferenceReplacementConfig(string source, string target) : this(source, target, APIUpdaterType.All)
        { }

        public override string ToString()
        {
            return string.Format("{0} -> {1}{2}", Source,
                                 Target, FormatDebugInformation());
        }

        public override T Accept<T>(IUpdateStepConfigVisitor<T> visitor)
        {
            return visitor.Visit(this);
        }
    }
}
