/*
 * Represents a type reference that may hold a '*' wildcard in its name, namespace or assembly, and
 * supports both wildcard-aware matching and exact equality. A nested type points to its enclosing
 * type through DeclaringType. The outermost type holds the assembly and namespace, which nested
 * segments read through that chain and may not set themselves. InternalToString renders the chain
 * outer to inner, joined by '/', with a flags value choosing which parts to show, and the named
 * string properties are fixed choices of those flags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using APIUpdater.Framework.Util;

namespace APIUpdater.Framework.Configuration
{
	public class TypeReferenceSpec : IEntityReference
	{
		/// <summary>
		/// TypeReferenceSpec that will match all other typerefs in updates/matching.
		/// </summary>
		public static readonly TypeReferenceSpec Wildcard = new TypeReferenceSpec("*", "*", "*");

		/// <summary>
		/// Bit flags combined with '|'; All sets every part, and ToString() uses it.
		/// </summary>
		[Flags]
		public enum TypeSubcomponent
		{
			All = EntityName | Namespace | DefiningAssembly | GenericArguments | ArrayInfo,
			Namespace = 2,
			EntityName = 4,
			DefiningAssembly = 8,
			GenericArguments = 16,
			ArrayInfo = 32
		}

		private string m_namespace;
		private string m_definingAssembly;
		/// <summary>
		/// Null for a top-level type; the DeclaringType getter then returns this, so 'DeclaringType
		/// != this' in the setters means a declaring type is set.
		/// </summary>
		private TypeReferenceSpec m_declaringType;

		/// <summary>
		/// Deep copy: the declaring chain is cloned recursively, and assembly and namespace are set
		/// before DeclaringType so the setters do not throw.
		/// </summary>
		public TypeReferenceSpec(TypeReferenceSpec other)
		{
			DefiningAssembly = other.DefiningAssembly;
			Namespace = other.Namespace;
			EntityName = other.EntityName;
			IsArray = other.IsArray;
			IsPointer = other.IsPointer;
			IsRef = other.IsRef;
			// The generic arguments are copied into a new list so the clone does not share it.
			GenericArguments = other.GenericArguments == null ? new List<string>() : other.GenericArguments.ToList();
			if(other.HasDeclaringType)
				DeclaringType = new TypeReferenceSpec(other.DeclaringType);
		}

		public TypeReferenceSpec(string assembly = null, string ns = null, string typename = null)
		{
			// A null assembly becomes '*', which matches any assembly; an empty string stays as
			// given and is not a wildcard.
			DefiningAssembly = assembly ?? "*";
			// A blank namespace is stored as null, so Equals treats '' and null alike.
			Namespace = string.IsNullOrWhiteSpace(ns) ? null : ns;
			EntityName = typename ?? string.Empty;
			DeclaringType = null;
		}

		bool IEntityReference.Matches(IEntityReference other)
		{
			if (!(other is TypeReferenceSpec typeReferenceSpec))
				return false;

			return Matches(typeReferenceSpec);
		}

		/// <summary>
		/// Reference comparison: only the shared Wildcard instance counts, not another spec built
		/// from three '*' strings.
		/// </summary>
		public bool IsWildcard() => this == Wildcard;

		public bool IsArray { get; set; }
		public bool IsPointer { get; set; }
		public bool IsRef { get; set; }

		public string DefiningAssembly
		{
			// A nested type reports the outermost type's assembly.
			get { return HasDeclaringType ? DeclaringType.DefiningAssembly : m_definingAssembly; }
			internal set
			{
				if(DeclaringType != this)
					throw new Exception("Cannot set defining assembly on inner type: " + this);
				m_definingAssembly = value;
			}
		}

		/// <summary>
		/// Walks to the outermost type, whereas Namespace returns only this segment's own field.
		/// </summary>
		public string DeclaredNamespace => HasDeclaringType ? DeclaringType.DeclaredNamespace : m_namespace;

		public string Namespace
		{
			get { return m_namespace; }
			internal set
			{
				if(DeclaringType != this)
					throw new Exception("Setting namespace on inner type is not allowed: " + this);
				m_namespace = value;
			}
		}

		public string EntityName { get; set; }
		/// <summary>
		/// With only the Namespace flag set, '[Asm] NS.List&lt;T&gt;[]' gives 'NS.List': the name
		/// is always appended, generics and the array marker are not.
		/// </summary>
		public string QualifiedName => InternalToString(TypeSubcomponent.Namespace);

		public IList<string> GenericArguments { get; set; }
		public bool HasGenericArguments => GenericArguments != null && GenericArguments.Count > 0;
		public bool HasNamespace => !string.IsNullOrWhiteSpace(Namespace);


		public bool HasDeclaredNamespace => HasDeclaringType ? DeclaringType.HasDeclaredNamespace : !string.IsNullOrWhiteSpace(Namespace);

		public bool HasDefiningAssembly => !string.IsNullOrWhiteSpace(DefiningAssembly) || DeclaringType != this && DeclaringType.HasDefiningAssembly;

		public bool HasDeclaringType => m_declaringType != null;

		public TypeReferenceSpec DeclaringType
		{
			get { return m_declaringType ?? this; }
			set { m_declaringType = value; }
		}

		public string FullyQualifiedName => ToString();

		/// <summary>
		/// Name and generic arguments only: 'List&lt;T&gt;' for the same type.
		/// </summary>
		public string TypeQualifiedName => InternalToString(TypeSubcomponent.EntityName | TypeSubcomponent.GenericArguments);

		/// <summary>
		/// Gives text like 'NS.Outer/Inner, Asm'; the assembly is appended whenever it is not
		/// blank.
		/// </summary>
		public string ReflectionFullName()
		{
			var fullName = InternalToString(TypeSubcomponent.Namespace | TypeSubcomponent.EntityName);
			return !string.IsNullOrWhiteSpace(DefiningAssembly) ? $"{fullName}, {DefiningAssembly}" : fullName;
		}


		/// <summary>
		/// Namespace lives on the outermost type, so for a nested type the clone recurses down the
		/// declaring chain and replaces the namespace there.
		/// </summary>
		public TypeReferenceSpec CloneWithNamespace(string @namespace)
		{
			if(!HasDeclaringType)
				return new TypeReferenceSpec(this)
				{
					Namespace = @namespace
				};
			return new TypeReferenceSpec(this)
			{
				DeclaringType = DeclaringType.CloneWithNamespace(@namespace)
			};
		}


		/// <summary>
		/// Wildcard-aware comparison, unlike Equals: name, assembly and namespace each match when
		/// equal or when either side is '*'. Declaring types must both be absent or match
		/// recursively, so even the Wildcard does not match a nested type. A '*' name on either
		/// side skips the pointer, ref, array and generic checks. For example 'NS.List&lt;T&gt;'
		/// matches 'NS.List&lt;int&gt;', since only generic argument counts are compared.
		/// </summary>
		public bool Matches(TypeReferenceSpec other)
		{
			if(other == null)
				return false;
			if(ReferenceEquals(this, other))
				return true;
			// The exact runtime types must agree, so a subclass instance never matches.
			if (other.GetType() != GetType())
				return false;

			var isNameEqual = !(!string.Equals(EntityName, other.EntityName) && !this.IsWildcard(TypeSubcomponent.EntityName)) || other.IsWildcard(TypeSubcomponent.EntityName);
			if(!isNameEqual)
				return false;

			var isNamespaceAndAssemblyEqualEnough = (string.Equals(DefiningAssembly, other.DefiningAssembly) || this.IsWildcard(TypeSubcomponent.DefiningAssembly) || other.IsWildcard(TypeSubcomponent.DefiningAssembly)) &&
			                                        (!(!string.Equals(Namespace, other.Namespace) && !this.IsWildcard(TypeSubcomponent.Namespace)) || other.IsWildcard(TypeSubcomponent.Namespace));
			if(!isNamespaceAndAssemblyEqualEnough)
				return false;

			if(m_declaringType != null && !m_declaringType.Matches(other.m_declaringType) || m_declaringType == null && other.m_declaringType != null)
				return false;

			if(this.IsWildcard(TypeSubcomponent.EntityName) || other.IsWildcard(TypeSubcomponent.EntityName))
				return true;

			if (other.IsPointer != IsPointer || other.IsRef != IsRef || other.IsArray != IsArray)
				return false;

			if (!GenericParametersMatches(other))
				return false;

			return true;
		}

		/// <summary>
		/// Only presence and count are compared, not the argument names.
		/// </summary>
		private bool GenericParametersMatches(TypeReferenceSpec other)
		{
			bool otherHasGenericArguments = other.HasGenericArguments;
			var genericArgumentsIsSpecified = otherHasGenericArguments == HasGenericArguments;
			if (!genericArgumentsIsSpecified)
				return false;

			if (HasGenericArguments && GenericArguments.Count != other.GenericArguments.Count)
				return false;

			return true;
		}

		/// <summary>
		/// Exact comparison; GenericArguments are not compared, so 'List&lt;T&gt;' equals
		/// 'List&lt;int&gt;' here too.
		/// </summary>
		protected bool Equals(TypeReferenceSpec other)
		{
			return HasDeclaringType == other.HasDeclaringType
			       && (!HasDeclaringType || Equals(DeclaringType, other.DeclaringType))
			       && string.Equals(DefiningAssembly, other.DefiningAssembly)
			       && string.Equals(Namespace, other.Namespace)
			       && string.Equals(EntityName, other.EntityName)
			       && IsArray == other.IsArray
			       && IsPointer == other.IsPointer
			       && IsRef == other.IsRef;
		}

		public override bool Equals(object obj)
		{
			if(ReferenceEquals(null, obj)) return false;
			if(ReferenceEquals(this, obj)) return true;
			if (obj.GetType() != GetType()) return false;
			return Equals((TypeReferenceSpec) obj);
		}

		/// <summary>
		/// Uses only namespace, assembly and name, a subset of what Equals compares, so equal specs
		/// always hash alike.
		/// </summary>
		public override int GetHashCode()
		{
			unchecked
			{
				var hashCode = Namespace != null ? Namespace.GetHashCode() : 0;
				hashCode = (hashCode * 397) ^ (DefiningAssembly != null ? DefiningAssembly.GetHashCode() : 0);
				hashCode = (hashCode * 397) ^ (EntityName != null ? EntityName.GetHashCode() : 0);
				return hashCode;
			}
		}

		public override string ToString()
		{
			return InternalToString(TypeSubcomponent.All);
		}

		public string ToString(TypeSubcomponent options)
		{
			return InternalToString(options);
		}

		public static TypeReferenceSpec TypeOrWildcard(string typeName)
		{
			// '*' or blank text returns the shared Wildcard without parsing.
			return IsWildcard(typeName) || string.IsNullOrWhiteSpace(typeName) ? Wildcard : ReferenceParser.ParseType(typeName);
		}

		/// <summary>
		/// Only the three string parts are checked; any other or combined flag value yields false.
		/// </summary>
		public bool IsWildcard(TypeSubcomponent component)
		{
			switch (component)
			{
				case TypeSubcomponent.EntityName:
					return IsWildcard(EntityName);
				case TypeSubcomponent.DefiningAssembly:
					return IsWildcard(DefiningAssembly);
				case TypeSubcomponent.Namespace:
					return IsWildcard(Namespace);
				default:
					return false;
			}
		}
		
		private string InternalToString(TypeSubcomponent options)
		{
			// Only the shared Wildcard renders as '*'.
			if (this.IsWildcard())
				return "*";

			StringBuilder sb = new StringBuilder();

			// A nested type renders its declaring chain first with the same options, so assembly
			// and namespace appear once at the front, as in '[Asm] NS.Outer/Inner'.
			if (HasDeclaringType)
			{
				AppendOuterType(sb, options);
			}
			else
			{
				if (IncludeInToString(TypeSubcomponent.DefiningAssembly, options, DefiningAssembly))
					sb.AppendFormat("[{0}] ", DefiningAssembly);

				if (IncludeInToString(TypeSubcomponent.Namespace, options, Namespace))
					sb.AppendFormat("{0}.", Namespace);
			}

			sb.Append(EntityName);

			if (HasGenericArguments && IsSubcomponentSpecified(options, TypeSubcomponent.GenericArguments))
			{
				sb.AppendFormat("<{0}>", string.Join(",", GenericArguments));
			}

			// Only '[]' is written whatever the array rank, since rank is not stored.
			if (IsArray && IsSubcomponentSpecified(options, TypeSubcomponent.ArrayInfo))
			{
				sb.Append("[]");
			}

			return sb.ToString();
		}

		private void AppendOuterType(StringBuilder sb, TypeSubcomponent options)
		{
			sb.Append(DeclaringType.InternalToString(options));
			sb.Append("/");
		}

		private static bool IncludeInToString(TypeSubcomponent optionToCheck, TypeSubcomponent options, string memberToAppend) => IsSubcomponentSpecified(options, optionToCheck) && !string.IsNullOrWhiteSpace(memberToAppend);

		private static bool IsSubcomponentSpecified(TypeSubcomponent options, TypeSubcomponent optionToCheck) => (options & optionToCheck) != 0;
		
		/// <summary>
		/// Exact match on '*'; null and '' are not wildcards.
		/// </summary>
		internal static bool IsWildcard(string value) => value == "*";
	}
}
