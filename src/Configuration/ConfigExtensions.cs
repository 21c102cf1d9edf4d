/*
 * Helpers that relate the updater's type and member specs to Mono.Cecil references. They test a
 * spec's shape and look up a declaring type's replacement in the configuration. They also build
 * Cecil TypeReference objects from a spec, recursing through declaring types, and copy pointer,
 * array and by-ref flags from a Cecil type onto a spec. Finally, they produce IL-style names
 * carrying a backtick generic arity.
 */
using System;
using System.Linq;
using Mono.Cecil;
using Mono.Cecil.Rocks;

namespace APIUpdater.Framework.Configuration
{
    public static class ConfigExtensions
    {
        /// <summary>
        /// True only for a method spec whose parameter list is exactly one wildcard entry. Any
        /// non-method spec gives false.
        /// </summary>
        public static bool HasSameParameterListAsOriginal(this MemberReferenceSpec member)
        {
            if (!member.IsMethod)
                return false;

            return member.ParameterTypes.Count() == 1 && member.ParameterTypes.ElementAt(0).IsWildcard();
        }

        /// <summary>
        /// A replacement counts as simple when its target's declaring type name is null, empty or
        /// whitespace.
        /// </summary>
        public static bool IsSimpleNameReplacement(this MemberReferenceReplacementConfig replacement)
        {
            return string.IsNullOrWhiteSpace(replacement.Target.DeclaringType.EntityName);
        }

        public static TypeReferenceSpec UpdatedSourceTypeReference(this MemberReferenceReplacementConfig self,
            ConfigurationProvider config)
        {
            // SingleOrDefault throws if more than one type replacement matches. With no match, the
            // source's own declaring type is returned.
            var matching =
                config.TypesToReplace.SingleOrDefault(tr => tr.Source.Matches(self.Source.DeclaringType));
            return matching == null ? self.Source.DeclaringType : matching.Target;
        }

        public static TypeReference AsTypeReference(this TypeReferenceSpec typeSpec, ModuleDefinition module, IMetadataScope scope)
        {
            var @namespace = typeSpec.Namespace;
            TypeReference declaringType = null;
            // A nested type carries its location in DeclaringType, which is built recursively, so
            // its namespace is left null.
            if (typeSpec.HasDeclaringType)
            {
                @namespace = null;
                declaringType = typeSpec.DeclaringType.AsTypeReference(module, scope);
            }

            if (!typeSpec.HasGenericArguments)
            {
                TypeReference toReturn = new TypeReference(@namespace, typeSpec.EntityName, module, scope)
                {
                    DeclaringType = declaringType
                };

                // At most one modifier is applied, checked in the order array, pointer, by-ref.
                // The generic branch below applies none of them.
                if (typeSpec.IsArray)
                    toReturn = toReturn.MakeArrayType();
                else if (typeSpec.IsPointer)
                    toReturn = toReturn.MakePointerType();
                else if (typeSpec.IsRef)
                    toReturn = toReturn.MakeByReferenceType();

                return toReturn;
            }

            // The generic definition is named with its arity (List with one argument becomes
            // List`1). Each argument string becomes a generic parameter of that name, added to
            // both the definition and the instance.
            var genericType = new TypeReference(@namespace, typeSpec.ToILSimpleName(), module, scope)
            {
                DeclaringType = declaringType
            };

            var genericInstanceType = new GenericInstanceType(genericType);
            foreach (var arg in typeSpec.GenericArguments)
            {
                var genericParam = new GenericParameter(arg, genericType);
                genericType.GenericParameters.Add(genericParam);
                genericInstanceType.GenericArguments.Add(genericParam);
            }
            return genericInstanceType;
        }

        public static TypeReferenceSpec MatchingCecil(this TypeReferenceSpec self, TypeReference toMatch)
        {
            // Each flag produces a fresh copy, so self is left unchanged, and pointer, array and
            // by-ref can all be combined here.
            var toReturn = self;
            if (toMatch.IsPointer)
                toReturn = toReturn.MakePointer();
            if (toMatch.IsArray)
                toReturn = toReturn.MakeArray();
            if (toMatch.IsByReference)
                toReturn = toReturn.MakeByReference();
            return toReturn;
        }

        public static TypeReferenceSpec MakeByReference(this TypeReferenceSpec self)
        {
            return new TypeReferenceSpec(self) {IsRef = true};
        }

        public static TypeReferenceSpec MakePointer(this TypeReferenceSpec self)
        {
            return new TypeReferenceSpec(self) { IsPointer = true };
        }

        public static TypeReferenceSpec MakeArray(this TypeReferenceSpec self)
        {
            return new TypeReferenceSpec(self) {IsArray = true};
        }

        public static MemberReferenceSpec IgnoringQualification(this MemberReferenceSpec self)
        {
            return new MemberReferenceSpec(self) {DeclaringType = TypeReferenceSpec.Wildcard};
        }

        public static string ToILSimpleName(this TypeReferenceSpec type)
        {
            return AppendILRankInformation(type.EntityName, type);
        }

        public static string ToILQualifiedName(this TypeReferenceSpec type)
        {
            return AppendILRankInformation(type.QualifiedName, type);
        }

        /// <summary>
        /// Non-generic names pass through unchanged. A generic one gets a backtick and its argument
        /// count appended.
        /// </summary>
        private static string AppendILRankInformation(string name, TypeReferenceSpec type)
        {
            if (!type.HasGenericArguments)
                return name;

            return $"{name}`{type.GenericArguments.Count}";
        }
    }
}
