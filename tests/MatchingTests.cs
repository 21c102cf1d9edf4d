/*
 * Tests how parsed type and member specs match candidates, hash and clone. It also covers how an
 * exemption list filters specs, how a comparer folds rules that share a source, and how FindMatch
 * chooses among rules. The pattern is always the receiver of Matches and may hold "*" wildcards,
 * while each candidate is a concrete name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using APIUpdater.Framework.Configuration;
using APIUpdater.Framework.Util;
using Xunit;

namespace APIUpdater.Framework.Tests
{
    public class MatchingTests
    {
        /// <summary>
        /// A wildcard may stand for an assembly, a namespace or a name. A nested path must match as
        /// a whole, and array, pointer and by-ref marks must agree. Generic argument names may
        /// differ, but their count may not, and a generic pattern does not match a non-generic
        /// name.
        /// </summary>
        [Theory]
        [InlineData("[*] Ns.Type", "[Lib] Ns.Type", true)]
        [InlineData("*.Type", "Other.Type", true)]
        [InlineData("Ns.*", "Ns.Anything", true)]
        [InlineData("Ns.Type", "Other.Type", false)]
        [InlineData("Ns.Outer/Inner", "Ns.Outer/Inner", true)]
        [InlineData("Ns.Outer/Inner", "Ns.Inner", false)]
        [InlineData("Ns.Type[]", "Ns.Type", false)]
        [InlineData("Ns.Type *", "Ns.Type", false)]
        [InlineData("Ns.Type&", "Ns.Type", false)]
        [InlineData("Ns.List<A>", "Ns.List<B>", true)]
        [InlineData("Ns.List<A>", "Ns.List<A,B>", false)]
        [InlineData("Ns.List<A>", "Ns.List", false)]
        public void TypeSpecs_Match(string pattern, string candidate, bool expected)
        {
            Assert.Equal(expected, pattern.ParseType().Matches(candidate.ParseType()));
        }

        /// <summary>
        /// A member wildcard covers any member of the type, and return types must agree. Generic
        /// parameters are matched by position rather than by name, so T against U in the fourth
        /// case fails, and the parameter counts must agree.
        /// </summary>
        [Theory]
        [InlineData("Ns.Type::*", "System.Int32 Ns.Type::Count", true)]
        [InlineData("System.Int32 Ns.Type::Count", "System.String Ns.Type::Count", false)]
        [InlineData("T Ns.Type::Get<T>(T)", "U Ns.Type::Get<U>(U)", true)]
        [InlineData("T Ns.Type::Get<T,U>(T)", "U Ns.Type::Get<T,U>(U)", false)]
        [InlineData("Ns.Type::Run(int)", "Ns.Type::Run(int, int)", false)]
        public void MemberSpecs_Match(string pattern, string candidate, bool expected)
        {
            Assert.Equal(expected, pattern.ParseMember().Matches(candidate.ParseMember()));
        }

        [Fact]
        public void EqualSpecs_HashAlikeAndClonesKeepTheirShape()
        {
            // Parsing the same text twice yields specs that are equal and hash alike, which lets
            // the set find the second one.
            var members = new HashSet<MemberReferenceSpec> { "Ns.Type::Run(int, string)".ParseMember() };

            Assert.Contains("Ns.Type::Run(int, string)".ParseMember(), members);
            // Changing the namespace on a clone keeps its pointer mark.
            Assert.Equal("Other.Type*".ParseType(), "Ns.Type*".ParseType().CloneWithNamespace("Other"));
        }

        [Fact]
        public void Exemption_IgnoresWhatAnyEntryMatches()
        {
            // One list can hold both type specs and member specs, and each candidate is checked
            // against every entry.
            var exemption = new UpdateConfigurationExemption(new List<IEntityReference> { "Ns.Kept".ParseType(), "Ns.Type::*".ParseMember() });

            Assert.True(exemption.ShouldIgnore("Ns.Kept".ParseType()));
            Assert.False(exemption.ShouldIgnore("Ns.Other".ParseType()));
            // A member entry with a wildcard covers every member of its type.
            Assert.True(exemption.ShouldIgnore("Ns.Type::Count".ParseMember()));
            Assert.False(exemption.ShouldIgnore("Ns.Other::Count".ParseMember()));
        }

        [Fact]
        public void SameSourceComparer_FoldsRulesThatAWildcardSourceCovers()
        {
            var rules = new IUpdateStepConfig[]
            {
                new MemberReferenceReplacementConfig("Ns.Type::*", "Ns.New::*"),
                new MemberReferenceReplacementConfig("Ns.Type::Count", "Ns.New::Total"),
                new MemberReferenceReplacementConfig("Ns.Other::Count", "Ns.New::Total"),
            };

            // The wildcard rule and the Ns.Type::Count rule fold into one, while Ns.Other::Count
            // stays separate, which gives 2.
            Assert.Equal(2, rules.Distinct(UpdateStepConfigSameSourceComparer.Instace).Count());
        }

        [Fact]
        public void FindMatch_PrefersTheSpecificRuleAndRefusesTwo()
        {
            var specific = new MemberReferenceReplacementConfig("Ns.Type::Count", "Ns.Type::Total");
            var wildcard = new MemberReferenceReplacementConfig("Ns.Type::*", "Ns.New::*");
            var another = new MemberReferenceReplacementConfig("Ns.Type::Count", "Ns.Type::Sum");
            var count = "Ns.Type::Count".ParseMember();

            // With the specific rule listed first, it wins for Count, and the wildcard still
            // serves other members of the type.
            Assert.Same(specific, new[] { specific, wildcard }.FindMatch(count));
            Assert.Same(wildcard, new[] { specific, wildcard }.FindMatch("Ns.Type::Size".ParseMember()));
            Assert.Null(new[] { specific }.FindMatch("Ns.Other::Count".ParseMember()));
            // Listing the wildcard first makes the same lookup throw, so the order of rules
            // matters. Two specific rules for one member throw as well.
            Assert.ThrowsAny<Exception>(() => new[] { wildcard, specific }.FindMatch(count));
            Assert.ThrowsAny<Exception>(() => new[] { specific, another }.FindMatch(count));
        }
    }
}
