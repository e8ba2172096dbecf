/*
 * Hosts a workspace of side-by-side browser panes and saves and restores what each pane shows. The
 * constructor loads settings, builds the docked UI and creates four BrowserPane instances up
 * front. On Load, three or four of them are placed into nested SplitContainers and every pane is
 * initialized with the default URL and zoom. The pane toggle, zoom presets and workspace file
 * commands all act on the shared _panes list and _settings object, which StorageHelper writes back
 * when zoom, the default URL or the history changes. A workspace state records each pane's URL and
 * scroll position by index, and the form saves one to the recent history on close.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace HoureiDeck
{
    public partial class Form1 : Form
    {
        private const string AppDisplayName = "法令デッキ";
        private AppSettings _settings;
        /// <summary>
        /// Only 3 or 4 are produced by the toggle, and ApplyPaneLayout treats any value other than
        /// 3 as the four-pane layout.
        /// </summary>
        private int _paneCount = 3; // 初期値3画面
        /// <summary>
        /// Always holds four panes in fixed order, even in three-pane mode; pane 4 then stays
        /// detached but is still initialized, zoomed, captured and saved.
        /// </summary>
        private readonly List<BrowserPane> _panes = new List<BrowserPane>();
        /// <summary>
        /// Null until a workspace is loaded or saved under a name; OnSaveWorkspace uses this to
        /// choose between overwrite and Save As.
        /// </summary>
        private string? _currentFilePath;
        /// <summary>
        /// Set on the first FormClosing pass so the second Close call goes through instead of being
        /// cancelled again.
        /// </summary>
        private bool _isClosingSaved = false;

        // UI Components
        private Panel _headerPanel = null!;
        private MenuStrip _menuStrip = null!;
        private ToolStripMenuItem _recentHistoryMenu = null!;
        private ToolStripMenuItem _zoomMenu = null!;
        private ToolStripMenuItem _paneSwitchMenu = null!;
        private Panel _workspaceContainer = null!;

        // 文字サイズのプリセット倍率オプション
        private readonly (string Name, double Multiplier)[] _zoomOptions = new[]
        {
            ("75% (小)", 0.75),
            ("100% (標準)", 1.0),
            ("125% (中)", 1.25),
            ("150% (大)", 1.5),
            ("175% (特大)", 1.75),
            ("200% (最大)", 2.0)
        };

        public Form1()
        {
            InitializeComponent();
            // Settings must be loaded before BuildMenu, because the zoom menu caption and check
            // marks are computed from _settings.ZoomFactor.
            _settings = StorageHelper.LoadSettings();
            SetupWindow();
            // The Fill container is added before the Top-docked menu and header; WinForms docks in
            // reverse z-order, so the Fill panel takes only the space those two leave.
            BuildWorkspaceContainer();
            BuildMenu();
            BuildHeaderBanner();

            // 4つのBrowserPaneインスタンスを事前に作成（順序を保つ）
            for (int i = 0; i < 4; i++)
            {
                // The default URL is passed as a delegate rather than a value, so each invocation
                // reads whatever DefaultLawUrl is current, including after OnChangeDefaultUrl
                // changes it.
                var pane = new BrowserPane(i + 1, () => _settings.DefaultLawUrl);
                _panes.Add(pane);
            }

            // The history menu is built from settings here; FormClosing later adds an entry
            // without rebuilding the menu.
            RefreshHistoryMenu();

            // Layout and browser startup wait for Load, when the form exists and the container can
            // be sized; closing is routed through the history-saving handler.
            this.Load += Form1_Load;
            this.FormClosing += Form1_FormClosing;
        }

        private void SetupWindow()
        {
            this.Text = "法令デッキ - 法令マルチ参照ツール";
            // Reuses the icon associated with the running executable.
            this.Icon = Icon.ExtractAssociatedIcon(Application.ExecutablePath);
            this.Size = new Size(1400, 850);
            this.StartPosition = FormStartPosition.CenterScreen;
        }

        private void BuildHeaderBanner()
        {
            _headerPanel = new Panel
            {
                Dock = DockStyle.Top,
                Height = 32,
                BackColor = Color.FromArgb(240, 244, 248)
            };

            var linkLabel = new LinkLabel
            {
                Text = "サンプルWebサイト",
                AutoSize = true,
                Font = new Font("Yu Gothic UI", 10.5f, FontStyle.Bold),
                LinkColor = Color.FromArgb(0, 80, 160),
                ActiveLinkColor = Color.Crimson,
                LinkBehavior = LinkBehavior.HoverUnderline
            };

            // The link click hands the address to OpenExternalUrl, which reports failures in a
            // message box instead of throwing.
            linkLabel.LinkClicked += (s, e) => OpenExternalUrl("https://sample-site.example/");

            _headerPanel.Controls.Add(linkLabel);

            // Centers the label in the banner: with a 1400-pixel-wide panel and a 150-pixel label,
            // Left becomes (1400 - 150) / 2 = 625; Math.Max keeps it at 0 when the panel is
            // narrower than the label.
            _headerPanel.Resize += (s, e) =>
            {
                linkLabel.Left = Math.Max(0, (_headerPanel.ClientSize.Width - linkLabel.Width) / 2);
                linkLabel.Top = Math.Max(0, (_headerPanel.ClientSize.Height - linkLabel.Height) / 2);
            };

            // The same centering is repeated on Shown so the label is placed against the banner's
            // first real size even if no later Resize occurs.
            this.Shown += (s, e) =>
            {
                linkLabel.Left = Math.Max(0, (_headerPanel.ClientSize.Width - linkLabel.Width) / 2);
                linkLabel.Top = Math.Max(0, (_headerPanel.ClientSize.Height - linkLabel.Height) / 2);
            };

            this.Controls.Add(_headerPanel);
        }

        private void OpenExternalUrl(string url)
        {
            try
            {
                // UseShellExecute lets the shell open the URL with the default handler instead of
                // treating it as an executable path.
                Process.Start(new ProcessStartInfo
                {
                    FileName = url,
                    UseShellExecute = true
                });
            }
            catch (Exception ex)
            {
                MessageBox.Show($"リンクを開けませんでした。\n{ex.Message}", "エラー", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void BuildMenu()
        {
            _menuStrip = new MenuStrip { Dock = DockStyle.Top };

            // 1. ファイル（保存・復元）
            var fileMenu = new ToolStripMenuItem("ファイル(&F)");
            // Each item takes its handler as the Click event, so the three workspace commands
            // share the (sender, EventArgs) signature.
            var loadItem = new ToolStripMenuItem("読み込み(&O)...", null, OnLoadWorkspace);
            var saveAsItem = new ToolStripMenuItem("名前をつけて保存(&A)...", null, OnSaveAsWorkspace);
            var saveItem = new ToolStripMenuItem("上書き保存(&S)", null, OnSaveWorkspace);
            _recentHistoryMenu = new ToolStripMenuItem("最近の履歴(&R)");

            fileMenu.DropDownItems.AddRange(new ToolStripItem[] {
                loadItem, saveAsItem, saveItem, new ToolStripSeparator(), _recentHistoryMenu
            });

            // 2. 設定（URLの初期値）
            var settingsMenu = new ToolStripMenuItem("設定(&C)");
            var changeUrlItem = new ToolStripMenuItem("初期値のURLを変更(&U)...", null, OnChangeDefaultUrl);
            settingsMenu.DropDownItems.Add(changeUrlItem);

            // 3. 文字サイズ調整
            _zoomMenu = new ToolStripMenuItem();
            // The zoom menu caption and items depend on the current zoom, so they are built by a
            // method that ApplyZoomFactor can rerun.
            BuildZoomMenuItems();

            // 4. 画面の切り替え（3画面・4画面）
            _paneSwitchMenu = new ToolStripMenuItem
            {
                BackColor = Color.LightSteelBlue,
                Margin = new Padding(12, 0, 0, 0)
            };
            // Toggles between 3 and 4 panes; ApplyPaneLayout also stores the count and refreshes
            // this item's caption.
            _paneSwitchMenu.Click += (s, e) =>
            {
                _paneCount = _paneCount == 3 ? 4 : 3;
                ApplyPaneLayout(_paneCount);
            };
            // Sets the caption once at construction; afterwards ApplyPaneLayout keeps it in step
            // with _paneCount.
            UpdatePaneSwitchText();

            // 5. ヘルプ（説明と著作権）
            var helpMenu = new ToolStripMenuItem("ヘルプ(&H)");
            var helpItem = new ToolStripMenuItem("操作説明・著作権について(&A)...", null, OnShowHelp);
            helpMenu.DropDownItems.Add(helpItem);

            _menuStrip.Items.AddRange(new ToolStripItem[] {
                fileMenu, settingsMenu, _zoomMenu, _paneSwitchMenu, helpMenu
            });

            // Registering the strip as MainMenuStrip lets it handle the form's menu keyboard
            // shortcuts.
            this.MainMenuStrip = _menuStrip;
            this.Controls.Add(_menuStrip);
        }

        private void UpdatePaneSwitchText()
        {
            // The bracketed option marks the layout currently shown.
            _paneSwitchMenu.Text = _paneCount == 3
                ? "画面切替: 【3画面】 / 4画面"
                : "画面切替: 3画面 / 【4画面】";
        }

        private void BuildZoomMenuItems()
        {
            // Clearing first makes the method rerunnable without duplicating items.
            _zoomMenu.DropDownItems.Clear();
            // The caption truncates the factor to whole percent, e.g. 1.25 shows as 125%.
            _zoomMenu.Text = $"文字の大きさ: {(int)(_settings.ZoomFactor * 100)}%(&Z)";

            foreach (var opt in _zoomOptions)
            {
                var item = new ToolStripMenuItem(opt.Name)
                {
                    Checked = Math.Abs(opt.Multiplier - _settings.ZoomFactor) < 0.01
                };
                // Each loop iteration has its own opt variable, so every item's lambda applies its
                // own multiplier.
                item.Click += (s, e) =>
                {
                    ApplyZoomFactor(opt.Multiplier);
                };
                _zoomMenu.DropDownItems.Add(item);
            }
        }

        /// <summary>
        /// Persists the new zoom first, then rebuilds the menu so the caption and check mark move,
        /// then pushes the factor to all four panes, detached ones included.
        /// </summary>
        private void ApplyZoomFactor(double newZoom)
        {
            _settings.ZoomFactor = newZoom;
            StorageHelper.SaveSettings(_settings);

            BuildZoomMenuItems();

            foreach (var pane in _panes)
            {
                pane.SetZoomFactor(newZoom);
            }
        }

        private void BuildWorkspaceContainer()
        {
            _workspaceContainer = new Panel
            {
                Dock = DockStyle.Fill
            };
            this.Controls.Add(_workspaceContainer);
        }

        /// <summary>
        /// Rebuilds the split layout from scratch on every call; the panes themselves are reused,
        /// only their SplitContainer hosts are recreated.
        /// </summary>
        private void ApplyPaneLayout(int count)
        {
            _paneCount = count;
            UpdatePaneSwitchText();

            // Layout is suspended while controls are moved and resumed in each branch once the new
            // tree is attached.
            _workspaceContainer.SuspendLayout();

            // 全ての BrowserPane を一旦コンテナから切り離す
            foreach (var p in _panes)
            {
                // Panes are detached before the old containers are disposed; disposing a control
                // disposes its children, so skipping this would destroy the browser panes.
                p.Parent?.Controls.Remove(p);
                p.Dock = DockStyle.Fill;
            }

            // コンテナのコントロールをクリア
            while (_workspaceContainer.Controls.Count > 0)
            {
                // Removes and disposes old top-level controls one at a time from index 0 until the
                // collection is empty.
                var ctrl = _workspaceContainer.Controls[0];
                _workspaceContainer.Controls.RemoveAt(0);
                ctrl.Dispose();
            }

            // Vertical orientation places panels side by side, so three columns are pane 1 on the
            // left and a nested split holding panes 2 and 3.
            if (count == 3)
            {
                var mainSplit = new SplitContainer
                {
                    Dock = DockStyle.Fill,
                    Orientation = Orientation.Vertical,
                    SplitterWidth = 6,
                    BackColor = Color.Silver
                };
                var rightSplit = new SplitContainer
                {
                    Dock = DockStyle.Fill,
                    Orientation = Orientation.Vertical,
                    SplitterWidth = 6,
                    BackColor = Color.Silver
                };

                // 順序保持: 1, 2, 3
                mainSplit.Panel1.Controls.Add(_panes[0]);
                rightSplit.Panel1.Controls.Add(_panes[1]);
                rightSplit.Panel2.Controls.Add(_panes[2]);
                mainSplit.Panel2.Controls.Add(rightSplit);

                _workspaceContainer.Controls.Add(mainSplit);
                // Layout is resumed before splitter distances are set so the splits have their
                // docked sizes; the distances are computed from those widths.
                _workspaceContainer.ResumeLayout(true);

                // 分割比率を安全に設定
                SetSplitterDistanceSafely(mainSplit, mainSplit.Width / 3);
                // Gives roughly equal columns: in a 1400-wide container the first column gets 466,
                // and the right split of 1400 - 466 - 6 = 928 is divided at 464.
                SetSplitterDistanceSafely(rightSplit, rightSplit.Width / 2);
            }
            else // 4
            {
                // Horizontal orientation stacks its panels, so the outer split makes top and
                // bottom rows, each a vertical split of two panes, forming a 2×2 grid.
                var mainSplit = new SplitContainer
                {
                    Dock = DockStyle.Fill,
                    Orientation = Orientation.Horizontal,
                    SplitterWidth = 6,
                    BackColor = Color.Silver
                };

                var topSplit = new SplitContainer
                {
                    Dock = DockStyle.Fill,
                    Orientation = Orientation.Vertical,
                    SplitterWidth = 6,
                    BackColor = Color.Silver
                };

                var bottomSplit = new SplitContainer
                {
                    Dock = DockStyle.Fill,
                    Orientation = Orientation.Vertical,
                    SplitterWidth = 6,
                    BackColor = Color.Silver
                };

                // 順序保持: 1, 2, 3, 4
                topSplit.Panel1.Controls.Add(_panes[0]);
                topSplit.Panel2.Controls.Add(_panes[1]);
                bottomSplit.Panel1.Controls.Add(_panes[2]);
                bottomSplit.Panel2.Controls.Add(_panes[3]);

                mainSplit.Panel1.Controls.Add(topSplit);
                mainSplit.Panel2.Controls.Add(bottomSplit);

                _workspaceContainer.Controls.Add(mainSplit);
                _workspaceContainer.ResumeLayout(true);

                // Halves each split; rows are divided by height and columns by width.
                SetSplitterDistanceSafely(mainSplit, mainSplit.Height / 2);
                SetSplitterDistanceSafely(topSplit, topSplit.Width / 2);
                SetSplitterDistanceSafely(bottomSplit, bottomSplit.Width / 2);
            }
        }

        /// <summary>
        /// Clamps the requested distance into the range SplitterDistance accepts and leaves the
        /// default when no valid range exists, e.g. before the form has a usable size.
        /// </summary>
        private void SetSplitterDistanceSafely(SplitContainer split, int desiredDistance)
        {
            // Vertical splits are measured along width, horizontal ones along height.
            int totalSize = split.Orientation == Orientation.Vertical ? split.Width : split.Height;
            int minVal = split.Panel1MinSize;
            // With the default minimum sizes of 25 and a 6-pixel splitter, a 1400-wide split
            // allows 25 to 1369.
            int maxVal = totalSize - split.Panel2MinSize - split.SplitterWidth;

            if (maxVal > minVal)
            {
                split.SplitterDistance = Math.Clamp(desiredDistance, minVal, maxVal);
            }
        }

        /// <summary>
        /// Runs the layout first so panes are parented before their browsers start, then
        /// initializes panes one at a time in order, hidden pane 4 included.
        /// </summary>
        private async void Form1_Load(object? sender, EventArgs e)
        {
            ApplyPaneLayout(_paneCount);
            foreach (var pane in _panes)
            {
                await pane.InitializeBrowserAsync(_settings.DefaultLawUrl, _settings.ZoomFactor);
            }
        }

        private async void Form1_FormClosing(object? sender, FormClosingEventArgs e)
        {
            // On the second pass the flag is already set, so the close proceeds.
            if (_isClosingSaved) return;

            // The close is cancelled first because the handler returns at its first await and
            // cannot hold the close open while the state is captured.
            e.Cancel = true;
            _isClosingSaved = true;

            try
            {
                var state = await CaptureWorkspaceStateAsync();
                // The newest entry goes to the front and the list is cut to the 10 most recent.
                _settings.RecentHistory.Insert(0, state);
                if (_settings.RecentHistory.Count > 10)
                {
                    _settings.RecentHistory = _settings.RecentHistory.Take(10).ToList();
                }
                StorageHelper.SaveSettings(_settings);
            }
            catch { }

            // Closing again raises FormClosing a second time, which now returns early because of
            // the flag.
            this.Close();
        }

        /// <summary>
        /// Collects URL and scroll offset from all four panes in order, regardless of the current
        /// layout, so Urls and ScrollPositions always have four entries.
        /// </summary>
        private async Task<WorkspaceState> CaptureWorkspaceStateAsync()
        {
            var urls = new List<string>();
            var scrollPositions = new List<int>();
            foreach (var pane in _panes)
            {
                urls.Add(pane.CurrentUrl);
                scrollPositions.Add(await pane.GetScrollYAsync());
            }

            // SavedAt is a local-time display string used as the history menu label.
            return new WorkspaceState
            {
                SavedAt = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss"),
                PaneCount = _paneCount,
                Urls = urls,
                ScrollPositions = scrollPositions
            };
        }

        private void ApplyWorkspaceState(WorkspaceState state)
        {
            // Any saved count other than 4 falls back to the three-pane layout.
            ApplyPaneLayout(state.PaneCount == 4 ? 4 : 3);
            for (int i = 0; i < _panes.Count; i++)
            {
                // Panes whose index is beyond the saved list or whose URL is blank keep their
                // current page.
                if (i < state.Urls.Count && !string.IsNullOrWhiteSpace(state.Urls[i]))
                {
                    // A missing or shorter scroll list restores those panes at position 0.
                    int scroll = (state.ScrollPositions != null && i < state.ScrollPositions.Count)
                                  ? state.ScrollPositions[i] : 0;
                    _panes[i].Navigate(state.Urls[i], scroll);
                }
            }
        }

        private void OnLoadWorkspace(object? sender, EventArgs e)
        {
            using var ofd = new OpenFileDialog
            {
                Filter = "法令デッキ ファイル (*.hdeck)|*.hdeck|JSON ファイル (*.json)|*.json",
                Title = "表示状態の読み込み"
            };
            if (ofd.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    // A null result is silently ignored; exceptions from reading or applying the
                    // state are reported in a message box.
                    var state = StorageHelper.LoadWorkspace(ofd.FileName);
                    if (state != null)
                    {
                        ApplyWorkspaceState(state);
                        // The loaded file becomes the overwrite target and its name appears in the
                        // title.
                        _currentFilePath = ofd.FileName;
                        this.Text = $"{AppDisplayName} - " + Path.GetFileName(_currentFilePath);
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show($"読み込みに失敗しました。\n{ex.Message}", "エラー", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        private async void OnSaveAsWorkspace(object? sender, EventArgs e)
        {
            using var sfd = new SaveFileDialog
            {
                Filter = "法令デッキ ファイル (*.hdeck)|*.hdeck|JSON ファイル (*.json)|*.json",
                Title = "名前をつけて保存",
                FileName = $"法令参照_{DateTime.Now:yyyyMMdd}.hdeck"
            };
            if (sfd.ShowDialog() == DialogResult.OK)
            {
                var state = await CaptureWorkspaceStateAsync();
                StorageHelper.SaveWorkspace(sfd.FileName, state);
                // After a successful save this path becomes the overwrite target for later saves.
                _currentFilePath = sfd.FileName;
                this.Text = $"{AppDisplayName} - " + Path.GetFileName(_currentFilePath);
                MessageBox.Show("表示内容とスクロール位置を保存しました。", "完了", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        private async void OnSaveWorkspace(object? sender, EventArgs e)
        {
            // Without a current file, Save behaves as Save As, which then sets the path for later
            // saves.
            if (string.IsNullOrEmpty(_currentFilePath))
            {
                OnSaveAsWorkspace(sender, e);
                return;
            }
            var state = await CaptureWorkspaceStateAsync();
            StorageHelper.SaveWorkspace(_currentFilePath, state);
            MessageBox.Show("表示内容とスクロール位置を上書き保存しました。", "完了", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        private void RefreshHistoryMenu()
        {
            _recentHistoryMenu.DropDownItems.Clear();
            // An empty history shows a single disabled placeholder so the submenu is never blank.
            if (_settings.RecentHistory.Count == 0)
            {
                var empty = new ToolStripMenuItem("（履歴なし）") { Enabled = false };
                _recentHistoryMenu.DropDownItems.Add(empty);
                return;
            }

            foreach (var history in _settings.RecentHistory)
            {
                var item = new ToolStripMenuItem($"{history.SavedAt} （{history.PaneCount}画面）");
                // Each item captures its own history entry and restores it directly, without
                // reading a file.
                item.Click += (s, e) => ApplyWorkspaceState(history);
                _recentHistoryMenu.DropDownItems.Add(item);
            }
        }

        private void OnChangeDefaultUrl(object? sender, EventArgs e)
        {
            string input = ShowInputDialog("初期値のURLを変更", "「法令読み込み」ボタンで開くURLを入力してください:", _settings.DefaultLawUrl);
            // A cancelled dialog returns null, which this check treats the same as blank input,
            // leaving the setting unchanged.
            if (!string.IsNullOrWhiteSpace(input))
            {
                // Surrounding whitespace is trimmed before the URL is stored and saved.
                _settings.DefaultLawUrl = input.Trim();
                StorageHelper.SaveSettings(_settings);
                MessageBox.Show("初期値のURLを変更しました。", "設定完了", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        private void OnShowHelp(object? sender, EventArgs e)
        {
            using Form helpForm = new Form
            {
                Text = $"{AppDisplayName} ヘルプ - 操作説明と著作権",
                Size = new Size(640, 560),
                FormBorderStyle = FormBorderStyle.FixedDialog,
                StartPosition = FormStartPosition.CenterParent,
                MaximizeBox = false,
                MinimizeBox = false
            };

            // Read-only multiline text box filling the dialog above the footer, holding the usage
            // and terms text.
            var txtHelp = new TextBox
            {
                Multiline = true,
                ReadOnly = true,
                ScrollBars = ScrollBars.Vertical,
                Dock = DockStyle.Fill,
                BackColor = Color.White,
                Font = new Font("Yu Gothic UI", 10),
                Text = @"【法令デッキ 操作説明】

1. 画面の切り替えとサイズ調整
 ・上部メニューの「画面切替」をクリックすると、3画面（横3列）と4画面（2×2）を切り替えることができます。
 ・各ウィンドウの間のグレーの境界線をドラッグすると、幅や高さを自由に調整できます。

2. 法令・Webページ・ローカルファイルの表示
 ・各ウィンドウのURL欄にアドレスを入力し、「移動」ボタンまたはEnterキーでWebページを開けます。
 ・「法令読み込み」ボタンをクリックすると、設定されている初期URL（標準：e-Gov法令検索）を開きます。
 ・HTMLファイル（.html / .htm）やテキストファイル（.txt）を各ウィンドウへドラッグ＆ドロップして表示できます。

3. 表示内容とスクロール位置の保存・復元
 ・「ファイル」＞「名前をつけて保存」「上書き保存」で、各ウィンドウの表示内容とスクロール位置をファイルに保存できます。
 ・「ファイル」＞「読み込み」から保存した状態を復元できます。
 ・アプリ終了時には、各ウィンドウの表示内容とスクロール位置が自動的に履歴へ保存されます。次回起動後、「ファイル」＞「最近の履歴」から復元できます。

4. 設定と文字サイズ
 ・上部メニューの「文字の大きさ」から、全ウィンドウの表示倍率（75%〜200%）を一括変更できます。
 ・「設定」＞「初期値のURLを変更」から、「法令読み込み」ボタンで開くURLを変更できます。

━━━━━━━━━━━━━━━━━━━━━━━━━━━━━━━━━━━━━━━━
【著作権・利用条件・免責事項】

■ 利用条件
本アプリは、誰でも自由に無料で使うことができます。

■ 著作権
本アプリは、WEBサイト「サンプルWebサイト」代表 山田太郎 が作成したものであり、著作権を有しています。
URL: https://sample-site.example/

■ 免責事項
本アプリの利用は、利用者自身の責任でお願いします。
本アプリの利用によっていかなる損害が発生しても、作成者は一切の責任を負いません。"
            };

            var footerPanel = new Panel { Dock = DockStyle.Bottom, Height = 48 };

            // The footer link opens the same external page as the header banner.
            var linkLabel = new LinkLabel
            {
                Text = "WEBサイト「サンプルWebサイト」を開く",
                AutoSize = true,
                Left = 15,
                Top = 15,
                Font = new Font("Yu Gothic UI", 9.5f)
            };
            linkLabel.LinkClicked += (s, ev) => OpenExternalUrl("https://sample-site.example/");

            // DialogResult.OK makes this button close the modal dialog without a click handler.
            var btnClose = new Button
            {
                Text = "閉じる",
                Width = 90,
                Height = 30,
                Left = 520,
                Top = 9,
                DialogResult = DialogResult.OK
            };

            footerPanel.Controls.Add(linkLabel);
            footerPanel.Controls.Add(btnClose);
            helpForm.Controls.Add(txtHelp);
            helpForm.Controls.Add(footerPanel);
            // With AcceptButton set, pressing Enter also closes the dialog.
            helpForm.AcceptButton = btnClose;

            // The text box has focus when shown; clearing the selection length keeps its text from
            // appearing selected.
            helpForm.Shown += (s, ev) =>
            {
                txtHelp.SelectionLength = 0;
            };

            // Shown modally with this form as owner, so CenterParent positions it over the main
            // window.
            helpForm.ShowDialog(this);
        }

        /// <summary>
        /// Builds a small modal prompt containing a text box prefilled with the current value.
        /// </summary>
        private string ShowInputDialog(string title, string prompt, string defaultValue)
        {
            using Form promptForm = new Form
            {
                Text = title,
                Size = new Size(450, 160),
                FormBorderStyle = FormBorderStyle.FixedDialog,
                StartPosition = FormStartPosition.CenterParent,
                MaximizeBox = false,
                MinimizeBox = false
            };
            Label textLabel = new Label { Text = prompt, Left = 15, Top = 15, Width = 400 };
            TextBox textBox = new TextBox { Text = defaultValue, Left = 15, Top = 42, Width = 400 };
            Button confirmation = new Button { Text = "OK", Left = 255, Top = 80, Width = 75, DialogResult = DialogResult.OK };
            Button cancel = new Button { Text = "キャンセル", Left = 340, Top = 80, Width = 75, DialogResult = DialogResult.Cancel };

            promptForm.Controls.AddRange(new Control[] { textLabel, textBox, confirmation, cancel });
            // Enter confirms and Escape cancels through the Accept and Cancel buttons.
            promptForm.AcceptButton = confirmation;
            promptForm.CancelButton = cancel;

            // Returns the typed text on OK and null on cancel despite the non-nullable return
            // type; OnChangeDefaultUrl's whitespace check handles both.
            return promptForm.ShowDialog() == DialogResult.OK ? textBox.Text : null!;
        }
    }
}
