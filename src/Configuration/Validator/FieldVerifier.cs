/*
 * Provides the field-specific parts that the shared member verifier needs: the compared type,
 * which fields take part, their reference spec and their comparer.
 */
using System.Collections.Generic;
using System.Linq;
using Mono.Cecil;
using APIUpdater.Framework.Util;

namespace APIUpdater.Framework.Configuration.Validator
{
    internal class FieldVerifier : MemberVerifierBase<FieldDefinition>
    {
    internal FieldVerifier(IConfigurationValidatorContext context) : base(context){ }
    
    public override TypeReference ElementTypeOf(FieldDefinition obj)
    {
        return obj.FieldType;
    }

    public override IEnumerable<FieldDefinition> RelevantMembersFor(TypeDefinition type)
    {
        // Only public fields take part, and special or runtime-special names are excluded, so, for
        // example, an enum's public value__ field is not checked.
        return type.Fields.Where(f => f.IsPublic && !f.IsCompilerControlled && !f.IsSpecialName && !f.IsRuntimeSpecialName);
    }


    protected override MemberReferenceSpec ReferenceSpecFor(FieldDefinition element)
    {
        return element.AsReferenceSpec();
    }

    protected override MemberDefinitionComparerBase<FieldDefinition> ComparerFor(System.Func<TypeReference, TypeReferenceSpec> replacementResolver)
    {
        // The comparer resolves the second member's field type through the given replacement
        // resolver before matching.
        return new FieldComparer(replacementResolver);
    }
    }
}
