/*
 * Verifies events for the member verifier base: it picks which events of a type are checked,
 * supplies an EventComparer and the reference spec for each event, and writes mismatch
 * descriptions. A description checks the add accessor, then the remove accessor, and falls back to
 * the base text; the first non-null result wins.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using APIUpdater.Framework.Util;
using Mono.Cecil;

namespace APIUpdater.Framework.Configuration.Validator;

internal class EventVerifier : MemberVerifierBase<EventDefinition>
{
    internal EventVerifier(IConfigurationValidatorContext context) : base(context)
    {
    }

    protected override MemberDefinitionComparerBase<EventDefinition> ComparerFor(
        Func<TypeReference, TypeReferenceSpec> replacementResolver)
    {
        return new EventComparer(replacementResolver);
    }

    public override string MismatchDescriptionFor(EventDefinition expected, EventDefinition actual)
    {
        return VerifyAccessor(expected, actual, e => e.AddMethod) ??
               VerifyAccessor(expected, actual, (e) => e.RemoveMethod) ??
               base.MismatchDescriptionFor(expected, actual);
    }

    public override TypeReference ElementTypeOf(EventDefinition obj)
    {
        return obj.EventType;
    }

    public override IEnumerable<EventDefinition> RelevantMembersFor(TypeDefinition type)
    {
        // An event counts when at least one accessor is public or missing and it has no special
        // name; an event with a private add and no remove still counts, since the missing remove
        // passes IsPublicOrNull.
        return type.Events.Where(
            (e) => (IsPublicOrNull(e.AddMethod) || IsPublicOrNull(e.RemoveMethod)) && !e.IsSpecialName &&
                   !e.IsRuntimeSpecialName
        );
    }

    protected override MemberReferenceSpec ReferenceSpecFor(EventDefinition element)
    {
        return element.AsReferenceSpec();
    }

    private bool IsPublicOrNull(MethodDefinition method)
    {
        return method == null ? true : method.IsPublic;
    }

    private string VerifyAccessor(
        EventDefinition expected,
        EventDefinition actual,
        Func<EventDefinition, MethodDefinition> accessorResolver)
    {
        MethodDefinition expectedAccessor = accessorResolver.Invoke(expected);
        MethodDefinition actualAccessor = accessorResolver.Invoke(actual);

        // Nothing expected means nothing to check, and null lets the ?? chain move on to the next
        // accessor.
        if (expectedAccessor == null)
        {
            return null;
        }

        if (actualAccessor == null)
        {
            // IsAddOn picks the word naming which accessor is missing.
            return
                $"[EVENT ACCESSOR MISMATCH] {actual.DeclaringType.FullName}.{actual.Name} (missing {(expectedAccessor.IsAddOn ? "add" : "remove")})";
        }

        // Both accessors exist here, so only differing method attributes remain to report.
        if (expectedAccessor.Attributes != actualAccessor.Attributes)
        {
            return $"[EVENT ATTRIBUTES MISMATCH] {actual} (expected '{expectedAccessor.Attributes}', got '{actualAccessor.Attributes}')";
        }

        return null;
    }
}
