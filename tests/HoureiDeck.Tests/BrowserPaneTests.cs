/*
 * Drives one BrowserPane hosted alone in a shown form, checking address entry, the law button,
 * back and forward, file drops, the local-file filter and scroll restoring. Each test runs on the
 * shared UI thread through Ui.Run and starts the pane through ShowPane. It then presses the pane's
 * buttons, types into its address box or calls its protected event handlers by reflection. Results
 * are read back from CurrentUrl or the address box.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Web.WebView2.WinForms;
using Xunit;

namespace HoureiDeck.Tests
{
    public class BrowserPaneTests
    {
        private const string StartUrl = "https://start.example/";

        /// <summary>
        /// A pane made and started as Form1 makes and starts it, in a window of its own.
        /// </summary>
        private static BrowserPane ShowPane(Form host, Func<string> getDefaultUrl)
        {
            // getDefaultUrl is handed in as a delegate, so the pane can read the current default
            // each time instead of a value fixed now.
            var pane = new BrowserPane(1, getDefaultUrl) { Dock = DockStyle.Fill };
            host.Controls.Add(pane);
            host.Show();
            var start = pane.InitializeBrowserAsync(StartUrl, 1.0);
            // Blocking on the task would stall the one UI thread that runs its continuations, so
            // messages are pumped until it completes, failing after PumpUntil's three-second
            // default.
            Assert.True(Ui.PumpUntil(() => start.IsCompleted));
            return pane;
        }

        /// <summary>
        /// The browser control holds a read-only text box of its own, so the address box is the
        /// first text box whose parent is not the WebView2.
        /// </summary>
        private static TextBox AddressBox(BrowserPane pane) => Ui.Descendants(pane).OfType<TextBox>().First(t => !(t.Parent is WebView2));

        private static string TempFile(string extension)
        {
            // A random name keeps each test's files apart, and the space puts a character in the
            // path that a file URI must escape.
            string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + " page" + extension);
            File.WriteAllText(path, "第一条");
            return path;
        }

        [Fact]
        public void Address_BareHostGetsHttpsAnExistingTxtPathOpensAsFileAndBlankDoesNothing() => Ui.Run(() =>
        {
            using var host = new Form();
            var pane = ShowPane(host, () => StartUrl);
            var box = AddressBox(pane);

            box.Text = "example.com";
            Ui.Call(box, "OnKeyDown", new KeyEventArgs(Keys.Enter));
            // A bare host without a scheme is expected to gain https and a trailing slash, and the
            // box is rewritten to that address.
            Assert.Equal("https://example.com/", pane.CurrentUrl);
            Assert.Equal("https://example.com/", box.Text);

            string txt = TempFile(".txt");
            box.Text = txt;
            Ui.Press(pane, "移動");
            Assert.Equal(new Uri(txt).ToString(), pane.CurrentUrl);

            box.Text = "  ";
            Ui.Press(pane, "移動");
            Assert.Equal(new Uri(txt).ToString(), pane.CurrentUrl);
        });

        [Fact]
        public void LawButton_OpensTheDefaultUrlAsItIsNow() => Ui.Run(() =>
        {
            string defaultUrl = "https://first.example/";
            using var host = new Form();
            var pane = ShowPane(host, () => defaultUrl);
            // Changed after the pane is made: the button must read the delegate at click time, not
            // the value seen at construction.
            defaultUrl = "https://second.example/";
            Ui.Press(pane, "法令読み込み");
            Assert.Equal("https://second.example/", pane.CurrentUrl);
        });

        [Fact]
        public void BackAndForward_MoveThroughThePagesAndTheBoxFollows() => Ui.Run(() =>
        {
            using var host = new Form();
            var pane = ShowPane(host, () => StartUrl);
            pane.Navigate("https://a.example/");
            pane.Navigate("https://b.example/");

            Ui.Press(pane, "←");
            Assert.Equal("https://a.example/", pane.CurrentUrl);
            Ui.Press(pane, "←");
            Assert.Equal(StartUrl, pane.CurrentUrl);
            Assert.Equal(StartUrl, AddressBox(pane).Text);
            Ui.Press(pane, "→");
            Assert.Equal("https://a.example/", pane.CurrentUrl);
        });

        [Fact]
        public void Drop_OpensAnHtmlFileAndRefusesOtherFiles() => Ui.Run(() =>
        {
            using var host = new Form();
            var pane = ShowPane(host, () => StartUrl);
            var box = AddressBox(pane);
            // missing names a .html file that was never written, so it is refused for not
            // existing, not for its extension. The upper-case .HTML is expected to be matched
            // regardless of case.
            string html = TempFile(".HTML"), pdf = TempFile(".pdf"), missing = html + ".html";
            DragEventArgs Drag(string path) => new DragEventArgs(new DataObject(DataFormats.FileDrop, new[] { path }), 0, 0, 0, DragDropEffects.Copy, DragDropEffects.Copy);

            // The pane, the address box's container and the box itself must each refuse and accept
            // alike, so a drop anywhere on the bar behaves the same.
            foreach (Control target in new Control[] { pane, box.Parent, box })
            {
                foreach (string refused in new[] { pdf, missing })
                {
                    var enter = Drag(refused);
                    Ui.Call(target, "OnDragEnter", enter);
                    Assert.Equal(DragDropEffects.None, enter.Effect);
                    Ui.Call(target, "OnDragDrop", Drag(refused));
                    Assert.Equal(StartUrl, pane.CurrentUrl);
                }
                var accepted = Drag(html);
                Ui.Call(target, "OnDragEnter", accepted);
                Assert.Equal(DragDropEffects.Copy, accepted.Effect);
            }
            Ui.Call(box.Parent, "OnDragDrop", Drag(html));
            Assert.Equal(new Uri(html).ToString(), pane.CurrentUrl);
        });

        [Fact]
        public void LocalFileFilter_CancelsOtherExtensionsWithAWarningAndKeepsThePage() => Ui.Run(() =>
        {
            using var host = new Form();
            var pane = ShowPane(host, () => StartUrl);
            using (var closer = new DialogCloser())
            {
                // A .pdf file URI is expected to be cancelled with a warning box captioned as
                // shown, which DialogCloser records and closes.
                pane.Navigate(new Uri(TempFile(".pdf")).AbsoluteUri);
                Assert.Equal(new[] { "非対応のファイル形式" }, closer.Captions);
            }
            Assert.Equal(StartUrl, pane.CurrentUrl);
            Assert.Equal(StartUrl, AddressBox(pane).Text);
        });

        [Fact]
        public void ScrollRestore_NewPageScrollsOnceSettledAndTheSamePageOnlyScrolls() => Ui.Run(() =>
        {
            using var host = new Form();
            var pane = ShowPane(host, () => StartUrl);
            pane.Navigate("https://long.example/", 1200);
            Assert.True(Ui.PumpUntil(() => pane.GetScrollYAsync().Result == 1200));

            // A second Navigate to the same address only scrolls, so it is checked at once without
            // pumping. One press of back then reaches the start page, which shows that no history
            // entry was added.
            pane.Navigate("https://long.example/", 300);
            Assert.Equal(300, pane.GetScrollYAsync().Result);
            Ui.Press(pane, "←");
            Assert.Equal(StartUrl, pane.CurrentUrl);
        });
    }
}
