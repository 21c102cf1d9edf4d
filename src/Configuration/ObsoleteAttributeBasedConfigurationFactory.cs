/*
 * Loads an assembly, runs ConfigurationCollector over it, and exposes the collected update steps
 * as a ConfigurationProvider. The path constructor sets up assembly resolution, searching the
 * directory of the marked assembly and then the directory of each extra path. In DEBUG builds it
 * can also attach a symbol reader so that collected steps record source file paths. The assembly
 * it reads is disposed once collection ends.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Mono.Cecil;
using Mono.Cecil.Mdb;
using Mono.Cecil.Pdb;
using Unity.Cecil.Visitor;

namespace APIUpdater.Framework.Configuration
{
    public class ObsoleteAttributeBasedConfigurationFactory : IConfigurationFactory
    {
        private ConfigurationProvider provider;
        private string containerAssemblyPath;

        public ObsoleteAttributeBasedConfigurationFactory(String pathToAssemblyWithAttr, bool reportSourceInformation, params string[] potentiallyReferencedAssemblyPaths)
        {
            if (containerAssemblyPath == pathToAssemblyWithAttr)
                return;

            var assemblyResolver = new DefaultAssemblyResolver();

            assemblyResolver.AddSearchDirectory(Path.GetDirectoryName(pathToAssemblyWithAttr));
                
            // Only the directory of each path is added, so several files in one folder add the
            // same directory again.
            foreach (var placeToLookInFirst in potentiallyReferencedAssemblyPaths)
            {
                assemblyResolver.AddSearchDirectory(Path.GetDirectoryName(placeToLookInFirst));                
            }

            var readParameters = new ReaderParameters { AssemblyResolver = assemblyResolver };

            // Has effect only in DEBUG builds, because ReportSourcePathsInDebugMode is
            // Conditional.
            if (reportSourceInformation)
                ReportSourcePathsInDebugMode(readParameters, pathToAssemblyWithAttr);

            // Collection completes inside the using block, so the provider does not need the
            // assembly to stay open afterwards.
            using (var assemblyWithAttr = AssemblyDefinition.ReadAssembly(pathToAssemblyWithAttr, readParameters))
                CollectConfigurationFrom(assemblyWithAttr);

            containerAssemblyPath = pathToAssemblyWithAttr;
        }

        /// <summary>
        /// The caller keeps ownership of this assembly, and it is not disposed here.
        /// </summary>
        public ObsoleteAttributeBasedConfigurationFactory(AssemblyDefinition assembly)
        {
            CollectConfigurationFrom(assembly);
        }

        [Conditional("DEBUG")]
        private void ReportSourcePathsInDebugMode(ReaderParameters parameters, string assemblyPath)
        {
            // A .pdb beside the assembly wins over an .mdb, and without either no symbol reader is
            // set.
            if (File.Exists(Path.ChangeExtension(assemblyPath, ".pdb")))
            {
                parameters.SymbolReaderProvider = new PdbReaderProvider();
            }    
            else if (File.Exists(assemblyPath + ".mdb"))
                parameters.SymbolReaderProvider = new MdbReaderProvider();
        }

        public ConfigurationProvider Configuration
        {
            get
            {
                return provider;
            }
            private set
            {
                provider = value;
            }
        }

        private void CollectConfigurationFrom(AssemblyDefinition assembly)
        {
            List<IUpdateStepConfig> updateConfiguration = new List<IUpdateStepConfig>();
            assembly.Accept(new ConfigurationCollector(updateConfiguration));
            // The provider receives an array copy of the collected list.
            this.Configuration = new ConfigurationProvider(updateConfiguration.ToArray());
        }

    }
}
