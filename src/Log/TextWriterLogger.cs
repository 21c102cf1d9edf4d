using System;
using System.Collections.Generic;
using System.IO;
using Mono.Cecil;

namespace APIUpdater.Framework.Log;

/// <summary>
/// Writes messages at or under a threshold level to a TextWriter as prefix, bracketed component and
/// text, dropping repeats. The lock makes the repeat check and the write one step across threads.
/// Subclasses can override the prefix and choose a writer per level.
/// </summary>
public class TextWriterLogger : IAPIUpdaterListener, IDisposable
{
    /// <summary>
    /// Maps a formatted message's hash code to the lengths seen with it; a message counts as
    /// already logged only when both hash and length match an earlier one.
    /// </summary>
    private readonly IDictionary<int, List<int>> messages = new Dictionary<int, List<int>>();
    private readonly string component;
    private readonly LogLevel thresholdLevel;
    private TextWriter writer;

    public TextWriterLogger(TextWriter writer, LogLevel thresholdLevel, string component)
    {
        this.thresholdLevel = thresholdLevel;
        this.component = component;
        this.writer = writer;
    }

    public void Log(LogLevel level, string message, params object[] args)
    {
        if (!WillLog(level))
        {
            return;
        }

        var formattedMessage = message;

        // Formatting only when arguments are given lets a message containing braces be written as
        // is, since string.Format rejects stray braces.
        if (args != null && args.Length != 0)
        {
            formattedMessage = string.Format(message, args);
        }

        lock (messages)
        {
            if (AlreadyLogged(formattedMessage))
            {
                return;
            }

            // For example, component "Core" and message "done" with the default empty prefix write
            // "[Core] done" and a newline.
            TargetFromLevel(level).Write("{0}[{1}] {2}\n", PrefixForLevel(level), component, formattedMessage);
        }
    }

    public bool WillLog(LogLevel level)
    {
        // A level passes when its value does not exceed the threshold.
        return level <= thresholdLevel;
    }

    protected virtual string PrefixForLevel(LogLevel level)
    {
        return string.Empty;
    }

    protected virtual TextWriter TargetFromLevel(LogLevel level)
    {
        return writer;
    }

    /// <summary>
    /// Dispose does nothing, so the writer stays open for whoever passed it in.
    /// </summary>
    void IDisposable.Dispose()
    {
    }

    private bool AlreadyLogged(string message)
    {
        var hashCode = message.GetHashCode();

        if (!messages.TryGetValue(hashCode, out var value))
        {
            messages[hashCode] = new List<int>
            {
                message.Length
            };
            return false;
        }

        if (!value.Contains(message.Length))
        {
            value.Add(message.Length);
            return false;
        }

        return true;
    }
}
