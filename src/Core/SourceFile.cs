namespace APIUpdater.Framework.Core
{
    /// <summary>
    /// A source file handed to and returned by an IScriptUpdater.
    /// </summary>
    public class SourceFile
    {
    }
}
