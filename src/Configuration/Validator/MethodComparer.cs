/*
 * Method-level checks for validating type replacements. MethodComparer treats a source and a
 * target method as equal only if all of these hold: both are generic or both are not, they have
 * the same parameter count, and each source parameter type, passed through ResolveMappedTypeName,
 * matches the target parameter's spec. In addition, no parameter may lose its default, and the
 * method attributes must be identical. MethodVerifier plugs this comparer into MemberVerifierBase
 * and limits the compared members to methods that are not property accessors. It finds candidates
 * by full reference spec instead of by name, and reports a missing method as a signature placed on
 * the target type.
 */
using System;
using System.Linq;
using APIUpdater.Framework.Util;
using Mono.Cecil;

namespace APIUpdater.Framework.Configuration.Validator
{
	internal class MethodComparer : MemberDefinitionComparerBase<MethodDefinition>
	{
		public MethodComparer(System.Func<TypeReference, TypeReferenceSpec> replacementResolver) : base(replacementResolver)
		{
		}

		public override TypeReference ElementTypeOf(MethodDefinition member)
		{
			return member.ReturnType;
		}

		protected override bool SpecificValidation(MethodDefinition target, MethodDefinition source)
		{
			// A generic method and a non-generic one never count as equal, whatever their
			// parameters.
			if (source.HasGenericParameters != target.HasGenericParameters)
				return false;

			if (target.Parameters.Count != source.Parameters.Count)
				return false;

			for (var i = 0; i < source.Parameters.Count; i++)
			{
				// Only the source side goes through ResolveMappedTypeName; the target parameter
				// type is compared as it is, through its own reference spec.
				var sourceSpec = ResolveMappedTypeName(source.Parameters[i].ParameterType);
				
				if (!sourceSpec.Matches(target.Parameters[i].ParameterType.AsReferenceSpec()))
					return false;

				// A parameter that had a default in the source must keep one in the target;
				// gaining a default in the target is accepted.
				if (source.Parameters[i].HasDefault && !target.Parameters[i].HasDefault)
					return false;
			}

			// Attributes are compared as a whole, so any difference in visibility, static or
			// virtual flags makes the methods unequal.
			return target.Attributes == source.Attributes;
		}
	}

	internal class MethodVerifier : MemberVerifierBase<MethodDefinition>
	{
		public MethodVerifier(IConfigurationValidatorContext context) : base(context)
		{
		}

		public override TypeReference ElementTypeOf(MethodDefinition obj)
		{
			return obj.ReturnType;
		}

		public override System.Collections.Generic.IEnumerable<MethodDefinition> RelevantMembersFor(TypeDefinition type)
		{
			// Property getters and setters are left out here; TypeUpdatesValidator checks
			// properties separately through PropertyVerifier.
			return type.Methods.Where(m => !m.IsGetter && !m.IsSetter);
		}

		protected override MemberReferenceSpec ReferenceSpecFor(MethodDefinition element)
		{
			return element.AsReferenceSpec(ReferenceParserOptions.None);
		}

		protected override MemberDefinitionComparerBase<MethodDefinition> ComparerFor(System.Func<TypeReference, TypeReferenceSpec> replacementResolver)
		{
			return new MethodComparer(replacementResolver);
		}

		public override string MissingDescriptionFor(TypeDefinition targetType, MethodDefinition sourceMember, TypeReference updatedElementType)
		{
			// Clone method in question, update declaring type to target type and write out
			// the method signature for easier location later on

			var syntheticMethod = sourceMember.Clone();
			// The re-parented clone supplies the parameter list that is printed below.
			syntheticMethod.DeclaringType = targetType;
			// For example, a generic method Foo<T> returning System.Void on N.Target gives
			// "System.Void N.Target::Foo<T>", and the parameter list is appended to that.
			var noParams = syntheticMethod.ReturnType.FullName + " " + targetType.FullName + "::" + syntheticMethod.Name + GenericParameterListFor(sourceMember);
			return String.Format("[MISSING MEMBER] {0}", noParams + ParameterListFor(sourceMember, syntheticMethod));
		}

		protected override MethodDefinition FindBestReplacementCandidate(TypeDefinition target, MemberReferenceSpec member)
		{
			// Unlike the base lookup by name only, overloads are told apart here by matching the
			// whole reference spec; SingleOrDefault throws if more than one method matches.
			return target.Methods.SingleOrDefault(m => m.AsReferenceSpec(ReferenceParserOptions.None).Matches(member));
		}

		private static string ParameterListFor(MethodDefinition sourceMember, MethodReference targetMethod)
		{
			var paramList = "(";
			foreach (var param in targetMethod.Parameters)
			{
				// A default value is written as " = " followed by the constant, for example
				// "System.Int32 = 5".
				paramList += param.ParameterType.FullName + (param.HasDefault ? " = " + param.Constant : "");
				// A comma follows every parameter except the one whose index is the source's last,
				// giving for example (System.Int32,System.String).
				if (param.Index != sourceMember.Parameters.Count - 1)
					paramList += ",";
			}
			paramList += ")";
			return paramList;
		}

		private string GenericParameterListFor(MethodDefinition method)
		{
			if (!method.HasGenericParameters)
				return string.Empty;

			// For example, generic parameters T and U give "<T,U>".
			return "<" + string.Join(",", method.GenericParameters.Select(gp => gp.Name)) + ">";
		}
	}
}
