/*
 * Merges two configuration providers into one. Each list property returns the first provider's
 * entries followed by the second's, and `All` is merged the same way. `Target` is read from the
 * first provider only, and setting it writes to both. The second constructor wraps loose step
 * configs in a `ConfigurationProvider` so they act as the second source.
 */
using System.Collections.Generic;
using System.Linq;

namespace APIUpdater.Framework.Configuration
{
    public class ConfigurationProviderAggregator : IConfigurationProvider
    {
        readonly IConfigurationProvider first;
	    readonly IConfigurationProvider second;

        public ConfigurationProviderAggregator(IConfigurationProvider first, IConfigurationProvider second)
        {
            this.first = first;
            this.second = second;
	    }

        /// <summary>
        /// The extra configs become the second source, so in every merged list they come after all
        /// of the first provider's entries; an empty params array just adds nothing.
        /// </summary>
        public ConfigurationProviderAggregator(IConfigurationProvider first, params IUpdateStepConfig[] extraConfigs)
        {
            this.first = first;
            this.second = new ConfigurationProvider(extraConfigs);
	    }

        public IEnumerable<PropertyGetReplacementConfig> PropertiesToReplace
        {
            // `Concat` is deferred, so each enumeration reads both providers again and nothing is
            // de-duplicated; for example, 2 entries in first and 1 in second yield 3, in that
            // order.
            get { return first.PropertiesToReplace.Concat(second.PropertiesToReplace); }
        }

        public IEnumerable<StringBasedMethodReplacerConfig> StringBasedMethodsToReplace
        {
            get { return first.StringBasedMethodsToReplace.Concat(second.StringBasedMethodsToReplace); }
        }

        public IEnumerable<TypeReferenceUpdateConfig> TypesToReplace
        {
            get { return first.TypesToReplace.Concat(second.TypesToReplace); }
        }

        public IEnumerable<MemberReferenceReplacementConfig> MemberReferencesToReplace
        {
            get { return first.MemberReferencesToReplace.Concat(second.MemberReferencesToReplace); }
        }

        public IEnumerable<MethodRetargetConfig> MethodRetargets
        {
            get { return first.MethodRetargets.Concat(second.MethodRetargets); }
        }

        public IEnumerable<MemberReferenceRemoverConfig> MemberReferencesToRemove
        {
            get { return first.MemberReferencesToRemove.Concat(second.MemberReferencesToRemove); }
        }

        public IEnumerable<ImplicitlyConvertibleMemberTypeChangeConfig> ImplicitlyConvertibleMemberTypesToChange
        {
            get { return first.ImplicitlyConvertibleMemberTypesToChange.Concat(second.ImplicitlyConvertibleMemberTypesToChange); }
        }

        public IEnumerable<MethodSignatureChangeConfig> MethodSignatureChanges
        {
            get { return first.MethodSignatureChanges.Concat(second.MethodSignatureChanges); }
        }

        public IEnumerable<MoveToNamespaceConfig> MoveToNamespace
        {
            get { return first.MoveToNamespace.Concat(second.MoveToNamespace); }
        }

        public IEnumerable<IUpdateStepConfig> All
        {
            // `All` is built by the same concatenation, so its order and any duplicates follow the
            // per-kind lists of each provider.
            get { return first.All.Concat(second.All); }
        }


	    public APIUpdaterType Target 
        {
            // Only the first provider is consulted, so if either inner provider's `Target` is
            // later set directly, the two can disagree without this getter showing it.
            get { return first.Target; }
            set
            {
                first.Target = value;
                second.Target = value;
            }
	    }
    }
}
