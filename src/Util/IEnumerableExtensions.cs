/*
 * Combines replacement configurations and picks the one matching a member reference.
 * ComputeConfigurationProvider merges an optional base provider with configurations built from the
 * obsolete attributes of each given assembly. FindMatch keeps the candidates whose Source matches
 * a spec, checks ambiguity in DEBUG builds only, and returns the first.
 */
using System.Collections.Generic;
using System.Linq;
using APIUpdater.Framework.Configuration;
using System.Diagnostics;

namespace APIUpdater.Framework.Util
{
	public static class IEnumerableExtensions
	{
		/// <summary>
		/// The base provider is added first, ahead of any assembly-derived configuration.
		/// </summary>
		public static ConfigurationProvider ComputeConfigurationProvider(this IEnumerable<string> assemblyPaths, ConfigurationProvider provider = null, string[] references = null)
		{
			var result = new ConfigurationProvider();
			if (provider != null)
			{
				result.Add(provider);
			}

			var paths = assemblyPaths.ToArray();

			foreach (var p in paths)
			{
				// Without explicit references, the whole input list serves as references for each
				// assembly; assemblies producing no entries are skipped.
				var newConfig = new ObsoleteAttributeBasedConfigurationFactory(p, true, references ?? paths);

				if (!newConfig.Configuration.All.Any())
					continue;

				result.Add(newConfig.Configuration);
			}

			return result;
		}

		public static MemberReferenceReplacementConfig FindMatch(this IEnumerable<MemberReferenceReplacementConfig> candidates, MemberReferenceSpec toBeFound)
		{
			var matchingCandidates = candidates.Where(candidate => candidate.Source.Matches(toBeFound)).ToArray();

			Validate(matchingCandidates, toBeFound);

			// Returns null when nothing matches; with two candidates, the first in input order
			// wins.
			return matchingCandidates.FirstOrDefault();
		}
		/// <summary>
		/// Calls to this method are removed from builds without the DEBUG symbol.
		/// </summary>
		[Conditional("DEBUG")]
		static void Validate(IEnumerable<MemberReferenceReplacementConfig> candidates, MemberReferenceSpec toBeFound)
		{
			var candidatesCount = candidates.Count();
			if (candidatesCount <= 1)
				return;

			var nonWildcardsCount = candidates.Count(c => !c.Target.IsWildcard(MemberReferenceSpec.ReferenceSubcomponent.MemberName));
			// Allows at most two matches with at most one non-wildcard target member name, and the
			// first must not be the wildcard; e.g. one exact and one wildcard pass only when the
			// exact comes first.
			if (candidatesCount > 2 || nonWildcardsCount > 1)
				throw new System.Exception($"Multiple configurations ({candidatesCount}) matched {toBeFound}:\n{candidates.Aggregate("", (acc, curr) => acc + "\n" + curr)}");

			if (candidates.First().Target.IsWildcard(MemberReferenceSpec.ReferenceSubcomponent.MemberName))
				throw new System.Exception($"Wildcard match found instead a more specific one while looking for {toBeFound}:\n{candidates.Aggregate("", (acc, curr) => acc + "\n" + curr)}");
		}
	}
}
