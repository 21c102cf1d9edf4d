/*
 * Provides string helpers for update rules. They parse type and member references through
 * ReferenceParser, pull the replacement target out of an Obsolete message, strip generic arity
 * suffixes from IL names and trim surrounding quotes. Both regexes are compiled once as static
 * fields.
 */
using System.Text.RegularExpressions;
using APIUpdater.Framework.Configuration;

namespace APIUpdater.Framework.Util
{
    public static class StringExtensions
    {
        /// <summary>
        /// The marker is escaped so that it matches literally. The target must begin with a
        /// non-space, so "Renamed &lt;marker&gt; -&gt; Gauge" captures "Gauge".
        /// </summary>
        private static readonly Regex upgradableTargetRegex = new Regex(Regex.Escape(ScriptUpdatingConstants.ObsoleteAPIMarker) + @"\s*->\s*(?<target>\S.*)", RegexOptions.Compiled);
        private static readonly Regex ilRankRegex = new Regex(@"`\d+", RegexOptions.Compiled);

        public static TypeReferenceSpec ParseType(this string type)
        {
            return ReferenceParser.ParseType(type);
        }

        public static MemberReferenceSpec ParseMember(this string member)
        {
            return ReferenceParser.ParseMember(member);
        }

        /// <summary>
        /// The text after the marker and "->", or null when the message names no target.
        /// </summary>
        public static string UpgradableAttributeTarget(this string obsoleteMessage)
        {
            var match = upgradableTargetRegex.Match(obsoleteMessage);
            // The greedy capture keeps trailing spaces, and Trim removes them.
            return match.Success ? match.Groups["target"].Value.Trim() : null;
        }

        /// <summary>
        /// "Ns.Outer`1/Inner`2" gives "Ns.Outer/Inner".
        /// </summary>
        public static string RemoveILRankInformation(this string name)
        {
            return ilRankRegex.Replace(name, string.Empty);
        }

        public static string Unquote(this string value)
        {
            // Trim strips any run of single and double quotes at either end, not one matched pair,
            // so "'a\"" also gives a.
            return value.Trim('"', '\'');
        }
    }
}
