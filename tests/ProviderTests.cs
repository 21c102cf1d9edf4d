/*
 * Checks how ConfigurationProvider sorts rules into per-kind lists, how setting Target narrows
 * those lists to one updater type and then locks the provider, and how
 * ConfigurationProviderAggregator chains providers in order and passes Target down to them. Each
 * test builds small rules from short type and member strings, wraps them in providers and compares
 * the lists they expose.
 */
using System;
using System.Linq;
using APIUpdater.Framework.Configuration;
using Xunit;

namespace APIUpdater.Framework.Tests
{
    public class ProviderTests
    {
        [Fact]
        public void Provider_FilesEachEntryUnderItsExactKind()
        {
            // The retarget rule is a member-level rule too, yet it must show up only in
            // MethodRetargets and not in MemberReferencesToReplace, so rules are filed by their
            // exact kind.
            var retarget = new MethodRetargetConfig("A.B::C(A.D)", "A.D::C(A.B)");
            var member = new MemberReferenceReplacementConfig("A.B::C", "A.B::D");
            var type = new TypeReferenceUpdateConfig("A.B", "A.C");

            var provider = new ConfigurationProvider(retarget, member, type);

            Assert.Equal(new[] { retarget }, provider.MethodRetargets);
            Assert.Equal(new[] { member }, provider.MemberReferencesToReplace);
            Assert.Equal(new[] { type }, provider.TypesToReplace);
            // All counts every rule whatever its kind: three here.
            Assert.Equal(3, provider.All.Count);
        }

        [Fact]
        public void Target_KeepsThatUpdaterTypeThenRefusesChanges()
        {
            var scripts = new TypeReferenceUpdateConfig("A.B", "A.C", APIUpdaterType.Scripts);
            var assemblies = new TypeReferenceUpdateConfig("A.D", "A.E", APIUpdaterType.Assemblies);
            var both = new TypeReferenceUpdateConfig("A.F", "A.G");
            var provider = new ConfigurationProvider(scripts);
            provider.Add(new ConfigurationProvider(assemblies, both));

            // Setting the same target twice is accepted; only the first set takes effect and the
            // second must not throw.
            provider.Target = APIUpdaterType.Scripts;
            provider.Target = APIUpdaterType.Scripts;

            // The rule built without an updater type passes the Scripts filter, while the
            // Assemblies-only rule drops out of TypesToReplace but still counts in All.
            Assert.Equal(new[] { scripts, both }, provider.TypesToReplace);
            Assert.Equal(3, provider.All.Count);
            // Once a target is set, both adding a provider and switching to another target throw.
            Assert.Throws<InvalidOperationException>(() => provider.Add(new ConfigurationProvider()));
            Assert.Throws<InvalidOperationException>(() => provider.Target = APIUpdaterType.Assemblies);
        }

        [Fact]
        public void Aggregator_GivesTheFirstProvidersEntriesThenTheSeconds()
        {
            var first = new ConfigurationProvider(new TypeReferenceUpdateConfig("A.B", "A.C", APIUpdaterType.Scripts));
            var extra = new TypeReferenceUpdateConfig("A.D", "A.E", APIUpdaterType.Assemblies);
            var second = new ConfigurationProvider(new TypeReferenceUpdateConfig("A.F", "A.G", APIUpdaterType.Scripts));
            // An aggregator can nest another aggregator and take a bare rule next to providers;
            // entries come out in argument order.
            var aggregator = new ConfigurationProviderAggregator(new ConfigurationProviderAggregator(first, extra), second);

            Assert.Equal(first.All.Append(extra).Concat(second.All), aggregator.All);

            aggregator.Target = APIUpdaterType.Scripts;

            // Setting the target on the outer aggregator reaches providers nested inside the inner
            // one.
            Assert.Equal(APIUpdaterType.Scripts, first.Target);
            Assert.Equal(APIUpdaterType.Scripts, second.Target);
            Assert.Equal(first.TypesToReplace.Concat(second.TypesToReplace), aggregator.TypesToReplace);
        }
    }
}
