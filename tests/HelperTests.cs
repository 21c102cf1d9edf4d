/*
 * Tests the Cecil-side helpers against this assembly's fixture types. It covers readable names,
 * accessor naming, accessibility text, type shapes carried between Cecil references and parsed
 * specs, base-type member lookup, namespace moves, name building, and the site text reported
 * during a visitor walk. The test class loads Module and Members once.
 */
using System.Collections.Generic;
using System.Linq;
using APIUpdater.Framework.Configuration;
using APIUpdater.Framework.Util;
using Mono.Cecil;
using Mono.Cecil.Rocks;
using Unity.Cecil.Visitor;
using Xunit;

namespace APIUpdater.Framework.Tests
{
    public class HelperTests
    {
        /// <summary>
        /// The module is read once from the test assembly on disk and shared by every test in the
        /// class.
        /// </summary>
        private static readonly ModuleDefinition Module = ModuleDefinition.ReadModule(typeof(HelperTests).Assembly.Location);
        private static readonly TypeDefinition Members = Module.GetType("Fixtures.Helpers.Members");

        private class SiteCollector : Visitor
        {
            public readonly List<string> Sites = new List<string>();

            /// <summary>
            /// Records the site text for fixture types only, then calls the base method so that
            /// nested types and members are still visited. Without that call, Guard would never be
            /// reached.
            /// </summary>
            protected override void Visit(TypeDefinition typeDefinition, Context context)
            {
                if (typeDefinition.FullName.StartsWith("Fixtures.Helpers."))
                    Sites.Add(context.ReferenceSiteDetails());
                base.Visit(typeDefinition, context);
            }

            /// <summary>
            /// Guard's context has Members as its parent, which gives the third expected site.
            /// </summary>
            protected override void Visit(MethodDefinition methodDefinition, Context context)
            {
                if (methodDefinition.Name == "Guard")
                    Sites.Add(context.ReferenceSiteDetails());
            }
        }

        [Fact]
        public void HumanReadable_WritesNestedGenericTypesWithTheirParameters()
        {
            var inner = Module.GetType("Fixtures.Helpers.Outer`1").NestedTypes.Single();

            // Inner declares one parameter, but its IL generic parameters include the outer T, so
            // the readable name lists both T and U.
            Assert.Equal("Fixtures.Helpers.Outer<T>/Inner<T,U>", inner.HumanReadable());
        }

        [Fact]
        public void AccessorNames_KeepTheirPrefixOrBecomeThePropertyName()
        {
            var getter = Members.Properties.Single().GetMethod;
            var guard = Members.Methods.Single(m => m.Name == "Guard");

            // Renaming an accessor keeps its get_ prefix, while a plain method takes the new name
            // unchanged.
            Assert.Equal("get_Title", getter.FixMethodName("Title"));
            Assert.Equal("Check", guard.FixMethodName("Check"));
            // For an accessor, the full name reads like the property, with no get_ prefix or
            // parameter list.
            Assert.Equal("System.String Fixtures.Helpers.Members::Name", getter.FullMethodName());
            Assert.Equal(guard.FullName, guard.FullMethodName());
        }

        [Fact]
        public void GetAccessibility_ReadsEachMemberKind()
        {
            Assert.Equal("internal", Members.Fields.Single(f => f.Name == "Hidden").GetAccessibility());
            // Name has a public getter and a private setter, and the property is expected to
            // report private.
            Assert.Equal("private", Members.Properties.Single().GetAccessibility());
            Assert.Equal("protected", Members.Methods.Single(m => m.Name == "Guard").GetAccessibility());
            Assert.Equal("public", Members.Events.Single().GetAccessibility());
        }

        [Fact]
        public void TypeShapes_CarryOverBetweenCecilAndSpecs()
        {
            var intArray = Module.TypeSystem.Int32.MakeArrayType();

            // The array shape of int[] is copied onto string.
            Assert.Equal("System.String[]", Module.TypeSystem.String.WithSameTypeModifiersAs(intArray).FullName);
            // A parsed plain name takes on the array shape of the Cecil reference it is matched
            // against.
            Assert.True("Ns.Type".ParseType().MatchingCecil(intArray).IsArray);
            // Turning the C#-style generic name into a Cecil reference adds the IL arity suffix
            // `1.
            Assert.Equal("Ns.List`1<T>", "Ns.List<T>".ParseType().AsTypeReference(Module, Module).FullName);
            // For List<int>[], the spec keeps the generic arguments of the element type.
            Assert.Equal(new[] { "System.Int32" }, Module.ImportReference(typeof(List<int>[])).AsReferenceSpec().GenericArguments);
            // For int[]&, the spec still reports an array beneath the by-ref mark.
            Assert.True(intArray.MakeByReferenceType().AsReferenceSpec().IsArray);
        }

        [Fact]
        public void AllMembers_IncludesThoseOfTheBaseType()
        {
            var host = Module.GetType("Fixtures.Collection.Host");

            // Reset is declared only on HostBase, so finding it proves that base types are walked.
            Assert.Contains(host.AllMembers(), m => m.Name == "Reset" && m.DeclaringType.Name == "HostBase");
        }

        [Fact]
        public void NamespaceChangeMixin_MovesTheOuterTypeOfANestedName()
        {
            var configs = new List<MoveToNamespaceConfig> { new MoveToNamespaceConfig("Old.Outer", "New") };

            // A rule for Old.Outer also moves names nested beneath it and keeps their trailing
            // part.
            Assert.Equal("New.Outer.Inner", new NamespaceChangeMixin("Old.Outer.Inner", configs).Replacement);
            Assert.Equal("New.Outer", new NamespaceChangeMixin("Old.Outer", configs).Replacement);
            // A name outside the moved prefix gets no config at all.
            Assert.Null(new NamespaceChangeMixin("Other.Inner", configs).Config);
        }

        [Fact]
        public void Names_AreBuiltFromTheirParts()
        {
            SimpleName name = "Ns.Name";

            // The prefix comes from the capitals of "MyLongName", lowercased, followed by the two
            // numbers. Only the prefix is asserted.
            Assert.StartsWith("mln_3_4_", UniqueNameProvider.Instance.MakeName("MyLongName", 3, 4));
            Assert.Equal(("Ns", "Name", "Ns.Name"), (name.Namespace, name.Name, name.FullName));
            // References made from the same path compare equal, and ToString gives the path back.
            Assert.Equal(AssemblyReference.FromPath("a.dll"), AssemblyReference.FromPath("a.dll"));
            Assert.NotEqual(AssemblyReference.FromPath("a.dll"), AssemblyReference.FromPath("b.dll"));
            Assert.Equal("a.dll", AssemblyReference.FromPath("a.dll").ToString());
        }

        [Fact]
        public void ReferenceSiteDetails_NamesTheParentOfAVisitedElement()
        {
            var collector = new SiteCollector();
            Module.Assembly.Accept(collector);

            // A top-level type's context has no parent, which produces the empty string. Nested
            // types and members yield their parent's full name followed by a space.
            Assert.Contains("", collector.Sites);
            Assert.Contains("Fixtures.Helpers.Outer`1 ", collector.Sites);
            Assert.Contains("Fixtures.Helpers.Members ", collector.Sites);
        }
    }
}
