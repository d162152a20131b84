// Stand-in for the AutoCAD host program's command line: reads input lines from standard input
// (a script can be piped in), runs registered commands, Lisp calls and a few host commands, and
// answers the Editor's prompts with the following lines. Part of the host stand-in in stubs/AutoCAD.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Autodesk.AutoCAD.ApplicationServices;
using WinForms = System.Windows.Forms;

namespace Autodesk.AutoCAD.Host
{
    internal static class CommandLine
    {
        private static readonly BlockingCollection<string> _stdin = new BlockingCollection<string>();
        private static readonly Queue<string> _queued = new Queue<string>();
        private static readonly List<Action> _idle = new List<Action>();
        private static bool _atLineStart = true;
        private static readonly bool _echo = Console.IsInputRedirected;

        internal static void Start()
        {
            var t = new Thread(() =>
            {
                string line;
                while ((line = Console.In.ReadLine()) != null) _stdin.Add(line);
                _stdin.CompleteAdding();
            }) { IsBackground = true };
            t.Start();
            // While a modal dialog waits, the input lines click its buttons by their text or fill its focused text box; the end of the input cancels it.
            var clicker = new WinForms.Timer { Interval = 500 };
            clicker.Tick += (s, e) => ClickDialogButton();
            clicker.Start();
            WinForms.Application.AddMessageFilter(new MenuWatch());
        }

        private static bool _reading;
        private static WinForms.Form[] _readingForms = new WinForms.Form[0];  // open when the reading began: a dialog opened since (by an idle or async action) is the user's
        private static string _click;

        /// <summary>The user at a modal dialog: the next input line names the button to click, once it is enabled,
        /// or else is typed into the dialog's focused text box (such as a file dialog's file name).</summary>
        private static void ClickDialogButton()
        {
            var dlg = WinForms.Application.OpenForms.Cast<WinForms.Form>().LastOrDefault(f => f.Modal && f.Visible);
            if (dlg == null || _reading && _readingForms.Contains(dlg)) return;
            if (_click == null) lock (_queued) if (_queued.Count > 0) _click = _queued.Dequeue();
            if (_click == null && !_stdin.TryTake(out _click)) { if (_stdin.IsCompleted) dlg.Close(); return; }
            var button = Buttons(dlg).FirstOrDefault(b => b.Text.Replace("&", "").Equals(_click, StringComparison.OrdinalIgnoreCase) || b.Name == _click);
            var box = dlg.ActiveControl is WinForms.TextBox || dlg.ActiveControl is WinForms.ListControl ? dlg.ActiveControl : null;
            // A number, the dialog's focus elsewhere, goes into its number box as the user types it there.
            if (button == null && box == null && decimal.TryParse(_click, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out decimal num) && dlg.Controls.OfType<WinForms.NumericUpDown>().FirstOrDefault() is WinForms.NumericUpDown upDown)
            { WriteLine("[" + dlg.Text + "] " + _click); upDown.Value = Math.Max(upDown.Minimum, Math.Min(upDown.Maximum, num)); _click = null; return; }
            if (button == null && box != null) { WriteLine("[" + dlg.Text + "] " + _click); box.Text = _click; _click = null; }
            else if (button == null) { WriteLine("[" + dlg.Text + "] no button " + _click); _click = null; }
            else if (button.Enabled) { WriteLine("[" + dlg.Text + "] " + _click); _click = null; dlg.BeginInvoke((Action)button.PerformClick); }
        }

        /// <summary>The user at a modeless dialog: a line naming one of its buttons clicks it.</summary>
        internal static bool ClickModeless(string text)
        {
            var button = WinForms.Application.OpenForms.Cast<WinForms.Form>().Where(f => !f.Modal && f.Visible).SelectMany(Buttons)
                .FirstOrDefault(b => b.Visible && b.Enabled && b.Text.Replace("&", "").Equals(text, StringComparison.OrdinalIgnoreCase));
            if (button == null) return false;
            WriteLine("[" + button.FindForm().Text + "] " + text);
            button.PerformClick();
            return true;
        }

        /// <summary>The context menus (drop-downs, not forms) that got window messages, as the user sees them come up.</summary>
        private static readonly HashSet<WinForms.ToolStripDropDown> _menus = new HashSet<WinForms.ToolStripDropDown>();
        private sealed class MenuWatch : WinForms.IMessageFilter
        {
            public bool PreFilterMessage(ref WinForms.Message m)
            {
                if (WinForms.Control.FromHandle(m.HWnd) is WinForms.ToolStripDropDown menu) _menus.Add(menu);
                return false;
            }
        }

        /// <summary>The user at an open context menu: a line naming one of its items picks it.</summary>
        private static bool PickMenuItem(string text)
        {
            _menus.RemoveWhere(m => m.IsDisposed);
            var item = _menus.Where(m => m.Visible).SelectMany(m => m.Items.OfType<WinForms.ToolStripMenuItem>())
                .FirstOrDefault(i => i.Enabled && i.Text.Replace("&", "").Equals(text, StringComparison.OrdinalIgnoreCase));
            if (item == null) return false;
            item.PerformClick();
            return true;
        }

        private static IEnumerable<WinForms.Button> Buttons(WinForms.Control c) =>
            c.Controls.Cast<WinForms.Control>().SelectMany(x => x is WinForms.Button b ? new[] { b } : Buttons(x));

        /// <summary>Writes to standard output; a leading new line is dropped at the start of a line.</summary>
        internal static void Write(string text)
        {
            if (string.IsNullOrEmpty(text)) return;
            text = text.Replace("\r\n", "\n").Replace('\r', '\n');
            if (_atLineStart && text[0] == '\n') text = text.Substring(1);
            if (text.Length == 0) return;
            Console.Write(text);
            _atLineStart = text[text.Length - 1] == '\n';
        }

        internal static void WriteLine(string text) { Write("\n" + text); Write("\n"); }

        /// <summary>Text sent by a plug-in (SendStringToExecute): a space or new line ends each input, as typed; a control
        /// key other than Esc (such as Ctrl+T, the tablet toggle) types nothing.</summary>
        internal static void Queue(string text, bool echo)
        {
            text = new string(text.Where(c => c >= ' ' || c == '\n' || c == '\r' || c == '\x1B').ToArray());
            foreach (string line in Split(text)) lock (_queued) _queued.Enqueue(line);
        }

        /// <summary>Input items of the text: a space or new line ends an item, except inside a Lisp expression or string;
        /// text after the last separator counts as typed and submitted.</summary>
        internal static IEnumerable<string> Split(string text)
        {
            var item = new System.Text.StringBuilder();
            int depth = 0;
            bool str = false;
            foreach (char c in text.Replace("\r", ""))
            {
                if ((c == ' ' || c == '\n') && depth == 0 && !str) { yield return item.ToString(); item.Clear(); continue; }
                if (c == '"') str = !str;
                else if (!str && c == '(') depth++;
                else if (!str && c == ')') depth--;
                item.Append(c);
            }
            if (item.Length > 0) yield return item.ToString();
        }

        /// <summary>Runs the action the next time the host waits for input.</summary>
        internal static void WhenIdle(Action action) { lock (_idle) _idle.Add(action); }

        /// <summary>Shows the prompt and returns the next input line (null at the end of the input).</summary>
        internal static string Read(string prompt)
        {
            prompt = (prompt ?? "").Replace("\r\n", "\n").Replace('\r', '\n');
            bool queued;
            lock (_queued) queued = _queued.Count > 0;
            if (!queued) Idle();
            if (!_atLineStart && !prompt.StartsWith("\n")) prompt = "\n" + prompt;
            Write(prompt);
            _reading = true;
            _readingForms = WinForms.Application.OpenForms.Cast<WinForms.Form>().ToArray();
            string line = Next();
            _reading = false;
            if (_echo || queued) { Write(line ?? ""); Write("\n"); }
            else _atLineStart = true;
            return line;
        }

        /// <summary>The host waits for input: pending idle actions run and Application.Idle is raised.</summary>
        private static void Idle()
        {
            Action[] idle;
            lock (_idle) { idle = _idle.ToArray(); _idle.Clear(); }
            foreach (var a in idle) a();
            ApplicationServices.Core.Application.OnIdle();
        }

        /// <summary>The next input line; while waiting the host handles its window messages (shows a context menu), and a
        /// line that picks a menu item gives way to what the item sends.</summary>
        private static string Next()
        {
            while (true)
            {
                lock (_queued) if (_queued.Count > 0) return _queued.Dequeue();
                WinForms.Application.DoEvents();
                if (_stdin.TryTake(out string line, 30)) { if (!PickMenuItem(line)) return line; }
                else if (_stdin.IsCompleted) return null;
            }
        }
    }
}
