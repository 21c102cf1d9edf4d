/*
 * Collects source edits (replace, insert, remove and move) grouped by an update id, then applies
 * one group to a document's text. Subclasses supply the list for each id through UpdatesFor, and
 * the public helpers wrap each edit and append it to that list. ApplyOn copies the text into a
 * buffer and applies the edits from the end of the document backwards. It passes one shared offset
 * mapper to every edit and calls PostUpdate after each one.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using APIUpdater.Framework.Log;

namespace APIUpdater.Framework.Core.Replacements
{
	public abstract class UpdateCollectorBase<T> : IUpdateCollector<T>
	{
	    private readonly IAPIUpdaterListener m_Logger;

	    protected UpdateCollectorBase(IAPIUpdaterListener logger)
	    {
	        m_Logger = logger;
	    }

	    /// <summary>
	    /// Returns the mutable list for an id. Null marks an unknown id, which makes Add throw
	    /// ArgumentException.
	    /// </summary>
	    protected abstract IList<SourceUpdate> UpdatesFor(T updateId);

		public string ApplyOn(Document doc, T updateId = default(T))
		{
			var updates = UpdatesFor(updateId);
			var buffer = new StringBuilder(doc.Text);
		    var updateAwareOffsetMapper = new UpdateAwareOffsetMapper(doc);
		    // Edits at later positions go first, so the buffer positions of earlier edits stay
		    // valid. OrderBy is stable, so after Reverse, edits with equal starts run in the
		    // reverse of the order they were added.
		    var updatesInReverseOrder = updates.OrderBy(r => r.Start).Reverse().ToArray();
		    DumpReplacements(updatesInReverseOrder);
            foreach (var update in updatesInReverseOrder)
            {
                update.ApplyTo(buffer, updateAwareOffsetMapper);
                PostUpdate(buffer, doc, updateAwareOffsetMapper, update);
            }
            updateAwareOffsetMapper.Dump(Console.Out);

		    return buffer.ToString();
		}

	    /// <summary>
	    /// Hook run after each edit with the buffer and the shared mapper, for subclasses that need
	    /// follow-up changes; empty by default.
	    /// </summary>
	    protected virtual void PostUpdate(StringBuilder buffer, Document doc, IUpdateOffsetMapper mapper, SourceUpdate update)
	    {}

	    public virtual SourceUpdate Replace(SourceRange range, string content, T updateId, object context)
	    {
	        return Add(updateId, new Replace(range, content, context));
	    }
        
	    public SourceUpdate Insert(SourcePosition position, string newContent, T updateId, object context)
	    {
	        return Add(updateId, new Insert(position, newContent, context));
	    }
        
	    public SourceUpdate Remove(SourceRange range, T updateId, object context)
	    {
	        return Add(updateId, new Remove(range, context));
	    }

	    public SourceUpdate Move(SourceRange range, SourcePosition newPosition, T updateId, object context)
	    {
	        return Add(updateId, new Move(range, newPosition, context));
	    }

	    private SourceUpdate Add(T updateId, SourceUpdate update)
	    {
	        var updates = UpdatesFor(updateId);
	        if (updates == null)
	            throw new ArgumentException(string.Format("Failed to find updates for {0}", updateId));

	        updates.Add(update);
	        return update;
	    }

	    /// <summary>
	    /// Debug-only logging of the edits in the order they will be applied.
	    /// </summary>
	    [Conditional("DEBUG")]
	    private void DumpReplacements(IEnumerable<SourceUpdate> updatesInReverseOrder)
	    {
            foreach (var update in updatesInReverseOrder)
            {
                m_Logger.Log(LogLevel.Debug, string.Format("\t{0}", update));
            }
	    }
	}
}
