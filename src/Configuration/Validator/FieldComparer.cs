/*
 * Compares field definitions by name and by field type, with type replacements applied through the
 * base comparer.
 */
using System;
using Mono.Cecil;

namespace APIUpdater.Framework.Configuration.Validator
{
    public class FieldComparer : MemberDefinitionComparerBase<FieldDefinition>
   {
    public FieldComparer(Func<TypeReference, TypeReferenceSpec> replacementResolver) : base(replacementResolver){}

    public override TypeReference ElementTypeOf(FieldDefinition member)
    {
        return member.FieldType;
    }

  }
}
