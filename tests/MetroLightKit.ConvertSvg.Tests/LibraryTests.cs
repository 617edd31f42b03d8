/*
 * Checks the static download helpers, the folder size extension and the parsing of site lines,
 * using a local Pages server or in-memory HTML streams.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace MetroLightKit.ConvertSvg.Tests
{
    /// <summary>
    /// The public calls and the site lines that the download rests on.
    /// </summary>
    public class LibraryTests
    {
        /// <summary>
        /// The out folder does not exist beforehand, and Directory.GetFiles would throw if it were
        /// still missing. So both calls are expected to create it, even when no node matches.
        /// </summary>
        [Fact]
        public void RequestTestSavesEachMatchedNodeOfAPageAndNothingWithoutAMatch()
        {
            string dir = Path.Combine(Ui.NewDirectory(), "out");
            var pages = new Dictionary<string, string> { { "icons.html", "<p><svg id='1'></svg><i>one</i></p><p><svg id='2'></svg><i>two</i></p>" } };
            using (var server = new Pages(pages))
            {
                HtmlUtils.RequestTest(server.Root + "icons.html", dir, "//p/svg", "../i");
            }
            Assert.Equal("<svg id='2'></svg>", File.ReadAllText(Path.Combine(dir, "two.svg")));
            Assert.Equal(2, Directory.GetFiles(dir).Length);

            string empty = Path.Combine(Ui.NewDirectory(), "out");
            HtmlUtils.Test(new StreamReader(new MemoryStream(Encoding.UTF8.GetBytes("<p>no icon</p>"))), empty, "//svg", "../i");
            Assert.Empty(Directory.GetFiles(empty));
        }

        /// <summary>
        /// Files in subfolders count too: 3 bytes in a.svg plus 5 in sub/b.svg gives 8. An empty
        /// folder gives 0.
        /// </summary>
        [Fact]
        public void LengthSumsTheFilesOfEveryFolderBelow()
        {
            var dir = new DirectoryInfo(Ui.NewDirectory());
            Assert.Equal(0, dir.Length());
            File.WriteAllText(Path.Combine(dir.FullName, "a.svg"), "abc");
            File.WriteAllText(Path.Combine(dir.CreateSubdirectory("sub").FullName, "b.svg"), "defgh");
            Assert.Equal(8, dir.Length());
        }

        /// <summary>
        /// The fields may be split by any mix of spaces and tabs. The range [2-4] is inclusive, a
        /// reversed range yields no URL, and a line with only two fields leaves Url null. Equals
        /// against a string compares the URL field.
        /// </summary>
        [Fact]
        public void ASiteLineGivesItsFieldsAndItsPageRange()
        {
            var site = new WebSite("http://a.invalid/p[2-4].html \t //div/svg   ../i");
            Assert.Equal("//div/svg", site.XpathSvgs);
            Assert.Equal("../i", site.XpathName);
            Assert.Equal(new[] { "http://a.invalid/p2.html", "http://a.invalid/p3.html", "http://a.invalid/p4.html" }, site.GetUrls());
            Assert.True(site.Equals((object)"http://a.invalid/p[2-4].html"));

            Assert.Equal(new[] { "http://a.invalid/one.html" }, new WebSite("http://a.invalid/one.html //svg ../i").GetUrls());
            Assert.Empty(new WebSite("http://a.invalid/p[4-2].html //svg ../i").GetUrls());
            Assert.Null(new WebSite("http://a.invalid/ //svg").Url);
        }
    }
}
