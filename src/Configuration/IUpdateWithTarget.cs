/*
 * Marks an update that carries a MemberReferenceSpec as its Target.
 */
namespace APIUpdater.Framework.Configuration
{
    public interface IUpdateWithTarget
    {
        MemberReferenceSpec Target { get; }
    }
}
