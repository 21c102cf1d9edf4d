using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using APIUpdater.Framework.Util;
using Mono.Cecil;
using Unity.Cecil.Visitor;

namespace APIUpdater.Framework.Configuration
{
    /// <summary>
    /// This <see cref="Visitor"/> finds types, fields, properties and methods carrying the API updater obsolete attribute
    /// whose message follows the "(UnityUpgradable) -> target" convention, and collects instances of <see cref="UpdateStepConfig"/>
    /// that represent which changes need to be applied on the identified entities (e.g. <see cref="TypeDefinition"/>s).
    /// 
    /// The precise code will understand:
    /// <seealso cref="Unity.Cecil.Visitor.Visitor"/> which is the base class, and makes it simple to visit an assembly's fields, member/type references, properties and methods.
    /// <seealso cref="Configuration.MemberReferenceParser"/> which parses the target part of the attribute message and creates instances of <see cref="MemberReferenceSpec"/> 
    /// <seealso cref="Util.CecilExtensions"/> which makes it easier to manipulate Mono.Cecil's types
    /// <seealso cref="Util.CecilExtensions.AsReferenceSpec(Mono.Cecil.TypeReference)"/> is an example of how a Cecil entity is converted to the MemberReferenceSpec used as the 'source' of an update step
    /// </summary>
    internal class ConfiguratioCollector : Visitor
    {
        private readonly IList<UpdateStepConfig> collectTo;

        public ConfiguratioCollector(IList<UpdateStepConfig> collectTo)
        {
            this.collectTo = collectTo;
        }

        protected override void Visit(TypeDefinition typeDefinition, Context context)
        {
            base.Visit(typeDefinition, context);
            // Types become type reference updates, while fields, properties and methods below
            // become member replacements applied by every updater type.
            CollectIfAppropriated(typeDefinition.AsReferenceSpec(), typeDefinition, (s, t) => new TypeReferenceUpdateConfig(s, t));
        }

        protected override void Visit(FieldDefinition fieldDefinition, Context context)
        {
            base.Visit(fieldDefinition, context);
            CollectIfAppropriated(fieldDefinition.AsReferenceSpec(), fieldDefinition, (s, t) => new MemberReferenceReplacementConfig(s, t, APIUpdaterType.All));
        }

        protected override void Visit(PropertyDefinition propertyDefinition, Context context)
        {
            base.Visit(propertyDefinition, context);
            CollectIfAppropriated(propertyDefinition.AsReferenceSpec(), propertyDefinition, (s, t) => new MemberReferenceReplacementConfig(s, t, APIUpdaterType.All));
        }

        protected override void Visit(MethodDefinition methodDefinition, Context context)
        {
            base.Visit(methodDefinition, context);
            CollectIfAppropriated(methodDefinition.AsReferenceSpec(), methodDefinition, (s, t) => new MemberReferenceReplacementConfig(s, t, APIUpdaterType.All));
        }

        private void CollectIfAppropriated(MemberReferenceSpec source, IMemberDefinition entity, System.Func<MemberReferenceSpec, MemberReferenceSpec, UpdateStepConfig> instantiator)
        {
            var obsoleteAttribute = entity.APIUpdaterObsoleteAttribute();
            if (obsoleteAttribute == null)
                return;
            // Only the text after "(UnityUpgradable) ->" is used as the target; an obsolete
            // message without that marker is skipped.
            var updateToInformation = Regex.Match(
                (string) obsoleteAttribute.ConstructorArguments[0].Value,
                @".*\(UnityUpgradable\)\s*->\s*(?<target>.*)");

            if (!updateToInformation.Success)
                return;
            
            // The target is written relative to the obsolete entity, so it is made fully qualified
            // before parsing.
            var collected = instantiator(source, MapILMemberSyntaxToCSharp(entity, updateToInformation.Groups["target"].Value).Parse());
            collectTo.Add(collected);
        }

        private static string MapILMemberSyntaxToCSharp(IMemberDefinition member, string entityName)
        {
            var @type = member as TypeDefinition;
            if (@type != null)
            {
                // For a type in namespace "N" and target "Y", the result is "N.Y"; a global type
                // keeps the target as written.
                return !string.IsNullOrWhiteSpace(type.Namespace) 
                    ? type.Namespace + "."  + entityName
                    : entityName;
            }
            // Methods are tried first; the non-method mapping qualifies with the declaring type's
            // full name.
            return MapMethodInILSyntaxToCSharp(member, entityName) ?? MapNonMethodMemberInILSyntaxToCSharp(member.DeclaringType.FullName, entityName);
        }

        private static string MapNonMethodMemberInILSyntaxToCSharp(string typeName, string memberName)
        {
            // Searching from the last character turns the last period into the separator, so
            // "A.B.c" becomes "A.B::c".
            return ReplaceMemberSeparator(memberName, typeName, memberName.Length - 1);
        }

        private static string MapMethodInILSyntaxToCSharp(IMemberDefinition member, string memberName)
        {
            if (!(member is MethodDefinition))
                return null;

            // Locates the method name after its return type so that periods inside the parameter
            // list are not taken as the separator.
            var memberNameEnd = Regex.Match(memberName, @".+\s+(?=\w)(?<MEMBERNAME>[^\(]+)\(").Groups["MEMBERNAME"];

            // When the target has no type qualifier, the declaring type's full name is prepended.
            return ReplaceMemberSeparator(memberName, member.DeclaringType.FullName, memberNameEnd.Index + memberNameEnd.Length);
        }

        private static string ReplaceMemberSeparator(string memberName, string typeName, int start)
        {
            // With no period before start, the member is unqualified and the given type name
            // becomes its owner.
            int lastPeriod = memberName.LastIndexOf('.', start);

            return lastPeriod != -1
                       ? memberName.Remove(lastPeriod, 1).Insert(lastPeriod, "::")
                       : typeName + "::" + memberName;
        }
    }
}
