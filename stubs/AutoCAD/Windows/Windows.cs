// Stand-in for the AutoCAD host's user interface parts (Autodesk.AutoCAD.Windows): windows and
// palette sets as Windows Forms windows, the status bar with its tray items and bubbles (written
// to standard output), and the host's file dialog. Part of the host stand-in in stubs/AutoCAD.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using WinForms = System.Windows.Forms;

namespace Autodesk.AutoCAD.Windows
{
    [Flags] public enum DockSides { None = 0, Left = 0x1000, Right = 0x2000, Top = 0x4000, Bottom = 0x8000 }
    public enum IconType { None = 0, Information = 1, Warning = 2, Critical = 3 }
    [Flags] public enum PaletteSetStyles { NameEditable = 1, ShowPropertiesMenu = 2, ShowAutoHideButton = 4, ShowCloseButton = 8, Snappable = 16, ShowTabForSingle = 64, UsePaletteNameAsTitleForSingle = 128, NotifyOnCancel = 512 }
    public enum PaletteSetTitleBarLocation { Left = 0, Right = 1 }

    /// <summary>A host window: a Windows Forms form.</summary>
    public class Window
    {
        internal readonly WinForms.Form Form;
        internal Window(WinForms.Form form) { Form = form; }
        public IntPtr Handle => Form.Handle;
        public string Text { get => Form.Text; set => Form.Text = value; }
        public Icon Icon { get => Form.Icon; set => Form.Icon = value; }
        public Point Location { get => Form.Location; set => Form.Location = value; }
        public Size Size { get => Form.Size; set => Form.Size = value; }
        public bool Visible { get => Form.Visible; set => Form.Visible = value; }
        /// <summary>Where the window is docked; the stand-in keeps every window floating.</summary>
        public virtual DockSides Dock { get; set; }
    }

    public class Palette
    {
        internal Palette(WinForms.TabPage page) { Page = page; }
        internal readonly WinForms.TabPage Page;
        public string Name { get => Page.Text; set => Page.Text = value; }
    }

    public delegate void PaletteActivatedEventHandler(object sender, PaletteActivatedEventArgs e);
    public class PaletteActivatedEventArgs : EventArgs
    {
        public PaletteActivatedEventArgs(Palette activated, Palette deactivated) { Activated = activated; Deactivated = deactivated; }
        public Palette Activated { get; }
        public Palette Deactivated { get; }
    }
    public delegate void PalettePersistEventHandler(object sender, PalettePersistEventArgs e);
    /// <summary>
    /// These arguments carry no data in this stub. AutoCAD's arguments give the configuration
    /// section that the Load and Save handlers read their saved settings from or write them to.
    /// </summary>
    public class PalettePersistEventArgs : EventArgs { }
    public delegate void PaletteSetHelpEventHandler(object sender, PaletteSetHelpEventArgs e);
    public class PaletteSetHelpEventArgs : EventArgs { }

    /// <summary>A tool window holding one tab per palette.</summary>
    public class PaletteSet : Window, IDisposable
    {
        private readonly WinForms.TabControl _tabs = new WinForms.TabControl { Dock = WinForms.DockStyle.Fill };
        private readonly List<Palette> _palettes = new List<Palette>();
        private Palette _current;
        private bool _loaded;

        public PaletteSet(string name) : this(name, null, Guid.Empty) { }
        public PaletteSet(string name, Guid toolId) : this(name, null, toolId) { }
        /// <summary>
        /// The cmd and toolId arguments are not used here. In AutoCAD, the GUID keys the saved
        /// size, position and dock state of the palette set.
        /// </summary>
        public PaletteSet(string name, string cmd, Guid toolId)
            : base(new WinForms.Form { Text = name, FormBorderStyle = WinForms.FormBorderStyle.SizableToolWindow, ShowInTaskbar = false, Size = new Size(300, 500) })
        {
            Name = name;
            Form.Controls.Add(_tabs);
            _tabs.SelectedIndexChanged += (s, e) => Activated(_tabs.SelectedIndex);
            Form.FormClosing += (s, e) => { if (e.CloseReason == WinForms.CloseReason.UserClosing) { e.Cancel = true; Visible = false; } };
            Form.VisibleChanged += (s, e) => { if (Form.Visible && !_loaded) { _loaded = true; Load?.Invoke(this, new PalettePersistEventArgs()); } };
            Form.HelpRequested += (s, e) => Help?.Invoke(_current?.Page.Controls.Cast<WinForms.Control>().FirstOrDefault() ?? (object)this, new PaletteSetHelpEventArgs());
        }

        public event PalettePersistEventHandler Load;
        public event PalettePersistEventHandler Save;
        public event PaletteSetHelpEventHandler Help;
        public event PaletteActivatedEventHandler PaletteActivated;

        public string Name { get => Form.Text; set => Form.Text = value; }
        public int Count => _palettes.Count;
        public Palette this[int index] => _palettes[index];
        /// <summary>
        /// Style, TitleBarLocation, DockEnabled, KeepFocus and AutoRollUp are only stored and never
        /// reach the form. In AutoCAD, they set the title bar buttons, the docking sides, the focus
        /// behaviour and the roll-up behaviour.
        /// </summary>
        public PaletteSetStyles Style { get; set; }
        public PaletteSetTitleBarLocation TitleBarLocation { get; set; }
        public DockSides DockEnabled { get; set; }
        public bool KeepFocus { get; set; }
        public bool AutoRollUp { get; set; }
        public Size MinimumSize { get => Form.MinimumSize; set => Form.MinimumSize = value; }

        public Palette Add(string name, WinForms.Control control)
        {
            var page = new WinForms.TabPage(name);
            control.Dock = WinForms.DockStyle.Fill;
            page.Controls.Add(control);
            var p = new Palette(page);
            _palettes.Add(p);
            _tabs.TabPages.Add(page);
            if (_palettes.Count == 1) Activated(0);
            return p;
        }

        public void Remove(int index)
        {
            _tabs.TabPages.Remove(_palettes[index].Page);
            if (_current == _palettes[index]) _current = null;
            _palettes.RemoveAt(index);
        }

        public void Activate(int index)
        {
            if (_tabs.SelectedIndex != index) _tabs.SelectedIndex = index; else Activated(index);
        }

        private void Activated(int index)
        {
            if (index < 0 || index >= _palettes.Count || _palettes[index] == _current) return;
            Palette old = _current;
            _current = _palettes[index];
            PaletteActivated?.Invoke(this, new PaletteActivatedEventArgs(_current, old));
        }

        /// <summary>Lays the palettes out anew; a floating window just performs its layout.</summary>
        public void RecalculateDockSiteLayout() => Form.PerformLayout();

        public void Close() { Save?.Invoke(this, new PalettePersistEventArgs()); Visible = false; }
        public void Dispose() { Form.Dispose(); }
    }

    public class TrayItemBubbleWindowClosedEventArgs : EventArgs { }
    public delegate void TrayItemBubbleWindowClosedEventHandler(object sender, TrayItemBubbleWindowClosedEventArgs e);

    /// <summary>A notice shown from a tray item; the stand-in writes it out and closes it when the host next waits for input.</summary>
    public class TrayItemBubbleWindow
    {
        public string Title { get; set; }
        public string Text { get; set; }
        public string Text2 { get; set; }
        public string HyperText { get; set; }
        public string HyperLink { get; set; }
        public IconType IconType { get; set; }
        public event TrayItemBubbleWindowClosedEventHandler Closed;
        internal void Close() => Closed?.Invoke(this, new TrayItemBubbleWindowClosedEventArgs());
    }

    public class TrayItem
    {
        public string ToolTipText { get; set; }
        public Icon Icon { get; set; }
        public bool Visible { get; set; } = true;
        public void ShowBubbleWindow(TrayItemBubbleWindow bubble)
        {
            Host.CommandLine.WriteLine("[" + bubble.IconType + "] " + string.Join(" - ", new[] { bubble.Title, bubble.Text, bubble.Text2, bubble.HyperText, bubble.HyperLink }.Where(t => !string.IsNullOrEmpty(t))));
            Host.CommandLine.WhenIdle(bubble.Close);
        }
    }

    public class TrayItemCollection : List<TrayItem> { }

    public class StatusBar
    {
        public TrayItemCollection TrayItems { get; } = new TrayItemCollection();
        /// <summary>Shows the status bar as it is now: the tool tips of its tray items.</summary>
        public void Update() => Host.CommandLine.WriteLine("[Status bar] " + string.Join(" | ", TrayItems.Where(t => t.Visible).Select(t => t.ToolTipText)));
    }

    /// <summary>The host's file open dialog: a Windows Forms dialog, or a folder dialog where the flags ask for one.</summary>
    public class OpenFileDialog
    {
        [Flags]
        public enum OpenFileDialogFlags { DefaultIsFolder = 1, ForceDefaultFolder = 2, DoNotTransferRemoteFiles = 4, NoUrls = 8, SearchPath = 16, AllowMultiple = 32, AllowAnyExtension = 64, AllowFolderSelection = 128 }
        private readonly string _title, _defaultName, _extensions, _dialogName;
        private readonly OpenFileDialogFlags _flags;
        private string[] _files = new string[0];

        /// <summary>extension: semicolon list such as "jpg;png", dialogName: their descriptions.</summary>
        public OpenFileDialog(string title, string defaultName, string extension, string dialogName, OpenFileDialogFlags flags)
        { _title = title; _defaultName = defaultName; _extensions = extension; _dialogName = dialogName; _flags = flags; }

        public string Filename => _files.FirstOrDefault() ?? "";

        public WinForms.DialogResult ShowDialog()
        {
            var exts = (_extensions ?? "").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            using (var dlg = new WinForms.OpenFileDialog
            {
                Title = _title,
                Multiselect = _flags.HasFlag(OpenFileDialogFlags.AllowMultiple),
                Filter = (exts.Length == 0 ? "" : (_dialogName ?? "") + "|" + string.Join(";", exts.Select(e => "*." + e)) + "|") + "*.*|*.*",
            })
            {
                // Only AllowMultiple and DefaultIsFolder are read from the flags, and
                // DefaultIsFolder only picks the starting folder when that folder exists.
                // AllowFolderSelection, SearchPath and the other flags change nothing, whereas
                // AutoCAD acts on them, for example by letting a folder be chosen.
                if (_flags.HasFlag(OpenFileDialogFlags.DefaultIsFolder) && System.IO.Directory.Exists(_defaultName)) dlg.InitialDirectory = _defaultName;
                else if (!string.IsNullOrEmpty(_defaultName)) dlg.FileName = _defaultName;
                var r = dlg.ShowDialog();
                _files = r == WinForms.DialogResult.OK ? dlg.FileNames : new string[0];
                return r;
            }
        }
    }
}
