/*
 * Describes moving a type to another namespace, and optionally another assembly. Updated keeps the
 * source type's defining assembly and simple name and replaces only the namespace with Target. The
 * presence of NewAssemblyName marks the move as cross-assembly.
 */
using System;

namespace APIUpdater.Framework.Configuration
{
    public class MoveToNamespaceConfig : AbstractTypeBasedUpdateConfig
	{
		public MoveToNamespaceConfig(String sourceTypeFQN, String targetnamespace, string newAssemblyName = null)
            : base(sourceTypeFQN)
		{
			Target = targetnamespace;
			// Set unconditionally for every namespace move.
			ForceUpdateRound = true;
		    NewAssemblyName = newAssemblyName;
        }

        public String NewAssemblyName { get; internal set; }

        public Boolean IsInDifferentAssembly
        {
            get { return NewAssemblyName != null; }
        }

		public String Target { get; private set; }

		public override IEntityReference Updated
		{
			get { return new TypeReferenceSpec(Source.DefiningAssembly, Target, Source.EntityName); }
		}

	    public override V Accept<V>(IUpdateStepConfigVisitor<V> visitor)
	    {
	        return visitor.Visit(this);
	    }

	    public override String ToString()
		{
            return string.Format("{0} -> {1}{2}", Source, Target, FormatDebugInformation());
        }
	}
}
