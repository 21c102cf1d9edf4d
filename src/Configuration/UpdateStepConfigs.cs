/*
 * Base class for update steps that pair a source reference with an updater type, plus a comparer
 * that treats two steps as the same when their sources match. String sources are parsed by
 * ReferenceParser.Parse for the spec type the subclass declares.
 */
using System;
using System.Collections.Generic;

namespace APIUpdater.Framework.Configuration
{
	public abstract class UpdateStepConfig<T> : IUpdateStepConfigDebug, IUpdateStepConfigInternal, IUpdateStepConfig where T : IEntityReference
	{
		public abstract IEntityReference Updated { get; }
		public abstract V Accept<V>(IUpdateStepConfigVisitor<V> visitor);

		protected UpdateStepConfig(string source, APIUpdaterType updaterType) : this(ReferenceParser.Parse<T>(source), updaterType)
		{
		}

		/// <summary>
		/// This constructor leaves UpdaterType at its default value.
		/// </summary>
		protected UpdateStepConfig(T source)
		{
			Source = source;
		}

		protected UpdateStepConfig(T source, APIUpdaterType updaterType)
		{
			Source = source;
			UpdaterType = updaterType;
		}

		protected UpdateStepConfig(string source) : this(source, APIUpdaterType.All)
		{
		}


		public T Source { get; private set; }

		public IEntityReference UntypedSource => Source;


		public APIUpdaterType UpdaterType { get; private set; }
		public bool ForceUpdateRound { get; set; }

		/// <summary>
		/// Implemented explicitly, so it is reachable only through the interface, which is why
		/// FormatDebugInformation casts this.
		/// </summary>
		string IUpdateStepConfigDebug.DebugInformation { get; set; }

		protected string FormatDebugInformation()
		{
			var dbg = this as IUpdateStepConfigDebug;
			if (string.IsNullOrWhiteSpace(dbg.DebugInformation))
				return string.Empty;
			return " (" + dbg.DebugInformation + ")";
		}
	}

	public class UpdateStepConfigSameSourceComparer : IEqualityComparer<IUpdateStepConfig>
	{
		public static UpdateStepConfigSameSourceComparer Instace = new UpdateStepConfigSameSourceComparer();

		bool IEqualityComparer<IUpdateStepConfig>.Equals(IUpdateStepConfig x, IUpdateStepConfig y)
		{
			return x.UntypedSource.Matches(y.UntypedSource);
		}

		/// <summary>
		/// A constant hash sends every pair to Equals, which uses wildcard-aware Matches where
		/// unequal strings can still match.
		/// </summary>
		int IEqualityComparer<IUpdateStepConfig>.GetHashCode(IUpdateStepConfig obj)
		{
			return 0;
		}
	}
}
