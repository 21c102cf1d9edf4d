/*
 * Checks that accessors are compatible: every accessor the source property has must exist on the
 * target with identical method attributes. Extra accessors on the target are allowed.
 */
using System;
using Mono.Cecil;

namespace APIUpdater.Framework.Configuration.Validator
{
	public class PropertyComparer : MemberDefinitionComparerBase<PropertyDefinition>
	{
		public PropertyComparer(Func<TypeReference, TypeReferenceSpec> replacementResolver) : base(replacementResolver)
		{
		}

		public override TypeReference ElementTypeOf(PropertyDefinition member)
		{
			return member.PropertyType;
		}

		protected override bool SpecificValidation(PropertyDefinition target, PropertyDefinition source)
		{
			var ok = source.GetMethod == null || target.GetMethod != null;

			if (ok && source.SetMethod != null)
				ok = target.SetMethod != null;

			if (ok && source.GetMethod != null)
				ok = target.GetMethod.Attributes == source.GetMethod.Attributes;

			if (ok && source.SetMethod != null)
				ok = target.SetMethod.Attributes == source.SetMethod.Attributes;

			return ok;
		}
	}
}
