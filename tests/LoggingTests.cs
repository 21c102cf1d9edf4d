/*
 * Tests logging through a StringWriter that captures the output. The first test checks the level
 * threshold, argument formatting and the handling of a repeated message. The second checks that
 * the assembly resolver logs both a successful lookup and a failed one.
 */
using System.IO;
using APIUpdater.Framework.Core;
using APIUpdater.Framework.Log;
using Mono.Cecil;
using Xunit;

namespace APIUpdater.Framework.Tests
{
    public class LoggingTests
    {
        [Fact]
        public void TextWriterLogger_WritesEachMessageAtOrAboveItsThresholdOnce()
        {
            var writer = new StringWriter();
            var logger = new TextWriterLogger(writer, LogLevel.Info, "test");

            // Error passes the Info threshold and is formatted with its arguments. The repeated
            // Info message and the Debug message must not appear a second time or at all.
            logger.Log(LogLevel.Error, "failed {0} of {1}", 2, 3);
            logger.Log(LogLevel.Info, "done");
            logger.Log(LogLevel.Info, "done");
            logger.Log(LogLevel.Debug, "detail");

            // Each line is tagged with the logger's name in brackets and ends with "\n".
            Assert.Equal("[test] failed 2 of 3\n[test] done\n", writer.ToString());
        }

        [Fact]
        public void AssemblyResolver_LogsWhatItResolvesAndWhatItCannot()
        {
            var writer = new StringWriter();
            var resolver = new AssemblyResolver(new TextWriterLogger(writer, LogLevel.Debug, "resolver"));
            // The test output directory holds Mono.Cecil.dll, so that is where the resolver finds
            // it.
            resolver.AddSearchDirectory(Path.GetDirectoryName(typeof(LoggingTests).Assembly.Location));

            Assert.NotNull(resolver.Resolve(AssemblyNameReference.Parse("Mono.Cecil")));
            Assert.Throws<AssemblyResolutionException>(() => resolver.Resolve(AssemblyNameReference.Parse("No.Such.Assembly")));
            Assert.Contains("[resolver] Mono.Cecil, Version=0.0.0.0, Culture=neutral, PublicKeyToken=null resolved to ", writer.ToString());
            Assert.Contains("[resolver] Failed to resolve assembly No.Such.Assembly", writer.ToString());
        }
    }
}
