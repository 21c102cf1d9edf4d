/*
 * Declares the relative folder name used for the configuration cache.
 */
namespace APIUpdater.Framework.Configuration;

public struct ApiUpdaterConstants
{
    public const string ApiUpdaterConfigurationCacheFolderName = "APIUpdater/ConfigurationCache";
}
