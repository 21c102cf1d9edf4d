/*
 * Marks a member reference for removal. Its updated reference is the shared Null spec, whose
 * IEntityReference.Matches returns false for every input, so the replacement never matches
 * anything.
 */
namespace APIUpdater.Framework.Configuration
{
    public class MemberReferenceRemoverConfig : UpdateStepConfig<MemberReferenceSpec>
    {
        public MemberReferenceRemoverConfig(string source) : base(source)
        { }

        public override T Accept<T>(IUpdateStepConfigVisitor<T> visitor)
        {
            return visitor.Visit(this);
        }

        public override string ToString()
        {
            return string.Format("{0} (removal){1}", Source, FormatDebugInformation());
        }

        public override IEntityReference Updated { get { return MemberReferenceSpec.Null; } }
    }
}
