/*
 * Validator contract: check a configuration and return error message strings.
 */
using System.Collections.Generic;

namespace APIUpdater.Framework.Configuration.Validator
{
	internal interface IUpdateValidator
	{
		IEnumerable<string> Validate(ConfigurationProvider config);
	}
}
