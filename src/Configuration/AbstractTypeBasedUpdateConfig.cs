/*
 * Base for update-step configurations keyed on a type reference spec. The four constructors take
 * the source as a string or a spec, optionally with an updater type, and pass it unchanged to the
 * base.
 */
namespace APIUpdater.Framework.Configuration
{
    public abstract class AbstractTypeBasedUpdateConfig : UpdateStepConfig<TypeReferenceSpec>
    {
        public AbstractTypeBasedUpdateConfig(string source, APIUpdaterType updaterType) : base(source, updaterType)
        {
        }

        public AbstractTypeBasedUpdateConfig(TypeReferenceSpec source) : base(source)
        {
        }

        public AbstractTypeBasedUpdateConfig(TypeReferenceSpec source, APIUpdaterType updaterType) : base(source, updaterType)
        {
        }

        public AbstractTypeBasedUpdateConfig(string source) : base(source)
        {
        }
    }
}
