// Stand-in for the Microsoft.Web.WebView2 package, compiled in its place where the build is not on
// Windows: WebView2 needs Windows and Edge's runtime. It is no browser engine and fetches nothing.
// It keeps the navigation rules BrowserPane relies on (NavigationStarting with Cancel, back and
// forward history, NavigationCompleted, a scroll offset that scripts read and set) and shows each
// page as plain text: a file: page's file, or any other page's address.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Web.WebView2.Core;

namespace Microsoft.Web.WebView2.Core
{
    public class CoreWebView2NavigationStartingEventArgs : EventArgs
    {
        internal CoreWebView2NavigationStartingEventArgs(string uri) { Uri = uri; }
        public string Uri { get; }
        public bool Cancel { get; set; }
    }

    public class CoreWebView2NavigationCompletedEventArgs : EventArgs
    {
        internal CoreWebView2NavigationCompletedEventArgs(bool isSuccess) { IsSuccess = isSuccess; }
        public bool IsSuccess { get; }
    }

    public class CoreWebView2
    {
        private static readonly Regex ScrollToScript = new(@"scrollTo\(\s*-?\d+\s*,\s*(-?\d+)\s*\)");

        public event EventHandler<CoreWebView2NavigationStartingEventArgs>? NavigationStarting;

        /// <summary>
        /// The page's vertical scroll offset; each new page starts at 0.
        /// </summary>
        internal int ScrollY { get; set; }

        internal bool RaiseNavigationStarting(Uri uri)
        {
            var args = new CoreWebView2NavigationStartingEventArgs(uri.ToString());
            NavigationStarting?.Invoke(this, args);
            return !args.Cancel;
        }

        /// <summary>
        /// Answers only the scroll scripts: window.scrollTo(x, y) sets the offset, a script that
        /// reads window.scrollY gets it as JSON text, and any other gets "null".
        /// </summary>
        public Task<string> ExecuteScriptAsync(string javaScript)
        {
            Match scrollTo = ScrollToScript.Match(javaScript);
            if (scrollTo.Success)
            {
                ScrollY = Math.Max(0, int.Parse(scrollTo.Groups[1].Value));
                return Task.FromResult("null");
            }
            return Task.FromResult(javaScript.Contains("window.scrollY") ? ScrollY.ToString() : "null");
        }
    }
}

namespace Microsoft.Web.WebView2.WinForms
{
    public class WebView2 : Control
    {
        private readonly TextBox _page = new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical };
        private readonly List<Uri> _history = new List<Uri>();
        private int _historyIndex = -1;
        private double _zoomFactor = 1.0;

        public WebView2()
        {
            Controls.Add(_page);
        }

        // Mono keeps a fill-docked text box one line high inside a plain Control, so the page is
        // sized here.
        protected override void OnLayout(LayoutEventArgs levent)
        {
            base.OnLayout(levent);
            _page.SetBounds(0, 0, ClientSize.Width, ClientSize.Height);
        }

        public event EventHandler<CoreWebView2NavigationCompletedEventArgs>? NavigationCompleted;

        public CoreWebView2? CoreWebView2 { get; private set; }

        public Uri? Source
        {
            get => _historyIndex >= 0 ? _history[_historyIndex] : null;
            set { if (value != null) NavigateTo(value, _historyIndex + 1, isNew: true); }
        }

        public bool CanGoBack => _historyIndex > 0;
        public bool CanGoForward => _historyIndex < _history.Count - 1;

        public double ZoomFactor
        {
            get => _zoomFactor;
            set
            {
                _zoomFactor = value;
                _page.Font = new Font(DefaultFont.FontFamily, (float)(DefaultFont.Size * value));
            }
        }

        public Task EnsureCoreWebView2Async()
        {
            CoreWebView2 ??= new CoreWebView2();
            return Task.CompletedTask;
        }

        public void GoBack()
        {
            if (CanGoBack) NavigateTo(_history[_historyIndex - 1], _historyIndex - 1, isNew: false);
        }

        public void GoForward()
        {
            if (CanGoForward) NavigateTo(_history[_historyIndex + 1], _historyIndex + 1, isNew: false);
        }

        private void NavigateTo(Uri uri, int index, bool isNew)
        {
            if (CoreWebView2 != null && !CoreWebView2.RaiseNavigationStarting(uri))
            {
                NavigationCompleted?.Invoke(this, new CoreWebView2NavigationCompletedEventArgs(false));
                return;
            }

            if (isNew)
            {
                // A new page drops the forward list, as a browser does.
                _history.RemoveRange(index, _history.Count - index);
                _history.Add(uri);
            }
            _historyIndex = index;
            if (CoreWebView2 != null) CoreWebView2.ScrollY = 0;

            bool isSuccess = true;
            if (uri.IsFile)
            {
                isSuccess = File.Exists(uri.LocalPath);
                _page.Text = isSuccess ? File.ReadAllText(uri.LocalPath) : uri.ToString();
            }
            else
            {
                _page.Text = uri.ToString();
            }
            NavigationCompleted?.Invoke(this, new CoreWebView2NavigationCompletedEventArgs(isSuccess));
        }
    }
}
