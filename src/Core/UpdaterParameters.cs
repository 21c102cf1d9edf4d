namespace APIUpdater.Framework.Core
{
    /// <summary>
    /// The settings an IScriptUpdater runs with.
    /// </summary>
    public class UpdaterParameters
    {
    }
}
