/*
 * Checks every configured type replacement against the resolved assemblies. For each
 * TypesToReplace entry that is not whitelisted, the target type and then the source type are
 * resolved, and any that cannot be found is reported. Otherwise the pair is compared in four ways:
 * accessibility, generic parameter count, members, and nested types. Members are fields,
 * properties, methods and events, each checked by its own verifier. Nested pairs are checked
 * recursively under the same configuration entry. Findings are collected as strings in one list,
 * which Validate returns after storing the configuration in _config, where the checks read it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mono.Cecil;
using Mono.Collections.Generic;
using APIUpdater.Framework.Util;

namespace APIUpdater.Framework.Configuration.Validator
{
	internal class TypeUpdatesValidator : IUpdateValidator
	{
		private ConfigurationProvider _config;
		private IConfigurationValidatorContext _context;
		private IList<string> _invalidEntries = new List<string>();

		/// <summary>
		/// Used when GenericParameters is null, so that the count check sees zero.
		/// </summary>
		private static readonly Collection<GenericParameter> EmptyCollection = new Collection<GenericParameter>();

		public TypeUpdatesValidator(IConfigurationValidatorContext context)
		{
			_context = context;
		}

		public IEnumerable<string> Validate(ConfigurationProvider config)
		{
			_config = config;
			CheckTypeUpdates();
			return _invalidEntries;
		}

		private void CheckTypeUpdates()
		{
			foreach (var trr in _config.TypesToReplace)
			{
				if (_context.WhiteList.ShouldIgnore(trr.Source))
				{
					// Whitelisted sources are counted on the shared context instead of being
					// validated.
					_context.Ignored++;
					continue;
				}

				// The target is resolved first; if it cannot be resolved, the source lookup is
				// skipped entirely.
				var targetType = _context.ResolveTypeSpec(trr.Target);
				if (targetType == null)
				{
					_invalidEntries.Add(String.Format("Type {0} not found (Configuration = {1} -> {0}) ({2}).",
						trr.Target, trr.Source, ((IUpdateStepConfigDebug)trr).DebugInformation ?? "no source information available"));
					continue;
				}

				var sourceType = _context.ResolveTypeSpec(trr.Source);
				VerifyType(sourceType, targetType, trr);
			}
		}

		private void VerifyType(TypeDefinition sourceType, TypeDefinition targetType, TypeReferenceUpdateConfig trr)
		{
			if (sourceType == null)
			{
				_invalidEntries.Add(String.Format("Source type {0} not found (Configuration = {1} -> {2}).", trr.Source, trr.Source, trr.Target));
				return;
			}

			VerifyTypeAccessibility(sourceType, targetType, trr);
			VerifyTypeGenericness(sourceType, targetType, trr);
			VerifyTypeMembers(sourceType, targetType, trr);
			VerifyInnerTypes(sourceType, targetType, trr);
		}

		private void VerifyTypeAccessibility(TypeDefinition source, TypeDefinition target, TypeReferenceUpdateConfig trr)
		{
			// Only narrowing from public to non-public is reported: a public source with an
			// internal target fails, while an internal source passes with any target.
			if ((source.IsPublic || source.IsNestedPublic) &&
				(!target.IsPublic && !target.IsNestedPublic))
			{
				_invalidEntries.Add(String.Format("[TYPE MISMATCH] Target type ({0}) is less accessibly than source ({1}) | Configuration = {2}", target.HumanReadable(), source.HumanReadable(), trr));
			}
		}

		private void VerifyTypeGenericness(TypeDefinition source, TypeDefinition target, TypeReferenceUpdateConfig trr)
		{
			var sourceParameters = source.GenericParameters ?? EmptyCollection;
			var targetParameters = target.GenericParameters ?? EmptyCollection;

			// Only the number of generic parameters is compared, not their names or constraints;
			// one parameter against two is reported.
			if (sourceParameters.Count != targetParameters.Count)
			{
				_invalidEntries.Add(String.Format("[TYPE MISMATCH] Source ({0}) and target ({1}) types have different generic parameters | Configuration = {2}", source.HumanReadable(), target.HumanReadable(), trr));
			}
		}

		private void VerifyInnerTypes(TypeDefinition sourceType, TypeDefinition targetType, TypeReferenceUpdateConfig trr)
		{
			// A nested type is matched by name first; failing that, a configured replacement whose
			// source matches the nested type is used, resolved through the context.
			foreach (var inner in sourceType.NestedTypes)
			{
				// We need to find the inner type of the target replacement type
				var type = targetType.NestedTypes.SingleOrDefault(i => i.Name == inner.Name) // Check if inner type name is the same
							?? _config.TypesToReplace
								.Where(t => t.Source.Matches(inner.AsReferenceSpec()))
								.Select(t => _context.ResolveTypeSpec(t.Target))
								.SingleOrDefault(); // Check if the type got replaced
				
				// Matched nested types are verified recursively with the outer configuration
				// entry, so their errors cite the outer replacement.
				if (type != null)
				{
					VerifyType(inner, type, trr);
				}
				else
					_invalidEntries.Add(String.Format("[MISSING TYPE] Inner type {0}.{1} does not exist | Configuration = {2}", targetType.FullName, inner.Name, trr));
			}
		}

		private void VerifyTypeMembers(TypeDefinition source, TypeDefinition target, TypeReferenceUpdateConfig trr)
		{
			// A new verifier is made for each type pair, so its Missing and Mismatching lists
			// start empty.
			VerifyMembers(source, target, trr, new FieldVerifier(_context));
			VerifyMembers(source, target, trr, new PropertyVerifier(_context));
			VerifyMembers(source, target, trr, new MethodVerifier(_context));
			VerifyMembers(source, target, trr, new EventVerifier(_context));
		}

		private void VerifyMembers<T>(TypeDefinition source, TypeDefinition target, TypeReferenceUpdateConfig trr, MemberVerifierBase<T> v) where T : class, IMemberDefinition
		{
			// Verify fills v.Missing and v.Mismatching, which are read right after this call.
			v.Verify(source, target, _config);

			if(v.Missing.Any())
			{
				// All missing members of one kind become a single newline-joined entry; each
				// member's element type is passed through TypeFor before printing.
				var opError = String.Join("\n", v.Missing.Select(curr => String.Format("{0} | Configuration = {1}", v.MissingDescriptionFor(target, curr, _context.TypeFor(v.ElementTypeOf(curr))), trr)));
				_invalidEntries.Add(opError + "\n");
			}

			if(v.Mismatching.Any())
			{
				// Each pair holds the source member first and the target member second, matching
				// MismatchDescriptionFor's expected and actual arguments.
				var opError = String.Join("\n", v.Mismatching.Select(curr => String.Format("{0} | Configuration = {1}", v.MismatchDescriptionFor(curr.Item1, curr.Item2), trr)));
				_invalidEntries.Add(opError + "\n");
			}
		}
	}
}
