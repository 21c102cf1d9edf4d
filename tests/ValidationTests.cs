/*
 * Runs ConfigurationValidator over small rule sets against types in the Fixtures.Validation
 * namespace, loaded from this test assembly's own file, and checks IsValid and the messages in
 * InvalidEntries. Validator builds a validator with an empty assembly list and optional
 * exemptions; Validated also runs IsValid once so tests can read InvalidEntries afterwards. Cases
 * cover targets that exist, member and type mismatches, transitive rule chains and exempted rules.
 */
using System.Collections.Generic;
using APIUpdater.Framework.Configuration;
using APIUpdater.Framework.Configuration.Validator;
using APIUpdater.Framework.Util;
using Mono.Cecil;
using Xunit;

namespace APIUpdater.Framework.Tests
{
    public class ValidationTests
    {
        /// <summary>
        /// Prefix for fixture type names, joined to short names such as "Members::Count".
        /// </summary>
        private const string Ns = "Fixtures.Validation.";

        private static ConfigurationValidator Validator(IList<IEntityReference> exemptions, params IUpdateStepConfig[] rules)
        {
            // The only search path is this test assembly's location, so fixture types must be
            // built into the same assembly.
            var paths = new[] { typeof(ValidationTests).Assembly.Location };
            return new ConfigurationValidator(new ConfigurationProvider(rules), new List<AssemblyDefinition>(), paths, exemptions);
        }

        private static ConfigurationValidator Validated(params IUpdateStepConfig[] rules)
        {
            var validator = Validator(null, rules);
            validator.IsValid();
            return validator;
        }

        [Fact]
        public void RulesWhoseTargetsExist_AreValid()
        {
            // Covers a type move, a renamed member, a renamed method, a method renamed to a
            // generic one, and a method on a type that a type rule moves; a rule whose source is
            // only another rule's source is not a chain.
            var validator = Validator(null,
                new TypeReferenceUpdateConfig(Ns + "Same", Ns + "Target"),
                new MemberReferenceReplacementConfig(Ns + "Members::Count", Ns + "Members::Total"),
                new MemberReferenceReplacementConfig(Ns + "Members::Run(System.Int32)", Ns + "Members::Walk(System.Int32)"),
                new MemberReferenceReplacementConfig(Ns + "Members::Run(System.Int32)", Ns + "Members::Stroll<T>(System.Int32)"),
                new MemberReferenceReplacementConfig(Ns + "Moved::Run(System.Int32)", Ns + "Members::Walk(System.Int32)"),
                new TypeReferenceUpdateConfig(Ns + "Moved", Ns + "Target"));

            Assert.True(validator.IsValid());
            Assert.Empty(validator.InvalidEntries);
        }

        [Theory]
        [InlineData("Members::Count", "Members::Missing", "Target of update not found")]
        [InlineData("Members::Spin()", "Members::Walk(System.Int32)", "Virtual/Abstract methods")]
        [InlineData("Members::Count", "Members::Hidden", "is less accessible than original")]
        [InlineData("Members::Run(System.Int32)", "Members::Jog(System.String)", "Signature of target method differs")]
        [InlineData("Members::Run(System.Int32)", "Members::Spin()", "Signature of target method differs")]
        [InlineData("Members::Run(System.Int32)", "Members::Walk", "Do you mean Walk(*)")]
        public void MemberRule_IsReported(string source, string target, string expected)
        {
            var validator = Validated(new MemberReferenceReplacementConfig(Ns + source, Ns + target));

            Assert.Contains(validator.InvalidEntries, e => e.Contains(expected));
        }

        [Theory]
        [InlineData("Nowhere", "Type Fixtures.Validation.Nowhere not found")]
        [InlineData("Target", "[MISSING MEMBER] System.Int32 Fixtures.Validation.Target.Dropped")]
        [InlineData("Target", "[TYPE MISMATCH] System.String Fixtures.Validation.Target::Size() (expected: System.Int32)")]
        [InlineData("Target", "[MISSING MEMBER] System.EventHandler Fixtures.Validation.Target.Clicked")]
        [InlineData("Target", "[TYPE MISMATCH] System.Action Fixtures.Validation.Target::Changed (expected: System.EventHandler)")]
        [InlineData("Target", "[MISSING TYPE] Inner type Fixtures.Validation.Target.Inner does not exist")]
        public void TypeRule_IsReported(string target, string expected)
        {
            var validator = Validated(new TypeReferenceUpdateConfig(Ns + "Source", Ns + target));

            Assert.Contains(validator.InvalidEntries, e => e.Contains(expected));
        }

        [Fact]
        public void TypeRule_LeavesOutNonPublicProperties()
        {
            // No message may mention Secret; per the test name, non-public properties are left out
            // of the comparison.
            var validator = Validated(new TypeReferenceUpdateConfig(Ns + "Source", Ns + "Target"));

            Assert.DoesNotContain(validator.InvalidEntries, e => e.Contains("Secret"));
        }

        [Fact]
        public void RuleWhoseResultIsAnotherRulesSource_IsTransitive()
        {
            // The chain is reported whichever order the two rules come in; a member rule whose
            // declaring type is a type rule's target also forms one, printed with the member's
            // wildcard element type.
            var typeChain = Validated(new TypeReferenceUpdateConfig("Ns.A", "Ns.B"), new TypeReferenceUpdateConfig("Ns.B", "Ns.C"));
            var laterTypeChain = Validated(new TypeReferenceUpdateConfig("Ns.B", "Ns.C"), new TypeReferenceUpdateConfig("Ns.A", "Ns.B"));
            var memberOnMovedType = Validated(new TypeReferenceUpdateConfig("Ns.A", "Ns.B"), new MemberReferenceReplacementConfig("Ns.B::X", "Ns.B::Y"));

            Assert.Contains(typeChain.InvalidEntries, e => e.Contains("Transitive configuration found:\nNs.A -> Ns.B -> Ns.C"));
            Assert.Contains(laterTypeChain.InvalidEntries, e => e.Contains("Transitive configuration found:\nNs.A -> Ns.B -> Ns.C"));
            Assert.Contains(memberOnMovedType.InvalidEntries, e => e.Contains("Transitive configuration found:\nNs.A -> Ns.B -> * Ns.B::Y"));
        }

        [Fact]
        public void ExemptedRule_IsSkippedAndCounted()
        {
            var rule = new MemberReferenceReplacementConfig(Ns + "Members::Count", Ns + "Members::Missing");
            // The exemption is the rule's source parsed as a member; the missing target would
            // otherwise fail as in the first MemberRule_IsReported row, but here IsValid holds and
            // Ignored counts the one skipped rule.
            var validator = Validator(new List<IEntityReference> { (Ns + "Members::Count").ParseMember() }, rule);

            Assert.True(validator.IsValid());
            Assert.Equal(1, validator.Ignored);
        }
    }
}
