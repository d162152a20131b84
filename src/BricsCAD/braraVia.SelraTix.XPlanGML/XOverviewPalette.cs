/*
 * Keeps one static PaletteSet that hosts an XOverviewControl in viewer mode. Show builds the
 * palette and control on first use and afterwards only shows it again. Redraw forces the palette
 * to float and then re-lays out the control. ReRead forwards to the control, and the QUIT handler
 * stops its automatic refresh. All members share the static fields, and _Control exists only after
 * Show has run.
 */
using System;
using System.Drawing;
using Bricscad.Windows;
using Bricscad.ApplicationServices;
using Teigha.DatabaseServices;
using braraVia.Properties;


namespace braraVia.SelraTix.XPlanGML
{
    static class XOverviewPalette
    {
        private static Guid oGuid = new Guid("B0847D5A-E9F5-4712-A99B-9008D05C30CF");
        private static PaletteSet _Palette;
        private static Palette _Current;
        private static XOverviewControl _Control;
        /// <summary>
        /// Set to true only at the end of a complete build in Show; while it is false Show
        /// rebuilds, and Visible reports false.
        /// </summary>
        private static bool _Init = false;
        /// <summary>
        /// Abfangen ob BricsCAD geschlossen wird, dann sauber die Listener beenden
        /// </summary>
        private static CommandEventHandler _OnQuitCommand = new CommandEventHandler(OnQuitCommand);

        #region property members

        public static bool KeepFocus
        {
            get
            {
                return _Palette == null ? false : _Palette.KeepFocus;
            }
            set
            {
                // The value is applied only while the current KeepFocus is false, so after it
                // becomes true later assignments have no effect.
                if (_Palette != null && _Palette.KeepFocus == false)
                {
                    _Palette.KeepFocus = value;
                    _Palette.Visible = false;
                    _Palette.Visible = true;
                }
            }
        }
        public static bool Visible
        {
            get { return  _Palette != null && _Init && _Palette.Visible; }
            set 
            {
                if (_Palette != null)
                    _Palette.Visible = value;
            }
        }
        #endregion

        /// <summary>
        /// _Control is assigned only in Show, so both ReRead overloads require Show to have run
        /// first.
        /// </summary>
        public static void ReRead()
        {
            _Control.ReReadAsync();
        }
        public static void ReRead(ObjectId obj)
        {
            _Control.ReRead(obj);
        }
        /// <summary>
        /// Forces undocked floating mode, turns off auto roll-up, toggles visibility, then shrinks
        /// the palette by one pixel, sets the control to fill it and grows it back, which lays the
        /// control out again at the palette's size.
        /// </summary>
        public static void Redraw()
        {
            if (_Palette != null)
            {
                _Palette.Dock = DockSides.None;
                _Palette.DockEnabled = DockSides.None;

                if (_Palette.Dock == DockSides.None)
                    _Palette.AutoRollUp = false;

                _Palette.Visible = false;
                _Palette.Visible = true;

                _Palette.Size -= new Size(1, 1);
                _Control.Dock = System.Windows.Forms.DockStyle.Fill;
                _Palette.Size += new Size(1, 1);
            }
        }

       #region static members

        public static void Show()
        {
            // The palette is rebuilt on first use or when an earlier build never reached _Init =
            // true; otherwise it is only renamed, shown and redrawn.
            if (_Palette == null || !_Init)
            {
                _Init = false;

                _Palette = new PaletteSet("XPlanGMLOverview", "xplanung_export_objects", oGuid);
                _Palette.Icon = Resources.icoProduct;
                _Palette.Name = "XPlanGML - Übersicht";
                _Palette.Style = PaletteSetStyles.ShowPropertiesMenu | PaletteSetStyles.ShowAutoHideButton | PaletteSetStyles.ShowCloseButton;
                _Palette.MinimumSize = new Size(700, 300);
                _Palette.KeepFocus = false;
                _Palette.TitleBarLocation = PaletteSetTitleBarLocation.Left;
                _Palette.Dock = DockSides.None;
                _Palette.DockEnabled = DockSides.None;
                _Palette.Visible = true;

                // The control is added before InitializeContent(false) and StartAutomaticRefresh,
                // the same viewer-mode setup as the modeless dialog.
                _Control = new XOverviewControl();
                _Current = _Palette.Add("XPlanGML - Übersicht", _Control);
                _Control.InitializeContent(false);
                _Control.StartAutomaticRefresh();

                _Control.Update();
                _Control.ResumeLayout(true);

                Redraw();
                _Init = true;
            }
            else
            {
                _Palette.Name = "XPlanGML - Übersicht";
                _Palette.Visible = true;

                Redraw();
            }
        }

        private static void OnQuitCommand(object sender, CommandEventArgs e)
        {
            // Only the QUIT command stops the control's automatic refresh.
            if (e.GlobalCommandName == "QUIT")
            {// QUIT Command --> Successful termination of TDA
                _Control.StopAutomaticRefresh();
            }
        }
        #endregion

    }
}
