/*
 * Describes a source of API update settings: one sequence for each kind of update step, an `All`
 * sequence spanning them, and a settable `Target`.
 */
using System.Collections.Generic;

namespace APIUpdater.Framework.Configuration
{
    public interface IConfigurationProvider
    {
        IEnumerable<PropertyGetReplacementConfig> PropertiesToReplace { get; }

        IEnumerable<StringBasedMethodReplacerConfig> StringBasedMethodsToReplace { get; }

        IEnumerable<TypeReferenceUpdateConfig> TypesToReplace { get; }

        IEnumerable<MemberReferenceReplacementConfig> MemberReferencesToReplace { get; }

        IEnumerable<MethodRetargetConfig> MethodRetargets { get;  }

        IEnumerable<MemberReferenceRemoverConfig> MemberReferencesToRemove { get; }

        IEnumerable<ImplicitlyConvertibleMemberTypeChangeConfig> ImplicitlyConvertibleMemberTypesToChange { get; }

        IEnumerable<MethodSignatureChangeConfig> MethodSignatureChanges { get; }

        IEnumerable<MoveToNamespaceConfig> MoveToNamespace { get; }

        IEnumerable<IUpdateStepConfig> All { get; }
        
        /// <summary>
        /// `Target` is the only writable member; `ConfigurationProviderAggregator` forwards a new
        /// value to both of its inner providers.
        /// </summary>
        APIUpdaterType Target { get; set; }
    }
}
