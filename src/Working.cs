/*
 * Runs two jobs: it downloads web pages and saves each SVG node they contain as a file, then
 * converts those SVG files through an XSL stylesheet into styles added to a XAML resource
 * dictionary. DownloadSvgNodes walks the URLs from Site and passes each response to
 * ExtactSvgInHtml, which writes files into SvgDirectoryPath. ConvertSvgToXamlResource later reads
 * the .svg files from that same folder. Both jobs report through the ReturnMessageWorker event,
 * and InitCounter and GetPercent turn item counts into percentages using one shared scale field.
 * CancelPending is checked between items and cleared when a job ends.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Resources;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Xsl;

namespace MetroLightKit.ConvertSvg
{
    /// <summary>
    /// Settings are public properties. Set Site and SvgDirectoryPath before downloading, and
    /// SvgDirectoryPath and XamlResourceFileOut before converting. Both jobs share the percent
    /// scale and the cancel flag, so running them at the same time on one instance mixes their
    /// percentages.
    /// </summary>
    public class Working
    {
        /// <summary>
        /// Raised synchronously on the thread that runs the job, so handlers run inside the loop
        /// and delay the next item.
        /// </summary>
        public event EventHandler<MessageWorkerArgs> ReturnMessageWorker;
        /// <summary>
        /// Checked before each URL, node or file. The job stops at the next check, reports Cancel
        /// instead of End, then clears the flag. A flag set while no job runs cancels the next job
        /// at its first check.
        /// </summary>
        public bool  CancelPending { get; set; }
        /// <summary>
        /// Download writes files here and conversion reads the top level of this folder.
        /// </summary>
        public string SvgDirectoryPath { get; set; }
        public string XslTransfromFile { get; set; }
        /// <summary>
        /// When empty, each file is still transformed but nothing is saved.
        /// </summary>
        public string XamlResourceFileOut { get; set; }
        /// <summary>
        /// Put in front of each style name; null adds nothing, because concatenating null gives an
        /// empty string.
        /// </summary>
        public string PrefixNameInXaml { get; set; }
        public string OutDirectoryPath { get; set; }
        /// <summary>
        /// Supplies the URL list and both xpaths; it must be set before downloading or extracting.
        /// </summary>
        public WebSite Site { get; set; }

        #region Initialize

        /// <summary>
        /// Initializes a new instance of the <see cref="Working" /> class.
        /// </summary>
        public Working()
        {
            // Default stylesheet path, relative and written with Windows separators; callers may
            // replace it before converting.
            XslTransfromFile = ".\\xslt\\svg2xaml.xsl";
        }

        #endregion

        #region Download html pages and extract svg

        /// <summary>
        /// Downloads the SVG nodes.
        /// </summary>
        public void DownloadSvgNodes()
        {   
            OnReturnMessageWorker(new MessageWorkerArgs(TypeMessage.Start, " --- Start Download SVG files--- "));
            // Declared outside the loop so the catch can name the URL that failed.
            string url = "";
            try
            {
                // One try wraps the whole loop, so a failed request or an error thrown by
                // extraction stops all remaining URLs.
                foreach (string curl in Site.GetUrls())
                {
                    if (CancelPending)
                    {
                        break;
                    }
                    OnReturnMessageWorker(new MessageWorkerArgs(TypeMessage.Start, " --- Download {0} ", curl));
                    url = curl;
                    WebRequest req = WebRequest.Create(curl);
                    // A failure status makes GetResponse throw a WebException, which goes to the
                    // catch below.
                    using (var resp = (HttpWebResponse)req.GetResponse())
                    {
                        using (Stream stream = resp.GetResponseStream())
                        {
                            if (stream != null)
                            {
                                using (var reader = new StreamReader(stream))
                                {
                                    // Errors for single nodes are caught inside; earlier failures,
                                    // such as an invalid xpath, come back out to this loop.
                                    ExtactSvgInHtml(reader);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Reported with the last URL tried. The job still finishes with End or Cancel
                // below, not EndError.
                OnReturnMessageWorker(new MessageWorkerArgs(TypeMessage.Error, " -- Error : {0}  {1}  ", url, ex.Message));
            }
            OnReturnMessageWorker(new MessageWorkerArgs(CancelPending ? TypeMessage.Cancel : TypeMessage.End, " --- End Download SVG files--- "));
            // Cleared so the next job does not stop at its first check.
            CancelPending = false;
        }

        #endregion

        #region Select svg's node in HtmlDocument

        /// <summary>
        /// Extracts the SVG in HTML.
        /// </summary>
        /// <param name="html">The HTML.
        /// 
        /// </param>
        public void ExtactSvgInHtml(StreamReader html)
        {
            // create DirectoryInfo with SvgPath
            
            var di = new DirectoryInfo(SvgDirectoryPath);
            // Created when missing; Create also builds any missing parent folders.
            if (!di.Exists)
            {
                di.Create();
            }
            var hap = new HtmlAgilityPack.HtmlDocument();
            hap.Load(html);
            // SelectNodes returns null when nothing matches, so a page without icons saves nothing
            // and the next page is fetched.
            HtmlAgilityPack.HtmlNodeCollection nodes = hap.DocumentNode.SelectNodes(Site.XpathSvgs);
            if (nodes == null)
            {
                return;
            }
            // The scale is reset for each page's node count, so percentages start over on every
            // page.
            InitCounter(nodes.Count);
            int iCount = 0;
            foreach (HtmlAgilityPack.HtmlNode node in nodes)
            {
                if (CancelPending)
                {
                    break;
                }
                // Counted before the try, so a node that fails still moves the percentage forward
                // for the nodes after it.
                iCount++;
                try
                {
                    // The node's outer markup is written unchanged as the SVG file content.
                    string svgContent = node.OuterHtml;
                    // The name xpath is evaluated relative to the node. If it matches nothing,
                    // SelectSingleNode returns null, and the exception that follows is reported
                    // for this node only.
                    string name = node.SelectSingleNode(Site.XpathName).InnerText;
                    // The separator is added so that a sibling folder such as C:\svg2 fails the
                    // prefix test against C:\svg.
                    string basePath = di.FullName.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                    // GetFullPath collapses .. segments in the name. For example, a name of ..\x
                    // resolves outside the folder and is rejected below.
                    string filePath = Path.GetFullPath(Path.Combine(di.FullName, name + ".svg"));
                    if (!filePath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
                    {
                        // Caught just below and reported as an error for this node; the other
                        // nodes continue.
                        throw new IOException(string.Format("Invalid file name: {0}", name));
                    }
                    // CreateText overwrites an existing file, so when two nodes share a name only
                    // the later content remains.
                    using (StreamWriter sw = File.CreateText(filePath))
                    {
                        sw.Write(svgContent);
                        OnReturnMessageWorker(new MessageWorkerArgs(TypeMessage.Information, GetPercent(iCount), "> {0}.svg", name));
                    }
                }
                catch (Exception ex)
                {
                    OnReturnMessageWorker(new MessageWorkerArgs(TypeMessage.Error, " ---{0}--- ", ex.Message));
                }
            }
        }
        #endregion

        #region Transform SVG to Xaml resource

        /// <summary>
        /// Converts the SVG to XAML resource.
        /// </summary>
        public void ConvertSvgToXamlResource()
        {
            OnReturnMessageWorker(new MessageWorkerArgs(TypeMessage.Start, " --- Start Convert SVG files--- "));
            try
            {
                // Only the top folder is searched. A missing folder throws, and the error is
                // reported.
                string[] files = Directory.GetFiles(SvgDirectoryPath, "*.svg");
                InitCounter(files.Length);
                for (int iCount = 0; iCount < files.Length; iCount++)
                {
                    if (CancelPending)
                    {
                        break;
                    }
                    string f = files[iCount];
                    // An exception here goes to the outer catch and ends the loop, so the files
                    // after it are not converted.
                    ConvertSvgToXamlResourceWithXsl(f);
                    // The file just converted is number iCount + 1, so the last file reports 100,
                    // e.g. 3 files give 33, 66 and 100.
                    int percent = GetPercent(iCount + 1);
                    OnReturnMessageWorker(new MessageWorkerArgs(TypeMessage.Information, percent, " > {0} ", f));
                }
            }
            catch (Exception ex)
            {
                // Reported once; the job still finishes with End or Cancel below.
                OnReturnMessageWorker(new MessageWorkerArgs(TypeMessage.Error, " -- Error : {0}    ", ex.Message));
            }
            OnReturnMessageWorker(new MessageWorkerArgs(CancelPending ? TypeMessage.Cancel : TypeMessage.End, " --- End Convert SVG files--- "));
            // Cleared so the next job does not stop at its first check.
            CancelPending = false;
        }

        /// <summary>
        /// Converts the SVG to XAML resource with an XSL transform.
        /// </summary>
        /// <param name="svgFilePath">The SVG file path.</param>
        private void ConvertSvgToXamlResourceWithXsl(string svgFilePath)
        {
            // SVG input: no external resources are resolved, DTDs are ignored, and comments are
            // dropped so they do not reach the output.
            var svgReaderSettings = new XmlReaderSettings
                {
                    XmlResolver = null,
                    IgnoreComments = true, 
                    DtdProcessing = DtdProcessing.Ignore,
                    ValidationType = ValidationType.None
                };
            svgReaderSettings.ValidationEventHandler += (sender, e) => OnReturnMessageWorker(new MessageWorkerArgs(TypeMessage.Error, "{0}({1},{2}): {3} - {4}",
                e.Exception.SourceUri, e.Exception.LineNumber, e.Exception.LinePosition, e.Severity, e.Message));
            

            // Stylesheet reader: the same limits, but comments are kept.
            var settings = new XmlReaderSettings
                {
                    XmlResolver = null,
                    DtdProcessing = DtdProcessing.Ignore,
                    ValidationType = ValidationType.None
                };
            settings.ValidationEventHandler += (sender, e) => OnReturnMessageWorker(new MessageWorkerArgs(TypeMessage.Error, "{0}({1},{2}): {3} - {4}",
                e.Exception.SourceUri, e.Exception.LineNumber, e.Exception.LinePosition, e.Severity, e.Message));
            

            using (var svgReader = XmlReader.Create(svgFilePath, svgReaderSettings))
            {
                // XsltSettings(true, true) turns on the document() function and embedded script
                // blocks in the stylesheet.
                var setting = new XsltSettings(true, true);
                // The stylesheet is read and compiled again for every SVG file.
                using (var reader = XmlReader.Create(XslTransfromFile, settings))
                {
                    var transform = new XslCompiledTransform();

                    // XmlUrlResolver lets xsl:import, xsl:include and document() load further
                    // files.
                    transform.Load(reader, setting, new XmlUrlResolver());
                    using (var tw = new StringWriter())
                    {
                        // The XML declaration is left out because the output is later parsed as a
                        // fragment, and a fragment cannot contain one.
                        var xw = new XmlWriterSettings { Encoding = System.Text.Encoding.UTF8, OmitXmlDeclaration = true };
                        using (var writer = XmlWriter.Create(tw, xw))
                        {
                            transform.Transform(svgReader, writer);
                            // load xaml resource
                            if (!string.IsNullOrEmpty(XamlResourceFileOut))
                            {
                                var xdoc = new XmlDocument();
                                // An existing dictionary is loaded and extended; otherwise a new
                                // ResourceDictionary root in the WPF presentation namespace is
                                // created. Styles are added without checking, so converting the
                                // same file twice gives two styles with the same name.
                                if (File.Exists(XamlResourceFileOut)) 
                                {
                                    xdoc.Load(XamlResourceFileOut);
                                }
                                else
                                  xdoc.AppendChild(xdoc.CreateElement("ResourceDictionary", "http://schemas.microsoft.com/winfx/2006/xaml/presentation"));
                                if (xdoc.DocumentElement != null)
                                {
                                    // Declares the x and Metro prefixes on the root so that the
                                    // x:Name and Metro: type values below resolve.
                                    xdoc.DocumentElement.SetAttribute("xmlns:x", "http://schemas.microsoft.com/winfx/2006/xaml");
                                    xdoc.DocumentElement.SetAttribute("xmlns:Metro", "clr-namespace:MetroLightKit.Controls;assembly=MetroLightKit");


                                    // Create node and attributes for style
                                    var styleNode = xdoc.CreateElement("Style", "http://schemas.microsoft.com/winfx/2006/xaml/presentation");
                                    styleNode.SetAttribute("TargetType", "Metro:MetroButtonContent");
                                    // For example, prefix Icon and file "arrow left.svg" give
                                    // Iconarrowleft.
                                    string nameStyle = PrefixNameInXaml + Path.GetFileNameWithoutExtension(svgFilePath).Trim().Replace(" ", "");
                                    // The attribute is placed in the XAML language namespace that
                                    // was declared as x above.
                                    styleNode.SetAttribute("Name", "http://schemas.microsoft.com/winfx/2006/xaml", nameStyle);
                                    // node always points at the innermost new element. The nesting
                                    // built below is Style, then Setter for Template, then
                                    // Setter.Value, then ControlTemplate, which receives the SVG
                                    // content.
                                    XmlNode node = xdoc.DocumentElement.AppendChild(styleNode);

                                    // Create setter for template
                                    styleNode = xdoc.CreateElement("Setter", "http://schemas.microsoft.com/winfx/2006/xaml/presentation");
                                    styleNode.SetAttribute("Property", "Template");
                                    node = node.AppendChild(styleNode);
                                    // Create setter.value for template
                                    styleNode = xdoc.CreateElement("Setter.Value", "http://schemas.microsoft.com/winfx/2006/xaml/presentation");
                                    node = node.AppendChild(styleNode);
                                    // Create control template
                                    styleNode = xdoc.CreateElement("ControlTemplate", "http://schemas.microsoft.com/winfx/2006/xaml/presentation");
                                    styleNode.SetAttribute("TargetType", "Metro:MetroButtonContent");
                                    node = node.AppendChild(styleNode);
                                    
                                    // replace width="47.9720px" by width="47.9720"
                                    Regex r = new Regex("=\"[^\"]+(px)\"");
                                    // Every px inside a matched value is removed, not only a
                                    // trailing one.
                                    string xmlOutput = r.Replace(tw.ToString(), reMatch => {return reMatch.Value.Replace("px", "");});

                                    // remove Name Fill xmlns
                                    r = new Regex("(xmlns:[^=]*=\"[^\"]+\")|(Fill=\"[^\"]+\")|(Name=\"[^\"]+\")|(Canvas.Top=\"0\")|(Canvas.Left=\"0\")");
                                    // Also removes canvas offsets that are zero, so only non-zero
                                    // offsets are left for the canvas step below.
                                    xmlOutput = r.Replace(xmlOutput, "");

                                    // Create document fragment from tw
                                    var xdocFragment = xdoc.CreateDocumentFragment();
                                    // Throws if the stripped output is not well formed or uses a
                                    // prefix whose declaration was removed. The outer loop then
                                    // stops.
                                    xdocFragment.InnerXml = xmlOutput; 
                                    var canvas = xdoc.CreateElement("Canvas", "http://schemas.microsoft.com/winfx/2006/xaml/presentation");
                                    // Elements still holding a canvas offset after the zero
                                    // offsets were removed are moved into a new canvas; top runs
                                    // before left so an element with both moves once. When the
                                    // top element itself moves, the new canvas takes its place.
                                    PopulateElement(canvas, xdocFragment.SelectNodes(".//@Canvas.Top"));
                                    PopulateElement(canvas, xdocFragment.SelectNodes(".//@Canvas.Left"));
                                    // Nothing is added when no element had a non-zero offset.
                                    if (canvas.ChildNodes.Count > 0)
                                    {
                                        // Attach canvas to the first node of the fragment, or to
                                        // the fragment itself when its only node was moved
                                        (xdocFragment.FirstChild ?? xdocFragment).AppendChild(canvas);
                                    }
                                    if (xdocFragment.FirstChild != null)
                                    {
                                        // Dont use: xdocFragment.FirstChild.SetAttribute("xmlns", "http://schemas.microsoft.com/winfx/2006/xaml/presentation");  
                                        // because it write an empty "xmlns" attribute
                                        if (xdocFragment.FirstChild.Attributes != null) xdocFragment.FirstChild.Attributes.RemoveNamedItem("xmlns");
                                        // Only the fragment's first top-level node is kept; any
                                        // siblings after it are dropped.
                                        node.AppendChild(xdocFragment.FirstChild); // Append fragment
                                    }
                                    // The whole dictionary is written after each file, so earlier
                                    // styles remain even if a later file fails.
                                    xdoc.Save(XamlResourceFileOut);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Moves each element that owns one of the given attributes into canvas. A deep copy,
        /// offsets included, is added there and the original is removed from its parent. Attributes
        /// with no owner element are skipped, and a null list does nothing.
        /// </summary>
        private void PopulateElement(XmlNode canvas, System.Collections.IEnumerable colAttributes)
        {
            if (colAttributes != null)
            {
                foreach (var attrib in colAttributes.Cast<XmlAttribute>().Where(attrib => attrib.OwnerElement != null))
                {
                    canvas.AppendChild(attrib.OwnerElement.CloneNode(true));
                    if (attrib.OwnerElement.ParentNode != null)
                    {
                        attrib.OwnerElement.ParentNode.RemoveChild(attrib.OwnerElement);
                    }
                }
            }
        }

        #endregion

        #region Event Handler

        /// <summary>
        /// Called when [return message worker].
        /// </summary>
        /// <param name="e">The <see cref="MessageWorkerArgs"/> instance containing the event data.</param>
        private void OnReturnMessageWorker(MessageWorkerArgs e)
        {
            // With no subscribers, the message is discarded.
            if (ReturnMessageWorker != null)
            {
                ReturnMessageWorker(this, e);
            }
        }

        #endregion

        #region Gestion pourcentage

        /// <summary>
        /// Processing phase
        /// </summary>
        public enum Phase
        {
            /// <summary>
            /// The dowload
            /// </summary>
            Download, 
            /// <summary>
            /// The convert
            /// </summary>
            Convert
        }
        /// <summary>
        /// The pourcentage scale
        /// </summary>
        private double _percentScale;

        /// <summary>
        /// Initializes the pourcentage result.
        /// Calcul the scale to obtain pourcentage
        /// </summary>
        /// <param name="count">The count.</param>
        public void InitCounter(int count)
        {
            // Stores count/100 so that GetPercent can divide by it. For example, 4 items give
            // 0.04, and item 1 then gives 25. A count of 0 leaves the scale at 0; both callers
            // only call GetPercent inside loops over at least one item.
            _percentScale = count;
            if (_percentScale > 0)
            {
                _percentScale = _percentScale / 100;
            }
        }


        /// <summary>
        /// Calcul current pourcentage for a phase
        /// </summary>
        /// <param name="iCount">The count.</param>
        /// <returns></returns>
        public int GetPercent(int iCount)
        {
            // Rounded first, so a last item that divides to 99.999... (7 of 7) still gives 100.
            return (int)Math.Round(iCount / _percentScale, 6);
        }


        #endregion

    }
}
