using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

// One WinForms message loop at a time: the tests share Mono's X11 connection.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace HoureiDeck.Tests
{
    static class Ui
    {
        private static readonly BlockingCollection<Action> Work = StartUiThread();

        /// <summary>
        /// Mono posts every WinForms continuation to the thread that first made a synchronization
        /// context, so all tests share one STA thread that runs them as Application.Run would.
        /// </summary>
        private static BlockingCollection<Action> StartUiThread()
        {
            var work = new BlockingCollection<Action>();
            var thread = new Thread(() =>
            {
                SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
                foreach (Action action in work.GetConsumingEnumerable()) action();
            }) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            return work;
        }

        /// <summary>
        /// Runs a test on the UI thread with a settings folder of its own, so each test starts from
        /// the defaults.
        /// </summary>
        public static void Run(Action test)
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()));
            Exception? failure = null;
            using var done = new ManualResetEventSlim();
            Work.Add(() =>
            {
                try { test(); } catch (Exception ex) { failure = ex; }
                done.Set();
            });
            done.Wait();
            if (failure != null) throw new AggregateException(failure);
        }

        public static void Pump(int milliseconds = 50) => PumpUntil(() => false, milliseconds);

        public static bool PumpUntil(Func<bool> done, int milliseconds = 3000)
        {
            var end = DateTime.Now.AddMilliseconds(milliseconds);
            while (!done())
            {
                if (DateTime.Now > end) return false;
                Application.DoEvents();
                Thread.Sleep(10);
            }
            return true;
        }

        public static Form1 ShowForm1()
        {
            var form = new Form1();
            form.Show();
            Pump();
            return form;
        }

        public static List<BrowserPane> AllPanes(Form1 form) => Field<List<BrowserPane>>(form, "_panes");

        public static IEnumerable<Control> Descendants(Control parent) =>
            parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(Descendants(c)));

        public static void Press(Control parent, string button) => Descendants(parent).OfType<Button>().Single(b => b.Text == button).PerformClick();

        /// <summary>
        /// The panes the layout shows, row by row and left to right.
        /// </summary>
        public static List<BrowserPane> ShownPanes(Control parent) =>
            Descendants(parent).OfType<BrowserPane>().OrderBy(p => p.PointToScreen(Point.Empty).Y).ThenBy(p => p.PointToScreen(Point.Empty).X).ToList();

        public static ToolStripMenuItem Menu(Form form, params string[] path)
        {
            ToolStripItemCollection items = form.MainMenuStrip.Items;
            ToolStripMenuItem item = null!;
            foreach (string start in path)
            {
                item = items.OfType<ToolStripMenuItem>().First(i => i.Text.StartsWith(start));
                items = item.DropDownItems;
            }
            return item;
        }

        public static T Field<T>(object target, string name) =>
            (T)target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic)!.GetValue(target)!;

        public static object? Call(object target, string name, params object[] args) =>
            target.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public, null, args.Select(a => a.GetType()).ToArray(), null)!.Invoke(target, args);
    }

    /// <summary>
    /// While it lives, hands each modal dialog that opens to <c>handle</c>, which closes it; by
    /// default the dialog is just closed. The captions of the dialogs met are kept in order.
    /// </summary>
    sealed class DialogCloser : IDisposable
    {
        private readonly System.Windows.Forms.Timer _timer = new System.Windows.Forms.Timer { Interval = 50 };
        public List<string> Captions { get; } = new List<string>();

        public DialogCloser(Action<Form>? handle = null)
        {
            _timer.Tick += (s, e) =>
            {
                foreach (Form dialog in Application.OpenForms.Cast<Form>().Where(f => f.Modal && f.Visible).ToList())
                {
                    Captions.Add(dialog.Text);
                    if (handle != null) handle(dialog); else dialog.Close();
                }
            };
            _timer.Start();
        }

        public void Dispose() => _timer.Dispose();
    }
}
