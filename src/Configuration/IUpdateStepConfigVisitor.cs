/*
 * Visitor over the concrete update step configuration kinds, with one Visit overload per kind,
 * each returning T. IUpdateStepConfig.Accept<V> takes such a visitor and returns its result.
 */
namespace APIUpdater.Framework.Configuration
{
	public interface IUpdateStepConfigVisitor<T>
	{
		T Visit(TypeReferenceUpdateConfig tur);
		T Visit(MemberReferenceReplacementConfig mrr);
		T Visit(MemberReferenceRemoverConfig mrr);
		T Visit(MethodRetargetConfig mr);
		T Visit(PropertyGetReplacementConfig pgrc);
		T Visit(ImplicitlyConvertibleMemberTypeChangeConfig icmtc);
		T Visit(StringBasedMethodReplacerConfig sbmr);
		T Visit(MethodSignatureChangeConfig msc);
		T Visit(MoveToNamespaceConfig mtn);
		T Visit(AssemblyReferenceUpdateConfig arc);
		T Visit(PropertyCasing pc);
	}
}
