using APIUpdater.Framework.Log;
using Mono.Cecil;

namespace APIUpdater.Framework.Core;

/// <summary>
/// Cecil assembly resolver that reports each resolution attempt and failure to the listener. The
/// constructor drops "." and "bin" from the default search directories, so the working directory
/// and its bin folder are not searched. Resolve logs before and after the base call, and on an
/// exception logs the search paths and rethrows; the ResolveFailure handler logs and returns null.
/// </summary>
public class AssemblyResolver : DefaultAssemblyResolver
{
    private readonly IAPIUpdaterListener _listener;

    public AssemblyResolver(IAPIUpdaterListener listener)
    {
        _listener = listener;
        ResolveFailure += OnAssemblyResolveFailure;
        RemoveSearchDirectory(".");
        RemoveSearchDirectory("bin");
    }

    public override AssemblyDefinition Resolve(AssemblyNameReference name, ReaderParameters parameters)
    {
        _listener.Log(LogLevel.Debug, "Resolving assembly " + name.FullName);
        try
        {
            AssemblyDefinition assemblyDefinition = base.Resolve(name, parameters);
            _listener.Log(
                LogLevel.Debug,
                name.FullName + " resolved to " + assemblyDefinition?.MainModule?.FileName
            );
            return assemblyDefinition;
        }
        catch (System.Exception e)
        {
            _listener.Log(
                LogLevel.Error,
                $"Failed to resolve assembly {name.FullName}. SearchPaths: {string.Join(", ", GetSearchDirectories())}. Exception: {e}"            );
            // A bare throw keeps the original stack trace for the caller.
            throw;
        }
    }

    private AssemblyDefinition OnAssemblyResolveFailure(object sender, AssemblyNameReference reference)
    {
        _listener.Log(
            LogLevel.Error,
            $"Failed to resolve assembly {reference.FullName}. SearchPaths: {string.Join(", ", GetSearchDirectories())}."
        );
        return null;
    }
}
