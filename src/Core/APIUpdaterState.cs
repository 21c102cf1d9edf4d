/*
 * Bit flags for updater state: skip the remaining steps, or force another update round.
 */
using System;

namespace APIUpdater.Framework.Core
{
	[Flags]
	public enum APIUpdaterState
	{
		None = 0,
		SkipRemainingSteps = 1<<0,
		ForceUpdateRound = 1<<1
	}
}
