/*
 * Covers each update-rule config type: how it builds its updated reference from the constructor
 * strings, how it prints, and how Accept dispatches to the matching IUpdateStepConfigVisitor
 * overload. KindVisitor returns a fixed label per overload so a whole list of rules can be checked
 * against expected labels in one assertion. The last test covers extension helpers on rules and
 * parsed references.
 */
using System;
using System.Linq;
using APIUpdater.Framework.Configuration;
using APIUpdater.Framework.Util;
using Xunit;

namespace APIUpdater.Framework.Tests
{
    public class RuleKindTests
    {
        /// <summary>
        /// Each Visit overload returns a distinct label, so a rule reaching the wrong overload
        /// shows up as a mismatched string.
        /// </summary>
        private class KindVisitor : IUpdateStepConfigVisitor<string>
        {
            public string Visit(TypeReferenceUpdateConfig tur) => "type";
            public string Visit(MemberReferenceReplacementConfig mrr) => "member";
            public string Visit(MemberReferenceRemoverConfig mrr) => "remover";
            public string Visit(MethodRetargetConfig mr) => "retarget";
            public string Visit(PropertyGetReplacementConfig pgrc) => "property get";
            public string Visit(ImplicitlyConvertibleMemberTypeChangeConfig icmtc) => "implicit";
            public string Visit(StringBasedMethodReplacerConfig sbmr) => "string based";
            public string Visit(MethodSignatureChangeConfig msc) => "signature";
            public string Visit(MoveToNamespaceConfig mtn) => "namespace";
            public string Visit(AssemblyReferenceUpdateConfig arc) => "assembly";
            public string Visit(PropertyCasing pc) => "casing";
        }

        [Fact]
        public void ReplacementRules_GiveTheirTargetAndPrintBoth()
        {
            var type = new TypeReferenceUpdateConfig("Old.Widget", "New.Widget");
            var member = new MemberReferenceReplacementConfig("Ns.Type::Count", "Ns.Type::Total");

            // For a type rule, Target and Updated are the same object.
            Assert.Same(type.Target, type.Updated);
            Assert.Equal("Old.Widget -> New.Widget", type.ToString());
            // Member strings given without an element type print with "*" on both sides of the
            // arrow.
            Assert.Equal("* Ns.Type::Count -> * Ns.Type::Total", member.ToString());
        }

        [Fact]
        public void MethodRetarget_SwapsDeclaringTypeAndFirstParameter()
        {
            // The updated member keeps the original return type System.Void even though the target
            // string leaves it out.
            var rule = new MethodRetargetConfig("System.Void Ns.Host::Attach(Ns.Part)", "Ns.Part::Attach(Ns.Host)");

            Assert.Equal("System.Void Ns.Part::Attach(Ns.Host)", rule.Updated.ToString());
        }

        [Fact]
        public void MethodSignatureChange_DropsTheMarkedPositions()
        {
            // "!1" marks zero-based parameter index 1 for removal and "keep" drops nothing, so
            // (int, string, bool) becomes (int,bool).
            var rule = new MethodSignatureChangeConfig("Ns.Type::Run(int, string, bool)", "!1,keep");

            Assert.Equal("* Ns.Type::Run(int,bool)", rule.Updated.ToString());
            Assert.Equal(new[] { 1 }, rule.Removals);
        }

        [Fact]
        public void GenericReplacements_CallTheGenericFormOnT()
        {
            // The property read becomes a GetComponent<T>() call, and the string-parameter Add
            // becomes Add<T>() with no parameters.
            var propertyGet = new PropertyGetReplacementConfig("Ns.Type::body", "Ns.Body");
            var stringBased = new StringBasedMethodReplacerConfig("Ns.Type::Add(string)");

            Assert.Equal("* Ns.Type::GetComponent<T>()", propertyGet.Updated.ToString());
            Assert.Equal("* Ns.Type::Add<T>()", stringBased.Updated.ToString());
        }

        [Fact]
        public void ImplicitlyConvertibleTypeChange_AcceptsOnlyImplicitConversions()
        {
            // Decimal has an implicit operator from Int32, and String assigns to Object by
            // reference; Int32 from String has neither, and an element type that cannot be
            // resolved is refused too.
            var viaOperator = new ImplicitlyConvertibleMemberTypeChangeConfig("System.Decimal Ns.Type::Value", typeof(int));
            var viaAssignment = new ImplicitlyConvertibleMemberTypeChangeConfig("System.Object Ns.Type::Value", typeof(string));

            Assert.Equal("System.Int32 Ns.Type::Value", viaOperator.Updated.ToString());
            Assert.Equal("System.String Ns.Type::Value", viaAssignment.Updated.ToString());
            Assert.Throws<ArgumentException>(() => new ImplicitlyConvertibleMemberTypeChangeConfig("System.Int32 Ns.Type::Value", typeof(string)));
            Assert.Throws<ArgumentException>(() => new ImplicitlyConvertibleMemberTypeChangeConfig("Ns.Unknown Ns.Type::Value", typeof(string)));
        }

        [Fact]
        public void NamespaceCasingAndRemoval_ChangeOnlyTheirPart()
        {
            // MoveToNamespace keeps the assembly and type name and swaps only the namespace;
            // PropertyCasing upper-cases the first letter of the member name; a remover's Updated
            // is the shared Null member.
            Assert.Equal("[Lib] New.Widget", new MoveToNamespaceConfig("[Lib] Old.Widget", "New").Updated.ToString());
            Assert.Equal("* Ns.Type::Enabled", new PropertyCasing("Ns.Type::enabled").Updated.ToString());
            Assert.Same(MemberReferenceSpec.Null, new MemberReferenceRemoverConfig("Ns.Type::Gone").Updated);
        }

        [Fact]
        public void AssemblyReferenceUpdate_MatchesByRegularExpression()
        {
            // Source is a regular expression: the anchors and optional group match "Old.Lib" or
            // any dotted suffix, while the escaped dot rejects "OldXLib".
            var rule = new AssemblyReferenceUpdateConfig(@"^Old\.Lib(\..*)?$", "New.Lib");

            Assert.Matches(rule.Source, "Old.Lib.Core");
            Assert.DoesNotMatch(rule.Source, "OldXLib");
            Assert.Equal("New.Lib", rule.Target.Name);
        }

        [Fact]
        public void Accept_CallsTheOverloadOfEachKind()
        {
            var visitor = new KindVisitor();
            // One rule of every kind, paired with its expected label.
            var rules = new (IUpdateStepConfig Rule, string Kind)[]
            {
                (new TypeReferenceUpdateConfig("A.B", "A.C"), "type"),
                (new MemberReferenceReplacementConfig("A.B::C", "A.B::D"), "member"),
                (new MemberReferenceRemoverConfig("A.B::C"), "remover"),
                (new MethodRetargetConfig("A.B::C(A.D)", "A.D::C(A.B)"), "retarget"),
                (new PropertyGetReplacementConfig("A.B::c", "A.C"), "property get"),
                (new ImplicitlyConvertibleMemberTypeChangeConfig("System.Object A.B::C", typeof(string)), "implicit"),
                (new StringBasedMethodReplacerConfig("A.B::C(string)"), "string based"),
                (new MethodSignatureChangeConfig("A.B::C(int)", "!0"), "signature"),
                (new MoveToNamespaceConfig("A.B", "C"), "namespace"),
                (new AssemblyReferenceUpdateConfig("A", "B"), "assembly"),
                (new PropertyCasing("A.B::c"), "casing"),
            };

            Assert.Equal(rules.Select(r => r.Kind), rules.Select(r => r.Rule.Accept(visitor)));
        }

        [Fact]
        public void ConfigExtensions_ReadTheRuleShape()
        {
            var provider = new ConfigurationProvider(new TypeReferenceUpdateConfig("Ns.Old", "Ns.New"));
            // A target with no declaring type before "::" counts as a simple-name replacement.
            var simpleName = new MemberReferenceReplacementConfig("Ns.Old::Count", "System.Int32 ::Total");
            var qualified = new MemberReferenceReplacementConfig("Ns.Other::Count", "Ns.Other::Total");

            Assert.True(simpleName.IsSimpleNameReplacement());
            Assert.False(qualified.IsSimpleNameReplacement());
            // For the simple-name rule the declaring type is taken from the source after the
            // provider's type rules apply, so Ns.Old maps to Ns.New; the qualified rule gives
            // Ns.Other, which no type rule touches.
            Assert.Equal("Ns.New", simpleName.UpdatedSourceTypeReference(provider).ToString());
            Assert.Equal("Ns.Other", qualified.UpdatedSourceTypeReference(provider).ToString());
            // "(*)" reads as keeping the original parameter list; an explicit list does not.
            Assert.True("Ns.Type::Run(*)".ParseMember().HasSameParameterListAsOriginal());
            Assert.False("Ns.Type::Run(int)".ParseMember().HasSameParameterListAsOriginal());
            // With qualification ignored, Run matches a Run on any type.
            Assert.True("Ns.Type::Run".ParseMember().IgnoringQualification().Matches("Any.Where::Run".ParseMember()));
            // The IL name swaps the angle brackets for a backtick and the argument count: two
            // arguments give `2.
            Assert.Equal("Ns.Map`2", "Ns.Map<K,V>".ParseType().ToILQualifiedName());
        }
    }
}
