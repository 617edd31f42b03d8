using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace MetroLightKit.ConvertSvg.Tests
{
    /// <summary>
    /// Working as the form drives it.
    /// </summary>
    public class WorkingTests
    {
        [Fact]
        public void PercentsStayInTheirBounds()
        {
            Assert.Equal(1, new MessageWorkerArgs(TypeMessage.Information, 0, "m").Percent);
            Assert.Equal(1, new MessageWorkerArgs(TypeMessage.Information, -4, "m").Percent);
            Assert.Equal(100, new MessageWorkerArgs(TypeMessage.Information, 100, "m").Percent);
            Assert.Equal(99, new MessageWorkerArgs(TypeMessage.Information, 101, "m").Percent);
            Assert.Null(new MessageWorkerArgs(TypeMessage.Information, null, "m").Percent);
        }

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
