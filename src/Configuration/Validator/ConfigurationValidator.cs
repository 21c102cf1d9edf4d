/*
 * Checks an update configuration against the assemblies it refers to and collects the reasons it
 * is invalid. The constructor first reads every assembly path with a Mono.Cecil resolver, then
 * wraps the exemptions into the whitelist. The resolver searches the checked assemblies' own
 * directories and falls back to the supplied, already-loaded definitions. IsValid runs the member,
 * type and transitive validators in turn and gathers their messages. The first two receive this
 * object as their context, so their type lookups and type replacements go through the loaded
 * assemblies and the configured TypesToReplace, and they can increase the Ignored count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Mono.Cecil;
using APIUpdater.Framework.Util;

namespace APIUpdater.Framework.Configuration.Validator
{
    public class ConfigurationValidator : IConfigurationValidatorContext
    {
        ConfigurationProvider config;
        UpdateConfigurationExemption whitelist;
        List<string> invalidEntries = new List<string>();
        /// <summary>
        /// Assemblies read from the paths to check; every type lookup made through this context
        /// searches only these, not the potentially referenced ones.
        /// </summary>
        IList<AssemblyDefinition> assemblies = new List<AssemblyDefinition>();
        public ConfigurationValidator(ConfigurationProvider config,
                                      IList<AssemblyDefinition> potentiallyReferencedAssemblies,
                                      IList<String> assembliesToCheck,
                                      IList<IEntityReference> exemptions = null)
        {
            this.config = config;
            InitializeAssemblyList(assembliesToCheck, potentiallyReferencedAssemblies);
            InitializeWhiteList(exemptions);
        }

        public ConfigurationValidator(ConfigurationProvider config,
                          IList<AssemblyDefinition> potentiallyReferencedAssemblies,
                          params string[] assembliesToCheck)
            : this(config, potentiallyReferencedAssemblies, (IList<string>)assembliesToCheck) {}


        void InitializeWhiteList(IList<IEntityReference> exemptions)
        {
            // A null exemption list gives an empty whitelist, so WhiteList is never null after
            // construction.
            var entityRefs = exemptions ?? new List<IEntityReference>();
            WhiteList = new UpdateConfigurationExemption(entityRefs);
        }

        public bool IsValid()
        {
            IUpdateValidator[] validators =
            {
                new MemberUpdatesValidator(this), 
                new TypeUpdatesValidator(this), 
                new TransitiveUpdatesValidator()
            };
            foreach (var v in validators)
            {
                var invalids = v.Validate(config);
                invalidEntries.AddRange(invalids);
            }
            // True only when none of the three validators reported an entry.
            return invalidEntries.Count == 0; 
        }


        public IEnumerable<String> InvalidEntries{ get {return invalidEntries;} }

        /// <summary>
        /// Incremented through the context by validators for each exempted entry they skip.
        /// </summary>
        public int Ignored{ get; set; }
        public TypeReferenceSpec FindTypeReplacementFor(TypeReferenceSpec original)
        {
			// No matching replacement gives null; two replacements whose sources both match the
			// type make SingleOrDefault throw.
			var c = config.TypesToReplace.SingleOrDefault(t => t.Source.Matches(original));
			return c != null ? c.Target : null;
        }
				
		public TypeReference TypeFor(TypeReference type)
		{
		    // Replacements are looked up by the element type (for Foo[] that is Foo), and the
		    // original's type modifiers are carried over to the resolved replacement.
		    var byName = FindTypeReplacementFor(type.GetElementType().AsReferenceSpec());
            if (byName == null) return type;
            var resolvedType = ResolveTypeSpec(byName);
            return resolvedType.WithSameTypeModifiersAs(type);
		}

        public TypeDefinition ResolveTypeSpec(TypeReferenceSpec type)
        {
            // When defining assembly exists, the actual assembly is loaded and thus shrinking the searchlist
            var modules = type.IsWildcard(TypeReferenceSpec.TypeSubcomponent.DefiningAssembly) || String.IsNullOrWhiteSpace(type.DefiningAssembly)
        		 ? assemblies.SelectMany(a => a.Modules) 
        		 : assemblies.Single(a => a.Name.Name == type.DefiningAssembly).Modules;
            // Only top-level types and their direct nested types are searched; deeper nesting is
            // not reached.
            var types = modules.SelectMany(m => m.Types).ToArray();
            var nested = types.SelectMany(t => t.NestedTypes);
			// No match gives null; more than one match throws.
			return types.Concat(nested).SingleOrDefault(t=> type.Matches(t.AsReferenceSpec()));

        }

        public UpdateConfigurationExemption WhiteList
        {
            get{return whitelist;}
            private set{ whitelist = value;}
        }


        void InitializeAssemblyList(IEnumerable<string> assembliesToCheck, IList<AssemblyDefinition> potentiallyReferencedAssemblies)
        {
            var resolver = new DefaultAssemblyResolver();
            var parameters = new ReaderParameters {AssemblyResolver = resolver};
            // Each checked assembly's directory becomes a search directory, so dependencies lying
            // next to it can be resolved.
            var directories = assembliesToCheck.Select(Path.GetDirectoryName);
            foreach (var directory in directories)
            {
                resolver.AddSearchDirectory(directory);
            }
            // Indexed by full name; for duplicate names the first definition in the list is kept.
            var dic = new Dictionary<string, AssemblyDefinition>();
            foreach (var assembly in potentiallyReferencedAssemblies)
            {
                if (!dic.ContainsKey(assembly.FullName)) dic[assembly.FullName] = assembly;
            }
            // Consulted only when the default resolver fails; a name missing from the dictionary
            // still resolves to null.
            resolver.ResolveFailure +=(o, an) => dic.TryGetValue(an.FullName, out var result) ? result : null;
            foreach (var path in assembliesToCheck)
            {
                assemblies.Add(AssemblyDefinition.ReadAssembly(path, parameters));
            }
        }

    }
}
