using Mono.Cecil.Cil;
using Mono.Cecil;
using Unity.Cecil.Visitor;

namespace APIUpdater.Framework.Util
{
	public static class ContextExtensions
	{
		/// <summary>
		/// Gives the parent's data, a space, then the instruction in braces. With no parent the
		/// text is the instruction alone; non-instruction data gives just the prefix.
		/// </summary>
		public static string ReferenceSiteDetails(this Context context)
		{
			var prefix = "";
			if (context.Parent != null)
			{
				prefix = context.Parent.Data + " ";
			}
			var instruction = context.Data as Instruction;
			return instruction != null ? $"{prefix}{{{instruction}}}" : prefix;
		}
	}
}
