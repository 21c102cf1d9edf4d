/*
 * Tests that rules are collected from Obsolete and MovedFrom attributes. Most tests read this test
 * assembly, whose fixture types carry those attributes, through
 * ObsoleteAttributeBasedConfigurationFactory. One test builds an assembly in memory with Cecil to
 * reach the throwing path, and the last merges several assemblies through
 * ComputeConfigurationProvider.
 */
using System;
using System.Linq;
using APIUpdater.Framework.Configuration;
using APIUpdater.Framework.Util;
using Mono.Cecil;
using UnityEngine.Scripting.APIUpdating;
using Xunit;

namespace APIUpdater.Framework.Tests
{
    public class CollectionTests
    {
        private static readonly string TestAssemblyPath = typeof(CollectionTests).Assembly.Location;

        private static ConfigurationProvider Collected()
        {
            // Each call builds a fresh provider from the assembly file on disk, so the tests share
            // no collected state.
            return new ObsoleteAttributeBasedConfigurationFactory(TestAssemblyPath, true).Configuration;
        }

        private static string TargetOf(ConfigurationProvider config, string sourceMember)
        {
            // Single fails the test when a Host member yields no rule or several, and the target
            // is compared by its string form.
            return config.MemberReferencesToReplace.Single(m => m.Source.DeclaringType.EntityName == "Host" && m.Source.MemberName == sourceMember).Target.ToString();
        }

        [Fact]
        public void RenamedType_TargetTakesTheSourceNamespace()
        {
            var rule = Assert.Single(Collected().TypesToReplace, t => t.Source.EntityName == "OldWidget");

            // The fixture's message names only "NewWidget", so the expected value shows
            // OldWidget's namespace being prefixed.
            Assert.Equal("Fixtures.Collection.NewWidget", rule.Target.ToString());
        }

        [Fact]
        public void RenamedMembers_AreBoundToTheirDeclaringType()
        {
            var config = Collected();

            // Renames of a field, a property, a method and an event all yield targets qualified
            // with Host's full name.
            Assert.Equal("* Fixtures.Collection.Host::Size", TargetOf(config, "Length"));
            Assert.Equal("* Fixtures.Collection.Host::Name", TargetOf(config, "Title"));
            Assert.Equal("* Fixtures.Collection.Host::Resize(System.Int32)", TargetOf(config, "Grow"));
            Assert.Equal("* Fixtures.Collection.Host::Changed", TargetOf(config, "Modified"));
            // Legacy's message lacks the marker, so it must produce no rule.
            Assert.DoesNotContain(config.MemberReferencesToReplace, m => m.Source.MemberName == "Legacy");
            var rule = config.MemberReferencesToReplace.First(m => m.Source.MemberName == "Length");
            // The rule's debug text is expected to end with the fixture file that declared the
            // member.
            Assert.EndsWith("CollectionFixtures.cs", ((IUpdateStepConfigDebug)rule).DebugInformation);
        }

        [Fact]
        public void InstanceMemberWhoseTargetLivesInABaseType_IsBoundToTheBaseType()
        {
            // Reset exists only on HostBase, so the target names HostBase and gains the [*]
            // assembly wildcard that MatchingTests matches against names such as [Lib].
            Assert.Equal("* [*] Fixtures.Collection.HostBase::Reset()", TargetOf(Collected(), "Clear"));
        }

        [Fact]
        public void MovedFromWithOneArgument_MovesFromThatNamespace()
        {
            var rule = Assert.Single(Collected().MoveToNamespace, m => m.Source.EntityName == "Relocated");

            // The source joins the old namespace with the unchanged type name, while the target is
            // the namespace alone.
            Assert.Equal("OldNs.Relocated", rule.Source.ToString());
            Assert.Equal("Fixtures.Collection", rule.Target);
            // The one-argument constructor names no assembly, so the move is expected to stay
            // within the same assembly.
            Assert.False(rule.IsInDifferentAssembly);
        }

        [Theory]
        [InlineData("NewNs", "move to a new assembly")]
        [InlineData(null, "rename a type.")]
        public void MovedFromThatRenames_Throws(string newNamespace, string message)
        {
            // Builds the type in memory so that the four-argument MovedFrom can carry values the
            // fixtures avoid. Widget claims to come from Gadget, and the third argument, the
            // source assembly, is either NewNs or null.
            var assembly = AssemblyDefinition.CreateAssembly(new AssemblyNameDefinition("Moved", new Version(1, 0)), "Moved", ModuleKind.Dll);
            var module = assembly.MainModule;
            var type = new TypeDefinition("Ns", "Widget", TypeAttributes.Public | TypeAttributes.Class, module.TypeSystem.Object);
            // Choosing the overload by its four parameter types selects the longer MovedFrom
            // constructor declared in the fixtures.
            var constructor = typeof(MovedFromAttribute).GetConstructor(new[] { typeof(bool), typeof(string), typeof(string), typeof(string) });
            var attribute = new CustomAttribute(module.ImportReference(constructor));
            attribute.ConstructorArguments.Add(new CustomAttributeArgument(module.TypeSystem.Boolean, true));
            foreach (var argument in new[] { "OldNs", newNamespace, "Gadget" })
                attribute.ConstructorArguments.Add(new CustomAttributeArgument(module.TypeSystem.String, argument));
            type.CustomAttributes.Add(attribute);
            module.Types.Add(type);

            // Both cases are renames, and the message shows which refusal applies: naming another
            // assembly, or renaming without one.
            var exception = Assert.Throws<ArgumentException>(() => new ObsoleteAttributeBasedConfigurationFactory(assembly));
            Assert.Contains(message, exception.Message);
        }

        [Fact]
        public void ComputeConfigurationProvider_MergesAssembliesWithRules()
        {
            // This test assembly and the Example assembly both hold rules, while the framework
            // assembly that contains ReferenceParser is expected to add none.
            var withRules = new[] { TestAssemblyPath, typeof(Example.Program).Assembly.Location };
            var withoutRules = typeof(ReferenceParser).Assembly.Location;

            var merged = withRules.Append(withoutRules).ComputeConfigurationProvider();

            // The merged count must equal the sum of the per-assembly counts, so merging neither
            // drops nor duplicates rules and the rule-less assembly adds nothing.
            Assert.Equal(withRules.Sum(p => new[] { p }.ComputeConfigurationProvider().All.Count), merged.All.Count);
            Assert.Contains(merged.TypesToReplace, t => t.Source.EntityName == "OldWidget");
            Assert.Contains(merged.TypesToReplace, t => t.Source.EntityName == "Meter");
        }
    }
}
