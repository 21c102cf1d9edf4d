/*
 * Declares the validation strategy choices and the three outcomes of checking a method.
 */
namespace APIUpdater.Framework.Configuration.Validator;

public enum ValidationStrategy
{
    None,
    Continue,
    SkipRemainingValidations
}

internal enum MethodVerificationResult
{
    FailedToResolveSourceOrTarget,
    Valid,
    Invalid
}
