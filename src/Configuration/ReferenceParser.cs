/*
 * Turns configuration strings into type and member reference specs using a set of compiled regular
 * expressions. ParseType walks successive matches of one type pattern, links each segment after
 * the first to the one before through DeclaringType, and splits generic argument lists apart.
 * ParseMember first cuts a member string into a parameter list, the text before '::' and the
 * member name. It then decides from how many space-separated parts precede '::', and whether the
 * first is a bracketed assembly, which part is the element type and which carries the declaring
 * type's assembly, and parses each piece. Parse<T> picks one of the two entry points from the
 * requested spec type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using APIUpdater.Framework.Util;

namespace APIUpdater.Framework.Configuration
{
    public class ReferenceParser
    {
        /// <summary>
        /// Captures the text between the first '[' and the last ']', used to pull an assembly name
        /// such as 'Asm' out of a part like '[Asm]'.
        /// </summary>
        private static Regex assemblyNameRegex = new Regex(@"\[(?<assembly_name>.+)\]", RegexOptions.Compiled | RegexOptions.ExplicitCapture);
        /// <summary>
        /// Prefix is everything before the first '(' and params is the parenthesised list up to the
        /// first ')', so 'Foo(int, string)' yields prefix 'Foo' and params '(int, string)'.
        /// </summary>
        private static Regex prefixAndParametersRegex = new Regex(@"(?<prefix>[^\(]+)(?<params>\([^\)]*\))?", RegexOptions.Compiled | RegexOptions.ExplicitCapture);
        /// <summary>
        /// Matches one type segment: an optional '[assembly] ' prefix, an optional namespace
        /// followed by a dot, a '/' marking a nested segment, generic arguments in angle brackets,
        /// any number of array brackets, and a trailing '*' or '&amp;'. A lone '*' matches through
        /// the first alternative.
        /// </summary>
        private static Regex typeRefRegex = new Regex(@"(?<type>^\*$)|(?:\[(?<assembly>[^\]]+)\]\s)?((?<namespace>[^$\:\[\<]+)\.)?(?:(?<is_nested>\/)?(?<type>[^\/\:<&\[\s\*]+|\*))(?<generic_type_arguments><([^>]+|>(?=\s*[>,\[]))+>)?(\s*(?<arrays>\[[^\]]*\])+)?(?<is_pointer>\s*\*)?(?<is_byref>\s*&)?", RegexOptions.Compiled | RegexOptions.ExplicitCapture);
        /// <summary>
        /// Splits a member name such as 'Foo&lt;T, U&gt;' into name 'Foo' and one gen_arg capture
        /// per comma-separated argument.
        /// </summary>
        private static Regex nameRegex = new Regex(@"(?<name>^[^\<]+)(?<is_generic>\<(?:(?<gen_arg>[^,>]+),{0,1})+>)?", RegexOptions.Compiled | RegexOptions.ExplicitCapture);
        /// <summary>
        /// Finds bracketed array specifiers such as '[,]' so commas inside them are not taken as
        /// argument separators.
        /// </summary>
        private static Regex arraysDelimiters = new Regex(@"\[[^\[]*\]", RegexOptions.Compiled | RegexOptions.ExplicitCapture);
        /// <summary>
        /// Splits on whitespace runs that are not right after '&lt;' or '[' and not right before
        /// '&gt;', ']' or '&lt;', so 'int [Asm] NS.Type' becomes three parts.
        /// </summary>
        private static Regex qualifiedTypeNameAndMemberNameRegex = new Regex(@"(?<!(<|\[))\s+(?!(>|\]))(?!\s?(?:<))", RegexOptions.Compiled | RegexOptions.ExplicitCapture);
        /// <summary>
        /// Captures each parameter type of a parenthesised list; the optional tail lets a
        /// multi-dimensional array such as 'float[,]' survive as one capture instead of splitting
        /// at its comma.
        /// </summary>
        private static Regex paramListRegex = new Regex(@"(?:\(\s*(?:\s*(?<param_type>[^,\)]+(?:[,|\.|0..9]*\])?)\s*,?)*\s*\))", RegexOptions.Compiled | RegexOptions.ExplicitCapture);

        /// <summary>
        /// Dispatches on the exact requested type; the double cast through IEntityReference is
        /// needed because a concrete spec cannot be cast straight to the type parameter. Any other
        /// T, including other IEntityReference implementations, ends in ArgumentException.
        /// </summary>
        public static T Parse<T>(string str) where T : IEntityReference
        {
            if (typeof(T) == typeof(MemberReferenceSpec))
            {
                return (T)(IEntityReference)ParseMember(str);
            }
            else if (typeof(T) == typeof(TypeReferenceSpec))
            {
                return (T)(IEntityReference)ParseType(str);
            }

            throw new ArgumentException();
        }

        /// <summary>
        /// Parses a type reference such as '[Asm] NS.Outer/Inner&lt;T&gt;[]' and returns the
        /// innermost segment, whose DeclaringType chain leads back to the outermost. An empty
        /// string gives a spec with empty assembly and name and no namespace rather than a
        /// wildcard.
        /// </summary>
        public static TypeReferenceSpec ParseType(string type)
        {
            if (type.Length == 0)
                return new TypeReferenceSpec(string.Empty, null, null);
            
            // Each match covers one '/'-separated segment: for 'NS.Outer/Inner' the first match
            // gives namespace 'NS' and type 'Outer', the second gives type 'Inner' with is_nested
            // set.
            var matches = typeRefRegex.Matches(type);
            if (matches.Count == 0)
                throw new Exception($"'{type}' doesn't looks like a type reference.");
            
            TypeReferenceSpec result = null;
            for (int i = 0; i < matches.Count; i++)
            {
                var match = matches[i];
                if (!match.Success)
                    throw new Exception($"'{type}' doesn't looks like a type reference.");

                var typeName = SafeValueFor(match, "type");
                var assembly = SafeValueFor(match, "assembly");
                // A '*' name with no namespace and either no assembly or a '*' assembly returns
                // the shared Wildcard instance at once, dropping any segments already parsed;
                // IsWildcard() on specs depends on getting that very instance.
                var isWildcard = TypeReferenceSpec.IsWildcard(typeName) && string.IsNullOrWhiteSpace(SafeValueFor(match, "namespace")) && (string.IsNullOrWhiteSpace(assembly) || TypeReferenceSpec.IsWildcard(assembly));
                if (isWildcard)
                    return TypeReferenceSpec.Wildcard;

                // Assembly and namespace go through the constructor before the initializer sets
                // DeclaringType, because their setters throw once a declaring type is present.
                var internalResult = new TypeReferenceSpec(SafeValueFor(match, "assembly"), SafeValueFor(match, "namespace"), typeName) {
                    DeclaringType = result
                };

                // Only the presence of arrays is kept: 'int[]' and 'int[,][]' both just set
                // IsArray.
                var arraysSpecified = match.Groups["arrays"].Captures.Count;
                if (arraysSpecified > 0)
                {
                    internalResult.IsArray = true;
                }

                internalResult.IsPointer = !string.IsNullOrWhiteSpace(match.Groups["is_pointer"].Value);
                internalResult.IsRef = !string.IsNullOrWhiteSpace(match.Groups["is_byref"].Value);
                
                // Generic arguments are kept as raw strings, not parsed into specs.
                if(match.Groups["generic_type_arguments"].Success)
                    internalResult.GenericArguments = ParseGenericParameters(type, match.Groups["generic_type_arguments"]);
                result = internalResult;
            }

            // After the loop this is the last segment parsed; earlier segments are reachable only
            // through DeclaringType.
            return result;
        }

        /// <summary>
        /// Strips the angle brackets and splits on commas that fall outside any [...] span. For
        /// '&lt;string,int[,]&gt;' the inner text is 'string,int[,]': the comma at index 6 splits
        /// off 'string', the comma at index 11 lies inside '[,]' at 10..12 and is skipped, and the
        /// tail adds 'int[,]'.
        /// </summary>
        private static IList<string> ParseGenericParameters(string type, Group genericArgsGroup)
        {
            var withoutGenericArgsBrackets = genericArgsGroup.Value.Substring(1, genericArgsGroup.Length - 2);
            var arraysMatches = arraysDelimiters.Matches(withoutGenericArgsBrackets).Cast<Match>();

            int resultIndex = 0;
            int commaIndex = withoutGenericArgsBrackets.IndexOf(',');

            var result = new List<string>();
            while (commaIndex != -1)
            {
                bool commaIsPartOfArraysDeclaration = arraysMatches.Any(m => commaIndex >= m.Index && commaIndex < m.Index + m.Length);
                if (!commaIsPartOfArraysDeclaration)
                {
                    result.Add(withoutGenericArgsBrackets.Substring(resultIndex, commaIndex - resultIndex).Trim());
                    // resultIndex moves only past commas that split, so skipped commas stay inside
                    // the next argument.
                    resultIndex = commaIndex + 1;
                }

                commaIndex = withoutGenericArgsBrackets.IndexOf(',', commaIndex + 1);
            }

            // The text after the last splitting comma, or the whole text when there is none, is
            // always added, so the list is never empty.
            result.Add(withoutGenericArgsBrackets.Substring(resultIndex).Trim());
            return result;
        }

        /// <summary>
        /// Builds a member spec from text like 'System.Int32 [Asm] NS.Type::Foo&lt;T&gt;(int,
        /// string)'. The declaring type goes through StringExtensions.ParseType and the element
        /// type through TypeOrWildcard, so a missing element type becomes the Wildcard; each
        /// parameter string is parsed by ParseType.
        /// </summary>
        public static MemberReferenceSpec ParseMember(string fullName)
        {
            var assemblyName = string.Empty;
            var elementTypeName = string.Empty;

            // hasParameters separates 'Foo()' (true, no parameter types) from 'Foo' (false).
            var hasParameters = SplitMemberParts(fullName, ref assemblyName, ref elementTypeName, out var parameterTypes, out var typeName, out var memberSimpleName);

            var nameMatches = nameRegex.Match(memberSimpleName);
            var declaringType = StringExtensions.ParseType(typeName);
            var elementType = TypeReferenceSpec.TypeOrWildcard(elementTypeName);
            return new MemberReferenceSpec(declaringType, SafeValueFor(nameMatches, "name"), elementType, hasParameters, parameterTypes.Select(ParseType).ToArray()) {
                GenericArguments = GenericArgumentsFrom(nameMatches)
            };
        }

        /// <summary>
        /// Assigns the space-separated parts before '::' to element type, declaring-type assembly
        /// and declaring type by their count and by whether the first part is a bracketed assembly.
        /// assemblyName and elementTypeName must come in initialised, since only some branches
        /// assign them.
        /// </summary>
        private static bool SplitMemberParts(string memberDeclaration, ref string assemblyName, ref string elementTypeName, out string[] parameterTypes, out string typeName, out string memberSimpleName)
        {
            var prefixAndParameters = prefixAndParametersRegex.Match(memberDeclaration);

            var parametersSpecified = prefixAndParameters.Groups["params"].Success;
            parameterTypes = parametersSpecified ? ParameterTypesFrom(prefixAndParameters.Groups["params"].Value.Trim()) : new string[0];

            var prefix = prefixAndParameters.Groups["prefix"].Value;
            // The prefix must contain '::'; without it IndexOf returns -1 and the Substring below
            // throws.
            var doubleColonPosition = prefix.IndexOf("::");
            var namePart = prefix.Substring(0, doubleColonPosition).Trim();
            var nameParts = qualifiedTypeNameAndMemberNameRegex.Split(namePart);
            var assemblyMatch = assemblyNameRegex.Match(nameParts[0]);

            // A space right before '::', as in 'System.Int32 ::Foo', means no declaring type is
            // given; all parts then belong to the element type, and the offset below lets the same
            // part counts apply.
            var simpleMemberDeclarationOnly = doubleColonPosition > 0 && prefix[doubleColonPosition - 1] == ' ';
            typeName = simpleMemberDeclarationOnly ? string.Empty : nameParts[nameParts.Length - 1].Trim();
            memberSimpleName = prefix.Substring(doubleColonPosition + "::".Length).Trim();
            
            // Cases by part count plus offset: '[A] T::M' is 2 with assembly, giving A to the
            // declaring type; '[A] E T::M' is 3, making '[A] E' the element type; '[A] E [B] T::M'
            // is 4, adding B for the declaring type; 'E T::M' is 2 without assembly; 'E [B] T::M'
            // is 3 without assembly.
            int offset = simpleMemberDeclarationOnly ? 1 : 0;
            if (HasAssemblyForDeclaringTypeMissingElementType(assemblyMatch, nameParts.Length + offset))
            {
                assemblyName = assemblyMatch.Groups["assembly_name"].Value.Trim();
            }
            else if (HasAssemblyForElementTypeButNotForDeclaringType(assemblyMatch, nameParts.Length + offset))
            {
                elementTypeName = "[" + assemblyMatch.Groups["assembly_name"].Value.Trim() + "] " + nameParts[1];
            }
            else if (IsFullMemberDeclaration(assemblyMatch, nameParts.Length + offset))
            {
                elementTypeName = "[" + assemblyMatch.Groups["assembly_name"].Value.Trim() + "] " + nameParts[1];
                assemblyName = assemblyNameRegex.Match(nameParts[2]).Groups["assembly_name"].Value.Trim();
            }
            
            // This chain fires only when the first part is not bracketed, so it never overwrites
            // what the chain above set.
            if (HasElementTypeButNoAssembly(assemblyMatch, nameParts.Length + offset))
            {
                elementTypeName = nameParts[0].Trim();
            }
            else if (HasElementTypeAndAssemblyInfoForDeclaringType(assemblyMatch, nameParts.Length + offset))
            {
                elementTypeName = nameParts[0].Trim();
                assemblyName = assemblyNameRegex.Match(nameParts[1]).Groups["assembly_name"].Value.Trim();
            }
            
            // The declaring type's assembly is folded back into typeName in the same '[A] T' form
            // that ParseType reads.
            if(assemblyName.Length > 0)
                typeName = "[" + assemblyName + "] " + typeName;
            return parametersSpecified;
        }

        private static bool HasElementTypeAndAssemblyInfoForDeclaringType(Match assemblyMatch, int namePartsLength)
        {
            return !assemblyMatch.Success && namePartsLength == 3;
        }

        private static bool HasElementTypeButNoAssembly(Match assemblyMatch, int namePartsLength)
        {
            return !assemblyMatch.Success && namePartsLength == 2;
        }

        private static bool IsFullMemberDeclaration(Match assemblyMatch, int namePartsLength)
        {
            return assemblyMatch.Success && namePartsLength == 4;
        }

        private static bool HasAssemblyForElementTypeButNotForDeclaringType(Match assemblyMatch, int namePartsLength)
        {
            return assemblyMatch.Success && namePartsLength == 3;
        }

        private static bool HasAssemblyForDeclaringTypeMissingElementType(Match assemblyMatch, int namePartsLength)
        {
            return assemblyMatch.Success && namePartsLength == 2;
        }

        /// <summary>
        /// Blank input gives no parameter types; '()' is not blank and also yields an empty capture
        /// list.
        /// </summary>
        private static string[] ParameterTypesFrom(string parameters)
        {
            if (string.IsNullOrWhiteSpace(parameters))
                return Array.Empty<string>();

            var match = paramListRegex.Match(parameters);
            return match.Groups["param_type"].Captures.OfType<Capture>().Select(cap => cap.Value.Trim()).ToArray();
        }

        /// <summary>
        /// Returns the trimmed generic argument names, or an empty array for a plain name such as
        /// 'Foo'.
        /// </summary>
        private static IList<string> GenericArgumentsFrom(Match memberMatch)
        {
            var genericArgumentsGroup = memberMatch.Groups["gen_arg"];
            if(!genericArgumentsGroup.Success || genericArgumentsGroup.Captures.Count == 0)
                return Array.Empty<string>();
            return genericArgumentsGroup.Captures.OfType<Capture>().Select(c => c.Value.Trim()).ToList();
        }

        /// <summary>
        /// A group that did not take part in the match has an empty Value, so this never returns
        /// null.
        /// </summary>
        private static string SafeValueFor(Match matches, string groupname)
        {
            return matches.Groups[groupname].Value;
        }
    }
}
