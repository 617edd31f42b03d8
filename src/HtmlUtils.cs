/*
 * Reads an HTML page, either downloaded from a URI or from a given reader, selects nodes with one
 * XPath, and saves each node's outer markup as a .svg file. The file is named by the inner text of
 * a second XPath evaluated relative to that node. RequestTest only opens the response and hands a
 * reader to Test. Test creates the output directory, then uses IsInsideDirectory to skip names
 * that resolve outside it. An exception for one node skips only that node.
 */
using System;
using System.IO;
using System.Net;
using HtmlAgilityPack;

namespace MetroLightKit.ConvertSvg
{
    public class HtmlUtils
    {
        public static void RequestTest(string requestUri, string outDirectoryPath, string xpathSvgNodes,
            string xpathNameRelativeNodeSvg)
        {
            var request = WebRequest.Create(requestUri);
            using (var response = (HttpWebResponse) request.GetResponse())
            {
                using (var s = response.GetResponseStream())
                {
                    // With a null stream nothing is written and the directory is not created.
                    if (s != null)
                    {
                        using (var html = new StreamReader(s))
                        {
                            Test(html, outDirectoryPath, xpathSvgNodes, xpathNameRelativeNodeSvg);
                        }
                    }
                }
            }
        }

        public static void Test(StreamReader html, string outDirectoryPath, string xpathSvgNodes,
            string xpathNameRelativeNodeSvg)
        {
            var directory = new DirectoryInfo(outDirectoryPath);
            if (!directory.Exists)
            {
                directory.Create();
            }
            var htmlDoc = new HtmlDocument();
            htmlDoc.Load(html);
            var svgNodes = htmlDoc.DocumentNode.SelectNodes(xpathSvgNodes);
            // HtmlAgilityPack returns null, not an empty list, when nothing matches.
            if (svgNodes == null)
            {
                return;
            }

            foreach (var item in svgNodes)
            {
                try
                {
                    var outHtml = item.OuterHtml;
                    // A missing name node throws here, and the catch skips that node.
                    var name = item.SelectSingleNode(xpathNameRelativeNodeSvg).InnerText;
                    // GetFullPath resolves ".." segments, so a name like "../x" points at the
                    // parent folder and fails the check below.
                    var filePath = Path.GetFullPath(Path.Combine(directory.FullName, name + ".svg"));
                    if (!IsInsideDirectory(filePath, directory.FullName))
                    {
                        continue;
                    }
                    // CreateText overwrites an existing file, so with duplicate names the later
                    // node wins.
                    using (StreamWriter w = File.CreateText(filePath))
                    {
                        w.Write(outHtml);
                    }
                }
                catch (System.Exception)
                {
                }
            }
        }

        private static bool IsInsideDirectory(string filePath, string directoryPath)
        {
            // The separator is appended so that a base "C:\out" does not accept "C:\outer\a.svg".
            var basePath = directoryPath.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)
                + Path.DirectorySeparatorChar;
            return filePath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }
    }
}
