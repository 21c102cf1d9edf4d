/*
 * Property-level member verifier. It compares only properties that have at least one public
 * accessor and are not special-name, using PropertyComparer. A mismatch report names the first
 * accessor problem it finds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using APIUpdater.Framework.Util;
using Mono.Cecil;

namespace APIUpdater.Framework.Configuration.Validator
{
	internal class PropertyVerifier : MemberVerifierBase<PropertyDefinition>
	{
		internal PropertyVerifier(IConfigurationValidatorContext context) : base(context)
		{
		}

		protected override MemberDefinitionComparerBase<PropertyDefinition> ComparerFor(System.Func<TypeReference, TypeReferenceSpec> replacementResolver)
		{
			return new PropertyComparer(replacementResolver);
		}

		public override string MismatchDescriptionFor(PropertyDefinition expected, PropertyDefinition actual)
		{
			// The getter is checked before the setter, and the first non-null message wins; only
			// when both accessors agree does the base class's type-mismatch text apply.
			return VerifyAccessor(expected, actual, p => p.GetMethod) ??
				   VerifyAccessor(expected, actual, p => p.SetMethod) ??
				   base.MismatchDescriptionFor(expected, actual);
		}

		public override TypeReference ElementTypeOf(PropertyDefinition obj)
		{
			return obj.PropertyType;
		}

		public override IEnumerable<PropertyDefinition> RelevantMembersFor(TypeDefinition type)
		{
			// A property is kept when at least one of its accessors is public.
			return type.Properties
				.Where(p => (IsPublic(p.GetMethod) || IsPublic(p.SetMethod)) && !p.IsSpecialName && !p.IsRuntimeSpecialName);
		}

		protected override MemberReferenceSpec ReferenceSpecFor(PropertyDefinition element)
		{
			return element.AsReferenceSpec();
		}

		private bool IsPublic(MethodDefinition method)
		{
			// Accepts null, so a property with only one accessor is handled.
			return method != null && method.IsPublic;
		}

		private string VerifyAccessor(PropertyDefinition expected, PropertyDefinition actual, Func<PropertyDefinition, MethodDefinition> accessorResolver)
		{
			var sourceAccessor = accessorResolver(expected);
			var targetAccessor = accessorResolver(actual);

			// An accessor that the source lacks places no requirement on the target.
			if (sourceAccessor == null)
				return null;

			// For example, a source getter with no matching target getter is reported as "(missing
			// GETTER)".
			if (targetAccessor == null)
				return String.Format("[PROPERTY ACCESSOR MISMATCH] {0}.{1} (missing {2})", actual.DeclaringType.FullName, actual.Name, sourceAccessor.IsGetter ? "GETTER" : "SETTER");

			// A difference such as a public versus a private accessor shows up here, with both
			// attribute sets printed.
			if (sourceAccessor.Attributes != targetAccessor.Attributes)
			{
				return String.Format("[PROPERTY ATTRIBUTES MISMATCH] {0} (expected '{1}', got '{2}')", actual, sourceAccessor.Attributes, targetAccessor.Attributes);
			}

			return null;
		}
	}
}
