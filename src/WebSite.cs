using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace MetroLightKit.ConvertSvg
{
    public class WebSite
    {

        /// <summary>
        /// Expects three fields split by spaces or tabs: URL, icon XPath, name XPath; none of them
        /// can contain a space.
        /// </summary>
        private static readonly Regex RegConstruct = new Regex("(?<URL>[^\\t\\s]+)[\\t\\s]+(?<SVG>[^\\t\\s]+)[\\t\\s]+(?<NAME>[^\\t\\s]+)");
        /// <summary>
        /// A range such as page[1-3].html yields page1.html, page2.html and page3.html.
        /// </summary>
        private static readonly Regex RegCounter = new Regex("(?<LURL>[^\\[]+)\\[(?<START>[\\d]+)-(?<END>[\\d]+)](?<RURL>.*)");

        public string Url { get; set; }
        public string XpathSvgs { get; set; }
        public string XpathName { get; set; }

        public IEnumerable<string> GetUrls()
        {
            Match m = RegCounter.Match(Url);
            if (m.Success)
            {
                int start = 0; int end = 0;
                // An end below the start yields no URL at all, and a number too large for an int
                // parses as 0.
                int.TryParse(m.Groups["START"].Value, out start);
                int.TryParse(m.Groups["END"].Value, out end);
                string l = m.Groups["LURL"].Value;
                string r = m.Groups["RURL"].Value;
                for (int i=start; i<=end; i++)
                {
                    yield return string.Format("{0}{1}{2}", l, i, r);
                }
                yield break;
            }
            yield return Url;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="WebSite"/> class.
        /// </summary>
        /// <param name="comboStr">The url, svg xpath and name xpath separated by spaces.</param>
        public WebSite(string comboStr)
        {
            // When the text does not match, all three properties stay null and GetUrls throws on
            // first use.
            Match m = RegConstruct.Match(comboStr);
            if (m.Success && m.Groups["URL"].Success && m.Groups["SVG"].Success && m.Groups["NAME"].Success)
            {
                Url = m.Groups["URL"].Value;
                XpathSvgs = m.Groups["SVG"].Value;
                XpathName = m.Groups["NAME"].Value;
            }

        }

        /// <summary>
        /// Converts to string.
        /// </summary>
        /// <returns>A <see cref="System.String" /> that represents this instance.</returns>
        public override string ToString()
        {
            return Url;
        }

        /// <summary>
        /// Compares with the specified URL.
        /// </summary>
        /// <param name="url">The URL.</param>
        /// <returns></returns>
        public bool Equals(string url)
        {
            // Case-sensitive exact match on the URL; throws if Url is null.
            return Url.Equals(url);
        }
        /// <summary>
        /// Determines whether the specified <see cref="System.Object" />, is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="System.Object" /> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="System.Object" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object obj)
        {
            // Compares by string form, so a WebSite equals another with the same URL; null throws.
            return Equals(obj.ToString());
        }
    }
}
