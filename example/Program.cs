/*
 * Reads update rules from the assemblies named on the command line, or from its own assembly when
 * none are given, prints each rule, then validates the rules and reports the result as the exit
 * code. The SampleApi types supply the rules for the default run. Each obsolete member there names
 * its replacement after the marker and "->", and a live member with that name sits beside it.
 */
using System;
using System.Collections.Generic;
using APIUpdater.Framework.Configuration;
using APIUpdater.Framework.Configuration.Validator;
using APIUpdater.Framework.Util;
using Mono.Cecil;

namespace Example
{
    public static class Program
    {
        /// <summary>
        /// Collects the update rules of the given assemblies, or of this one, prints them and checks
        /// them against the same assemblies.
        /// </summary>
        public static int Main(string[] args)
        {
            // With no arguments, the program reads its own assembly, so the SampleApi types below
            // are the rules it reports.
            var paths = args.Length > 0 ? args : new[] { typeof(Program).Assembly.Location };
            var configuration = paths.ComputeConfigurationProvider();
            foreach (var rule in configuration.All)
                Console.WriteLine(rule);

            var validator = new ConfigurationValidator(configuration, new List<AssemblyDefinition>(), paths);
            if (validator.IsValid())
            {
                Console.WriteLine($"All {configuration.All.Count} rules are valid.");
                return 0;
            }

            foreach (var entry in validator.InvalidEntries)
                Console.WriteLine("Invalid: " + entry);
            // A nonzero exit code lets a calling script tell that at least one rule failed
            // validation.
            return 1;
        }
    }
}

namespace Example.SampleApi
{
    /// <summary>
    /// UpgradableAttributeTarget reads the text after the marker and "-&gt;" as the replacement,
    /// which is Gauge here.
    /// </summary>
    [Obsolete("Renamed " + ScriptUpdatingConstants.ObsoleteAPIMarker + " -> Gauge")]
    public class Meter
    {
    }

    public class Gauge
    {
    }

    public static class Counter
    {
        /// <summary>
        /// The replacement is the field Total, declared next to this field in the same type.
        /// </summary>
        [Obsolete("Renamed " + ScriptUpdatingConstants.ObsoleteAPIMarker + " -> Total")]
        public static int Count;

        public static int Total;

        [Obsolete("Renamed " + ScriptUpdatingConstants.ObsoleteAPIMarker + " -> Clear()")]
        public static void Reset()
        {
        }

        public static void Clear()
        {
        }
    }
}
