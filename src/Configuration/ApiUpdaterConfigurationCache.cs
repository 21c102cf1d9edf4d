/*
 * Caches the update-step configurations found for an assembly in a binary file under a cache root,
 * so a later run can load them without scanning again. The file name joins the assembly's file
 * name with a SHA-256 over its path and last write time, so rebuilding the assembly points to a
 * new file. WriteTo writes a 4-byte count and then each step serialized with BinaryFormatter;
 * ReadFromCache reads that count back and deserializes exactly that many steps. ReadFromCache
 * returns null when the file is absent or cannot be read.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;
using System.Text;

namespace APIUpdater.Framework.Configuration;

internal class ApiUpdaterConfigurationCache
{
    /// <summary>
    /// Static flag so the AssemblyResolve handler is attached once per AppDomain rather than on
    /// every read.
    /// </summary>
    private static bool resolveHandlerAdded;

    public static ConfigurationProvider ReadFromCache(string pathToAssemblyWithAttr, string cacheRootPath)
    {
        if (!resolveHandlerAdded)
        {
            resolveHandlerAdded = true;
            // Maps any requested assembly whose name contains the framework name to this loaded
            // assembly, so type names stored in the stream resolve to it; any other name gets null
            // and fails as usual.
            AppDomain.CurrentDomain.AssemblyResolve += (sender, arg) =>
            {
                if (arg.Name.Contains("APIUpdater.Framework"))
                {
                    return typeof(ApiUpdaterConfigurationCache).Assembly;
                }

                return null;
            };
        }
        string cachedConfigurationFilePathFor =
            ApiUpdaterConfigurationCache.GetCachedConfigurationFilePathFor(pathToAssemblyWithAttr, cacheRootPath);
        FileInfo fi = new FileInfo(cachedConfigurationFilePathFor);
        if (!fi.Exists)
        {
            return null;
        }

        // A zero-length file yields an empty provider rather than null, so it counts as a hit with
        // no steps.
        if (fi.Length == 0)
        {
            return new ConfigurationProvider(Array.Empty<IUpdateStepConfig>());
        }

        try
        {
            using (FileStream stream = File.Open(
                       cachedConfigurationFilePathFor,
                       FileMode.Open,
                       FileAccess.Read,
                       FileShare.Read
                   ))
            {
                // The first four bytes are the step count in machine byte order, as WriteTo wrote
                // it; on a little-endian machine a count of 3 is stored as 03 00 00 00.
                byte[] buffer = new byte[4];
                stream.Read(buffer, 0, buffer.Length);
                var length = BitConverter.ToInt32(buffer, 0);

                // A negative count makes this allocation throw OverflowException, which the catch
                // below handles.
                var updateConfigurations = new IUpdateStepConfig[length];
                BinaryFormatter formatter = new BinaryFormatter();
                for (int i = 0; i < length; ++i)
                {
                    // Each Deserialize call consumes one object from the stream, so steps come
                    // back in the order WriteTo wrote them.
                    updateConfigurations[i] = (IUpdateStepConfig)formatter.Deserialize(stream);
                }

                return new ConfigurationProvider(updateConfigurations);
            }
        }
        catch (Exception ex) when (
            ex is IOException ||
            ex is SerializationException ||
            ex is OverflowException
        )
        {
            // The cache file can be invalid or if it fails to de-serialized.
            Console.WriteLine(
                $"[ApiUpdater] Unable to read cached ApiUpdater configuration file. Will fallback to scan assemblies for configurations.\n" +
                $"Assembly: {pathToAssemblyWithAttr}, Cache File: {cachedConfigurationFilePathFor}\n" +
                $"Exception:{ex}"
            );
        }

        return null;
    }

    public static void WriteTo(
        string pathToAssemblyWithAttr,
        string cacheRootPath,
        ConfigurationProvider configuration)
    {
        string cachedConfigurationFilePathFor =
            ApiUpdaterConfigurationCache.GetCachedConfigurationFilePathFor(pathToAssemblyWithAttr, cacheRootPath);
        string? cachedDirForScannedConfigs = Path.GetDirectoryName(cachedConfigurationFilePathFor);
        // FileMode.Create does not create missing folders, so the directory must exist before the
        // file is opened.
        if (!Directory.Exists(cachedDirForScannedConfigs))
        {
            Directory.CreateDirectory(cachedDirForScannedConfigs);
        }

        try
        {
            // FileMode.Create truncates an existing cache file, and FileShare.None keeps other
            // readers out until the write is done.
            using (FileStream stream =
                   File.Open(cachedConfigurationFilePathFor, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                // The count prefix must equal the number of objects serialized below, since
                // ReadFromCache loops exactly that many times.
                byte[] buffer = BitConverter.GetBytes(configuration.All.Count);
                stream.Write(buffer, 0, buffer.Length);

                BinaryFormatter formatter = new BinaryFormatter();
                foreach (var updateStepConfig in configuration.All)
                {
                    formatter.Serialize(stream, updateStepConfig);
                }
            }
        }
        catch (IOException ex)
        {
            Console.WriteLine(
                $"[ApiUpdater] Unable to write cached ApiUpdater configuration file.\n" +
                $"Assembly: {pathToAssemblyWithAttr}, Cache File: {cachedConfigurationFilePathFor}\n" +
                $"Exception:{ex}"
            );
        }
    }

    /// <summary>
    /// For example, assembly "Foo.dll" with root "cache" gives "cache/Foo.dll.&lt;64 hex
    /// digits&gt;.apiupaterconfigs".
    /// </summary>
    private static string GetCachedConfigurationFilePathFor(string pathToAssemblyWithAttr, string cacheRootPath)
    {
        return Path.Combine(
            cacheRootPath,
            Path.GetFileName(pathToAssemblyWithAttr) + "." + HashFor(pathToAssemblyWithAttr) + ".apiupaterconfigs"
        );
    }

    /// <summary>
    /// Hashes the ASCII bytes of the path followed by the 8 bytes of its last write time in ticks,
    /// so changing either gives another name.
    /// </summary>
    private static string HashFor(string filePath)
    {
        using (var memory = new MemoryStream())
        {
            byte[] bytes = Encoding.ASCII.GetBytes(filePath);
            memory.Write(bytes, 0, bytes.Length);
            byte[] buffer = BitConverter.GetBytes(File.GetLastWriteTime(filePath).Ticks);
            memory.Write(buffer, 0, buffer.Length);
            // Rewinds the stream; without it ComputeHash would start at the end and hash no data.
            memory.Position = 0;
            using (SHA256 sha = SHA256.Create())
            {
                // The 32-byte digest becomes 64 uppercase hex digits once the dashes are removed.
                string hash = BitConverter.ToString(sha.ComputeHash(memory)).Replace("-", "");
                return hash;
            }
        }
    }
}
