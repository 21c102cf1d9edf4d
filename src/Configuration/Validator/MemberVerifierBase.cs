using System;
using System.Collections.Generic;
using System.Linq;
using APIUpdater.Framework.Util;
using Mono.Cecil;

namespace APIUpdater.Framework.Configuration.Validator
{
	/// <summary>
	/// Base for checking one kind of member (methods, properties and so on) when a source type is
	/// configured to be replaced by a target type; results build up in Missing and Mismatching
	/// across calls.
	/// </summary>
	internal abstract class MemberVerifierBase<T> where T : class, IMemberDefinition
	{
		private IConfigurationValidatorContext _context;

		public abstract TypeReference ElementTypeOf(T obj);
		public abstract IEnumerable<T> RelevantMembersFor(TypeDefinition type);

		protected abstract MemberReferenceSpec ReferenceSpecFor(T element);
		protected abstract MemberDefinitionComparerBase<T> ComparerFor(Func<TypeReference, TypeReferenceSpec> replacementResolver);

		protected MemberVerifierBase(IConfigurationValidatorContext context)
		{
			Missing = new List<T>();
			Mismatching = new List<Tuple<T, T>>();

			_context = context;
		}

		public IList<T> Missing { get; private set; }
		public IList<Tuple<T, T>> Mismatching { get; private set; }

		public void Verify(TypeDefinition source, TypeDefinition target, ConfigurationProvider config)
		{
			var sourceMembers = RelevantMembersFor(source);
			var targetMembers = RelevantMembersFor(target);

			var comparer = ComparerFor(CheckForUpdatedTypeAndQualifyName);
			// Except keeps only source members with no equal in the target under the comparer,
			// which maps parameter and element types through configured type replacements before
			// matching.
			var diff = sourceMembers.Except(targetMembers, comparer);

			foreach (var member in diff)
			{
				// Members on the exemption list are skipped before any lookup, so they never reach
				// Missing or Mismatching.
				if (_context.WhiteList.ShouldIgnore(ReferenceSpecFor(member)))
				{
					Console.WriteLine("[whitelist] Skipping member verification:  {0}'", member);
					continue;
				}

				VerifyMember(target, config, targetMembers, member, comparer);
			}
		}

		/// <summary>
		/// Falls back to the type's own spec when neither it nor any declaring type has a
		/// configured replacement.
		/// </summary>
		private TypeReferenceSpec CheckForUpdatedTypeAndQualifyName(TypeReference t)
		{
			var hierarchyMatch = FixPossibleReplacementsInHierarchy(t);
			return hierarchyMatch ?? t.AsReferenceSpec();
		}

		/// <summary>
		/// Returns null when nothing in the chain was replaced. A nested type whose outer type was
		/// replaced keeps its own name but gets the replaced outer type as its declaring type.
		/// </summary>
		private TypeReferenceSpec FixPossibleReplacementsInHierarchy(TypeReference t)
		{
			// First replace the type itself if it was replaced
			var spec = t.GetElementType().AsReferenceSpec();
			var replacementSpec = _context.FindTypeReplacementFor(spec);
			if (replacementSpec != null)
				return replacementSpec.MatchingCecil(t);

			// Then replace the declaring type if it was replaced
			if (t.DeclaringType != null)
			{
				replacementSpec = FixPossibleReplacementsInHierarchy(t.DeclaringType);
				if (replacementSpec != null)
					return new TypeReferenceSpec(spec) {DeclaringType = replacementSpec};
			}

			return null;
		}

		private void VerifyMember(TypeDefinition target, ConfigurationProvider config, IEnumerable<T> targetMembers, T memberWithIssues, MemberDefinitionComparerBase<T> comparer)
		{
			// A member found under the same reference spec but still unequal under the comparer
			// counts as a mismatch, not as missing.
			var replacement = FindBestReplacementCandidate(target, ReferenceSpecFor(memberWithIssues));
			if (replacement == null)
			{
				ClassifyMemberNotFoundInTarget(target, config, memberWithIssues, comparer);
				return;
			}

			// We've got a match -> Member exists on other side
			Mismatching.Add(new Tuple<T, T>(memberWithIssues, replacement));
		}

		private void ClassifyMemberNotFoundInTarget(TypeDefinition target, ConfigurationProvider config, T memberWithIssues, MemberDefinitionComparerBase<T> comparer)
		{
			// The only valid way of not finding a replacement is because
			// the source element is marked as obsolete, or
			// there was a replacement configured with a member_changes operation

			var other = ReferenceSpecFor(memberWithIssues);
			// SingleOrDefault throws when the configuration holds more than one replacement whose
			// source matches this member.
			var replacement = config.MemberReferencesToReplace.SingleOrDefault(m => m.Source.Matches(other));
			if (replacement == null)
			{
				// Config didn't have that member replace configured, check
				// whether it's marked as obsolete, if so ignore it
				var ca = memberWithIssues.CustomAttribute<ObsoleteAttribute>();
				// A member marked obsolete may vanish without a configured replacement; any other
				// unmatched member is reported missing.
				if (ca == null)
					Missing.Add(memberWithIssues);

				return;
			}

			// Yep, there was a replace configured. Let's see if it is also range of the
			// element types

			CheckElementType(target, memberWithIssues, comparer, replacement);
		}

		/// <summary>
		/// Checks that the target of a configured replacement has the source element type, mapped
		/// through type replacements, and the same array shape.
		/// </summary>
		private void CheckElementType(TypeDefinition target, T memberWithIssues, MemberDefinitionComparerBase<T> comparer, MemberReferenceReplacementConfig configuredReplacement)
		{
			// We need to check whether the member on the new target has the new
			// type
			var targetMember = FindBestReplacementCandidate(target, configuredReplacement.Target);
			if (targetMember == null)
				return; // No member on other side, meaning there's probably a _configured_ removal here, no error

			var elementType = ElementTypeOf(memberWithIssues);
			var elementTypeSpec = elementType.GetElementType().AsReferenceSpec();

			// The source element type is compared after its own replacement, since the target is
			// expected to use the new type.
			elementTypeSpec = _context.FindTypeReplacementFor(elementTypeSpec) ?? elementTypeSpec;

			var newElementType = ElementTypeOf(targetMember);
			if (!elementTypeSpec.Matches(newElementType.GetElementType().AsReferenceSpec()))
			{
				// The configured target for the member has a different type than is currently
				// used by the target!
				Mismatching.Add(new Tuple<T, T>(memberWithIssues, targetMember));
			}
			// The element type may match while the array-ness differs, so this is checked too.
			else if (elementType.IsArray ^ newElementType.IsArray)
			{
				// Switched from array to non-array or vice versa
				Mismatching.Add(new Tuple<T, T>(memberWithIssues, targetMember));
			}
		}

		protected virtual T FindBestReplacementCandidate(TypeDefinition target, MemberReferenceSpec member)
		{
			// Matches on name only; SingleOrDefault throws if the target has more than one member
			// with that name, such as overloads.
			return RelevantMembersFor(target).SingleOrDefault(m => m.Name == member.MemberName);
		}

		public virtual string MismatchDescriptionFor(T expected, T actual)
		{
			var expectedType = ElementTypeOf(expected);
			var qualifiedType = CheckForUpdatedTypeAndQualifyName(expectedType)
				.MatchingCecil(expectedType)
				.AsTypeReference(expectedType.Module, expectedType.Scope);
			return String.Format("[TYPE MISMATCH] {0} (expected: {1})", actual, qualifiedType.FullName);
		}

		public virtual string MissingDescriptionFor(TypeDefinition targetType, T sourceMember, TypeReference updatedElementType)
		{
			return String.Format("[MISSING MEMBER] {0} {1}.{2}", updatedElementType.FullName, targetType.FullName, sourceMember.Name);
		}
	}
}
