using System.IO;
using System.Text;
using App.Values;
using TestHarness;
using Xunit;

namespace App.Tests
{
    public class FilesAndTextTests
    {
        [Fact]
        public void FileWriterCreatesOrAppends()
        {
            var path = Path.Combine(Repo.NewWorkDir(), "messages.txt");
            File.WriteAllText(path, "old ");
            var writer = new FileWriter(path);
            writer.Ls(Encoding.UTF8.GetBytes("first"));
            writer.Lu();
            Assert.Equal("first", File.ReadAllText(path));

            writer = new FileWriter(path, true);
            writer.Ls(Encoding.UTF8.GetBytes(" second"));
            writer.Lu();
            Assert.Equal("first second", File.ReadAllText(path));

            Assert.Throws<IOException>(() => new FileWriter(Path.Combine(path, "not-a-folder", "x.txt")));
        }

        [Fact]
        public void RegexReplacerReplacesEveryMatch()
        {
            Assert.Equal("part # of #", RegexReplacer.Replace("part 12 of 345", "[0-9]+", "#"));
            Assert.Equal("<b>x</b> <b>y</b>", RegexReplacer.Replace("x y", "([a-z])", "<b>$1</b>"));
            Assert.Equal("no digits", RegexReplacer.Replace("no digits", "[0-9]+", "#"));
        }
    }
}
