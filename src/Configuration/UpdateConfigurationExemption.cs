/*
 * Decides whether a type or member reference is exempt from validation. ShouldIgnore returns true
 * when any stored exemption's Matches accepts the source, and false for an empty list.
 */
using System.Collections.Generic;
using System.Linq;

namespace APIUpdater.Framework.Configuration
{
	public class UpdateConfigurationExemption
	{
		private readonly IList<IEntityReference> _exemptions;

		public UpdateConfigurationExemption(IList<IEntityReference> exemptions)
		{
			_exemptions = exemptions;
		}

		public bool ShouldIgnore(TypeReferenceSpec source)
		{
			return _exemptions.Any(t => t.Matches(source));
		}

		public bool ShouldIgnore(MemberReferenceSpec source)
		{
			return _exemptions.Any(t => t.Matches(source));
		}
	}
}
