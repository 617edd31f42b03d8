/*
 * Drives the main window the way a user would and checks what it shows and what it writes to disk.
 * Some tests run the whole program through Program.Main, with a timer-queued check that closes the
 * window. The others build a Main form, show it, and pump messages with Ui.WaitFor until a button
 * is enabled again. Pages are served by a local Pages server, and its Gate lets a test hold an
 * answer while a run is underway.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Windows.Forms;
using System.Xml;
using MetroLightKit.ConvertSvg.Properties;
using Xunit;

namespace MetroLightKit.ConvertSvg.Tests
{
    /// <summary>
    /// The jobs of the window, started and clicked as a user does; the history files live in the
    /// working directory, the test output folder.
    /// </summary>
    public class FormTests : IDisposable
    {
        /// <summary>
        /// Each div holds one svg, and its name sits in a sibling b element, filled in by
        /// string.Format. With the XPaths "//div/svg" and "../b", the fragment for "arrow" yields
        /// one icon saved as arrow.svg.
        /// </summary>
        private const string Icons = "<div><svg width='10'><path d='M0 0L1 1Z'/></svg><b>{0}</b></div>";

        /// <summary>
        /// The history files are deleted before and after each test so that lists written by one
        /// test never reach the next. The assembly disables parallel runs, so no two tests use
        /// these files at once.
        /// </summary>
        public FormTests()
        {
            Ui.ClearHistory();
        }

        public void Dispose()
        {
            Ui.ClearHistory();
        }

        /// <summary>
        /// The check is queued with Ui.WhenOpen before Program.Main, because Application.Run blocks
        /// until the window closes and the timer only fires inside that loop. A failure is captured
        /// rather than thrown, so the window still closes and Program.Main returns and saves the
        /// settings.
        /// </summary>
        private static void RunProgram(Action<Main> check)
        {
            ExceptionDispatchInfo failure = null;
            Ui.WhenOpen(f => f is Main, form =>
            {
                try
                {
                    check((Main)form);
                }
                catch (Exception ex)
                {
                    failure = ExceptionDispatchInfo.Capture(ex);
                }
                form.Close();
            });
            Program.Main();
            if (failure != null)
            {
                // The failure is rethrown only after the program has ended, and
                // ExceptionDispatchInfo keeps its original stack trace.
                failure.Throw();
            }
        }

        /// <summary>
        /// The first run picks the second site and source and sets a prefix, and closing the window
        /// saves these choices. The second run must show them again. The blank history line is
        /// expected to be dropped, so cbSources ends up with two items.
        /// </summary>
        [Fact]
        public void StartListsTheHistoryAndRestoresWhatWasChosenAtTheLastClose()
        {
            File.WriteAllLines("_source.txt", new[] { "/tmp/svg1", "", "/tmp/svg2" });
            File.WriteAllLines("_destination.txt", new[] { "/tmp/icons.xaml" });
            File.WriteAllLines("_site.txt", new[] { "http://a.invalid/icons.html //svg ../b", "http://b.invalid/p[1-2].html\t//div/svg  ../i" });
            try
            {
                RunProgram(form =>
                {
                    Ui.Find<ComboBox>(form, "cbSites").SelectedIndex = 1;
                    Ui.Find<ComboBox>(form, "cbSources").SelectedIndex = 1;
                    Ui.Find<ComboBox>(form, "cbDestination").SelectedIndex = 0;
                    Ui.Find<TextBox>(form, "tbPrefix").Text = "ico";
                });
                // Reload drops the in-memory values and reads back what Program.Main saved, so the
                // second run starts from the stored settings.
                Settings.Default.Reload();
                RunProgram(form =>
                {
                    Assert.Equal(2, Ui.Find<ComboBox>(form, "cbSites").Items.Count);
                    // The combo box shows only the URL of the chosen site line, and its two XPaths
                    // fill the text boxes.
                    Assert.Equal("http://b.invalid/p[1-2].html", Ui.Find<ComboBox>(form, "cbSites").Text);
                    Assert.Equal("//div/svg", Ui.Find<TextBox>(form, "tbXpathSvg").Text);
                    Assert.Equal("../i", Ui.Find<TextBox>(form, "tbXpathName").Text);
                    Assert.Equal(new object[] { "/tmp/svg1", "/tmp/svg2" }, Ui.Find<ComboBox>(form, "cbSources").Items.Cast<object>());
                    Assert.Equal("/tmp/svg2", Ui.Find<ComboBox>(form, "cbSources").Text);
                    Assert.Equal("/tmp/icons.xaml", Ui.Find<ComboBox>(form, "cbDestination").Text);
                    Assert.Equal("ico", Ui.Find<TextBox>(form, "tbPrefix").Text);
                });
            }
            finally
            {
                // Reset puts the settings back to their defaults so that the chosen values do not
                // carry into later starts.
                Settings.Default.Reset();
            }
        }

        /// <summary>
        /// page[1-3] expands to three pages. Page 1 has no svg, and the run is expected to go on
        /// past it. Page 3 adds an svg with no name element, which counts as the single error that
        /// turns the label red. Only arrow.svg and star.svg reach the folder.
        /// </summary>
        [Fact]
        public void DownloadFetchesEveryPageOfTheChosenSitePastOneWithoutIconsAndCountsANamelessIcon()
        {
            var pages = new Dictionary<string, string>
            {
                { "page1.html", "<p>no icon</p>" },
                { "page2.html", string.Format(Icons, "arrow") },
                { "page3.html", string.Format(Icons, "star") + "<div><svg></svg></div>" },
            };
            string dir = Ui.NewDirectory();
            using (var server = new Pages(pages))
            {
                File.WriteAllLines("_site.txt", new[] { "http://other.invalid/x.html //a ../b", server.Root + "page[1-3].html //div/svg ../b" });
                using (var form = new Main())
                {
                    form.Show();
                    Ui.Find<ComboBox>(form, "cbSites").SelectedIndex = 1;
                    Ui.Find<ComboBox>(form, "cbSources").Text = dir;
                    Ui.Find<Button>(form, "btPhase1").PerformClick();
                    // btPhase1 stays disabled while the worker runs, so waiting for it to be
                    // enabled waits for the end. DoEvents lets the progress messages reach the
                    // label and the log meanwhile.
                    Ui.WaitFor(() => Ui.Find<Button>(form, "btPhase1").Enabled);

                    var label = Ui.Find<Label>(form, "lbTraitements");
                    Assert.Equal("End avec 1 error", label.Text);
                    Assert.Equal(Color.Red, label.ForeColor);
                    string log = Ui.Find<RichTextBox>(form, "rtbSortieTraitements").Text;
                    Assert.Contains("> arrow.svg", log);
                    Assert.Contains("> star.svg", log);
                }
            }
            Assert.Equal(new[] { "arrow.svg", "star.svg" }, Directory.GetFiles(dir).Select(Path.GetFileName).OrderBy(f => f));
            Assert.StartsWith("<svg width='10'>", File.ReadAllText(Path.Combine(dir, "star.svg")));
        }

        /// <summary>
        /// Gate.Reset makes the server hold every answer. The test waits until the first page has
        /// been requested, cancels, and then releases the gate. It expects the held page to be
        /// neither followed by p2.html nor saved.
        /// </summary>
        [Fact]
        public void CancelStopsTheRunBetweenItems()
        {
            string dir = Ui.NewDirectory();
            var pages = new Dictionary<string, string> { { "p1.html", string.Format(Icons, "a") }, { "p2.html", string.Format(Icons, "b") } };
            using (var server = new Pages(pages))
            {
                File.WriteAllLines("_site.txt", new[] { server.Root + "p[1-2].html //div/svg ../b" });
                server.Gate.Reset();
                using (var form = new Main())
                {
                    form.Show();
                    Ui.Find<ComboBox>(form, "cbSites").SelectedIndex = 0;
                    Ui.Find<ComboBox>(form, "cbSources").Text = dir;
                    Ui.Find<Button>(form, "btPhase1").PerformClick();
                    Ui.WaitFor(() => server.Requested.Length == 1);
                    Ui.Find<Button>(form, "btCancel").PerformClick();
                    server.Gate.Set();
                    Ui.WaitFor(() => Ui.Find<Button>(form, "btPhase1").Enabled);

                    Assert.Equal("Cancel", Ui.Find<Label>(form, "lbTraitements").Text);
                }
                Assert.Equal(new[] { "p1.html" }, server.Requested);
            }
            Assert.Empty(Directory.GetFiles(dir));
        }

        [Fact]
        public void BrowseSelectsTheChosenFolderAndWritesItToTheHistory()
        {
            string dir = Ui.NewDirectory();
            File.WriteAllLines("_source.txt", new[] { "/tmp/svg1" });
            using (var form = new Main())
            {
                form.Show();
                var sources = Ui.Find<ComboBox>(form, "cbSources");
                sources.Text = dir;
                // The folder dialog is the only open form that is not Main. It runs modally, so
                // its own message loop fires the timer that clicks OK.
                Ui.WhenOpen(f => !(f is Main), dialog => dialog.Controls.OfType<Button>().Single(b => b.Text == "OK").PerformClick());
                Ui.Find<Button>(form, "btSource").PerformClick();

                Assert.Equal(dir, sources.SelectedItem);
            }
            // The chosen folder is appended after the entry already in the history.
            Assert.Equal(new[] { "/tmp/svg1", dir }, File.ReadAllLines("_source.txt"));
        }

        /// <summary>
        /// An unknown destination path must be reported by a message box naming that path.
        /// </summary>
        [Fact]
        public void OpenAnUnknownPathSaysItCannotBeOpened()
        {
            string shown = null;
            using (var form = new Main())
            {
                form.Show();
                Ui.Find<ComboBox>(form, "cbDestination").Text = "/no/such/icons.xaml";
                Ui.WhenOpen(f => !(f is Main), box =>
                {
                    // Mono's message box keeps its text in this field.
                    shown = (string)box.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(box);
                    box.Close();
                });
                Ui.Find<Button>(form, "btOpenDestination").PerformClick();
            }
            Assert.Equal("Impossible d'ouvrir : /no/such/icons.xaml", shown);
        }

        /// <summary>
        /// OnClick is protected, so it is called through reflection, and the exception it throws
        /// arrives wrapped in TargetInvocationException. The first append must reload the list. The
        /// second must not, because the reload happens only once after the click.
        /// </summary>
        [Fact]
        public void ASavedHistoryFileReloadsItsListOnceAfterTheLabelIsClicked()
        {
            File.WriteAllLines("_site.txt", new[] { "http://a.invalid/a.html //svg ../b" });
            using (var form = new Main())
            {
                form.Show();
                var sites = Ui.Find<ComboBox>(form, "cbSites");
                Assert.Single(sites.Items);
                // The hand-off to the shell fails under Mono; the watcher is armed before it.
                var handOff = Assert.Throws<TargetInvocationException>(() =>
                    Ui.Call(Ui.Find<Label>(form, "lbSvgSite"), typeof(Control), "OnClick", EventArgs.Empty));
                Assert.IsType<Win32Exception>(handOff.InnerException);

                File.AppendAllText("_site.txt", "http://b.invalid/b.html //svg ../b\n");
                Ui.WaitFor(() => sites.Items.Count == 2);
                File.AppendAllText("_site.txt", "http://c.invalid/c.html //svg ../b\n");
                // WaitFor is used here as a two-second message pump, so any late watcher event
                // would reach the combo box before the count is checked.
                var end = DateTime.Now.AddSeconds(2);
                Ui.WaitFor(() => DateTime.Now > end);
                Assert.Equal(2, sites.Items.Count);
            }
        }

        /// <summary>
        /// The style's x:Name is the prefix joined to the file name without its extension: "ico"
        /// and arrow.svg give "icoarrow".
        /// </summary>
        [Fact]
        public void ThePrefixNamesTheStylesOfTheResource()
        {
            string dir = Ui.NewDirectory();
            File.WriteAllText(Path.Combine(dir, "arrow.svg"), "<svg><path d='M0 0'/></svg>");
            string xaml = Path.Combine(dir, "icons.xaml");
            using (var form = new Main())
            {
                form.Show();
                Ui.Find<ComboBox>(form, "cbSources").Text = dir;
                Ui.Find<ComboBox>(form, "cbDestination").Text = xaml;
                Ui.Find<TextBox>(form, "tbPrefix").Text = "ico";
                Ui.Find<Button>(form, "btPhase2").PerformClick();
                Ui.WaitFor(() => Ui.Find<Button>(form, "btPhase2").Enabled);
                Assert.Equal("End", Ui.Find<Label>(form, "lbTraitements").Text);
            }
            var doc = new XmlDocument();
            doc.Load(xaml);
            Assert.Equal("icoarrow", doc.DocumentElement["Style"].GetAttribute("Name", "http://schemas.microsoft.com/winfx/2006/xaml"));
        }

        /// <summary>
        /// The progress handler is called directly with made-up reports, with no worker and without
        /// showing the form. The error count carries across reports. End with none gives "End" in
        /// black. Each Error adds one and turns the label red. End keeps the count, giving "End
        /// avec 1 error". EndError adds one more, so the earlier 2 becomes 3.
        /// </summary>
        [Fact]
        public void TheLabelCountsErrorsUpToTheEndOrTheCancel()
        {
            using (var form = new Main())
            {
                var label = Ui.Find<Label>(form, "lbTraitements");
                Func<TypeMessage, string> report = type =>
                {
                    Ui.Call(form, typeof(Main), "BgWorker_ProgressChanged", null,
                        new ProgressChangedEventArgs(0, new MessageWorkerArgs(type, "m")));
                    return label.Text;
                };
                Assert.Equal("End", report(TypeMessage.End));
                Assert.Equal(Color.Black, label.ForeColor);
                Assert.Equal("Working ... 1 error", report(TypeMessage.Error));
                Assert.Equal(Color.Red, label.ForeColor);
                Assert.Equal("End avec 1 error", report(TypeMessage.End));
                Assert.Equal("Working ... 2 errors", report(TypeMessage.Error));
                Assert.Equal("Cancel with 2 errors", report(TypeMessage.Cancel));
                Assert.Equal("End with 3 errors", report(TypeMessage.EndError));
            }
        }
    }
}
