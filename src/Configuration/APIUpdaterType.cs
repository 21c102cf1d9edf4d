/*
 * Bit flags choosing scripts, assemblies or both; All sets both bits.
 */
using System;

namespace APIUpdater.Framework.Configuration
{
	[Flags]
	public enum APIUpdaterType
	{
		None = 0,
		Scripts = 1,
		Assemblies = 2,
		All = Scripts | Assemblies
	}
}
