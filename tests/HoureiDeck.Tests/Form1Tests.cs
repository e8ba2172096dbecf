/*
 * Exercises the whole Form1 window through its menus, panes and dialogs: startup layout and zoom,
 * switching between three and four panes, zoom presets, recent history written on close, workspace
 * save and load, the default-URL dialog, help and the external-link error. Menus are reached by
 * caption prefix, and panes through the private _panes list. A DialogCloser answers or closes each
 * modal dialog from a timer that ticks inside the dialog's own message loop. Ui.Run points the
 * settings folder at a fresh directory, so tests that need settings save them before ShowForm1 and
 * the form reads them on start.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Windows.Forms;
using Microsoft.Web.WebView2.WinForms;
using Xunit;

namespace HoureiDeck.Tests
{
    public class Form1Tests
    {
        private const string DefaultUrl = "https://laws.e-gov.go.jp/";

        /// <summary>
        /// Single fails unless each pane holds exactly one WebView2, whose ZoomFactor shows the
        /// zoom the form applied.
        /// </summary>
        private static double Zoom(BrowserPane pane) => pane.Controls.OfType<WebView2>().Single().ZoomFactor;

        private static T Find<T>(Control parent) where T : Control => Ui.Descendants(parent).OfType<T>().First();

        /// <summary>
        /// Answers a file dialog as a user would: types the path and presses its accept button.
        /// </summary>
        private static void Answer(Form dialog, string path)
        {
            // The file name box is the topmost plain combo box of Mono's file dialog.
            Ui.Descendants(dialog).Where(c => c.GetType() == typeof(ComboBox)).OrderBy(c => c.Top).First().Text = path;
            dialog.AcceptButton.PerformClick();
        }

        [Fact]
        public void Start_ShowsHeaderMenuAndThreePanesWithTheDefaultUrlAtTheSavedZoom() => Ui.Run(() =>
        {
            // Saved before the form is made so it is read on start; 1.25 is expected to show as
            // 125% in the zoom caption and to reach every pane.
            StorageHelper.SaveSettings(new AppSettings { ZoomFactor = 1.25 });
            using var form = Ui.ShowForm1();

            Assert.Equal("法令デッキ - 法令マルチ参照ツール", form.Text);
            Assert.Equal("サンプルWebサイト", Find<LinkLabel>(form).Text);
            Assert.Equal(new[] { "ファイル(&F)", "設定(&C)", "文字の大きさ: 125%(&Z)", "画面切替: 【3画面】 / 4画面", "ヘルプ(&H)" },
                form.MainMenuStrip.Items.Cast<ToolStripItem>().Select(i => i.Text));
            var panes = Ui.ShownPanes(form);
            // ShownPanes orders by screen position, so equality with the first three of _panes
            // proves both which panes show and their order.
            Assert.Equal(Ui.AllPanes(form).Take(3), panes);
            Assert.All(panes, p => Assert.Equal(DefaultUrl, p.CurrentUrl));
            Assert.All(panes, p => Assert.Equal(1.25, Zoom(p)));
            // With an empty history the submenu holds a single disabled placeholder item.
            var noHistory = Ui.Menu(form, "ファイル", "最近の履歴").DropDownItems.Cast<ToolStripItem>().Single();
            Assert.Equal("（履歴なし）", noHistory.Text);
            Assert.False(noHistory.Enabled);
        });

        [Fact]
        public void PaneSwitch_TogglesFourAndThreePanesAndTheyKeepTheirPages() => Ui.Run(() =>
        {
            using var form = Ui.ShowForm1();
            var panes = Ui.AllPanes(form);
            panes[0].Navigate("https://a.example/");
            var toggle = Ui.Menu(form, "画面切替");

            // Each click flips the pane count, and the brackets in the caption mark the layout now
            // in use.
            toggle.PerformClick();
            Assert.Equal(panes, Ui.ShownPanes(form));
            Assert.Equal("画面切替: 3画面 / 【4画面】", toggle.Text);

            toggle.PerformClick();
            Assert.Equal(panes.Take(3), Ui.ShownPanes(form));
            Assert.Equal("画面切替: 【3画面】 / 4画面", toggle.Text);
            // The same pane objects come back after the switch, so a page survives it.
            Assert.Equal("https://a.example/", panes[0].CurrentUrl);
        });

        [Fact]
        public void Zoom_PresetReachesEveryPaneAndIsSavedAtOnce() => Ui.Run(() =>
        {
            using var form = Ui.ShowForm1();
            Ui.Menu(form, "文字の大きさ", "150%").PerformClick();

            Assert.All(Ui.AllPanes(form), p => Assert.Equal(1.5, Zoom(p)));
            // Reading settings from disk right after the click shows the change was saved without
            // waiting for close.
            Assert.Equal(1.5, StorageHelper.LoadSettings().ZoomFactor);
            var zoomMenu = Ui.Menu(form, "文字の大きさ");
            Assert.Equal("文字の大きさ: 150%(&Z)", zoomMenu.Text);
            // Exactly one preset is checked, and its text carries a label that the header's bare
            // percentage lacks.
            Assert.Equal(new[] { "150% (大)" }, zoomMenu.DropDownItems.OfType<ToolStripMenuItem>().Where(i => i.Checked).Select(i => i.Text));
        });

        [Fact]
        public void Closing_PutsTheStateFirstInTenAndTheNextStartRestoresIt() => Ui.Run(() =>
        {
            var settings = new AppSettings();
            // Ten old entries fill the list. After close the new state goes first and the oldest,
            // old 9, falls off, so the last kept is old 8.
            for (int i = 0; i < 10; i++) settings.RecentHistory.Add(new WorkspaceState { SavedAt = $"old {i}", PaneCount = 3 });
            StorageHelper.SaveSettings(settings);
            var form = Ui.ShowForm1();
            Ui.Menu(form, "画面切替").PerformClick();
            Ui.AllPanes(form)[3].Navigate("https://d.example/");

            form.Close();
            Assert.True(Ui.PumpUntil(() => form.IsDisposed));
            var history = StorageHelper.LoadSettings().RecentHistory;
            Assert.Equal(10, history.Count);
            Assert.Equal(4, history[0].PaneCount);
            // Urls is expected to have an entry for the fourth pane, which was shown only after
            // the switch.
            Assert.Equal("https://d.example/", history[0].Urls[3]);
            Assert.Equal("old 8", history[9].SavedAt);

            using var next = Ui.ShowForm1();
            var item = Ui.Menu(next, "ファイル", "最近の履歴").DropDownItems[0];
            // The item shows the saved time followed by the pane count; clicking it restores both
            // the layout and the fourth pane's page.
            Assert.Equal($"{history[0].SavedAt} （4画面）", item.Text);
            item.PerformClick();
            Assert.Equal(4, Ui.ShownPanes(next).Count);
            Assert.Equal("https://d.example/", Ui.AllPanes(next)[3].CurrentUrl);
        });

        [Fact]
        public void Save_AsksForAFileFirstThenOverwritesItWithAllFourPanes() => Ui.Run(() =>
        {
            string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".hdeck");
            using var form = Ui.ShowForm1();
            var panes = Ui.AllPanes(form);
            panes[1].Navigate("https://b.example/", 900);
            // The saved offset is read from the pane, so the test waits for the restore to 900 to
            // land before saving.
            Assert.True(Ui.PumpUntil(() => panes[1].GetScrollYAsync().Result == 900));

            // With no file known yet, 上書き保存 first opens the save-as dialog, which is answered with
            // path; any other dialog, such as the completion notice, is just closed.
            using (var closer = new DialogCloser(d => { if (d.Text == "名前をつけて保存") Answer(d, path); else d.Close(); }))
            {
                Ui.Menu(form, "ファイル", "上書き保存").PerformClick();
                Assert.True(Ui.PumpUntil(() => closer.Captions.Contains("完了")));
            }
            Assert.Equal("法令デッキ - " + Path.GetFileName(path), form.Text);
            var saved = StorageHelper.LoadWorkspace(path)!;
            // PaneCount is 3, yet Urls and ScrollPositions cover all four panes, hidden ones
            // included, in pane order.
            Assert.Equal(3, saved.PaneCount);
            Assert.Equal(new[] { DefaultUrl, "https://b.example/", DefaultUrl, DefaultUrl }, saved.Urls);
            Assert.Equal(new[] { 0, 900, 0, 0 }, saved.ScrollPositions);

            panes[0].Navigate("https://a.example/");
            // Once a file is known, a second save writes to it without asking, so the completion
            // notice is the one dialog met.
            using (var closer = new DialogCloser())
            {
                Ui.Menu(form, "ファイル", "上書き保存").PerformClick();
                Assert.True(Ui.PumpUntil(() => closer.Captions.Count > 0));
                Assert.Equal(new[] { "完了" }, closer.Captions);
            }
            Assert.Equal("https://a.example/", StorageHelper.LoadWorkspace(path)!.Urls[0]);
        });

        [Fact]
        public void Load_AppliesTheFileAndABrokenFileShowsTheFailure() => Ui.Run(() =>
        {
            string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".hdeck");
            string broken = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".hdeck");
            var urls = new[] { "https://a.example/", "https://b.example/", "https://c.example/", "https://d.example/" };
            StorageHelper.SaveWorkspace(path, new WorkspaceState { SavedAt = "s", PaneCount = 4, Urls = urls.ToList(), ScrollPositions = new List<int> { 0, 0, 0, 700 } });
            File.WriteAllText(broken, "{broken");
            // Confirms the file truly fails to parse, so the error seen through the form comes
            // from loading it.
            Assert.ThrowsAny<JsonException>(() => StorageHelper.LoadWorkspace(broken));
            using var form = Ui.ShowForm1();
            var load = Ui.Menu(form, "ファイル", "読み込み");

            using (new DialogCloser(d => Answer(d, path))) load.PerformClick();
            Assert.Equal(4, Ui.ShownPanes(form).Count);
            Assert.Equal(urls, Ui.AllPanes(form).Select(p => p.CurrentUrl));
            // Scroll restoring lags the navigation, so the fourth pane's 700 is polled for instead
            // of read at once.
            Assert.True(Ui.PumpUntil(() => Ui.AllPanes(form)[3].GetScrollYAsync().Result == 700));
            Assert.Equal("法令デッキ - " + Path.GetFileName(path), form.Text);

            using (var closer = new DialogCloser(d => { if (d.Text == "表示状態の読み込み") Answer(d, broken); else d.Close(); }))
            {
                load.PerformClick();
                // A broken file shows an error box after the open dialog, and the title keeps the
                // name of the file loaded before.
                Assert.Equal(new[] { "表示状態の読み込み", "エラー" }, closer.Captions);
            }
            Assert.Equal("法令デッキ - " + Path.GetFileName(path), form.Text);
        });

        [Fact]
        public void DefaultUrl_OkSavesTheTrimmedTextAndBlankOrCancelKeepsIt() => Ui.Run(() =>
        {
            using var form = Ui.ShowForm1();
            var change = Ui.Menu(form, "設定", "初期値のURLを変更");
            string? shown = null;
            void Enter(string text, bool ok)
            {
                using var closer = new DialogCloser(d =>
                {
                    if (d.Text != "初期値のURLを変更") { d.Close(); return; }
                    var box = Find<TextBox>(d);
                    // shown keeps the box's text from the first opening only, which must be the
                    // current default.
                    shown ??= box.Text;
                    box.Text = text;
                    (ok ? d.AcceptButton : d.CancelButton).PerformClick();
                });
                change.PerformClick();
            }

            Enter("  https://law.example/  ", ok: true);
            Assert.Equal(DefaultUrl, shown);
            // Blank input with OK, and any input with Cancel, must both leave the saved default as
            // the trimmed first entry.
            Enter("   ", ok: true);
            Enter("https://other.example/", ok: false);
            Assert.Equal("https://law.example/", StorageHelper.LoadSettings().DefaultLawUrl);

            // The law button on every pane must open the new default, so the change reaches panes
            // made before it.
            foreach (var pane in Ui.AllPanes(form))
            {
                Ui.Press(pane, "法令読み込み");
                Assert.Equal("https://law.example/", pane.CurrentUrl);
            }
        });

        [Fact]
        public void Help_ShowsTheTextTheSiteLinkAndClose() => Ui.Run(() =>
        {
            using var form = Ui.ShowForm1();
            string text = "", link = "";
            using (var closer = new DialogCloser(d =>
            {
                text = Find<TextBox>(d).Text;
                link = Find<LinkLabel>(d).Text;
                // Pressing the dialog's own close button ends its modal loop so the menu click
                // below returns.
                Ui.Press(d, "閉じる");
            }))
            {
                Ui.Menu(form, "ヘルプ", "操作説明").PerformClick();
                Assert.Equal(new[] { "法令デッキ ヘルプ - 操作説明と著作権" }, closer.Captions);
            }
            Assert.StartsWith("【法令デッキ 操作説明】", text);
            Assert.Equal("WEBサイト「サンプルWebサイト」を開く", link);
        });

        [Fact]
        public void SiteLink_ThatCannotOpenShowsTheReason() => Ui.Run(() =>
        {
            using var form = Ui.ShowForm1();
            using var closer = new DialogCloser();
            // Called by reflection with an empty address, which cannot be opened; the method is
            // expected to show an error box captioned エラー.
            Ui.Call(form, "OpenExternalUrl", "");
            Assert.Equal(new[] { "エラー" }, closer.Captions);
        });
    }
}
