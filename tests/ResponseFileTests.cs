/*
 * Checks CompilerResponseFileParser on compiler option text: -out, -define and -d, -r with quoting
 * and aliases, @ includes and plain source paths. The Parse helper serves only "nested.rsp" from a
 * string and throws FileNotFoundException for any other path, so an unexpected include fails the
 * test.
 */
using System.IO;
using System.Linq;
using APIUpdater.Framework.Configuration;
using Xunit;

namespace APIUpdater.Framework.Tests
{
    public class ResponseFileTests
    {
        private static CompilerResponseFile Parse(string text, string nested = "")
        {
            return CompilerResponseFileParser.Parse(new StringReader(text), path => path == "nested.rsp" ? nested : throw new FileNotFoundException(path));
        }

        [Fact]
        public void Parse_ReadsOutputDefinesReferencesAndSources()
        {
            var file = Parse(string.Join("\n",
                "-out:Out/Lib.dll",
                "-define:A;B",
                "-d:C,D",
                "-r:\"Lib/X Y.dll\"",
                "-r:First=Lib/Z.dll",
                "-r:Second=Lib/Z.dll",
                "@nested.rsp",
                "Src/A.cs",
                "\"Src/B C.cs\""), "-d:N");

            Assert.Equal("Out/Lib.dll", file.OutputAssemblyPath);
            // The nested file's define N comes first although @nested.rsp follows the defines;
            // both ';' and ',' separate list items.
            Assert.Equal(new[] { "N", "A", "B", "C", "D" }, file.Defines);
            // Two -r options for the same path merge into one reference that holds both aliases.
            Assert.Equal(new[] { "Lib/X Y.dll", "Lib/Z.dll" }, file.References.Select(r => r.AssemblyPath));
            Assert.Equal(new[] { "First", "Second" }, file.References.Last().Aliases);
            Assert.Equal("First,Second=Lib/Z.dll", file.References.Last().ToString());
            Assert.Equal(new[] { "Src/A.cs", "Src/B C.cs" }, file.SourceFiles);
            Assert.False(file.Unsafe);
        }

        [Theory]
        [InlineData("-unsafe", "", true)]
        [InlineData("-unsafe+", "", true)]
        [InlineData("-unsafe-", "", false)]
        [InlineData("-unsafe\n@nested.rsp", "-unsafe-", false)]
        public void Parse_ReadsUnsafeWithNestedFilesLast(string text, string nested, bool expected)
        {
            Assert.Equal(expected, Parse(text, nested).Unsafe);
        }
    }
}
