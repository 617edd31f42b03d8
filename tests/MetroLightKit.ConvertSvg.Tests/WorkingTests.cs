/*
 * Runs Working's conversion of a folder of SVG files into a XAML resource dictionary, and its
 * extraction of icons from HTML. The Convert helper records every ReturnMessageWorker message in
 * the order it was raised. The output is read back with XPath, and the tests check the message
 * types, the percentages and the files written.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using Xunit;

namespace MetroLightKit.ConvertSvg.Tests
{
    /// <summary>
    /// The two phases of Working as the form drives them, with the stylesheet shipped in xslt\.
    /// </summary>
    public class WorkingTests
    {
        /// <summary>
        /// The output elements sit in this namespace, so the XPaths need the "p" prefix. XPath 1.0
        /// cannot match default-namespace elements without one.
        /// </summary>
        private const string Xaml = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";

        /// <summary>
        /// Conversion runs synchronously on the test thread, so the list is complete when
        /// ConvertSvgToXamlResource returns. XslTransfromFile is left unset here.
        /// </summary>
        private static List<MessageWorkerArgs> Convert(string svgDirectory, string xamlFile)
        {
            var messages = new List<MessageWorkerArgs>();
            var working = new Working { SvgDirectoryPath = svgDirectory, XamlResourceFileOut = xamlFile, PrefixNameInXaml = "ico" };
            working.ReturnMessageWorker += (s, e) => messages.Add(e);
            working.ConvertSvgToXamlResource();
            return messages;
        }

        /// <summary>
        /// Two differently shaped files check the element mapping. Fill attributes are removed
        /// everywhere, and "24px" becomes a Canvas width of 24. The title element is dropped. The
        /// circle at cx 12, cy 10 with r 4 becomes an Ellipse at Left 12-4=8 and Top 10-4=6, with
        /// Width 2*4=8. The last message is End, and the last Information message reaches 100.
        /// </summary>
        [Fact]
        public void ConvertWritesOneStyleADrawingPerSvgFile()
        {
            string dir = Ui.NewDirectory();
            File.WriteAllText(Path.Combine(dir, "arrow.svg"),
                "<svg xmlns='http://www.w3.org/2000/svg' width='24px' height='24px'><title>t</title><path d='M0 0L9 9Z' fill='#000'/><circle cx='12' cy='10' r='4'/></svg>");
            File.WriteAllText(Path.Combine(dir, "star.svg"),
                "<svg width='16' height='16'><g fill='red'><rect x='1' y='2' width='3' height='4'/><line x1='0' y1='0' x2='5' y2='5' stroke='blue' stroke-width='2'/><polyline points='0,0 1,1'/></g></svg>");
            string xaml = Path.Combine(dir, "icons.xaml");

            var messages = Convert(dir, xaml);

            Assert.Equal(TypeMessage.End, messages.Last().Type);
            var last = messages.Last(m => m.Type == TypeMessage.Information);
            Assert.Equal(100, last.Percent);
            var doc = new XmlDocument();
            doc.Load(xaml);
            var ns = new XmlNamespaceManager(doc.NameTable);
            ns.AddNamespace("p", Xaml);
            var styles = doc.SelectNodes("/p:ResourceDictionary/p:Style", ns).Cast<XmlElement>().ToList();
            Assert.Equal(new[] { "icoarrow", "icostar" },
                styles.Select(s => s.GetAttribute("Name", "http://schemas.microsoft.com/winfx/2006/xaml")).OrderBy(n => n));
            foreach (var style in styles)
            {
                var drawing = (XmlElement)style.SelectSingleNode("p:Setter/p:Setter.Value/p:ControlTemplate/p:Canvas", ns);
                Assert.NotNull(drawing);
                Assert.Null(drawing.SelectSingleNode("descendant-or-self::*[@Fill]"));
            }
            Assert.Equal("24", doc.SelectSingleNode("//p:Canvas[p:Path]/@Width", ns).Value);
            Assert.Equal("M0 0L9 9Z", doc.SelectSingleNode("//p:Path/@Data", ns).Value);
            var ellipse = (XmlElement)doc.SelectSingleNode("//p:Ellipse", ns);
            Assert.Equal(new[] { "8", "6", "8" }, new[] { ellipse.GetAttribute("Canvas.Left"), ellipse.GetAttribute("Canvas.Top"), ellipse.GetAttribute("Width") });
            Assert.Equal("3", doc.SelectSingleNode("//p:Rectangle/@Width", ns).Value);
            Assert.Equal("2", doc.SelectSingleNode("//p:Line/@StrokeThickness", ns).Value);
            Assert.Equal("0,0 1,1", doc.SelectSingleNode("//p:Polyline/@Points", ns).Value);
            Assert.Empty(doc.GetElementsByTagName("title"));
        }

        /// <summary>
        /// A file that is not well-formed XML only raises an Error message, and the run still
        /// finishes with End. Converting the same folder twice into the same file leaves two
        /// styles, so a second run adds to the resource rather than replacing it.
        /// </summary>
        [Fact]
        public void ConvertReportsAFileThatIsNotXmlAndAppendsToAnExistingResource()
        {
            string bad = Ui.NewDirectory();
            File.WriteAllText(Path.Combine(bad, "broken.svg"), "<svg><path></svg>");
            var messages = Convert(bad, Path.Combine(bad, "icons.xaml"));
            Assert.Contains(messages, m => m.Type == TypeMessage.Error);
            Assert.Equal(TypeMessage.End, messages.Last().Type);

            string dir = Ui.NewDirectory();
            File.WriteAllText(Path.Combine(dir, "arrow.svg"), "<svg><path d='M0 0'/></svg>");
            string xaml = Path.Combine(dir, "icons.xaml");
            Convert(dir, xaml);
            Convert(dir, xaml);
            var doc = new XmlDocument();
            doc.Load(xaml);
            Assert.Equal(2, doc.GetElementsByTagName("Style", Xaml).Count);
        }

        /// <summary>
        /// The custom stylesheet returns a bare Path with a Canvas.Left offset. Each of the two
        /// files must still end up as that Path inside a Canvas, with the offset kept, which also
        /// shows the first file does not stop the second.
        /// </summary>
        [Fact]
        public void ADrawingWhoseTopElementHasAnOffsetIsKeptInACanvasAndTheNextFileConverts()
        {
            string dir = Ui.NewDirectory();
            File.WriteAllText(Path.Combine(dir, "a.svg"), "<svg/>");
            File.WriteAllText(Path.Combine(dir, "b.svg"), "<svg/>");
            File.WriteAllText(Path.Combine(dir, "offset.xsl"), "<xsl:stylesheet version='1.0' xmlns:xsl='http://www.w3.org/1999/XSL/Transform' xmlns='" + Xaml
                + "'><xsl:template match='/'><Path Canvas.Left='5' Data='M0 0'/></xsl:template></xsl:stylesheet>");
            string xaml = Path.Combine(dir, "icons.xaml");
            new Working { SvgDirectoryPath = dir, XamlResourceFileOut = xaml, XslTransfromFile = Path.Combine(dir, "offset.xsl") }.ConvertSvgToXamlResource();

            var doc = new XmlDocument();
            doc.Load(xaml);
            var ns = new XmlNamespaceManager(doc.NameTable);
            ns.AddNamespace("p", Xaml);
            Assert.Equal(2, doc.SelectNodes("//p:ControlTemplate/p:Canvas/p:Path[@Canvas.Left='5']", ns).Count);
        }

        /// <summary>
        /// Set percents are kept between 1 and 100: 0 and -4 become 1, 100 stays, and 101 becomes
        /// 99. A null percent stays null.
        /// </summary>
        [Fact]
        public void PercentsStayInTheirBoundsAndTheLastItemGives100()
        {
            Assert.Equal(1, new MessageWorkerArgs(TypeMessage.Information, 0, "m").Percent);
            Assert.Equal(1, new MessageWorkerArgs(TypeMessage.Information, -4, "m").Percent);
            Assert.Equal(100, new MessageWorkerArgs(TypeMessage.Information, 100, "m").Percent);
            Assert.Equal(99, new MessageWorkerArgs(TypeMessage.Information, 101, "m").Percent);
            Assert.Null(new MessageWorkerArgs(TypeMessage.Information, null, "m").Percent);

            var working = new Working();
            // With seven items, the first gives 14 and the seventh exactly 100.
            working.InitCounter(7);
            Assert.Equal(14, working.GetPercent(1));
            Assert.Equal(100, working.GetPercent(7));
        }

        /// <summary>
        /// The name "../escape" would place the file in the parent of the svg folder. Working must
        /// refuse it with an error and still save "kept" into the svg folder, creating that folder.
        /// HtmlUtils.Test is run on the same HTML into a sibling folder. From either folder
        /// "../escape.svg" resolves to root/escape.svg, so the assert that it is absent covers both
        /// calls.
        /// </summary>
        [Fact]
        public void ANameLeavingTheSvgFolderIsRefused()
        {
            string root = Ui.NewDirectory();
            string dir = Path.Combine(root, "svg");
            const string html = "<div><svg></svg><b>../escape</b></div><div><svg></svg><b>kept</b></div>";
            var messages = new List<MessageWorkerArgs>();
            var working = new Working { SvgDirectoryPath = dir, Site = new WebSite("http://a.invalid/ //div/svg ../b") };
            working.ReturnMessageWorker += (s, e) => messages.Add(e);
            working.ExtactSvgInHtml(new StreamReader(new MemoryStream(Encoding.UTF8.GetBytes(html))));

            Assert.Contains("Invalid file name: ../escape", messages.Single(m => m.Type == TypeMessage.Error).Message);
            Assert.Equal(100, messages.Single(m => m.Type == TypeMessage.Information).Percent);

            HtmlUtils.Test(new StreamReader(new MemoryStream(Encoding.UTF8.GetBytes(html))), Path.Combine(root, "other"), "//div/svg", "../b");

            Assert.False(File.Exists(Path.Combine(root, "escape.svg")));
            Assert.True(File.Exists(Path.Combine(dir, "kept.svg")));
            Assert.True(File.Exists(Path.Combine(root, "other", "kept.svg")));
        }
    }
}
