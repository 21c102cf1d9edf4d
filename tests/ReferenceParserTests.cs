/*
 * Pins down the text forms ReferenceParser reads: an optional [Assembly] prefix, a dotted
 * namespace, '/' for nested types, angle-bracket generic arguments, trailing [], * or & modifiers,
 * and members written as "ElementType DeclaringType::Name(params)". It also checks that ToString
 * gives the parsed text back, and that ParseType and ParseMember work as string extensions as
 * well.
 */
using System;
using System.Linq;
using APIUpdater.Framework.Configuration;
using APIUpdater.Framework.Util;
using Xunit;

namespace APIUpdater.Framework.Tests
{
    public class ReferenceParserTests
    {
        [Fact]
        public void ParseType_ReadsAssemblyNamespaceAndName()
        {
            // The last dot splits namespace from name: "Ns.Sub.Type" gives namespace "Ns.Sub" and
            // name "Type".
            var type = ReferenceParser.ParseType("[Lib] Ns.Sub.Type");

            Assert.Equal("Lib", type.DefiningAssembly);
            Assert.Equal("Ns.Sub", type.Namespace);
            Assert.Equal("Type", type.EntityName);
            Assert.Equal("[Lib] Ns.Sub.Type", type.ToString());
        }

        [Fact]
        public void ParseType_ChainsNestedTypes()
        {
            // The part after '/' becomes the entity and the part before is parsed as its declaring
            // type; the inner type reports the outer's namespace as DeclaredNamespace and carries
            // the same assembly.
            var inner = "[Lib] Ns.Outer/Inner".ParseType();

            Assert.Equal("Inner", inner.EntityName);
            Assert.Equal("Outer", inner.DeclaringType.EntityName);
            Assert.Equal("Ns", inner.DeclaredNamespace);
            Assert.Equal("Lib", inner.DefiningAssembly);
            Assert.Equal("[Lib] Ns.Outer/Inner", inner.ToString());
        }

        [Fact]
        public void ParseType_ReadsGenericArgumentsAndModifiers()
        {
            // Arguments split only on top-level commas, so the comma inside int[,] stays with its
            // argument.
            var generic = ReferenceParser.ParseType("Ns.Map<string, int[,]>");
            Assert.Equal(new[] { "string", "int[,]" }, generic.GenericArguments);
            Assert.Equal("Map", generic.EntityName);

            Assert.True(ReferenceParser.ParseType("Ns.Type[]").IsArray);
            Assert.True(ReferenceParser.ParseType("Ns.Type*").IsPointer);
            Assert.True(ReferenceParser.ParseType("Ns.Type&").IsRef);
            // A lone "*" yields the shared Wildcard instance rather than a new spec.
            Assert.Same(TypeReferenceSpec.Wildcard, ReferenceParser.ParseType("*"));
        }

        [Fact]
        public void ParseMember_ReadsElementTypeDeclaringTypeAndParameters()
        {
            // The token before the first space is the element (return) type; the declaring type
            // keeps its assembly prefix.
            var member = ReferenceParser.ParseMember("System.Int32 [Lib] Ns.Type::Count(System.String, int[])");

            Assert.Equal("System.Int32", member.ElementType.ToString());
            Assert.Equal("[Lib] Ns.Type", member.DeclaringType.ToString());
            Assert.Equal("Count", member.MemberName);
            Assert.True(member.IsMethod);
            Assert.Equal(new[] { "System.String", "int[]" }, member.ParameterTypes.Select(p => p.ToString()));
        }

        [Fact]
        public void ParseMember_TellsAnEmptyParameterListFromNone()
        {
            // Parentheses, even empty, mark a method; without them the member is not a method,
            // gets a wildcard element type and prints it as "*".
            var method = "Ns.Type::Run()".ParseMember();
            var field = "Ns.Type::Run".ParseMember();

            Assert.True(method.IsMethod);
            Assert.False(field.IsMethod);
            Assert.Same(TypeReferenceSpec.Wildcard, field.ElementType);
            Assert.Equal("* Ns.Type::Run()", method.ToString());
            Assert.Equal("* Ns.Type::Run", field.ToString());
        }

        [Fact]
        public void ParseMember_ReadsMemberGenericArguments()
        {
            var member = ReferenceParser.ParseMember("T Ns.Type::Get<T, U>(U)");

            Assert.Equal("Get", member.MemberName);
            Assert.Equal(new[] { "T", "U" }, member.GenericArguments);
        }

        [Fact]
        public void Parse_GivesTheRequestedKindAndRefusesOthers()
        {
            Assert.IsType<TypeReferenceSpec>(ReferenceParser.Parse<TypeReferenceSpec>("Ns.Type"));
            Assert.IsType<MemberReferenceSpec>(ReferenceParser.Parse<MemberReferenceSpec>("Ns.Type::M"));
            // Asking for the interface instead of a concrete spec type is refused with
            // ArgumentException.
            Assert.Throws<ArgumentException>(() => ReferenceParser.Parse<IEntityReference>("Ns.Type"));
        }
    }
}
