/*
 * Exposes a ConfigurationProvider through a single read-only Configuration property.
 */
namespace APIUpdater.Framework.Configuration
{
	public interface IConfigurationFactory
	{
		ConfigurationProvider Configuration { get; }
	}
}
