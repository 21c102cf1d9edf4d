/*
 * Converts 1-based line and column positions into character offsets within a fixed text. The
 * constructor scans for '\n' once and stores where each line starts. GetOffset checks the position
 * against that table and the line's length, then adds the column to the line start.
 */
using System;
using System.Collections.Generic;

namespace APIUpdater.Framework.Core.Replacements
{
    public class Document
    {
        private readonly List<int> lineStarts = new List<int> { 0 };

        public Document(string text)
        {
            Text = text;
            // Each newline starts a line at the next offset: "a\nb" gives starts {0, 2}, and a
            // trailing '\n' adds an empty last line.
            for (var i = text.IndexOf('\n'); i != -1; i = text.IndexOf('\n', i + 1))
                lineStarts.Add(i + 1);
        }

        public string Text { get; }

        /// <summary>
        /// The column may point just past the last character of its line; "\r\n" and "\n" both end
        /// a line.
        /// </summary>
        public int GetOffset(int line, int column, bool mayFail = false)
        {
            if (line >= 1 && line <= lineStarts.Count && column >= 1 && column <= LineLength(line) + 1)
                return lineStarts[line - 1] + column - 1;

            if (mayFail)
                return -1;
            throw new ArgumentOutOfRangeException(nameof(line), $"({line},{column}) is outside the document.");
        }

        private int LineLength(int line)
        {
            // The last line has no later start, so its length runs to the end of the text.
            if (line == lineStarts.Count)
                return Text.Length - lineStarts[line - 1];

            var end = lineStarts[line] - 1;
            if (end > 0 && Text[end - 1] == '\r')
                end--;
            return end - lineStarts[line - 1];
        }
    }
}
