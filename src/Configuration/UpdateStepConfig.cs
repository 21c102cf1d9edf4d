/*
 * Holds an update step's source reference and updater type, and matches other references by
 * delegating to the source's Matches. The string constructors parse the source with
 * ReferenceParser.ParseMember; the single-string form defaults the updater type to All.
 */
namespace APIUpdater.Framework.Configuration
{
    public abstract class UpdateStepConfig
    {
        protected UpdateStepConfig(string source, APIUpdaterType updaterType) : this(ReferenceParser.ParseMember(source), updaterType)
        {
        }

        /// <summary>
        /// UpdaterType is not set here, so it keeps the enum's default value.
        /// </summary>
        protected UpdateStepConfig(MemberReferenceSpec source)
        {
            Source = source;
        }

        protected UpdateStepConfig(MemberReferenceSpec source, APIUpdaterType updaterType)
        {
            Source = source;
            UpdaterType = updaterType;
        }

        protected UpdateStepConfig(string source) : this(source, APIUpdaterType.All)
        {
            
        }

        public MemberReferenceSpec Source { get; private set; }

        public APIUpdaterType UpdaterType { get; private set; }
        public virtual bool Matches(MemberReferenceSpec other)
        {
            return Source.Matches(other);
        }
    }
}
