/*
 * A WinForms panel that hosts a WebView2 under a toolbar with back, forward, an address box, a go
 * button and a button that loads a caller-supplied URL, and it also accepts local files by drag
 * and drop. Every entry point funnels into Navigate, which turns the input into an absolute URL,
 * records a pending scroll offset, and either sets the WebView source or, for the URL already
 * shown, only scrolls. NavigationCompleted applies the pending offset after a short delay.
 * InitializeBrowserAsync must complete before navigation, zoom or scrolling take effect; a
 * NavigationStarting handler it installs cancels file: navigations whose extension is not allowed.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Web.WebView2.WinForms;

namespace HoureiDeck
{
    public class BrowserPane : Panel
    {
        /// <summary>
        /// Case-insensitive, so ".HTML" also passes; the drop check, Navigate's local-path branch
        /// and the NavigationStarting filter all use this set.
        /// </summary>
        private static readonly HashSet<string> AllowedExtensions = new(StringComparer.OrdinalIgnoreCase) { ".html", ".htm", ".txt" };

        private readonly WebView2 _webView;
        private readonly TextBox _txtUrl;
        private readonly Func<string> _getDefaultUrl;
        private bool _isInitialized;
        /// <summary>
        /// Offset to scroll to after the next successful navigation; 0 means none, and it is reset
        /// to 0 once consumed so it is applied only once.
        /// </summary>
        private int _pendingScrollY;

        /// <summary>
        /// Falls back to the address box text while the WebView has no Source, for example before
        /// initialization.
        /// </summary>
        public string CurrentUrl => _webView.Source?.ToString() ?? _txtUrl.Text;

        /// <summary>
        /// getDefaultUrl is invoked on every click of the load button, so it yields the current
        /// value rather than one captured at construction.
        /// </summary>
        public BrowserPane(int index, Func<string> getDefaultUrl)
        {
            _getDefaultUrl = getDefaultUrl;
            BackColor = SystemColors.Control;
            AllowDrop = true;

            Panel pnlTop = new Panel { Dock = DockStyle.Top, Height = 34, Padding = new Padding(4), AllowDrop = true };

            Button btnBack = new Button { Text = "←", Width = 28, Dock = DockStyle.Left };
            Button btnForward = new Button { Text = "→", Width = 28, Dock = DockStyle.Left };
            Button btnLoadLaw = new Button { Text = "法令読み込み", Width = 90, Dock = DockStyle.Right, BackColor = Color.AliceBlue };
            Button btnGo = new Button { Text = "移動", Width = 45, Dock = DockStyle.Right };
            _txtUrl = new TextBox { Dock = DockStyle.Fill, AllowDrop = true };

            btnBack.Click += (s, e) => { if (_webView.CanGoBack) _webView.GoBack(); };
            btnForward.Click += (s, e) => { if (_webView.CanGoForward) _webView.GoForward(); };
            btnGo.Click += (s, e) => Navigate(_txtUrl.Text);
            btnLoadLaw.Click += (s, e) => Navigate(_getDefaultUrl());
            _txtUrl.KeyDown += (s, e) =>
            {
                if (e.KeyCode == Keys.Enter)
                {
                    // Suppressing the key press keeps the Enter from being passed on to the
                    // TextBox itself.
                    e.SuppressKeyPress = true;
                    Navigate(_txtUrl.Text);
                }
            };

            // ドラッグ＆ドロップを設定（非対応ファイルはドロップ不可）
            DragEnter += OnDragEnter;
            DragDrop += OnDragDrop;
            // The toolbar and address box get the same handlers because drag events go to the
            // control under the cursor, not to its parent.
            pnlTop.DragEnter += OnDragEnter;
            pnlTop.DragDrop += OnDragDrop;
            _txtUrl.DragEnter += OnDragEnter;
            _txtUrl.DragDrop += OnDragDrop;

            // The Fill textbox is added first so it is laid out last and takes the width left
            // between the docked buttons.
            pnlTop.Controls.Add(_txtUrl);
            pnlTop.Controls.Add(btnGo);
            pnlTop.Controls.Add(btnLoadLaw);
            pnlTop.Controls.Add(btnForward);
            pnlTop.Controls.Add(btnBack);

            _webView = new WebView2 { Dock = DockStyle.Fill };
            _webView.NavigationCompleted += async (s, e) =>
            {
                // Keeps the address box in step with back, forward and in-page link navigations
                // that bypass Navigate.
                if (_webView.Source != null) _txtUrl.Text = _webView.Source.ToString();

                // Example: Navigate(url, 1200) sets 1200; once the page loads successfully it
                // waits 300 ms, then runs scrollTo(0, 1200). A failed load leaves the value
                // pending until the next Navigate overwrites it.
                if (e.IsSuccess && _pendingScrollY > 0)
                {
                    int targetY = _pendingScrollY;
                    _pendingScrollY = 0;
                    await Task.Delay(300); // レンダリング待ち（長い法令対応のため）
                    await SetScrollYAsync(targetY);
                }
            };

            // The WebView is added before the toolbar so the top panel docks first and the WebView
            // fills the remaining area.
            Controls.Add(_webView);
            Controls.Add(pnlTop);
        }

        public async Task InitializeBrowserAsync(string initialUrl, double zoomFactor)
        {
            // _isInitialized is set only after CoreWebView2 exists; until then Navigate only
            // updates the address box, and the scroll and zoom methods do nothing.
            await _webView.EnsureCoreWebView2Async();
            _isInitialized = true;
            _webView.ZoomFactor = zoomFactor;

            // file: ナビゲーション全体をホワイトリストで制限
            // (サブフレームやJS経由のリンククリックなど、Navigate()を通らない経路を含めて強制)
            _webView.CoreWebView2.NavigationStarting += (s, e) =>
            {
                // Other schemes pass untouched. LocalPath gives the unescaped file path, and a
                // file without an extension yields an empty string, which is cancelled.
                if (e.Uri.StartsWith("file://", StringComparison.OrdinalIgnoreCase) && Uri.TryCreate(e.Uri, UriKind.Absolute, out Uri? uri))
                {
                    string extension = Path.GetExtension(uri.LocalPath);
                    if (!AllowedExtensions.Contains(extension))
                    {
                        e.Cancel = true;
                        MessageBox.Show("表示できるローカルファイルは HTML (.html, .htm) および テキスト (.txt) のみです。", "非対応のファイル形式", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                }
            };

            // Called after initialization so the first URL actually loads instead of only filling
            // the address box.
            Navigate(initialUrl);
        }

        public async Task<int> GetScrollYAsync()
        {
            if (!_isInitialized || _webView.CoreWebView2 == null) return 0;
            try
            {
                // The script result comes back as JSON text; Math.round makes it a plain integer
                // such as "1200" that int.TryParse accepts.
                string result = await _webView.CoreWebView2.ExecuteScriptAsync("Math.round(window.scrollY || document.documentElement.scrollTop || document.body.scrollTop || 0)");
                if (int.TryParse(result, out int val)) return val;
            }
            catch { }
            // Also reached when the script throws or its result does not parse as an integer.
            return 0;
        }

        private async Task SetScrollYAsync(int y)
        {
            if (!_isInitialized || _webView.CoreWebView2 == null) return;
            try { await _webView.CoreWebView2.ExecuteScriptAsync($"window.scrollTo(0, {y});"); } catch { }
        }

        private void OnDragEnter(object? sender, DragEventArgs? e)
        {
            if (e?.Data != null && e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                // Only the first dropped path is checked and opened; any further paths are
                // ignored.
                string[]? paths = (string[]?)e.Data.GetData(DataFormats.FileDrop);
                if (paths != null && paths.Length > 0 && IsSupportedFile(paths[0]))
                {
                    e.Effect = DragDropEffects.Copy;
                    return;
                }
            }
            // Non-file data or an unsupported first file shows the no-drop cursor, so OnDragDrop
            // is not raised for it.
            if (e != null) e.Effect = DragDropEffects.None;
        }

        private void OnDragDrop(object? sender, DragEventArgs? e)
        {
            if (e?.Data != null && e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                string[]? paths = (string[]?)e.Data.GetData(DataFormats.FileDrop);
                if (paths != null && paths.Length > 0 && IsSupportedFile(paths[0]))
                {
                    OpenLocalFile(paths[0]);
                }
            }
        }

        private bool IsSupportedFile(string filePath)
        {
            // .htm/.html か .txt かのみを許可
            return File.Exists(filePath) && AllowedExtensions.Contains(Path.GetExtension(filePath));
        }

        private void OpenLocalFile(string filePath)
        {
            // Passing scroll 0 clears any pending offset left by an earlier call.
            Navigate(new Uri(filePath).AbsoluteUri, 0);
        }

        public void Navigate(string url, int scrollY = 0)
        {
            if (string.IsNullOrWhiteSpace(url)) return;
            
            if (File.Exists(url) && IsSupportedFile(url)) 
                url = new Uri(url).AbsoluteUri;
            else if (!url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) && 
                     !url.StartsWith("https://", StringComparison.OrdinalIgnoreCase) && 
                     !url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
                url = "https://" + url;

            _pendingScrollY = scrollY;
            _txtUrl.Text = url;

            // Before initialization only the address box and the pending offset change.
            if (_isInitialized && Uri.TryCreate(url, UriKind.Absolute, out Uri? uri))
            {
                // 同一URLの場合はナビゲーションせず、スクロール位置指定があればスクロールだけ行う（リロード回避による状態保持の一助）
                if (_webView.Source != null && _webView.Source.Equals(uri))
                {
                    if (_pendingScrollY > 0)
                    {
                        int targetY = _pendingScrollY;
                        _pendingScrollY = 0;
                        // The task is discarded; SetScrollYAsync catches its own script errors.
                        _ = SetScrollYAsync(targetY);
                    }
                }
                else
                {
                    _webView.Source = uri;
                }
            }
        }

        public void SetZoomFactor(double zoomFactor)
        {
            // Ignored before initialization; InitializeBrowserAsync applies its own zoomFactor
            // argument.
            if (_isInitialized) _webView.ZoomFactor = zoomFactor;
        }
    }
}
