/*
 * Checks each configured member replacement against the assemblies the context has loaded and
 * records a message for every rule it breaks. Each entry goes through four checks: virtual or
 * abstract sources, events changed into other members, whether the target exists and is at least
 * as accessible, and methods with parameters turned into properties. The existence check also
 * compares method signatures. Members are found by resolving a declaring type through the context
 * and searching its AllMembers. A configured type replacement first redirects the searched type.
 * All messages go into one list, which Validate returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mono.Cecil;
using APIUpdater.Framework.Util;

namespace APIUpdater.Framework.Configuration.Validator
{
    internal class MemberUpdatesValidator : IUpdateValidator
    {

        private IConfigurationValidatorContext _context;
        /// <summary>
        /// Shared by every check and never cleared, so Validate returns everything this instance
        /// has reported so far.
        /// </summary>
        IList<string> invalidEntries = new List<string>();

        public MemberUpdatesValidator(IConfigurationValidatorContext context)
        {
            _context = context;
            
        }

        TypeDefinition ResolveType(TypeReferenceSpec type)
        {
            return _context.ResolveTypeSpec(type);
        }

        public IEnumerable<string> Validate(ConfigurationProvider config)
        {
            CheckMemberUpdates(config);

            return invalidEntries;
        }

        void CheckMemberUpdates(ConfigurationProvider config)
        {
        	// Every check runs for every entry, so one entry can produce several messages.
        	foreach (var r in config.MemberReferencesToReplace)
            {
                CheckIfMemberIsVirtualOrAbstract(r);
                CheckEventReplacements(r);
                CheckIfTargetOfMemberUpdateIsDefinedAndAccessible(r);
                CheckMethodReplacementsWithProperties(r);
            }
        }

        void CheckEventReplacements(MemberReferenceReplacementConfig config)
        {
            EventDefinition m = ResolveSourceMember<EventDefinition>(config);
            // Only entries whose source resolves to an event are checked here.
            if(m == null) return;
            var other = ResolveTargetMember<EventDefinition>(config);
            if (other == null)
                invalidEntries.Add($"Events may only be updated to other events ({config.ToString()})");
        }

        void CheckIfMemberIsVirtualOrAbstract(MemberReferenceReplacementConfig config)
        {
            // The source is tried as a method first; only when no method matches is it looked up
            // as a property.
            var m = ResolveSourceMember<MethodDefinition>(config);
            if (m != null)
            {
                if(m.IsVirtual || m.IsAbstract) 
                    invalidEntries.Add($"Virtual/Abstract methods are not supported by the APIUpdater ({config.ToString()})");
            }
            else
            {
                var p = ResolveSourceMember<PropertyDefinition>(config);
                if (p == null) return;
                // A property is judged by its getter, or by its setter when it has no getter.
                if ((p.GetMethod ?? p.SetMethod).IsVirtual || (p.GetMethod ?? p.SetMethod).IsAbstract) 
                    invalidEntries.Add($"Virtual/Abstract properties are not supported by the APIUpdater ({config.ToString()})");
            }
        }

        void CheckMethodReplacementsWithProperties(MemberReferenceReplacementConfig config)
        {
            var m = ResolveSourceMember<MethodDefinition>(config);
            if (m == null) return;
            var p = ResolveTargetMember<PropertyDefinition>(config);
            // A parameterless method may become a property: GetCount() to Count passes, while
            // GetItem(int) to Item is reported.
            if (p != null && m.Parameters.Count > 0)
            {
                invalidEntries.Add($"Method with parameters cannot be replaced with properties ({config.ToString()}");
            }
        }
        
        void CheckIfTargetOfMemberUpdateIsDefinedAndAccessible(MemberReferenceReplacementConfig config)
        {
            // The exemption skips only this check; the other three still run for the entry.
            if (_context.WhiteList.ShouldIgnore(config.Source))
            {
                _context.Ignored++;
                return;
            }
            var field = ResolveTargetMember<FieldDefinition>(config);
            if (field != null)
            {
                // If short syntax found an inherited field, that message is already recorded and
                // nothing more is checked.
                if(ContainsAssemblyUpdaterMishandledShortcutSyntaxToBaseMember(config, field)) return;
                var source = ResolveMember<FieldDefinition>(config.Source);
                if (source == null)
                {
                	invalidEntries.Add(ErrorMessageForInvalidOrNotFoundSource(config));
                	return;
                }
                // A non-public source may move to any target; a public source needs a public
                // target.
                var isValidAssignment = !source.IsPublic || field.IsPublic;
                if (!isValidAssignment)
                    invalidEntries.Add("Target of update (field " +FullTargetMemberNameFor(config)+
                        ") is less accessible than original ("+source.FullName.Replace("::", ".")+").");
            }
            else
            {
                var property = ResolveTargetMember<PropertyDefinition>(config);
                if (property != null)
                {
                    if(ContainsAssemblyUpdaterMishandledShortcutSyntaxToBaseMember(config, property)) return;
                    var source = ResolveMember<PropertyDefinition>(config.Source);
                    // A property source is compared through its getter; otherwise the source is
                    // looked up by name as a method.
                    var method = source != null ? source.GetMethod : ResolveMember<MethodDefinition>(config.Source);
                    // Nothing to compare when neither resolves or when the source property has no
                    // getter.
                    if (method == null) return;
                    // A target property with only a setter is compared through its setter.
                    var isValidAssignment = !method.IsPublic || (property.GetMethod ?? property.SetMethod).IsPublic;
                    if (!isValidAssignment)
                        invalidEntries.Add($"Target of update (property {FullTargetMemberNameFor(config)}) " +
                                   $"is less accessible than original ({source ?? (object)method}).");
                }
                else
                {
                	// Null means no target method was found; true or false means one was found and
                	// any problem has already been recorded.
                	var resolvedSuccessfully = TryVerifyMethod(config);
                    if (resolvedSuccessfully.HasValue)
                        return;
                    // Event sources are handled by CheckEventReplacements, so no not-found message
                    // is added for them.
                    if (this.ResolveSourceMember<EventDefinition>(config) != null)
                        return;
                    if (VerifyPossibleMemberMismatch(config))
                        return;
                    invalidEntries.Add($"Target of update not found: {FullTargetMemberNameFor(config)} (config: {config})");
                }
            }

        }
        string ErrorMessageForInvalidOrNotFoundSource(MemberReferenceReplacementConfig config)
        {
        	var entity = ResolveMember<IMemberDefinition> (config.Source);
        	if(entity == null)
        		return $"Invalid API updater configuration:\n{config}\nCannot update from `{config.Source.MemberName}` to `{config.Target.MemberName}`. Source member ({config.Source.MemberName}) not found.";
        	else
        		return $"Invalid API updater configuration:\n{config}\nCannot update from `{config.Source.MemberName}` to `{config.Target.MemberName}` as the upgrade would change it from a {entity.MemberKindDescription().ToLower()} to a field.";
        		
        }

        // the config might target a method as if it is a property, or vice versa. This is a fairly common mistake,
        // and we want to distinguish the related error message that is presented.
        bool VerifyPossibleMemberMismatch(MemberReferenceReplacementConfig config)
        {
            // Only a method source paired with a non-method target can be the
            // method-written-as-property mistake.
            if (!config.Source.IsMethod) return false;
            if (config.Target.IsMethod) return false;
            // clone the config, flipping target config from property to method.
            var methodified = new MemberReferenceReplacementConfig(config.Source,
                new MemberReferenceSpec(config.Target.DeclaringType, config.Target.MemberName, config.Target.ElementType, true, config.Source.ParameterTypes.ToArray())
                    { GenericArguments = config.Target.GenericArguments },
                config.UpdaterType);
            // If the flipped copy resolves, the target really is a method, and the hint replaces
            // the plain not-found message. Any message TryVerifyMethod recorded for the copy is
            // kept as well.
            var resolvedSuccessfully = TryVerifyMethod(methodified);
            if (!resolvedSuccessfully.HasValue) return false;
            // For target Foo with generic arguments T and U, the hint shows Foo<T,U>(*).
            var genericArgumentList = methodified.Target.HasGenericArguments
                ? "<" + string.Join(",", methodified.Target.GenericArguments) + ">"
                : string.Empty;
            invalidEntries.Add($"Target of update implies a property/field but no property/field named `{config.Target.MemberName}{genericArgumentList}` was found. Do you mean {config.Target.MemberName}{genericArgumentList}(*) ? (Configuration: {config})");
            return true;
        }


        bool ContainsAssemblyUpdaterMishandledShortcutSyntaxToBaseMember(MemberReferenceReplacementConfig config, IMemberDefinition targetMember)
        {
            // With short syntax the source's declaring type (or its replacement) is searched. If
            // the member found is declared in another type, the entry is reported and true tells
            // callers to stop.
            var targetUpdate = TargetUpdateFor(config);
            var result =
                config.IsSimpleNameReplacement() &&
                !targetUpdate.Matches(targetMember.DeclaringType.AsReferenceSpec());
            if (result) 
                invalidEntries.Add($"Update configuration ({config}) uses short syntax but member '{targetMember.Name}' is defined in base type. Use full syntax ({targetMember.DeclaringType.FullName}::{targetMember.Name}) instead.");
            return result;
        }

        bool? TryVerifyMethod(MemberReferenceReplacementConfig config)
        {
            var tbc = ResolveTargetMethod(config);
            // Null lets the caller keep looking for other member kinds.
            if(tbc == null) return null;
            if (ContainsAssemblyUpdaterMishandledShortcutSyntaxToBaseMember(config, tbc)) return true;
            bool propertyDowngradeToField = false;
            var source = ResolveSourceMethod(config.Source);
            if (source == null)
            {
                // A property source is verified through its getter, and for it only accessibility
                // is checked, not parameters.
                var p = ResolveMember<PropertyDefinition>(config.Source);
                if (p == null)
                {
                    return null;
                }
                
                source = p.GetMethod;
                propertyDowngradeToField = true;
            }
            // Same accessibility rule as for fields: only a public source demands a public target.
            var accessible = !source.IsPublic || tbc.IsPublic;
            if (!accessible)
            {
                invalidEntries.Add($"Target of update (method {FullTargetMemberNameFor(config)}) is less accessible than original ({source}).");
                return false;
            }
            if (propertyDowngradeToField) return true;
            var sourceParameters = source.Parameters.ToList();
            // A static source whose extra first parameter is the target's declaring type is
            // compared without that parameter. For example, static Util.Scale(Vec v, float f) to
            // instance Vec.Scale(float f) compares only float.
            if (source.IsStatic && sourceParameters.Count == tbc.Parameters.Count + 1 && sourceParameters[0].ParameterType.FullName == tbc.DeclaringType.FullName)
            {
                sourceParameters.RemoveAt(0);
            }
            var tbcParameters = tbc.Parameters.ToList();
            // The reverse case: an instance source moved to a static target that takes the
            // source's declaring type as an extra first parameter.
            if (tbc.IsStatic && tbcParameters.Count == source.Parameters.Count + 1 && tbcParameters[0].ParameterType.FullName == source.DeclaringType.FullName)
            {
                tbcParameters.RemoveAt(0);
            }

            for (var i = 0; i < sourceParameters.Count; i++)
            {
                // Each source parameter type is first mapped through type replacements and then
                // compared by full name. Target parameters beyond the source's count are not
                // examined.
                var currentType = _context.TypeFor(sourceParameters[i].ParameterType);
                // A target with fewer parameters is reported as a mismatch.
                if (i >= tbcParameters.Count || currentType.FullName != tbcParameters[i].ParameterType.FullName)
                {
                    invalidEntries.Add($"Signature of target method differs from original\n\tTarget:   {tbc}\n\tOriginal: {source}."); 
                    return false;
                }
            }

            return true;
        }

        bool ParametersMatches(MethodDefinition tbc, MemberReferenceReplacementConfig member) 
        {
            if (!member.Target.IsMethod) return false;
            // Uses the source's parameter list when the target keeps the original one, otherwise
            // the target's own list; each type is mapped through type replacements before
            // matching.
            var memberParameterList = member.Target.HasSameParameterListAsOriginal()
                ? member.Source.ParameterTypes
                : member.Target.ParameterTypes;
            var memberParameters = memberParameterList.ToArray();
            if (memberParameters.Length != tbc.Parameters.Count) return false;
            for (var i = 0; i < tbc.Parameters.Count; i++)
                if (!tbc.Parameters[i].ParameterType.AsReferenceSpec().Matches(UpdatedType(memberParameters[i])))
                    return false;
            return true;
        }
        
        T ResolveTargetMember<T>(
            MemberReferenceReplacementConfig member, 
			Func<T,MemberReferenceSpec,bool> extraValidation=null)  where T : IMemberDefinition
        {
            var targetUpdate = TargetUpdateFor(member);
            // Looks the member up by name in the target type after type replacement; several
            // matches make SingleOrDefault throw.
            return ResolveMember(ResolveType(targetUpdate), member.Target, member.Target.MemberName, extraValidation);
        }

        MethodDefinition ResolveMethod(TypeReferenceSpec type, MemberReferenceReplacementConfig config, string memberName)
        {
            var resolved = ResolveType(type);
            var candidates = resolved.AllMembers().OfType<MethodDefinition>();
            // The generic-ness of the candidate must match the target's.
            return candidates.SingleOrDefault(m => m.Name == memberName && m.HasGenericParameters == config.Target.HasGenericArguments && ParametersMatches(m, config));
        }

		MethodDefinition ResolveSourceMethod(MemberReferenceSpec memberReference)
		{
			// A non-method spec never resolves here, which lets TryVerifyMethod fall back to
			// treating the source as a property.
			if (!memberReference.IsMethod) return null;
			var def = ResolveType(memberReference.DeclaringType);
			var candidates = def.AllMembers().OfType<MethodDefinition>();
			return
				candidates.SingleOrDefault(
					m =>
						m.Name == memberReference.MemberName
						&& m.HasGenericParameters == memberReference.HasGenericArguments
						&& MethodValidator(m, memberReference));
		}
        T ResolveSourceMember<T>(MemberReferenceReplacementConfig mrr) where T:class, IMemberDefinition
        {
            var def = ResolveType(mrr.Source.DeclaringType);
            // Matches on the whole member spec, unlike ResolveMember, which matches by name and an
            // optional extra check.
            return def.AllMembers().OfType<T>().SingleOrDefault(m => mrr.Source.Matches(m.AsMemberReferenceSpec()));
        }

        TypeReferenceSpec TargetUpdateFor(MemberReferenceReplacementConfig member)
        {
            // Simple name replacements keep the source's declaring type; all others use the
            // target's declaring type.
            var m = member.IsSimpleNameReplacement()
                ? member.Source.DeclaringType
                : member.Target.DeclaringType;
            // A type replacement for the type searched overrides it, so member rules follow type
            // moves.
            var type = _context.FindTypeReplacementFor(m);
            return type ?? m;
        }


        T ResolveMember<T>(MemberReferenceSpec member, string name, Func<T, MemberReferenceSpec, bool> extraValidation) where T : IMemberDefinition
        {
            // A null name falls back to the spec's own member name.
            return ResolveMember<T>(ResolveType(member.DeclaringType), member, name ?? member.MemberName, extraValidation);
        }

        static T ResolveMember<T>(
            TypeDefinition scope, 
            MemberReferenceSpec member, 
            string name, 
			Func<T,MemberReferenceSpec,bool> extraValidation) where T : IMemberDefinition => scope.AllMembers().OfType<T>().SingleOrDefault(m =>m.Name==name && (extraValidation??((a,c)=>true))(m,member));

        T ResolveMember<T>(MemberReferenceSpec member, string name = null) where T : IMemberDefinition
        {
            return ResolveMember<T>(member, name, (a, c) => true);
        }

        MethodDefinition ResolveTargetMethod(MemberReferenceReplacementConfig config)
        {
            var targetType = TargetUpdateFor(config);
            return ResolveMethod(targetType, config, config.Target.MemberName);
        }

        string FullTargetMemberNameFor(MemberReferenceReplacementConfig mrr)
        {
            var type = TargetUpdateFor(mrr);
            // For a type whose EntityName is Foo and target member Bar, this gives Foo.Bar.
            return type.EntityName + "." + mrr.Target.MemberName;
        }

        TypeReferenceSpec UpdatedType(TypeReferenceSpec type)
        {
            return _context.FindTypeReplacementFor(type) ?? type;
        }


        static bool MethodValidator(MethodDefinition tbc, MemberReferenceSpec lhs)
        {
            if (!lhs.IsMethod) return false;
            // Source parameters are compared exactly as written, without the type replacements
            // that ParametersMatches applies.
            return ValidateParameters(tbc, lhs.ParameterTypes.ToArray());
        }

        static bool ValidateParameters(MethodDefinition tbc, TypeReferenceSpec[] typeParameters)
        {
            // Requires the same count and a position-by-position match of every parameter type.
            if (typeParameters.Length != tbc.Parameters.Count) return false;
            for (var i = 0; i < tbc.Parameters.Count; i++)
                if (!tbc.Parameters[i].ParameterType.AsReferenceSpec()
                    .Matches(typeParameters[i]))
                    return false;
            return true;
        }
    }
}
