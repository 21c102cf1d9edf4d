/*
 * Describes a field or method to look for: its declaring type, name, element type, parameter types
 * and method generic arguments. Matches does the loose comparison used to find references; it
 * honours wildcards and compares generic parameters by position rather than by name. Equals and
 * GetHashCode do strict value comparison and treat parameter types as a set. Two shared instances
 * act as markers: Null, which matches nothing, and Wildcard, which is recognised by reference
 * identity. ToString renders the spec according to subcomponent flags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace APIUpdater.Framework.Configuration
{
    public class MemberReferenceSpec : IEntityReference
    {
        /// <summary>
        /// Null is a nested subclass, so the exact-type check in Matches also keeps it from
        /// matching plain specs.
        /// </summary>
        public static MemberReferenceSpec Null = new NullMemberReferenceSpec();
        /// <summary>
        /// Wildcard is identified by reference in IsWildcard(), not by its empty member name;
        /// another spec with an empty name is not a wildcard.
        /// </summary>
        public static readonly MemberReferenceSpec Wildcard = new MemberReferenceSpec(memberName: "");

        /// <summary>
        /// Parameter types and generic arguments are copied into new lists, but the
        /// TypeReferenceSpec objects themselves are shared.
        /// </summary>
        internal MemberReferenceSpec(MemberReferenceSpec other)
        {
            MemberName = other.MemberName;
            IsMethod = other.IsMethod;
            ElementType = other.ElementType;
            ParameterTypes = other.ParameterTypes.ToList();
            DeclaringType = other.DeclaringType;
            GenericArguments = other.GenericArguments.ToList();
        }

        public MemberReferenceSpec(TypeReferenceSpec declaringType, string memberName, TypeReferenceSpec elementType, bool isMethod = false, params TypeReferenceSpec[] paramTypes)
        {
            DeclaringType = declaringType;
            MemberName = memberName ?? string.Empty;
            ElementType = elementType;
            ParameterTypes = paramTypes;
            IsMethod = isMethod;
            GenericArguments = new List<string>();
        }

        internal MemberReferenceSpec(
            string assembly = null,
            string ns = null,
            string typename = null,
            string memberName = "",
            string elementTypeName = null,
            IEnumerable<TypeReferenceSpec> paramTypes = null,
            bool isMethod = false)
        {
            DeclaringType = new TypeReferenceSpec(assembly, ns, typename);
            MemberName = memberName;
            ElementType = TypeReferenceSpec.TypeOrWildcard(elementTypeName);
            // Null and empty parameter lists both become an empty array, so ParameterTypes is
            // never null after this constructor.
            ParameterTypes = paramTypes != null && paramTypes.Any() ? paramTypes : new TypeReferenceSpec[0];
            IsMethod = isMethod;
            GenericArguments = new List<string>();
        }

        public bool IsWildcard()
        {
            return this == Wildcard;
        }

        /// <summary>
        /// Only MemberName can be a wildcard subcomponent, and only when it is exactly "*"; every
        /// other component reports false.
        /// </summary>
        public bool IsWildcard(ReferenceSubcomponent component)
        {
            switch (component)
            {
                case ReferenceSubcomponent.MemberName:
                    return IsWildcard(MemberName);
            }

            return false;
        }

        private static bool IsWildcard(string memberName)
        {
            return memberName == "*";
        }

        /// <summary> True if this specification should be matched with a method rather than a field </summary>
        public bool IsMethod { get; private set; }

        /// <summary> The name of the method or field to match </summary>
        public string MemberName { get; private set; }

        public IList<string> GenericArguments { get; set; }

        public bool HasGenericArguments { get { return GenericArguments != null && GenericArguments.Count > 0; } }

        /// <summary> If this is a field, it's type.  If this is a method, it's return type.  This may be null if not specified </summary>
        public TypeReferenceSpec ElementType { get; internal set; }

        /// <summary> The type declaring this method or field</summary>
        public TypeReferenceSpec DeclaringType { get; internal set; }

        /// <summary> If this is a method, the parameters it takes </summary>
        public IEnumerable<TypeReferenceSpec> ParameterTypes { get; set; }

        bool IEntityReference.Matches(IEntityReference other)
        {
            var matchSpec = other as MemberReferenceSpec;
            if (null == matchSpec)
                return false;

            return Matches(matchSpec);
        }

        public bool Matches(MemberReferenceSpec other)
        {
            if (other == null) return false;
            if (ReferenceEquals(this, other)) return true;
            // Runtime types must be identical, which keeps Null and any other subclass from
            // matching a plain spec in either direction.
            if (other.GetType() != GetType()) return false;

            // Checks run in this order: parameters, element type, declaring type, then the name.
            // The name matches when it is equal or when either side is "*", so a spec named "*"
            // matches Foo on the same declaring type if everything else matches.
            if (!MatchParameters(this, other))
                return false;

            return ElementTypeMatches(other) &&
                   DeclaringType.Matches(other.DeclaringType) &&
                   (string.Equals(MemberName, other.MemberName) || IsWildcard(ReferenceSubcomponent.MemberName) || other.IsWildcard(ReferenceSubcomponent.MemberName));
        }

        private bool ElementTypeMatches(MemberReferenceSpec other)
        {
            // Identical references, including both null, match; exactly one null does not, even
            // against a wildcard.
            if (ReferenceEquals(ElementType, other.ElementType))
                return true;

            if (ElementType == null || other.ElementType == null)
                return false;

            if (ElementType.IsWildcard() || other.ElementType.IsWildcard())
                return true;

            // For two generic methods, a return type that names one of the method's own generic
            // arguments is compared by position. T in M<T> matches U in M<U> because both are at
            // index 0, while T against a concrete type (index 0 against -1) fails.
            if (IsMethod && HasGenericArguments && other.IsMethod && other.HasGenericArguments)
            {
                int index = GenericArguments.IndexOf(ElementType.EntityName);
                int otherIndex = other.GenericArguments.IndexOf(other.ElementType.EntityName);
                if (index != -1 || otherIndex != -1)
                    return index == otherIndex;
            }

            return ElementType.Matches(other.ElementType);
        }

        /// <summary>
        /// Walks both parameter lists in lockstep, and each pair matches either by generic position
        /// or by TypeReferenceSpec.Matches. The final check requires both lists to end together, so
        /// (int) against (int,string) fails when the left side runs out first.
        /// </summary>
        private bool MatchParameters(MemberReferenceSpec lhs, MemberReferenceSpec rhs)
        {
            var lhsParameterTypes = lhs.ParameterTypes;
            var rhsParameterTypes = rhs.ParameterTypes;

            // Generic positions are tried only when both sides have method generic arguments or
            // both declaring types have generic arguments.
            var hasGenericArguments = (lhs.HasGenericArguments && rhs.HasGenericArguments) || (lhs.DeclaringType.HasGenericArguments && rhs.DeclaringType.HasGenericArguments);

            var rhsEnumerator = rhsParameterTypes.GetEnumerator();
            var lhsEnumerator = lhsParameterTypes.GetEnumerator();
            bool hasNextRhsItem = rhsEnumerator.MoveNext();
            bool hasNextLhsItem = lhsEnumerator.MoveNext();
            while(hasNextLhsItem && hasNextRhsItem)
            {
                if (!(hasGenericArguments && MatchGenericType(lhs, lhsEnumerator.Current, rhs, rhsEnumerator.Current)) && !lhsEnumerator.Current.Matches(rhsEnumerator.Current))
                    return false;

                hasNextRhsItem = rhsEnumerator.MoveNext();
                hasNextLhsItem = lhsEnumerator.MoveNext();
            }

            return hasNextRhsItem == hasNextLhsItem;
        }

        /// <summary>
        /// Looks up each parameter type's name among the method's generic arguments first. Only if
        /// neither side finds it there, and both declaring types are generic, does it look among
        /// the declaring types' arguments. A match needs the same, found index on both sides, so T
        /// in a class generic on T matches U in a class generic on U at index 0, but two names
        /// missing from both lists do not match.
        /// </summary>
        private static bool MatchGenericType(MemberReferenceSpec lhs, TypeReferenceSpec lhsParameterType, MemberReferenceSpec rhs, TypeReferenceSpec rhsParameterType)
        {
            var lhsGenericParameterIndex = lhs.GenericArguments.IndexOf(lhsParameterType.EntityName);
            var rhsGenericParameterIndex = rhs.GenericArguments.IndexOf(rhsParameterType.EntityName);
            if (lhsGenericParameterIndex == -1 && rhsGenericParameterIndex == -1 && lhs.DeclaringType.HasGenericArguments && rhs.DeclaringType.HasGenericArguments)
            {
                lhsGenericParameterIndex = lhs.DeclaringType.GenericArguments.IndexOf(lhsParameterType.EntityName);
                rhsGenericParameterIndex = rhs.DeclaringType.GenericArguments.IndexOf(rhsParameterType.EntityName);
            }

            return lhsGenericParameterIndex == rhsGenericParameterIndex && lhsGenericParameterIndex != -1;
        }

        /// <summary>
        /// Parameter types are compared as sets through Except in both directions, so order and
        /// repeats are ignored. IsMethod and GenericArguments are not compared.
        /// </summary>
        protected bool Equals(MemberReferenceSpec other)
        {
            return DeclaringType.Equals(other.DeclaringType) &&
                   string.Equals(MemberName, other.MemberName) &&
                   Equals(ElementType, other.ElementType) &&
                   !ParameterTypes.Except(other.ParameterTypes).Any() &&
                   !other.ParameterTypes.Except(ParameterTypes).Any();
        }

        /// <summary>
        /// An exact runtime type is required here too, in line with Matches.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((MemberReferenceSpec)obj);
        }

        public override int GetHashCode()
        {
            int hashCode = DeclaringType.GetHashCode();
            hashCode = (hashCode * 397) ^ (MemberName != null ? MemberName.GetHashCode() : 0);
            hashCode = (hashCode * 397) ^ (ElementType != null ? ElementType.GetHashCode() : 0);
            // Parameter types are hashed as a set, in line with Equals.
            hashCode = (hashCode * 397) ^ (ParameterTypes != null ? ParameterTypes.Distinct().Aggregate(0, (h, p) => h ^ p.GetHashCode()) : 0);
            return hashCode;
        }

        public override string ToString()
        {
            return InternalToString(ReferenceSubcomponent.All);
        }

        /// <summary>
        /// Builds "ElementType DeclaringType::MemberName&lt;Generics&gt;(Params)" with the parts
        /// chosen by options. A null or whitespace member name drops the "::" part, parameters
        /// appear only for methods, and the Wildcard instance prints as "*".
        /// </summary>
        private string InternalToString(ReferenceSubcomponent options)
        {
            if (this.IsWildcard()) return "*";

            var sb = new StringBuilder();

            // A null element type prints as an empty string followed by the space.
            if (IsSubcomponentSpecified(options, ReferenceSubcomponent.ElementType))
                sb.AppendFormat("{0} ", ElementType);

            sb.Append(DeclaringType);

            if (IncludeInToString(ReferenceSubcomponent.MemberName, options, MemberName))
                sb.AppendFormat("::{0}", MemberName);

            if (IsSubcomponentSpecified(options, ReferenceSubcomponent.GenericParameters) && HasGenericArguments)
                sb.Append("<" + string.Join(",", GenericArguments) + ">");

            if ((options & ReferenceSubcomponent.ParameterTypes) > 0 && IsMethod)
                sb.AppendFormat("({0})", string.Join(",", ParameterTypes.Select(t => t.ToString())));


            return sb.ToString();
        }

        private static bool IncludeInToString(ReferenceSubcomponent optionToCheck, ReferenceSubcomponent options, string memberToAppend)
        {
            return IsSubcomponentSpecified(options, optionToCheck) && !string.IsNullOrWhiteSpace(memberToAppend);
        }

        private static bool IsSubcomponentSpecified(ReferenceSubcomponent options, ReferenceSubcomponent optionToCheck)
        {
            return (options & optionToCheck) != 0;
        }

        /// <summary>
        /// Each value is a single bit, so options combine with |; All is 127, the sum of the seven
        /// bits 1 through 64.
        /// </summary>
        [Flags]
        public enum ReferenceSubcomponent
        {
            All = 127,

            ElementType = 1 << 0,
            Namespace = 1 << 1,
            TypeName = 1 << 2,
            MemberName = 1 << 3,
            ParameterTypes = 1 << 4,
            DefiningAssembly = 1 << 5,
            GenericParameters = 1 << 6
        }

        /// <summary>
        /// Returned by removal configs. Its explicit interface reimplementation makes
        /// IEntityReference.Matches false for every argument, itself included.
        /// </summary>
        private class NullMemberReferenceSpec : MemberReferenceSpec, IEntityReference
        {
            bool IEntityReference.Matches(IEntityReference other)
            {
                return false;
            }
        }
    }
}
