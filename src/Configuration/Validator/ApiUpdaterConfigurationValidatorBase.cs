/*
 * Base for configuration validators: subclasses implement Validate and collect problem texts in
 * invalidEntries, the shared context being stored at construction.
 */
using System;
using System.Collections.Generic;

namespace APIUpdater.Framework.Configuration.Validator;

internal abstract class ApiUpdaterConfigurationValidatorBase : IUpdateValidator
{
    protected IList<string> invalidEntries = new List<string>();

    protected ApiUpdaterConfigurationValidatorBase(IConfigurationValidatorContext context)
        : base()
    {
        _context = context;
    }

    public abstract IEnumerable<string> Validate(ConfigurationProvider config);

    /// <summary>
    /// Turns an exception raised while checking one entry into an entry text that includes its
    /// debug source and says that entry was skipped.
    /// </summary>
    protected void ReportException(IUpdateStepConfigDebug configuration, Exception ex)
    {
        invalidEntries.Add(
            $"Exception caught while validating '{configuration}' (validation for this entry has been skipped)\nDetails:\n" +
            $"Source: {configuration.DebugInformation}\n\nException:{ex}"
        );
    }

    protected IConfigurationValidatorContext _context;
}
