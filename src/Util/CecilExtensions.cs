/*
 * Extension helpers over Mono.Cecil metadata that turn type and member definitions into display
 * text, C# access keywords and MemberReferenceSpec or TypeReferenceSpec descriptions. They also
 * find specific custom attributes, clone method references and locate debug-symbol files. A shared
 * compiled regex recognises property accessor names (get_ or set_) inside a method's FullName, so
 * several methods can strip, keep or replace that prefix. The AsReferenceSpec overloads recurse
 * through declaring types and array, by-ref and pointer element types, and AsMemberReferenceSpec
 * dispatches a member to the matching overload. GetAccessibility, IsStatic and
 * IsProtectedOrProtectedInternal judge properties and events by their accessor methods.
 */
using System;
using System.Linq;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using Mono.Cecil;
using Mono.Cecil.Cil;
using Mono.Cecil.Rocks;
using APIUpdater.Framework.Configuration;

namespace APIUpdater.Framework.Util
{
	public static class CecilExtensions
	{
		/// <summary>
		/// Matches '::', then get_ or set_, then the name up to the last '(' before the parameter
		/// list; e.g. 'System.Int32 Foo::get_Count()' gives accessor_type 'get_' and property_name
		/// 'Count'. Any method whose name starts with get_ or set_ matches, whether or not a
		/// property declares it.
		/// </summary>
		static readonly Regex PropertyRegex = new Regex("::(?<accessor_type>get_|set_)(?<property_name>.+)\\s*\\(.*\\)", RegexOptions.Compiled);
		/// <summary>
		/// Types are rendered via HumanReadable; any other generic parameter provider, such as a
		/// method, falls back to its Cecil ToString text.
		/// </summary>
		public static string HumanReadableName(this IGenericParameterProvider provider)
		{
			var t = provider as TypeDefinition;
			return t != null ? t.HumanReadable() : provider.ToString();
		}
		public static string HumanReadable(this TypeDefinition type)
		{
			// Nested types are prefixed with their declaring type's readable name and '/',
			// recursively, so only the outermost type contributes its namespace; e.g. Inner nested
			// in Outer in namespace N gives 'N.Outer/Inner'.
			var namespacePrefix = type.DeclaringType != null ? type.DeclaringType.HumanReadable() + "/" : NameSpacePrefixFor(type);
			var name = namespacePrefix + type.Name;

			// For generic types the name passes through RemoveILRankInformation, then the generic
			// parameters are appended comma-separated in angle brackets, e.g. parameters T and U
			// give '<T,U>'.
			if (type.HasGenericParameters)
				name = name.RemoveILRankInformation() + "<" + string.Join(",", type.GenericParameters) + ">";

			return name;
		}

		public static bool IsExtensionMethodFor(this IMemberDefinition self, TypeReference extendedType)
		{
			var method = self as MethodDefinition;

			if (method == null)
				return false;

			// Compares only the first parameter's type FullName with the extended type; the
			// ExtensionAttribute itself is not checked here.
			return method.Parameters.Count >= 1 && method.IsStatic && method.Parameters[0].ParameterType.FullName == extendedType.FullName;
		}

		/// <summary>
		/// Returns C# keyword text for the access level; unsupported member kinds and any access
		/// value outside the six listed throw.
		/// </summary>
		public static string GetAccessibility(this IMemberDefinition self)
		{
			{
				var property = self as PropertyDefinition;
				if (property != null)
				{
					// A property takes the setter's accessibility when it has one, otherwise the
					// getter's.
					return GetAccessibility(property.SetMethod ?? property.GetMethod);
				}
			}
			{
				var field = self as FieldDefinition;
				if (field != null)
				{
					// The mask isolates the access bits from the other field flags before
					// comparing; any value not listed, such as compiler-controlled, throws.
					switch (field.Attributes & FieldAttributes.FieldAccessMask)
					{
						case FieldAttributes.FamORAssem: return "protected internal";
						case FieldAttributes.FamANDAssem: return "private protected";
						case FieldAttributes.Assembly: return "internal";
						case FieldAttributes.Public: return "public";
						case FieldAttributes.Private: return "private";
						case FieldAttributes.Family: return "protected";
						default: throw new Exception(string.Format("Unknown accessibility: {0} : {1}", field.FullName, field.Attributes & FieldAttributes.FieldAccessMask));
					}
				}
			}
			{
				var method = self as MethodDefinition;
				if (method != null)
				{
					switch (method.Attributes & MethodAttributes.MemberAccessMask)
					{
						case MethodAttributes.FamORAssem: return "protected internal";
						case MethodAttributes.FamANDAssem: return "private protected";
						case MethodAttributes.Assembly: return "internal";
						case MethodAttributes.Public: return "public";
						case MethodAttributes.Private: return "private";
						case MethodAttributes.Family: return "protected";
						default: throw new Exception(string.Format("Unknown accessibility: {0} : {1}", method.FullName, method.Attributes & MethodAttributes.MemberAccessMask));
					}
				}
			}
			{
				var evt = self as EventDefinition;
				if (evt != null)
				{
					// Events use the add accessor, or the remove accessor when there is no add.
					return GetAccessibility(evt.AddMethod ?? evt.RemoveMethod);
				}
			}
			throw new Exception("Member type '" + self.GetType().Name + "' not supported (" + self.FullName + ")");
		}

		/// <summary>
		/// Gives the type a member carries: property type, field type, method return type or event
		/// handler type; other kinds throw.
		/// </summary>
		public static TypeReference GetElementType(this IMemberDefinition self)
		{
			{
				var property = self as PropertyDefinition;
				if (property != null)
				{
					return property.PropertyType;
				}
			}
			{
				var field = self as FieldDefinition;
				if (field != null)
				{
					return field.FieldType;
				}
			}
			{
				var method = self as MethodDefinition;
				if (method != null)
				{
					return method.ReturnType;
				}
			}
			{
				var evt = self as EventDefinition;
				if (evt != null)
				{
					return evt.EventType;
				}
			}
			throw new Exception(string.Format("Member type '{0}' not supported ({1})", self.GetType().Name, self.FullName));
		}

		public static Mono.Cecil.Cil.ISymbolReaderProvider SymbolReaderProviderFor(string assemblyPath)
		{
			// Looks for 'X.pdb' beside 'X.dll' (extension replaced) before 'X.dll.mdb' (extension
			// appended), so a pdb wins when both exist; null means no symbols were found.
			var pdbPath = Path.ChangeExtension(assemblyPath, ".pdb");
			if (File.Exists(pdbPath))
				return new Mono.Cecil.Pdb.PdbReaderProvider();
			if (File.Exists(assemblyPath + ".mdb"))
				return new Mono.Cecil.Mdb.MdbReaderProvider();
			return null;
		}

		public static bool HasRelatedDebugSymbolsFile(this string assemblyPath)
		{
			// Uses the same two lookups as SymbolReaderProviderFor, so it returns true when that
			// method would return a provider.
			var pdbPath = Path.ChangeExtension(assemblyPath, ".pdb");
			if (File.Exists(pdbPath))
				return true;
			if (File.Exists(assemblyPath + ".mdb"))
				return true;
			return false;
		}

		public static string FixMethodName(this MethodReference self, string newName)
		{
			// For 'System.Void Foo::set_Size(System.Int32)' and newName 'Length' the result is
			// 'set_Length'; non-accessor methods get newName unchanged.
			var match = PropertyRegex.Match(self.FullName);

			// Use the property's new name, but retain the accessor prefix
			return match.Success ? $"{match.Groups["accessor_type"]}{newName}" : newName;
		}

		/// <summary>
		/// Changes only the return type of the new reference built by Clone; self's own ReturnType
		/// is not reassigned.
		/// </summary>
		public static MethodReference CloneWithReturnType(this MethodReference self, TypeReference returnType)
		{
			var result = Clone(self);
			result.ReturnType = returnType;
			return result;
		}

		public static MethodReference CloneWithName(this MethodReference self, string name)
		{
			var result = Clone(self);
			result.Name = name;
			return result;
		}

		public static MethodReference Clone(this MethodReference self)
		{
			// ReturnType is assigned last, after MethodReturnType is replaced, since an object
			// initializer sets properties in textual order.
			var result = new MethodReference(self.Name, self.ReturnType, self.DeclaringType) {
				CallingConvention = self.CallingConvention,
				ExplicitThis = self.ExplicitThis,
				HasThis = self.HasThis,
				MethodReturnType = self.MethodReturnType.Clone(),
				ReturnType = self.ReturnType
			};
			// Parameters and generic parameters are appended in source order by the helpers below.
			DupParameters(self, result);
			DupGenericParameters(self, result);
			return result;
		}

		/// <summary>
		/// Returns the name after get_ or set_, or null when FullName is not accessor-shaped; e.g.
		/// 'get_Count' yields 'Count'.
		/// </summary>
		public static string ExtractPropertyName(this MethodReference self)
		{
			var match = PropertyRegex.Match(self.FullName);
			if (!match.Success) return null;

			return match.Groups["property_name"].Value;
		}

		public static string FullMethodName(this MethodReference self)
		{
			// Property getters and setters are converted to method references
			// Method references use the form:
			// PropertyType Owner::[get_|set_]PropertyName(PropertyType myvalue)

			// we need this in the following form
			// ReturnType OwnerType::PropertName

			// This will detect patterns like this and simplify them
			var match = PropertyRegex.Match(self.FullName);
			// Non-accessor methods keep their full Cecil name.
			if (!match.Success) return self.FullName;

			// Keeps the text before the accessor prefix (return type and Owner::) and appends the
			// bare property name, dropping get_/set_ and the parameter list; e.g. 'System.Int32
			// Foo::get_Count()' becomes 'System.Int32 Foo::Count'.
			return self.FullName.Substring(0, match.Groups["accessor_type"].Index) +
					match.Groups["property_name"].Value;
		}

		public static bool IsEventAddMethod(this MethodReference self)
		{
			// Judged by the name prefix alone, so any method named add_ something counts.
			return self.Name.StartsWith("add_");
		}

		private static void DupParameters(MethodReference source, MethodReference target)
		{
			if (!source.HasParameters)
				return;
			foreach (var p in source.Parameters)
				target.Parameters.Add(p);
		}

		private static void DupGenericParameters(MethodReference source, MethodReference target)
		{
			if (!source.HasGenericParameters)
				return;
			foreach (var genericParameter in source.GenericParameters)
				target.GenericParameters.Add(genericParameter);
		}

		private static string NameSpacePrefixFor(TypeDefinition type)
		{
			// Types in the global namespace (null, empty or whitespace) get no prefix and no
			// leading dot.
			return string.IsNullOrWhiteSpace(type.Namespace) ? string.Empty : type.Namespace + ".";
		}

		/// <summary>
		/// Compares attribute types by FullName instead of resolving them; SingleOrDefault throws
		/// if the member carries two attributes of that type.
		/// </summary>
		public static CustomAttribute CustomAttribute<T>(this IMemberDefinition member) where T : Attribute
		{
			if (member.HasCustomAttributes == false)
				return null;

			var expectedTypeName = typeof(T).FullName;
			return member.CustomAttributes.SingleOrDefault(ca => ca.AttributeType.FullName == expectedTypeName);
		}

		// This finds the custom attribute which was used by the API Updater, not one authored by users.
		public static CustomAttribute APIUpdaterObsoleteAttribute(this IMemberDefinition entity)
		{
			if (!entity.HasCustomAttributes)
				return null;
			// Matches System.ObsoleteAttribute by FullName plus the marker text in its first
			// constructor argument; a second matching attribute makes SingleOrDefault throw.
			return entity.CustomAttributes.SingleOrDefault(attr =>
				attr.AttributeType.FullName == typeof(System.ObsoleteAttribute).FullName &&
				attr.HasConstructorArguments &&
				attr.ConstructorArguments.Count > 0 &&
				attr.ConstructorArguments[0].Value.ToString().Contains("UnityUpgradable")
			);
		}

		public static CustomAttribute GetMovedFromAttribute(this IMemberDefinition entity)
		{
			if (entity.HasCustomAttributes == false)
				return null;
			// Matched by attribute type FullName and at least one constructor argument; an
			// instance without arguments is ignored.
			return entity.CustomAttributes.SingleOrDefault(attr =>
				attr.AttributeType.FullName == "UnityEngine.Scripting.APIUpdating.MovedFromAttribute" &&
				attr.HasConstructorArguments &&
				attr.ConstructorArguments.Count >= 1
			);
		}

		public static MemberReferenceSpec AsReferenceSpec(this MethodReference self, ReferenceParserOptions options = ReferenceParserOptions.None)
		{
			// With RemovePropertyNamePrefix an accessor is described by its property name
			// ('get_Count' becomes 'Count'); a non-accessor method then gets a null name, because
			// ExtractPropertyName returns null.
			string name = options == ReferenceParserOptions.RemovePropertyNamePrefix ? self.ExtractPropertyName() : self.Name;
			// GetElementType reduces a generic instantiation such as Foo<int> to Foo before
			// describing the declaring type; parameters are described by their types only.
			var result = new MemberReferenceSpec(self.DeclaringType.GetElementType().AsReferenceSpec(), name, self.ReturnType.AsReferenceSpec(), true, self.Parameters.AsEnumerable().Select(p => p.ParameterType.AsReferenceSpec()).ToArray());
			if (self.HasGenericParameters)
				result.GenericArguments = self.GenericParameters.Select(p => p.Name).ToList();
			return result;
		}

		/// <summary>
		/// Instantiated generics yield their argument names and open definitions their parameter
		/// names, both passed through RemoveILRankInformation; non-generic types yield null.
		/// </summary>
		private static IList<string> GenericArgumentsFor(TypeReference type)
		{
			var instance = type as GenericInstanceType;
			if (instance != null)
				return instance.GenericArguments.Select(t => t.FullName.RemoveILRankInformation()).ToList();

			if (type.HasGenericParameters)
			{
				return type.GenericParameters.Select(t => t.FullName.RemoveILRankInformation()).ToList();
			}

			return null;
		}

		public static TypeReferenceSpec AsReferenceSpec(this TypeReference self)
		{
			// Array, ref and pointer wrappers are unwrapped one level at a time, then reapplied
			// around the element's spec, so int[] is described as int plus an array marker.
			if (self.IsArray)
				return ((TypeSpecification) self).ElementType.AsReferenceSpec().MakeArray();

			if (self.IsByReference)
				return ((TypeSpecification) self).ElementType.AsReferenceSpec().MakeByReference();

			if (self.IsPointer)
				return ((TypeSpecification) self).ElementType.AsReferenceSpec().MakePointer();

			// Past the wrappers, the spec starts from the namespace and cleaned name with no
			// declaring type.
			var name = self.Name.RemoveILRankInformation();
			var result = new TypeReferenceSpec(null, self.Namespace, name);

			// Generic parameters such as T are returned bare, without declaring type or generic
			// arguments.
			if (self.IsGenericParameter)
				return result;

			// Nested types describe their declaring type recursively, so A/B/C produces a chain of
			// three specs.
			if (self.DeclaringType != null)
				result.DeclaringType = self.DeclaringType.AsReferenceSpec();

			result.GenericArguments = GenericArgumentsFor(self);

			return result;
		}

		public static MemberReferenceSpec AsReferenceSpec(this EventDefinition self)
		{
			return new MemberReferenceSpec(
				self.DeclaringType.AsReferenceSpec(),
				self.Name,
				self.EventType.AsReferenceSpec());
		}

		public static MemberReferenceSpec AsReferenceSpec(this FieldReference self)
		{
			return new MemberReferenceSpec(
				self.DeclaringType.AsReferenceSpec(),
				self.Name,
				self.FieldType.AsReferenceSpec());
		}

		public static MemberReferenceSpec AsReferenceSpec(this PropertyDefinition self)
		{
			return new MemberReferenceSpec(
				self.DeclaringType.AsReferenceSpec(),
				self.Name,
				self.PropertyType.AsReferenceSpec());
		}

		/// <summary>
		/// Dispatches to the matching AsReferenceSpec overload, with methods described without
		/// RemovePropertyNamePrefix; types and other kinds throw.
		/// </summary>
		public static MemberReferenceSpec AsMemberReferenceSpec(this IMemberDefinition self)
		{
			{
				var method = self as MethodDefinition;
				if (method != null)
				{
					return method.AsReferenceSpec();
				}
			}
			{
				var property = self as PropertyDefinition;
				if (property != null)
				{
					return property.AsReferenceSpec();
				}
			}
			{
				var field = self as FieldDefinition;
				if (field != null)
				{
					return field.AsReferenceSpec();
				}
			}
			{
				var evt = self as EventDefinition;
				if (evt != null)
				{
					return evt.AsReferenceSpec();
				}
			}
			throw new InvalidOperationException($"Unsupported member definition ({self.GetType().FullName}) : {self.FullName}");
		}

		/// <summary>
		/// Lists methods, fields, properties, then events, followed by those of each base type in
		/// turn; a null type, including a base whose Resolve returns null, contributes nothing.
		/// Members redeclared in a derived type appear once per declaring type.
		/// </summary>
		public static IEnumerable<IMemberDefinition> AllMembers(this TypeDefinition type)
		{
			if (type == null)
				return new IMemberDefinition[0];

			var members = type.Methods.Cast<IMemberDefinition>().Concat(type.Fields).Concat(type.Properties).Concat(type.Events);
			return type.BaseType == null ? members : members.Concat(type.BaseType.Resolve().AllMembers());
		}

		public static MethodReturnType Clone(this MethodReturnType self)
		{
			// Builds a new MethodReturnType bound to the same method; only the owning method is
			// passed on.
			return new MethodReturnType(self.Method);
		}

		/// <summary>
		/// Unlike IsExtensionMethodFor, this checks only for ExtensionAttribute, matched by type
		/// FullName.
		/// </summary>
		public static bool IsExtensionMethod(this IMemberDefinition self)
		{
			return self.CustomAttribute<ExtensionAttribute>() != null;
		}

		public static bool IsProtectedOrProtectedInternal(this IMemberDefinition definition)
		{
			switch (definition)
			{
				case FieldDefinition field:
					// Family is protected and FamilyOrAssembly is protected internal; private
					// protected does not count.
					return field.IsFamilyOrAssembly || field.IsFamily;
				case MethodDefinition method:
					return method.IsFamilyOrAssembly || method.IsFamily;
				case PropertyDefinition property:
					// Either accessor being protected or protected internal is enough.
					return property.GetMethod.IsProtectedOrProtectedInternal() || property.SetMethod.IsProtectedOrProtectedInternal();
				case EventDefinition evt:
					return evt.AddMethod.IsProtectedOrProtectedInternal() || evt.RemoveMethod.IsProtectedOrProtectedInternal();
				default:
					return false;
			}
		}

		public static bool IsStatic(this TypeDefinition definition)
		{
			// C# static classes are emitted as abstract and sealed, so both flags together mean
			// static.
			return definition.IsSealed && definition.IsAbstract;
		}

		public static bool IsStatic(this IMemberDefinition definition)
		{
			switch (definition)
			{
				case FieldDefinition field:
					return field.IsStatic;
				case MethodDefinition method:
					return method.IsStatic;
				case PropertyDefinition property:
					// A property or event counts as static if any existing accessor is static.
					return (property.GetMethod != null && property.GetMethod.IsStatic) || (property.SetMethod != null && property.SetMethod.IsStatic);
				case EventDefinition evt:
					return (evt.AddMethod != null && evt.AddMethod.IsStatic) || (evt.RemoveMethod != null && evt.RemoveMethod.IsStatic);
				default:
					return false;
			}
		}

		public static TypeReference NamespaceProviderFor(this TypeReference t)
		{
			// Walks up to the outermost declaring type, the one that carries the namespace for
			// nested types.
			return t.DeclaringType == null ? t : NamespaceProviderFor(t.DeclaringType);
		}

		public static string MemberKindDescription(this IMemberDefinition member)
		{
			if (member is MethodDefinition)
				return "Method";
			if (member is FieldDefinition)
				return "Field";
			if (member is PropertyDefinition)
				return "Property";
			if (member is EventDefinition)
				return "Event";
			if (member is TypeDefinition)
				return "Type";
			// Unrecognised kinds get descriptive text instead of an exception.
			return "Unknown member type: " + member.GetType().FullName;
		}

		/// <summary>
		/// Wraps self in the same outer construct as template, one level only: by-ref, default
		/// array, pointer, pinned, or a generic instance reusing template's arguments; other
		/// references return self. The TypeReference case matches every remaining reference kind,
		/// so it must stay after the specific ones.
		/// </summary>
		public static TypeReference WithSameTypeModifiersAs(this TypeReference self, TypeReference template)
		{
			switch (template)
			{
				case ByReferenceType _:
					return self.MakeByReferenceType();
				case ArrayType _:
					return self.MakeArrayType();
				case PointerType _:
					return self.MakePointerType();
				case PinnedType _:
					return self.MakePinnedType();
				case GenericInstanceType instance:
					return self.MakeGenericInstanceType(instance.GenericArguments.ToArray());
				case TypeReference reference:
					return self;
				default:
					throw new NotSupportedException($"Reference type not supported: {template.GetType().FullName} ({template})");
			}
		}
	}
}
