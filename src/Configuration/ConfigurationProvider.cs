/*
 * Collects update-step configuration entries and sorts them into one list per concrete config
 * kind, plus a list of every entry in the order given. Consumers read these lists through
 * IConfigurationProvider as plain sequences. Providers can be merged with Add while Target is
 * still All. Setting Target once then narrows most lists to entries whose UpdaterType overlaps it,
 * and after that neither Add nor a different Target is accepted. OfExactType does the sorting,
 * which keeps a subclass such as MethodRetargetConfig out of its base class's list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using APIUpdater.Framework.Util;

namespace APIUpdater.Framework.Configuration
{
    public class ConfigurationProvider : IConfigurationProvider
    {
        /// <summary>
        /// All means no filtering has happened yet; both Add and SetTarget treat any other value as
        /// already filtered.
        /// </summary>
        private APIUpdaterType target = APIUpdaterType.All;

        public ConfigurationProvider(params IUpdateStepConfig[] configEntries)
        {
            // Each bucket is a fresh List<T>, so later Add calls append to this provider's own
            // lists and never to the caller's array. Duplicated entries stay duplicated.
            PropertiesToReplace = configEntries.OfExactType<PropertyGetReplacementConfig>();
            StringBasedMethodsToReplace = configEntries.OfExactType<StringBasedMethodReplacerConfig>();
            TypesToReplace = configEntries.OfExactType<TypeReferenceUpdateConfig>();
            AssembliesToReplace = configEntries.OfExactType<AssemblyReferenceUpdateConfig>();
            MemberReferencesToReplace = configEntries.OfExactType<MemberReferenceReplacementConfig>();
            MethodRetargets = configEntries.OfExactType<MethodRetargetConfig>();
            MemberReferencesToRemove = configEntries.OfExactType<MemberReferenceRemoverConfig>();
            ImplicitlyConvertibleMemberTypesToChange = configEntries.OfExactType<ImplicitlyConvertibleMemberTypeChangeConfig>();
            MethodSignatureChanges = configEntries.OfExactType<MethodSignatureChangeConfig>();
            MoveToNamespace = configEntries.OfExactType<MoveToNamespaceConfig>();
            // All keeps every entry, including kinds that have no bucket of their own.
            All = configEntries.ToList();
        }

        /// <summary>
        /// Copies by chaining to an empty provider and merging other into it. The entries are
        /// shared but the lists are new, and Target starts at All whatever other's Target was.
        /// </summary>
        public ConfigurationProvider(ConfigurationProvider other)
            : this(Array.Empty<IUpdateStepConfig>())
        {
            Add(other);
        }

        /// <summary>
        /// Assigning the current value does nothing; assigning any other value is allowed only
        /// once, while the value is still All.
        /// </summary>
        public APIUpdaterType Target
        {
            get { return target; }
            set
            {
                SetTarget(value);
            }
        }

        public IList<PropertyGetReplacementConfig> PropertiesToReplace { get; private set; }
        public IList<StringBasedMethodReplacerConfig> StringBasedMethodsToReplace { get; private set; }
        public IList<TypeReferenceUpdateConfig> TypesToReplace { get; private set; }
        public IList<AssemblyReferenceUpdateConfig> AssembliesToReplace { get; private set; }
        public IList<MemberReferenceReplacementConfig> MemberReferencesToReplace { get; private set; }
        public IList<MethodRetargetConfig> MethodRetargets { get; private set; }
        public IList<MemberReferenceRemoverConfig> MemberReferencesToRemove { get; private set; }
        public IList<ImplicitlyConvertibleMemberTypeChangeConfig> ImplicitlyConvertibleMemberTypesToChange { get; private set; }
        public IList<MethodSignatureChangeConfig> MethodSignatureChanges { get; private set; }
        public IList<MoveToNamespaceConfig> MoveToNamespace { get; private set; }

        public IList<IUpdateStepConfig> All { get; private set; }

        /// <summary>
        /// These explicit interface members hand out the same lists as IEnumerable, so interface
        /// users see the current, possibly filtered, contents but cannot add to them.
        /// </summary>
        IEnumerable<PropertyGetReplacementConfig> IConfigurationProvider.PropertiesToReplace => PropertiesToReplace;
        IEnumerable<StringBasedMethodReplacerConfig> IConfigurationProvider.StringBasedMethodsToReplace => StringBasedMethodsToReplace;
        IEnumerable<TypeReferenceUpdateConfig> IConfigurationProvider.TypesToReplace => TypesToReplace;
        IEnumerable<MemberReferenceReplacementConfig> IConfigurationProvider.MemberReferencesToReplace => MemberReferencesToReplace;
        IEnumerable<MethodRetargetConfig> IConfigurationProvider.MethodRetargets => MethodRetargets;
        IEnumerable<MemberReferenceRemoverConfig> IConfigurationProvider.MemberReferencesToRemove => MemberReferencesToRemove;
        IEnumerable<ImplicitlyConvertibleMemberTypeChangeConfig> IConfigurationProvider.ImplicitlyConvertibleMemberTypesToChange => ImplicitlyConvertibleMemberTypesToChange;
        IEnumerable<MethodSignatureChangeConfig> IConfigurationProvider.MethodSignatureChanges => MethodSignatureChanges;
        IEnumerable<MoveToNamespaceConfig> IConfigurationProvider.MoveToNamespace => MoveToNamespace;
        IEnumerable<IUpdateStepConfig> IConfigurationProvider.All => All;

        public void Add(ConfigurationProvider other)
        {
            // Filtered lists are arrays, which reject IList<T>.Add, and merged entries would
            // bypass the filter, so merging is refused once Target has moved off All.
            if (Target != APIUpdaterType.All)
                throw new InvalidOperationException("Add is not supported after setting Target");

            AddToConfig(PropertiesToReplace, other.PropertiesToReplace);
            AddToConfig(StringBasedMethodsToReplace, other.StringBasedMethodsToReplace);
            AddToConfig(TypesToReplace, other.TypesToReplace);
            AddToConfig(MemberReferencesToReplace, other.MemberReferencesToReplace);
            AddToConfig(MethodRetargets, other.MethodRetargets);
            AddToConfig(MemberReferencesToRemove, other.MemberReferencesToRemove);
            AddToConfig(ImplicitlyConvertibleMemberTypesToChange, other.ImplicitlyConvertibleMemberTypesToChange);
            AddToConfig(MethodSignatureChanges, other.MethodSignatureChanges);
            AddToConfig(MoveToNamespace, other.MoveToNamespace);
            AddToConfig(AssembliesToReplace, other.AssembliesToReplace);
            AddToConfig(All, other.All);
        }

        /// <summary>
        /// Appends in order without checking for entries already present.
        /// </summary>
        private static void AddToConfig<T>(IList<T> addTo, IList<T> otherConfigs)
        {
            foreach (T c in otherConfigs)
                addTo.Add(c);
        }

        /// <summary>
        /// For example, going from All to a single flag filters once. Setting that same flag again
        /// returns early, while setting a different one throws.
        /// </summary>
        private void SetTarget(APIUpdaterType target)
        {
            if (target == Target)
                return;

            if (Target != APIUpdaterType.All)
                throw new InvalidOperationException("Setting target multiple times is not supported");

            // The field is assigned before filtering because FilterByTarget reads it.
            this.target = target;
            PropertiesToReplace = FilterByTarget(PropertiesToReplace);
            StringBasedMethodsToReplace = FilterByTarget(StringBasedMethodsToReplace);
            TypesToReplace = FilterByTarget(TypesToReplace);
            AssembliesToReplace = FilterByTarget(AssembliesToReplace);
            MemberReferencesToReplace = FilterByTarget(MemberReferencesToReplace);
            MemberReferencesToRemove = FilterByTarget(MemberReferencesToRemove);
            MethodRetargets = FilterByTarget(MethodRetargets);
            ImplicitlyConvertibleMemberTypesToChange = FilterByTarget(ImplicitlyConvertibleMemberTypesToChange);
            MethodSignatureChanges = FilterByTarget(MethodSignatureChanges);
        }

        private IList<T> FilterByTarget<T>(IEnumerable<T> configs)
            where T : IUpdateStepConfig
        {
            // An entry is kept when its UpdaterType shares at least one flag bit with the target;
            // ToArray makes the result a fixed-size list.
            return configs.Where(c => (c.UpdaterType & target) != 0).ToArray();
        }
    }

    internal static class EnumerableExtensions
    {
        /// <summary>
        /// OfType drops nulls and items not assignable to T, and the GetType check then drops
        /// derived types, so a MethodRetargetConfig is not returned when T is
        /// MemberReferenceReplacementConfig.
        /// </summary>
        internal static IList<T> OfExactType<T>(this System.Collections.IEnumerable self)
        {
            return self.OfType<T>().Where(item => item.GetType() == typeof(T)).ToList();
        }
    }
}
