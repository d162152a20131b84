/*
 * Extends the WinForms date picker so it can hold no date, and draws it with a flat border and a
 * flat drop-down button. The nullable Value setter and OnValueChanged share the useValue and init
 * flags. An empty value shows a blank one-space custom format, and any date change made outside
 * the setter switches back to the stored format. Format and CustomFormat are kept in fields so the
 * blanking never loses them. WndProc lets painting happen and then draws border and button over
 * the window DC, using a button width measured once from a real combo box.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Drawing;

namespace braraVia.Controls
{
    /// <summary>
    /// CustomDateTimePicker
    /// </summary>
    public class FlatDateTimePicker : DateTimePicker
    {
        /// <summary>
        /// Set only while the Value setter writes base.Value, so OnValueChanged can tell the
        /// setter's own changes from the user's.
        /// </summary>
        private bool init = false;
        /// <summary>
        /// False means no date: the getter returns null and the display is blanked, whatever
        /// base.Value holds.
        /// </summary>
        private bool useValue = false;

        [DllImport("user32.dll", EntryPoint = "SendMessageA")]
        static extern Int32 SendMessage(IntPtr hwnd, int wMsg,
            IntPtr wParam, object lParam);

        [DllImport("user32", CharSet = CharSet.Auto)]
        static extern IntPtr GetWindowDC(IntPtr hWnd);

        [DllImport("user32", CharSet = CharSet.Auto)]
        static extern int ReleaseDC(IntPtr hWnd, IntPtr hDC);

        const short WM_ERASEBKGND = 0x14, WM_PAINT = 0x000F, WM_NC_HITTEST = 0x0084,
        WM_NC_PAINT = 0x0085, WM_PRINTCLIENT = 0x0318, WM_SETCURSOR = 0x0020;

        /// <summary>
        /// Desired display format, kept apart from base.Format because ClearFormat overwrites the
        /// base with a blank custom format.
        /// </summary>
        private DateTimePickerFormat format;
        private string customformat;

        private static int DropDownButtonWidth = 17;

        /// <summary>
        /// Runs once per process and replaces the initial 17 with the measured width plus 2, e.g. a
        /// button rectangle from 100 to 117 gives 17 + 2 = 19.
        /// </summary>
        static FlatDateTimePicker()
        {
            DropDownButtonWidth = ComboInfoHelper.GetComboDropDownWidth() + 2;
        }

        /// <summary>
        /// CustomDateTimePicker
        /// </summary>
        public FlatDateTimePicker()
        {
            this.SetStyle(ControlStyles.DoubleBuffer, true);
            this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);


            // Captures what the base starts with, so SetFormat has something to restore before any
            // format is assigned.
            customformat = base.CustomFormat;
            format = base.Format;

            this.KeyDown += OnKeyDown;
        }

        /// <summary>
        /// Delete clears the date through the nullable Value setter, which blanks the display.
        /// </summary>
        void OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Delete)
                Value = null;
        }

        public DateTimePickerFormat Format { get => format; set => base.Format = format = value; }

        public new string CustomFormat { get => customformat; set => base.CustomFormat = customformat = value; }

        /// <summary>
        /// Copies the base settings into the fields; needed when base.Format or base.CustomFormat
        /// was set directly, since SetFormat would otherwise restore the older values.
        /// </summary>
        public void SaveFormats()
        {
            customformat = base.CustomFormat;
            format = base.Format;
        }
        public new DateTime? Value
        {
            get
            {
                if (!useValue)
                    return null;
                return base.Value;
            }
            set
            {
                init = true;
                // True only when a date was given; null takes the else branch.
                useValue = value.HasValue && value != null;
                if (useValue)
                {
                    // The stored format is restored before the date is written, so the new value
                    // appears in it.
                    SetFormat();
                    base.Value = value.Value;
                }
                else
                {
                    // The base control cannot hold null, so it gets the current time, which the
                    // blank format from ClearFormat then hides.
                    base.Value = DateTime.Now;
                    ClearFormat();
                }
                init = false;
            }
        }

        void SetFormat()
        {
            base.Format = format;
            if (!String.IsNullOrEmpty(customformat))
                base.CustomFormat = customformat;
        }
        void ClearFormat()
        {
            base.Format = DateTimePickerFormat.Custom;
            // A custom format of one space renders the field blank.
            base.CustomFormat = " ";
        }



        /// <summary>
        /// A value change not made by the setter, such as the user picking a date, means the
        /// control holds a date again, so the stored format replaces the blank one.
        /// </summary>
        protected override void OnValueChanged(EventArgs eventargs)
        {
            if (!init)
            {
                useValue = true;
                SetFormat();
            }
            base.OnValueChanged(eventargs);
            // Repaints so the border and button drawn in WndProc are redrawn.
            Invalidate();
        }




        Pen BorderPen = new Pen(Color.Transparent, 1);
        Pen BorderPenControl = new Pen(System.Drawing.SystemColors.ControlDark, 2);

        /// <summary>
        /// Counts repaints done on WM_SETCURSOR since the last drop-down.
        /// </summary>
        int InvalidateSince = 0;
        bool DroppedDown = false;

        protected override void WndProc(ref Message m)
        {
            IntPtr hDC = IntPtr.Zero;
            Graphics g = null;

            switch (m.Msg)
            {
                // Non-client paint is done by hand: background, client content via WM_PRINTCLIENT
                // and client paint are sent to the control, the border is drawn over the window
                // DC, and the message is marked handled without calling the base.
                case WM_NC_PAINT:
                    hDC = GetWindowDC(m.HWnd);
                    g = Graphics.FromHdc(hDC);
                    SendMessage(this.Handle, WM_ERASEBKGND, hDC, 0);
                    SendPrintClientMsg();
                    SendMessage(this.Handle, WM_PAINT, IntPtr.Zero, 0);
                    OverrideControlBorder(g);
                    m.Result = (IntPtr)1;
                    ReleaseDC(m.HWnd, hDC);
                    g.Dispose();
                    break;
                // After the default paint, the flat button and border are drawn over it on the
                // whole window's DC, not just the client area.
                case WM_PAINT:
                    base.WndProc(ref m);
                    hDC = GetWindowDC(m.HWnd);
                    g = Graphics.FromHdc(hDC);
                    OverrideDropDown(g);
                    OverrideControlBorder(g);
                    ReleaseDC(m.HWnd, hDC);
                    g.Dispose();
                    break;
                // While the calendar is open, cursor messages trigger up to three repaints
                // (counter 0, 1, 2) after each OnDropDown reset.
                case WM_SETCURSOR:
                    base.WndProc(ref m);
                    if (DroppedDown && InvalidateSince < 3)
                    {
                        Invalidate();
                        InvalidateSince++;
                    }
                    break;
                default:
                    base.WndProc(ref m);
                    break;
            }
        }

        /// <summary>
        /// Has the control print its client area into a DC taken from CreateGraphics; the DC is
        /// released before the Graphics is disposed.
        /// </summary>
        void SendPrintClientMsg()
        {
            Graphics g = CreateGraphics();
            IntPtr hDC = g.GetHdc();
            SendMessage(this.Handle, WM_PRINTCLIENT, hDC, 0);
            g.ReleaseHdc(hDC);
            g.Dispose();
        }

        void OverrideDropDown(Graphics g)
        {
            // Only the drop-down variant gets the combo-style button; with ShowUpDown the spin
            // buttons are left as drawn.
            if (!ShowUpDown)
            {
                Rectangle Rect = new Rectangle(this.Width - DropDownButtonWidth,
                    0, DropDownButtonWidth, this.Height);
                ControlPaint.DrawComboButton(g, Rect, ButtonState.Flat);
            }
        }

        void OverrideControlBorder(Graphics g)
        {
            // Unfocused or disabled controls get a 2-pixel ControlDark frame; a focused one is
            // framed with the transparent pen.
            if (!this.Focused || !this.Enabled)
                g.DrawRectangle(BorderPenControl, new Rectangle(0, 0, this.Width, this.Height));
            else
                g.DrawRectangle(BorderPen, new Rectangle(0, 0, this.Width, this.Height));
        }

        protected override void OnDropDown(EventArgs eventargs)
        {
            // Resetting here gives each opening of the calendar its own three repaints.
            InvalidateSince = 0;
            DroppedDown = true;
            base.OnDropDown(eventargs);
        }

        protected override void OnCloseUp(EventArgs eventargs)
        {
            DroppedDown = false;
            base.OnCloseUp(eventargs);
        }

        protected override void OnLostFocus(EventArgs e)
        {
            base.OnLostFocus(e);
            Invalidate();
        }

        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);
            Invalidate();
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            Invalidate();
        }


        /// <summary>
        /// Measures the drop-down button of a real combo box through the Win32 GetComboBoxInfo
        /// call.
        /// </summary>
        internal class ComboInfoHelper
        {
            [DllImport("user32")]
            private static extern bool GetComboBoxInfo(IntPtr hwndCombo, ref ComboBoxInfo info);

            public static int GetComboDropDownWidth()
            {
                // A temporary combo box exists only to supply a window handle and is disposed once
                // measured.
                ComboBox tempCombo = new ComboBox();
                int width = GetComboDropDownWidth(tempCombo.Handle);

                tempCombo.Dispose();

                return width;
            }

            public static int GetComboDropDownWidth(IntPtr handle)
            {
                ComboBoxInfo clfinfo;
                clfinfo = new ComboBoxInfo();
                // GetComboBoxInfo requires cbSize to hold the structure size before the call.
                clfinfo.cbSize = Marshal.SizeOf(clfinfo);
                GetComboBoxInfo(handle, ref clfinfo);

                int width = (clfinfo.rcButton.Right - clfinfo.rcButton.Left);

                return width;
            }

            struct RECT
            {
                public int Left,
                           Top,
                           Right,
                           Bottom;
            }
            /// <summary>
            /// Field order mirrors the native COMBOBOXINFO layout that GetComboBoxInfo fills;
            /// reordering would break the marshaling.
            /// </summary>
            struct ComboBoxInfo
            {
                public Int32 cbSize;
                public RECT rcItem;
                public RECT rcButton;
                public Int32 stateButton;
                public IntPtr hwndCombo;
                public IntPtr hwndEdit;
                public IntPtr hwndList;
            }
        }


    }
}
