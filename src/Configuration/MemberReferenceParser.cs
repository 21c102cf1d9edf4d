using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace APIUpdater.Framework.Configuration
{
    /// <summary>
    /// This class parses a string in different formats to create an instance of <see cref="MemberReferenceSpec"/>.
    /// The alternatives supported for type referencing are the following:
    /// - CSharp Representation 
    ///      e.g. UnityEngine.MonoBehaviour, Assembly-Csharp
    /// - Custom Representation 
    ///      e.g. [Assembly-Csharp]UnityEngine.MonoBehaviour
    /// Member referencing:
    /// Syntax conforms to the CSharp representation of member names, for example:
    ///  ArrayType X::f
    ///  ArrayType N.X::f
    ///  int X::a
    ///  int N.X::a
    ///  int modreq (System.Runtime.CompilerServices.IsBoxed) N.X + N1.X1[,] X::a
    ///  add System.Int32 Lists/KeyValueList`2::4::Add(T1,T2)
    ///  add System.Int32 Lists/KeyValueList`2::4::Add(T1,T2)
    ///  add System.Int32 Mono.Cecil.ConstantViewAttribute::.ctor(System.String)
    /// <seealso cref="https://msdn.microsoft.com/en-us/library/aa273063(v=vs.71).aspx#csharp_ilspec_pointers_to_methods"/>
    /// </summary>
    public class MemberReferenceParser
    {
        /// <summary>
        /// Optional leading element type, optional bracketed assembly, optional namespace and type,
        /// then "::member" with an optional parenthesised parameter list whose types are captured
        /// one by one.
        /// </summary>
        static private readonly Regex memberRefRegex = new Regex(@"(?:(?<elemtype>(?:\[[^\]]+\]\s)?[^\:\(,\s]+(?=\s))\s+)?(?:\[(?<assembly>[^\]]+)\]\s)?((?<namespace>[^$\:]+)\.)?(?<type>[^\:\.]+)?(?:\:\:(?<member>[^$\(]+)(?<is_method>\((?:\s*(?<param_type>[^,\)]+(?:[,|\.|0..9]*\])?)\s*,?)*\))?)?",
            RegexOptions.Compiled | RegexOptions.ExplicitCapture);

        /// <summary>
        /// Namespace and type stop at '[' so a trailing "[]" or "[,]" is captured as the array
        /// suffix instead of being folded into the type name.
        /// </summary>
        static private readonly Regex typeRefRegex = new Regex(@"(?:\[(?<assembly>[^\]]+)\]\s)?((?<namespace>[^$\:\[]+)\.)?(?<type>[^\:\.\[]+)(?<is_array>\s*\[[^\]]*\])?", RegexOptions.Compiled | RegexOptions.ExplicitCapture);

        /// <summary>
        /// Splits a member name from its generic argument list, so "Foo&lt;T1,T2&gt;" yields name
        /// "Foo" and arguments "T1" and "T2".
        /// </summary>
        static private readonly Regex nameRegex = new Regex(@"(?<name>^[^\<]+)(?<is_generic>\<(?:(?<gen_arg>[^,>]+),{0,1})+>)?", RegexOptions.Compiled | RegexOptions.ExplicitCapture);
        
        /// <summary>
        /// Intended to parse a type reference (i.e no member involved).
        /// In this case, the member name is ignored.
        /// </summary>
        /// <param name="source">String with the format [ASSEMBLY]NAMESPACE.TYPENAME</param>
        /// <returns>An instance of the <see cref="MemberReferenceSpec"/> class holding information about the member reference</returns>
        public static MemberReferenceSpec ParseType(string source)
        {
            // A Match call succeeds even on partial input because every group is optional except
            // the type, so a failure here means no type name was found at all.
            var matches = typeRefRegex.Match(source);
            if (matches.Success)
            {
                var type = SafeValueFor(matches, "type");
                // A wildcard type name collapses to the shared wildcard spec, discarding any
                // assembly or namespace given with it.
                return MemberReferenceSpec.IsWildcard(type)
                    ? MemberReferenceSpec.Wildcard
                    : new MemberReferenceSpec(name: SafeValueFor(matches, "assembly"),
                                              @namespace: SafeValueFor(matches, "namespace"), 
                                              type: type, 
                                              memberName: null, 
                                              elementType: null, 
                                              paramTypes: null, 
                                              isMethod: false)
                    {
                        IsArray = !string.IsNullOrWhiteSpace(matches.Groups["is_array"].Value)
                    };
            }
            // Reached only when the type regex fails to match.
            throw new Exception(string.Format("'{0}' doesn't looks like a type reference.", source));
        }

        public static MemberReferenceSpec Parse(string source)
        {
            var matches = memberRefRegex.Match(source);
            if (matches.Success)
            {
                // An empty member group yields no successful match here, so the name is empty and
                // generic arguments are null.
                var memberMatches = nameRegex.Match(SafeValueFor(matches, "member"));
                var genericArguments = GenericArgumentsFrom(memberMatches);
                var parameterTypeMatches = matches.Groups["param_type"];
                // Each repetition of the parameter group leaves a capture, so the parameter types
                // keep their written order.
                var paramsCaptures = parameterTypeMatches.Captures.OfType<Capture>().Select(cap => cap.Value);
                // isMethod is set only when parentheses followed the member name; "X::f()" is a
                // method with no parameters, "X::f" is not.
                return new MemberReferenceSpec(name: SafeValueFor(matches, "assembly"),
                                               @namespace: SafeValueFor(matches, "namespace"),
                                               type: SafeValueFor(matches, "type"),
                                               memberName: SafeValueFor(memberMatches, "name"),
                                               elementType: SafeValueFor(matches, "elemtype"),
                                               paramTypes: paramsCaptures,
                                               isMethod: matches.Groups["is_method"].Success)
                {
                    GenericArguments = genericArguments
                };
            }
            throw new Exception(string.Format("'{0}' doesn't looks like a member/type reference.", source));
        }

        /// <summary>
        /// Returns null rather than an empty list when the member has no generic arguments.
        /// </summary>
        private static IList<string> GenericArgumentsFrom(Match memberMatch)
        {
            var genericArgumentMatches = memberMatch.Groups["gen_arg"];
            if (!genericArgumentMatches.Success
                || genericArgumentMatches.Captures.Count == 0)
                return null;
            return genericArgumentMatches.Captures.OfType<Capture>().Select(c => c.Value).ToList();
        }

        /// <summary>
        /// An unmatched group returns an empty string, never null.
        /// </summary>
        private static string SafeValueFor(Match matches, string groupname)
        {
            return matches.Groups[groupname].Value;
        }
    }
}
