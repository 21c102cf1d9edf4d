/*
 * Finds a move-to-namespace rule for a dotted type name by trying its parts from last to first,
 * and builds the rewritten name. The constructor runs the search and records which part matched,
 * and Replacement uses that index to keep any nested parts after the target namespace and entity
 * name.
 */
using System.Collections.Generic;
using System.Linq;

namespace APIUpdater.Framework.Configuration
{
    public class NamespaceChangeMixin
    {
        public NamespaceChangeMixin(string typeName, IList<MoveToNamespaceConfig> configs)
        {
            matchedPartNameIndex = -1;
            Config = SearchConfigInAllTypeNameParts(typeName, configs);
        }

        public MoveToNamespaceConfig Config { get; private set; }

        public string Replacement
        {
            get
            {
                var prefix = Config.Target + "." + Config.Source.EntityName;
                // For "A.B.Outer.Inner" matched at "Outer" with target "X", this gives
                // "X.Outer.Inner"; a match on the last part gives just "X.Inner".
                return ConfigurationAppliesToOuterType ? prefix + "." + NamePartsStartingAt(matchedPartNameIndex + 1) : prefix;
            }
        }

        private MoveToNamespaceConfig SearchConfigInAllTypeNameParts(string typeName, IList<MoveToNamespaceConfig> configs)
        {
            MoveToNamespaceConfig config = null;
            var partialNames = typeName;
            var partialNamesLength = partialNames.Length;
            nameParts = typeName.Split('.');
            for (var i = nameParts.Length - 1; config == null && i >= 0; --i)
            {
                // This leaves the length of the text before part i; for "A.B.Outer.Inner" it goes
                // from 15 to 9 at "Inner", then to 3 ("A.B") at "Outer".
                partialNamesLength -= nameParts[i].Length + 1;
                // The first part has no preceding text, so only its entity name is checked; a null
                // namespace is compared as empty.
                config = configs.FirstOrDefault(u => u.Source.EntityName == nameParts[i] && (i == 0 || string.Compare(u.Source.Namespace ?? string.Empty, 0, partialNames, 0, partialNamesLength) == 0));
                // This is set before the loop test runs, so after a match it still points at the
                // matching part.
                matchedPartNameIndex = i;
            }
            return config;
        }

        private string NamePartsStartingAt(int startIndex)
        {
            return string.Join(".", nameParts, startIndex, nameParts.Length - startIndex);
        }

        private bool ConfigurationAppliesToOuterType { get { return matchedPartNameIndex != (nameParts.Length - 1); } }

        string[] nameParts;
        int matchedPartNameIndex;
    }
}
