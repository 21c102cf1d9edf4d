/*
 * Script updater contract: transform source files using the given parameters, and report how many
 * passes are required.
 */
using System.Collections.Generic;

namespace APIUpdater.Framework.Core
{
	public interface IScriptUpdater
	{
		IEnumerable<SourceFile> Update(SourceFile[] input, UpdaterParameters parameters);
		int RequiredPasses { get; }
	}
}
