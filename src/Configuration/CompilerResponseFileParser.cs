/*
 * Reads the text of a compiler response file and extracts the conditional defines, the assembly
 * references with their aliases, the source file paths, the output assembly path and the unsafe
 * flag. Parse reads the whole input, then runs regular expressions over it line by line through
 * two helpers: one returns trimmed group captures, the other hands each line's matches to a
 * selector. Lines starting with '@' name nested response files. These are loaded through a
 * resolver (by default File.ReadAllText), but only their defines and unsafe setting are used.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using APIUpdater.Framework.Util;

namespace APIUpdater.Framework.Configuration
{
    /// <summary>
    /// Holds a parse result. The parameterless form starts with empty sequences, leaving
    /// OutputAssemblyPath null and Unsafe false.
    /// </summary>
    public class CompilerResponseFile
    {
        public CompilerResponseFile()
            : this(
                Enumerable.Empty<string>(), Enumerable.Empty<AssemblyReference>(), Enumerable.Empty<string>())
        {}

        public CompilerResponseFile(IEnumerable<string> defines, IEnumerable<AssemblyReference> references, IEnumerable<string> sources)
        {
            Defines = defines;
            References = references;
            SourceFiles = sources;
        }

        public bool Unsafe { get; internal set; }
        public IEnumerable<string> Defines { get; internal set; }
        public IEnumerable<AssemblyReference> References { get; internal set; }
        public IEnumerable<string> SourceFiles { get; internal set; }
        public string OutputAssemblyPath { get; internal set; }
    }

    public class CompilerResponseFileParser
    {
        /// <summary>
        /// Matches -unsafe or /unsafe, optionally followed by '+' or '-', which is captured as
        /// explicit_unsafe.
        /// </summary>
        private static Regex unsafeRegex = new Regex(@"(-|/)unsafe(?<explicit_unsafe>\+|\-)?", RegexOptions.Compiled);
        /// <summary>
        /// Matches -d: or -define: followed by one or more names separated by ',' or ';'. Each name
        /// is a separate capture of the define group.
        /// </summary>
        private static Regex definesRegex = new Regex(@"(-|/)d(?:efine)?\s*:(?:\s*\b(?<define>\w+?)(?:\s*[,;])?\s?)+\b"
            , RegexOptions.Compiled | RegexOptions.Multiline);
        /// <summary>
        /// Matches -r: or -reference: followed by items separated by ',' or ';'. Each item may
        /// carry an alias= prefix and may be quoted; aliasRegex later splits each item.
        /// </summary>
        private static Regex referencesRegex = new Regex(@"(?:-|/)r(?:eference)?\s*:(?:\s*(?:(?<ref>(?:[a-zA-Z_]+\s*(?:=\s*))?[\b'""]?(?:[^;,\n]+[\b'""]?)))(?:\s*[,;])?\s?)+\b"
            , RegexOptions.Compiled | RegexOptions.Multiline);
        private static Regex aliasRegex = new Regex(@"(?:(?<alias>[a-zA-Z_]+\s*)(?:=\s*))?[\b'""]?(?<reference>[^;,\n]+[\b'""]?)(?:\s*[,;])?\s?", RegexOptions.Compiled | RegexOptions.Multiline);
        /// <summary>
        /// Takes whole lines of at least two characters that start, after whitespace, with a word
        /// character or a quote. Lines beginning with '-', '/' or '@' are therefore not read as
        /// sources.
        /// </summary>
        private static Regex sourceFilesRegex = new Regex(@"^\s*(\b(?<!-)|(?=(?:""|')))(?<sourceFile>[^\n]{2,})$", RegexOptions.Compiled | RegexOptions.Multiline);
        private static Regex responseFileRegex = new Regex(@"^\s*@(?<response_file>.*)$", RegexOptions.Compiled | RegexOptions.Multiline);
        private static Regex outputAssemblyRegex = new Regex(@"(-|/)out\s*:(?<output_assembly>.+)", RegexOptions.Compiled);

        public static CompilerResponseFile Parse(TextReader reader)
        {
            return Parse(reader, File.ReadAllText);
        }

        public static CompilerResponseFile Parse(TextReader reader, Func<string, string> responseFileResolver)
        {
            var data = reader.ReadToEnd();

            bool parsedUnsafeValue;
            // The result is ignored here: with no unsafe option in the main text the value simply
            // stays false.
            TryParseUnsafe(data, out parsedUnsafeValue);
            var responseFiles = ParseNamedArguments(data, responseFileRegex, "response_file");

            // When -out appears more than once, the last one wins. With none, the path is null.
            var output =
                SelectFromMatchingLines(data, outputAssemblyRegex,
                    matches => matches.Cast<Match>().SelectMany(m => m.Groups["output_assembly"].Captures.Cast<Capture>()).Select((cap => cap.Value)))
                .LastOrDefault();
            var defines = Enumerable.Empty<string>();
            // Response-file defines are gathered before the main text's defines. A response file
            // that states unsafe overrides the main text and any earlier response file.
            foreach (var responseFile in responseFiles)
            {
                var responseFileData = responseFileResolver(responseFile);
                defines = defines.Concat(ParseDefines(responseFileData));

                bool parsedResponseFileUnsafeValue;
                if (TryParseUnsafe(responseFileData, out parsedResponseFileUnsafeValue))
                    parsedUnsafeValue = parsedResponseFileUnsafeValue;
            }

            defines = defines.Concat(ParseDefines(data));
            var references = ParseReferences(data);
            // Each source line is trimmed, passed through Unquote, and dropped if empty. The query
            // is deferred, so it runs every time SourceFiles is enumerated.
            var sources = sourceFilesRegex.Matches(data).Cast<Match>()
                .Select(m => m.Groups["sourceFile"].Value.Trim().Unquote())
                .Where(sf => !string.IsNullOrEmpty(sf));

            return new CompilerResponseFile
            {
                OutputAssemblyPath = output,
                Defines = defines,
                References = references,
                SourceFiles = sources,
                Unsafe = parsedUnsafeValue
            };
        }

        /// <summary>
        /// Each captured item is re-parsed with aliasRegex into an optional alias and a path.
        /// References with the same path are then merged, keeping their non-empty aliases in order;
        /// for example, -r:A=x.dll and -r:x.dll give one reference to x.dll with aliases ["A"].
        /// </summary>
        private static IEnumerable<AssemblyReference> ParseReferences(string data)
        {
            var parseReferences = SelectFromMatchingLines(data, referencesRegex, matches => {
                var results = new List<AssemblyReference>();
                var references = matches.Cast<Match>().SelectMany(m => m.Groups["ref"].Captures.Cast<Capture>())
                    .Select(cap => cap.Value);
                foreach (var r in references)
                {
                    var match = aliasRegex.Match(r);
                    var aliases = string.IsNullOrEmpty(match.Groups["alias"].Value) ? new string[]{}
                        : new [] {match.Groups["alias"].Value.Trim()};

                    results.Add(new AssemblyReference
                    {
                        AssemblyPath = match.Groups["reference"].Value.Trim().Unquote(),
                        Aliases = aliases
                    });
                }
                return results;
            });

            var groups = parseReferences.ToLookup(r => r.AssemblyPath, r => r.Aliases.Count > 0 ? r.Aliases[0] : string.Empty);
            return groups
                .Select(g => new AssemblyReference
                {
                    AssemblyPath = g.Key,
                    Aliases = g.Where(alias => !string.IsNullOrEmpty(alias)).ToArray()
                });
        }

        /// <summary>
        /// Reads only the first unsafe option in the text: a bare option or '+' gives true, '-'
        /// gives false. When the option is absent it returns false and sets parsedValue to false.
        /// </summary>
        private static bool TryParseUnsafe(string data, out bool parsedValue)
        {
            var unsafeMatch = unsafeRegex.Match(data);
            if (!unsafeMatch.Success)
            {
                parsedValue = false;
                return false;
            }

            var explicitUnsafe = unsafeMatch.Groups["explicit_unsafe"];
            parsedValue = !explicitUnsafe.Success || explicitUnsafe.Value == "+";
            return true;
        }

        private static IEnumerable<string> ParseDefines(string innerData)
        {
            return ParseNamedArguments(innerData, definesRegex, "define");
        }

        /// <summary>
        /// Matches one line at a time, so no match spans lines, and turns every capture of the
        /// named group into a trimmed string. For example, the line -define:A;B yields A and B.
        /// </summary>
        private static IEnumerable<string> ParseNamedArguments(string data, Regex regex, string groupName)
        {
            var definesResults = new List<string>();

            string line;
            using (var dataReader = new StringReader(data))
            {
                while ((line = dataReader.ReadLine()) != null)
                {
                    var matches = regex.Matches(line);
                    if (matches.Count == 0)
                        continue;

                    definesResults.AddRange(matches.Cast<Match>()
                        .SelectMany(m => m.Groups[groupName].Captures.Cast<Capture>().Select(c => c.Value.Trim())));
                }
            }
            return definesResults;
        }

        /// <summary>
        /// Works like ParseNamedArguments, but hands all matches on a line to the selector and
        /// concatenates what it returns. Lines with no match are skipped.
        /// </summary>
        private static IEnumerable<T> SelectFromMatchingLines<T>(string data, Regex regex, System.Func<MatchCollection, IEnumerable<T>> selector)
        {
            var parsedResults = new List<T>();

            using (var dataReader = new StringReader(data))
            {
                string line;
                while ((line = dataReader.ReadLine()) != null)
                {
                    var matches = regex.Matches(line);
                    if (matches.Count == 0)
                        continue;

                    parsedResults.AddRange(selector(matches));
                }
            }
            return parsedResults;
        }
    }
}
