/*
 * Generates variable-style names from a base name: the initials of its words followed by a suffix
 * that is a counter, an injected id, or the source position plus the current time ticks. Instance
 * uses the position-and-ticks form.
 */
using System;
using System.Text;

namespace APIUpdater.Framework.Util
{
	public abstract class UniqueNameProvider
	{
		public static UniqueNameProvider Instance = new TimeStampUniqueNameProvider();
		public abstract string MakeName(string baseName, int line, int column);

		/// <summary>
		/// Keeps the first character and each capital that follows a lowercase letter, all
		/// lowercased: 'MemberReferenceSpec' gives 'mrs'. baseName must be non-empty, as index 0 is
		/// read unconditionally.
		/// </summary>
		protected static StringBuilder FirstLettersFor(string baseName)
		{
			var sb = new StringBuilder();
			sb.Append(char.ToLower(baseName[0]));
			for (int i = 1; i < baseName.Length; i++)
			{
				if (char.IsUpper(baseName[i]) && char.IsLower(baseName[i - 1]))
					sb.Append(char.ToLower(baseName[i]));
			}

			return sb;
		}
	}

	class SimpleUniqueNameProvider : UniqueNameProvider
	{
		public static int Counter;

		/// <summary>
		/// Counter is static, so each new instance, including every derived one such as Instance,
		/// resets the shared count.
		/// </summary>
		public SimpleUniqueNameProvider()
		{
			Counter = 0;
		}

		public override string MakeName(string baseName, int line, int column)
		{
			return FirstLettersFor(baseName) + "_" + Counter++;
		}
	}

	class SimpleNameProvider : UniqueNameProvider
	{
		private readonly Func<int> _idGenerator;

		public SimpleNameProvider(Func<int> idGenerator)
		{
			_idGenerator = idGenerator;
		}
		public override string MakeName(string baseName, int line, int column)
		{
			return FirstLettersFor(baseName) + "_" + _idGenerator.Invoke();
		}
	}

	class TimeStampUniqueNameProvider : SimpleUniqueNameProvider
	{
		public override string MakeName(string baseName, int line, int column)
		{
			var name = FirstLettersFor(baseName) + "_" + line + "_" + column;
			return name + "_" + DateTime.Now.Ticks;
		}
	}
}
