/*
 * Compares an event in a target with one in a source, giving the event type to the base comparer
 * as the element type; its own check requires the target to have every accessor the source has,
 * with identical method attributes.
 */
using System;
using Mono.Cecil;

namespace APIUpdater.Framework.Configuration.Validator;

public class EventComparer : MemberDefinitionComparerBase<EventDefinition>
{
    public EventComparer(Func<TypeReference, TypeReferenceSpec> replacementResolver) : base(replacementResolver)
    {
    }

    public override TypeReference ElementTypeOf(EventDefinition member)
    {
        return member.EventType;
    }

    protected override bool SpecificValidation(EventDefinition target, EventDefinition source)
    {
        // A source without a remove accessor passes this check whatever the target has.
        bool shouldRemainValid = source.RemoveMethod == null || target.RemoveMethod != null;
        if (shouldRemainValid && source.AddMethod != null)
        {
            shouldRemainValid = target.AddMethod != null;
        }

        if (shouldRemainValid && source.RemoveMethod != null)
        {
            // The target's remove accessor is non-null here, because the first check already
            // failed when the source had one and the target did not.
            shouldRemainValid = target.RemoveMethod.Attributes == source.RemoveMethod.Attributes;
        }

        if (shouldRemainValid && source.AddMethod != null)
        {
            shouldRemainValid = target.AddMethod.Attributes == source.AddMethod.Attributes;
        }

        return shouldRemainValid;
    }
}
