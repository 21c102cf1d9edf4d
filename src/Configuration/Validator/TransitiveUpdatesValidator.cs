/*
 * Finds configuration chains in which one step's updated entity is another step's source, reported
 * as "source -> updated -> next updated". Each unordered pair of steps is visited once. Two steps
 * of the same family, meaning both type-based or both not, are checked in both directions. In a
 * mixed pair, the type update's result is compared with the declaring type of the other step's
 * member source. A step with ForceUpdateRound set is never reported as the first link. Validate
 * runs the scan and returns the shared list of messages.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace APIUpdater.Framework.Configuration.Validator
{
	internal class TransitiveUpdatesValidator : IUpdateValidator
	{
		public IEnumerable<string> Validate(ConfigurationProvider config)
		{
			EnsureNoTransitiveUpdatesFound(config);
			return _invalidEntries;
		}

		private void EnsureNoTransitiveUpdatesFound(ConfigurationProvider config)
		{
			var all = config.All.ToArray();
			for (var index = 0; index < all.Length; index++)
			{
				for (var next = index + 1; next < all.Length; next++)
				{
					var firstUpdate = all[index] as AbstractTypeBasedUpdateConfig;
					var nextUpdate = all[next] as AbstractTypeBasedUpdateConfig;

					// True when both steps are type-based or when neither is.
					if ((firstUpdate != null) == (nextUpdate != null))
					{
						// Verify that configuration items of the same type
						// do not update the same type twice
						if(!all[index].ForceUpdateRound && all[index].Updated.Matches(all[next].UntypedSource))
							ReportTransitiveUpdateDetected(all[index], all[next]);
						if(!all[next].ForceUpdateRound && all[next].Updated.Matches(all[index].UntypedSource))
							ReportTransitiveUpdateDetected(all[next], all[index]);
					}
					else
					{
						// Check references of the typed items against the type replacement updaters

						if (firstUpdate != null)
							CheckDeclaringTypeOfMemberReferenceReplacement(firstUpdate, all[next]);
						else
							CheckDeclaringTypeOfMemberReferenceReplacement(nextUpdate, all[index]);
					}
				}
			}
		}

		private void CheckDeclaringTypeOfMemberReferenceReplacement(AbstractTypeBasedUpdateConfig first, IUpdateStepConfig second)
		{
			// In a mixed pair, the step that is not type-based must have a MemberReferenceSpec as
			// its source, or this cast throws.
			var memberRef = (MemberReferenceSpec) second.UntypedSource;
			var declaring = memberRef.DeclaringType;
			// For example, if type A is replaced by B and another step changes the member B.Foo,
			// that pair is reported.
			if (first.ForceUpdateRound || !((IEntityReference)declaring).Matches(first.Updated))
				return;

			ReportTransitiveUpdateDetected(first, second);
		}

		private void ReportTransitiveUpdateDetected(IUpdateStepConfig first, IUpdateStepConfig second)
		{
			var fDebug = (IUpdateStepConfigDebug) first;
			var sDebug = (IUpdateStepConfigDebug) second;

			_invalidEntries.Add(String.Format("Transitive configuration found:\n" +
											  "{0} -> {1} -> {2} ({3}, {4})\n" +
											  "\tConfig 1: {5}{6}\n" +
											  "\tConfig 2: {7}{8}",
				first.UntypedSource, first.Updated, second.Updated, first.GetType().Name, second.GetType().Name,
				first, fDebug.DebugInformation,
				second, sDebug.DebugInformation));
		}

		/// <summary>
		/// Collects messages for the lifetime of the instance; nothing clears it.
		/// </summary>
		private IList<string> _invalidEntries = new List<string>();
	}
}
