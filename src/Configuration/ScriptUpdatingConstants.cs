/*
 * Message templates for the updater's diagnostics, together with a marker string and the name of a
 * runtime helper class.
 */
namespace APIUpdater.Framework.Configuration
{
    public sealed class ScriptUpdatingConstants
    {
        public const string ObsoleteAPIMarker = "(UnityUpgradable)";
        public const string ScriptHasCompilerErrors = "Script '{0}' has compiler errors. This may cause some updates to not be applied as expected.";
        public const string FailedToResolveExpression = "Failed to resolve '{0}' expression : {1}. This may cause expected updates to not be applied.";
        /// <summary>
        /// Placeholders are not in text order: {2}, {3} and {4} appear first and {0}, {1} later, so
        /// arguments must be supplied by index.
        /// </summary>
        public const string OverloadResolutionFailure = "{2} ({3}, {4}) Could not find the best candidate for '{0}' expression (Error: {1}). This may cause expected updates to not be applied.";
        public const string ExpressionTypeNotSystemFunc = "{2} ({3}, {4}) Invalid delegate type ({1}) found in expression {0}. Only Func<> and Action<> delegates are supported. This may cause expected updates to not be applied.";
        /// <summary>
        /// Built through SimpleName's implicit string conversion: the part before the dot becomes
        /// Namespace and the part after becomes Name.
        /// </summary>
        public static SimpleName RuntimeHelperClass = "UnityEngineInternal.APIUpdaterRuntimeServices";
    }
}
