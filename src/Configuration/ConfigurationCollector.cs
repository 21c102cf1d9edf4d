/*
 * Walks the definitions of an assembly as a Cecil visitor and turns API Updater markers on them
 * into update-step configurations, which it appends to a list the caller supplies. Types are
 * checked for an obsolete-style target first and fall back to a MovedFrom attribute, which
 * produces a namespace move. Events, fields, properties and methods are checked only for the
 * obsolete-style target. Member targets are normalized into a "Type::Member" form, qualified with
 * the right namespace, and resolved against the declaring type's hierarchy. In DEBUG builds each
 * configuration also gets the source file path of its owning type when symbols are present.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using APIUpdater.Framework.Util;
using Mono.Cecil;
using Mono.Cecil.Cil;
using Unity.Cecil.Visitor;

namespace APIUpdater.Framework.Configuration
{
    internal class ConfigurationCollector : Visitor
    {
        /// <summary>
        /// Owned by the caller and only appended to, one entry per marked definition, in the order
        /// the visitor reaches them.
        /// </summary>
        private readonly IList<IUpdateStepConfig> collectTo;

        public ConfigurationCollector(IList<IUpdateStepConfig> collectTo)
        {
            this.collectTo = collectTo;
        }

        protected override void Visit(TypeDefinition typeDefinition, Context context)
        {
            // The base visit runs first, so entries for nested definitions are appended before the
            // entry for this type.
            base.Visit(typeDefinition, context);
            CollectTypeIfAppropriated(typeDefinition, (s, t) => new TypeReferenceUpdateConfig(s.AsReferenceSpec(), t));
        }

        protected override void Visit(EventDefinition eventDefinition, Context context)
        {
            base.Visit(eventDefinition, context);
            CollectMemberIfAppropriated(eventDefinition, (s, t) => new MemberReferenceReplacementConfig(s.AsReferenceSpec(), t, APIUpdaterType.All));
        }

        protected override void Visit(FieldDefinition fieldDefinition, Context context)
        {
            // No base.Visit call here, unlike the type and event overloads.
            CollectMemberIfAppropriated(fieldDefinition, (s, t) => new MemberReferenceReplacementConfig(s.AsReferenceSpec(), t, APIUpdaterType.All));
        }

        protected override void Visit(PropertyDefinition propertyDefinition, Context context)
        {
            CollectMemberIfAppropriated(propertyDefinition, (s, t) => new MemberReferenceReplacementConfig(s.AsReferenceSpec(), t, APIUpdaterType.All));
        }

        protected override void Visit(MethodDefinition methodDefinition, Context context)
        {
            // Methods are turned into reference specs with ReferenceParserOptions.None, while the
            // other member kinds use the default AsReferenceSpec overload.
            CollectMemberIfAppropriated(methodDefinition, (s, t) => new MemberReferenceReplacementConfig(s.AsReferenceSpec(ReferenceParserOptions.None), t, APIUpdaterType.All));
        }

        private void CollectTypeIfAppropriated<T>(T entity, Func<T, TypeReferenceSpec, IUpdateStepConfig> instantiator)
            where T : IMemberDefinition
        {
            // A non-blank obsolete target takes priority, and MovedFrom is consulted only when it
            // is absent or whitespace.
            var updateTargetAsString = UpdateTargetAsStringFromObsoleteAttribute(entity);

            if (string.IsNullOrWhiteSpace(updateTargetAsString))
            {
                // No [Obsolete()] attribute, fall back to checking for [MoveFrom()] attribute.
                var movedFromAttr = entity.GetMovedFromAttribute();

                if (movedFromAttr == null)
                    return;

                // Empty means the old name is just the entity's simple name, with no namespace
                // prefix.
                var nonQualifiedOldTypeName = string.Empty;

                if (movedFromAttr.ConstructorArguments.Count == 1)
                {
                    // This `if` provides for backwards compatibility with how the 
                    // `[APIUpdater.MoveFrom(string qualifiedOldTypeName)]` attribute was previously designed.
                    nonQualifiedOldTypeName = movedFromAttr.ConstructorArguments[0].Value.ToString().Trim();
                }
                else
                {
                    // If a call to our MoveFrom attribute has more than one parameter, then the first parameter 
                    // defines whether the type was moved to a *new* assembly.
                    bool wasMovedToANewAssembly = (bool) movedFromAttr.ConstructorArguments[0].Value;

                    // With the flag false, nothing is recorded for the type.
                    if (!wasMovedToANewAssembly)
                        return;

                    string newFQAssemblyName = null;
                    string newNamespace = null;
                    string newTypeName = null;

                    if (movedFromAttr.ConstructorArguments[1].Value != null)
                        newFQAssemblyName = movedFromAttr.ConstructorArguments[1].Value.ToString().Trim();

                    if (movedFromAttr.ConstructorArguments.Count >= 3)
                    {
                        if (movedFromAttr.ConstructorArguments[2].Value != null)
                            newNamespace = movedFromAttr.ConstructorArguments[2].Value.ToString().Trim();
                    }

                    if (movedFromAttr.ConstructorArguments.Count >= 4)
                    {
                        if (movedFromAttr.ConstructorArguments[3].Value != null)
                            newTypeName = movedFromAttr.ConstructorArguments[3].Value.ToString().Trim();
                    }

                    // Only the no-new-type-name case continues, and then the second argument
                    // becomes the old namespace prefix. Both other branches throw, so a MovedFrom
                    // attribute can never express a rename.
                    if (newTypeName == null)
                    {
                        nonQualifiedOldTypeName = newFQAssemblyName;
                    }
                    else if (newNamespace != null)
                    {                        
                        var newTypePath = "[" + newNamespace + "] " + (newFQAssemblyName != null ? newFQAssemblyName + "." : "") + newTypeName;
                        throw new ArgumentException(
                            "[MoveFrom] attribute cannot be used to request the 'API Updater' to rename a type *and* move to a new assembly. From '" + entity.FullName + "' to '" + newTypePath + "'.");
                    }
                    else
                    {
                        throw new ArgumentException(
                                "[MoveFrom] attribute cannot be used to request the 'API Updater' to rename a type. " +
                                "Use a [Obsolete()] instead to rename '" + entity.FullName + "' to '" + newTypeName + "'.");
                    }
                }

                // Example: [MovedFrom(true, "Old.Ns")] on type Foo in namespace New.Ns gives the
                // old name "Old.Ns.Foo", which becomes a move to "New.Ns" below.
                var qualifiedOldTypeName = string.IsNullOrEmpty(nonQualifiedOldTypeName) 
                    ? entity.Name 
                    : nonQualifiedOldTypeName + "." + entity.Name;

                // At this phase we're ignoring rename operations...
                var typeDefinition = (TypeDefinition)(object)entity;

                // Non-null only when the third constructor argument is present and non-null.
                var newAssemblyName = NewAssemblyNameFrom(
                    movedFromAttributeData: movedFromAttr,
                    definingAssembly: typeDefinition.Module.Assembly);
               
                var updateStepConfig = 
                    new MoveToNamespaceConfig(qualifiedOldTypeName, typeDefinition.Namespace, newAssemblyName);

                AddDebugInformation(updateStepConfig, entity);

                collectTo.Add(updateStepConfig);
                return;
            }
            // The instantiator receives null when the entity is not a TypeReference, because
            // ParseTargetType returns null in that case.
            var newTypeReferenceSpec = ParseTargetType(entity, updateTargetAsString);

            var converterConf = instantiator.Invoke(entity, newTypeReferenceSpec);
            AddDebugInformation(converterConf, entity);
            collectTo.Add(converterConf);
        }

        /// <summary>
        /// Returns null for the single-argument form, for a false first argument, or when there is
        /// no non-null third argument. Otherwise it returns the simple name of the assembly that
        /// defines the type. Its value is not taken from the attribute text itself.
        /// </summary>
        private static string NewAssemblyNameFrom(
            CustomAttribute movedFromAttributeData, AssemblyDefinition definingAssembly)
        {
            if (movedFromAttributeData.ConstructorArguments.Count == 1)
                return null;

            var wasMovedToANewAssembly = (bool)movedFromAttributeData.ConstructorArguments[0].Value;

            if (!wasMovedToANewAssembly)
                return null;
            
            string newFQAssemblyName = null;
            
            if (movedFromAttributeData.ConstructorArguments.Count >= 3)
            {
                if (movedFromAttributeData.ConstructorArguments[2].Value != null)
                    newFQAssemblyName = movedFromAttributeData.ConstructorArguments[2].Value.ToString().Trim();
            }

            return newFQAssemblyName != null ? definingAssembly.Name.Name : null;
        }

        /// <summary>
        /// The Conditional attribute removes calls to this method from builds without DEBUG. When
        /// it does run, every configuration passed in must implement IUpdateStepConfigDebug, or the
        /// cast throws InvalidCastException.
        /// </summary>
        [Conditional("DEBUG")]
        private static void AddDebugInformation(IUpdateStepConfig updateStepConfig, IMemberDefinition entity)
        {
            var debuggableConfig = (IUpdateStepConfigDebug) updateStepConfig;
            debuggableConfig.DebugInformation = TryFindingSourcePath(entity);
        }

        /// <summary>
        /// Members use their declaring type, so every member of a type reports the same path. The
        /// result is the document of the first sequence point found, scanning methods and then
        /// instructions in order, or null when the type cannot be resolved or nothing has symbols.
        /// </summary>
        private static string TryFindingSourcePath(IMemberDefinition entity)
        {
            var owningType = entity as TypeDefinition ?? entity.DeclaringType.Resolve();

            if (owningType == null)
                return null;

            foreach (var methodDefinition in owningType.Methods)
            {
                if (!methodDefinition.HasBody || methodDefinition.DebugInformation == null)
                    continue;

                foreach (var instruction in methodDefinition.Body.Instructions)
                {
                    var sequencePoint = methodDefinition.DebugInformation.GetSequencePoint(instruction);

                    if (sequencePoint != null)
                        return sequencePoint.Document.Url;
                }
            }

            return null;
        }

        private void CollectMemberIfAppropriated<T>(T entity, Func<T, MemberReferenceSpec, IUpdateStepConfig> instantiator) where T : IMemberDefinition
        {
            var updateTargetAsString = UpdateTargetAsStringFromObsoleteAttribute(entity);

            // Members without a non-blank obsolete target produce no entry, because there is no
            // MovedFrom fallback for members.
            if (string.IsNullOrWhiteSpace(updateTargetAsString))
                return;

            var memberReferenceSpec = MapILMemberSyntaxToCSharp(entity, updateTargetAsString);

            var updateStepConfig = instantiator.Invoke(entity, memberReferenceSpec);
            AddDebugInformation(updateStepConfig, entity);
            collectTo.Add(updateStepConfig);
        }

        private static string UpdateTargetAsStringFromObsoleteAttribute(IMemberDefinition entity)
        {
            var obsoleteAttr = entity.APIUpdaterObsoleteAttribute();

            if (obsoleteAttr == null)
                return null;

            // Assumes the attribute's first constructor argument is a string, and delegates
            // extracting the target from it to UpgradableAttributeTarget.
            return ((string) obsoleteAttr.ConstructorArguments[0].Value).UpgradableAttributeTarget();
        }

        /// <summary>
        /// Qualifies an unqualified target type with the namespace of the marked type. Example:
        /// type Foo in namespace Ns with target "Bar" has no assembly or namespace of its own, so
        /// it is reparsed as "Ns.Bar". Targets that already name an assembly or namespace, and
        /// marked types in the global namespace, are returned as first parsed.
        /// </summary>
        private TypeReferenceSpec ParseTargetType(IMemberDefinition entity, string targetAsString)
        {
            var entityAsTypeReference = entity as TypeReference;

            if (entityAsTypeReference == null)
                return null;

            entityAsTypeReference = entityAsTypeReference.NamespaceProviderFor();

            var typeReferenceSpec = targetAsString.ParseType();

            if (string.IsNullOrWhiteSpace(entityAsTypeReference.Namespace))
                return typeReferenceSpec;

            if (typeReferenceSpec.HasDefiningAssembly)
                return typeReferenceSpec;

            if (typeReferenceSpec.HasDeclaredNamespace)
                return typeReferenceSpec;

            return ReferenceParser.ParseType(entityAsTypeReference.Namespace + "." + targetAsString);
        }

        private MemberReferenceSpec MapILMemberSyntaxToCSharp(IMemberDefinition originalMember, string targetMemberName)
        {
            // Produces "Type::Member" text before parsing, so the member name and its declaring
            // type are split at the right place.
            var targetMemberNameInSameSyntaxAsTarget = MapMethodInCSharpSyntaxToILSyntax(originalMember, targetMemberName);

            var targetMemberReferenceSpec = targetMemberNameInSameSyntaxAsTarget.ParseMember();

            // Static members skip hierarchy resolution and only borrow the original namespace when
            // the target declares none.
            if (originalMember.IsStatic())
            {
                // We don't render the type name space out in Obsolete attributes if it is the 
                // namespace that the type lies in, so we render it explicitly here.
                if (!targetMemberReferenceSpec.DeclaringType.HasNamespace
                    && !string.IsNullOrWhiteSpace(originalMember.DeclaringType.Namespace))
                {
                    if (targetMemberReferenceSpec.DeclaringType.HasDeclaredNamespace)
                        return targetMemberReferenceSpec;
                    
                    return new MemberReferenceSpec(targetMemberReferenceSpec)
                    {
                        DeclaringType = targetMemberReferenceSpec.DeclaringType.CloneWithNamespace(originalMember.DeclaringType.Namespace)
                    };
                }

                return targetMemberReferenceSpec;
            }

            // Instance members are looked up on the declaring type and its base types, so the spec
            // can point at the type that actually defines the member.
            var foundDeclaringType = FindDeclaringType(targetMemberReferenceSpec, originalMember.DeclaringType);
            
            if (foundDeclaringType == null)
            {
                // We didn't find the type. At this point, its very likely
                // that either the person has made a mistake OR that the member is defined
                // in a different library. In the latter case, we don't know anything
                // about the namespace of the declaring type, and so we simply won't use it.
                if (!targetMemberReferenceSpec.DeclaringType.HasNamespace
                    && !string.IsNullOrWhiteSpace(originalMember.DeclaringType.Namespace)
                    && !targetMemberReferenceSpec.DeclaringType.HasDeclaringType)
                {
                    return new MemberReferenceSpec(targetMemberReferenceSpec)
                    {
                        DeclaringType = new TypeReferenceSpec(targetMemberReferenceSpec.DeclaringType)
                                        {
                                            Namespace = originalMember.DeclaringType.Namespace
                                        }
                    };
                }

                return targetMemberReferenceSpec;
            }
                
            // A match on simple name keeps the spec as the author wrote it.
            if (foundDeclaringType.Name == targetMemberReferenceSpec.DeclaringType.EntityName)
                return targetMemberReferenceSpec;

            // Sometimes the API author will use FQN definitions instead of just a type name for declaring type. 
            // Since we already resolved the full FQN using Cecil, we simply update the existing type name.
            return new MemberReferenceSpec(targetMemberReferenceSpec)
            {
                DeclaringType = foundDeclaringType.AsReferenceSpec(),
                ElementType = TypeReferenceSpec.Wildcard
            };
        }

        /// <summary>
        /// Returns the type that defines the target member, or null. When the target names a
        /// different type, that type is resolved from the original type's module and scope first.
        /// The walk then climbs the BaseType chain, checking methods (only for method targets),
        /// then properties, then fields on each level, and the first match wins.
        /// </summary>
        private TypeReference FindDeclaringType(MemberReferenceSpec member, TypeReference declaringType)
        {
            var entityType = declaringType;

            if(!entityType.AsReferenceSpec().Matches(member.DeclaringType))
            {
                // Remember that at this point whenever a namespace isn't specified in an FQN name,
                // then we don't actually know if it is in the global scope or within a using statement,
                // so we resolve it from the module and scope of the declaring type.
                entityType = member.DeclaringType.AsTypeReference(declaringType.Module, declaringType.Scope).Resolve();

                if (entityType == null)
                {                   
                    return null;
                }
            }

            // Matching ignores qualification, so member specs compare by their unqualified form.
            var toBeFound = member.IgnoringQualification();

            while (entityType != null)
            {
                var entityTypeDefinition = entityType.Resolve();

                if (toBeFound.IsMethod)
                {
                    var method = entityTypeDefinition.Methods.FirstOrDefault(m => m.AsReferenceSpec(ReferenceParserOptions.None).Matches(toBeFound));

                    if (method != null)
                        return method.DeclaringType;
                }

                var property = entityTypeDefinition.Properties.FirstOrDefault(m => m.AsReferenceSpec().Matches(toBeFound));

                if (property != null)
                    return property.DeclaringType;
                
                var field = entityTypeDefinition.Fields.FirstOrDefault(m => m.AsReferenceSpec().Matches(toBeFound));
                    
                if (field != null)
                    return field.DeclaringType;

                entityType = entityTypeDefinition.BaseType;
            }

            return null;
        }

        /// <summary>
        /// Builds the declaring type's name and uses it when the target has no type part. For a
        /// generic declaring type with parameters T and U, the name ends in "&lt;T,U&gt;" instead
        /// of Cecil's arity suffix.
        /// </summary>
        private static string MapMethodInCSharpSyntaxToILSyntax(IMemberDefinition member, string targetMemberName)
        {
            var targetMemberNameInSameSyntaxAsOrig = member.DeclaringType.FullName;

            if (member.DeclaringType.HasGenericParameters)
            {
                // CECIL: FullName returns the type name as <Namespace>.<Name>'<number of params>
                // We don't want the number of params returned though...we're going to collate some more stuff
                // with it later and this will mess all that up.
                targetMemberNameInSameSyntaxAsOrig = targetMemberNameInSameSyntaxAsOrig.RemoveILRankInformation();

                // Now its just a simple type name without any type param stuff
                targetMemberNameInSameSyntaxAsOrig += "<" +
                                                      string.Join(",",
                                                                  member.DeclaringType.GenericParameters.Select(gp => gp.Name)) + ">";
            }

            var indexOfBracket = targetMemberName.IndexOf('(');
            // The separator search starts just before '(' so dots inside parameter types are
            // ignored. Without a '(' it starts at the last character.
            var start = Math.Min(indexOfBracket != -1 ? indexOfBracket : int.MaxValue, targetMemberName.Length - 1);
            
            // Now we unfortunately have to deal with one other issue...
            // Some API authors are using FQN names for the 'type' when they are actually saying 
            // this is the target member. We need to normalize this
            return ReplaceMemberSeparator(targetMemberName, targetMemberNameInSameSyntaxAsOrig, start);
        }

        /// <summary>
        /// Example: "Other.Method(int)" has its last dot before '(' at index 5, giving
        /// "Other::Method(int)". A dot-free "Method" becomes "Ns.Type::Method".
        /// </summary>
        private static string ReplaceMemberSeparator(string memberName, string typeName, int start)
        {
            var memberSeparator = memberName.LastIndexOf('.', start);

            return memberSeparator == -1
                       ? typeName + "::" + memberName
                       : memberName.Remove(memberSeparator, 1).Insert(memberSeparator, "::");
        }
    }
}
