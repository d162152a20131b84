using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace braraVia.AutoCAD
{
    /// <summary>
    /// Anzeige für das Kontextmenü für die Eingabe von Schlüsselwörtern.
    /// </summary>
    public class KeywordContextMenu
    {
        #region Internals

        /// <summary>
        /// Globale Instanz der Anzeigeklasse.
        /// </summary>
        static KeywordContextMenu _Current = null;
        /// <summary>
        /// Menü, das angezeigt werden soll.
        /// </summary>
        ContextMenuStrip _ContextMenu;
        /// <summary>
        /// Liste der diversen vorhandenen Icons für und Schlüsselwörter, die als Einträge
        /// für das Kontextmenü verwendet werden.
        /// </summary>
        static System.Collections.Hashtable _Icons = GetIcons();

        /// <summary>
        /// Anzeigeklasse zur Auswahl von Schlüsselwörtern.
        /// </summary>
        /// <param name="lstStrings"></param>
        public KeywordContextMenu(IEnumerable<string> lstStrings)
        {
            // The menu is built once per instance; ShowCurrent later clears and refills the same
            // strip rather than creating a new one.
            _ContextMenu = new ContextMenuStrip();
            Add(lstStrings);
            // The delegate is kept in a field so it stays reachable while it may be called as a
            // Cdecl function pointer; Dispose releases it.
            evtCallBackFunc = new WindowHookProc(WindowsHook);
        }

        [System.Runtime.InteropServices.UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private delegate int WindowHookProc(ref Message msgWinForm);

        private WindowHookProc evtCallBackFunc = null;

        /// <summary>
        /// Eventmethode zum Abfangen des Schließens des Formulars.
        /// </summary>
        /// <param name="msgWinForm"></param>
        /// <returns></returns>
        int WindowsHook(ref Message msgWinForm)
        {
            // 513 and 516 are the Windows left and right button-down messages; a click outside the
            // menu's bounds closes it, a click inside is left to the menu.
            if (msgWinForm.Msg == 513 || msgWinForm.Msg == 516)
            {
                if (_ContextMenu.Visible)
                {
                    var pos = Cursor.Position;
                    // The bounds test is inclusive on both edges, so a click exactly on the border
                    // counts as inside.
                    if (_ContextMenu.Left <= pos.X && pos.X <= _ContextMenu.Left + _ContextMenu.Width
                        && _ContextMenu.Top <= pos.Y && pos.Y <= _ContextMenu.Top + _ContextMenu.Height)
                        return 0;

                    _ContextMenu.Close();
                }
            }
            else if (msgWinForm.Msg == 256)
            {
                // On a key-down message, only the Escape key code closes the menu.
                if (msgWinForm.WParam.ToInt32() == 27)
                {
                    _ContextMenu.Close();
                }
            }

            // Every message path returns 0, including the one that closes the menu.
            return 0;
        }

        /// <summary>
        /// Eventhandler für das Anclicken eines Eintrags im Kontextmenü.
        /// Das entsprechende Schlüsselwort wird der Eingabezeile AutoCAD übergeben.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        static void OnMenuItemClick(object sender, EventArgs e)
        {
            var oItem = (ToolStripMenuItem)sender;
            // The Tag holds the keyword itself, so the typed text is the raw keyword even when the
            // display text differs.
            string strCmd = oItem.Tag.ToString();
            var _WshShell = Type.GetTypeFromProgID("WScript.Shell");
            object _Identity = Activator.CreateInstance(_WshShell);
            // Each character is sent as its own SendKeys call; characters that SendKeys treats as
            // special are not escaped here.
            strCmd.ToList().ForEach(c => _WshShell.InvokeMember("Sendkeys", System.Reflection.BindingFlags.InvokeMethod, null, _Identity, new object[] { c.ToString() }));
            // The trailing Enter submits the keyword on the command line, the same as typing it
            // and pressing Enter.
            _WshShell.InvokeMember("Sendkeys", System.Reflection.BindingFlags.InvokeMethod, null, _Identity, new object[] { "{ENTER}" });
            _Identity = null;
        }

        #endregion Internals

        #region Methods

        /// <summary>
        /// Hinzufügen von Einträgen zum Kontextmenü.
        /// Falls ein oder mehrere Leerstrings oder Bindestriche in der Liste stehen, werden diese als
        /// Trennbalken im Kontextmenü angezeigt.
        /// </summary>
        /// <param name="lstStrings">Liste der Schlüsselwörter bzw. der Einträge, die angezeigt werden sollen.</param>
        void Add(IEnumerable<string> lstStrings)
        {
            foreach (string strItem in lstStrings)
            {
                // Both an empty string and a single hyphen become separators, so a keyword can
                // never be just "-"; a null entry would fail at GetIcon's ToUpper.
                if (strItem == "" || strItem == "-")
                    _ContextMenu.Items.Add(new ToolStripSeparator());
                else
                {
                    var oItem = new ToolStripMenuItem(strItem, GetIcon(strItem), OnMenuItemClick);
                    oItem.Tag = strItem;
                    _ContextMenu.Items.Add(oItem);
                }
            }
        }

        /// <summary>
        /// Schließen des Kontextmenüs.
        /// </summary>
        public void Close()
        {
            if (_ContextMenu.Visible)
                _ContextMenu.Close();
        }

        /// <summary>
        /// Freigabe des Anzeigeobjekts.
        /// </summary>
        public void Dispose()
        {
            if (_ContextMenu.Visible)
                _ContextMenu.Close();
            _ContextMenu.Dispose();
            evtCallBackFunc = null;
        }

        /// <summary>
        /// Anzeigen des Kontextmenüs.
        /// </summary>
        public void Show()
        {
            // An empty list shows nothing, so ShowCurrent with only nothing to add leaves the menu
            // hidden.
            if (_ContextMenu.Items.Count > 0)
                _ContextMenu.Show(Cursor.Position);
        }
        #endregion Methods

        #region Properties

        /// <summary>
        /// Feststellung, ob das Kontextmenü aktiv ist.
        /// </summary>
        public static bool IsCurrentVisible
        {
            get
            {
                return _Current != null && _Current._ContextMenu.Visible;
            }
        }

        #endregion Properties

        #region Static Extension

        /// <summary>
        /// Management der Kontextmenü-Anzeige.
        /// </summary>
        /// <param name="lstItems"></param>
        public static void ShowCurrent(IEnumerable<string> lstItems)
        {
            // Only one menu instance exists; a second call reuses it and replaces its items
            // instead of stacking menus.
            if (_Current == null)
                _Current = new KeywordContextMenu(lstItems);
            else
            {
                _Current._ContextMenu.Items.Clear();
                _Current.Add(lstItems);
            }
            _Current.Show();
        }

        /// <summary>
        /// Schließen des Kontextmenüs.
        /// </summary>
        public static void CloseCurrent()
        {
            if (_Current != null)
            {
                // Dispose closes and frees the strip, so _Current must be cleared to make the next
                // ShowCurrent build a new instance.
                _Current.Dispose();
                _Current = null;
            }
        }

        /// <summary>
        /// Zuordnung von Icons zu ausgewählten Schlüsselwörtern.
        /// </summary>
        /// <returns></returns>
        private static System.Collections.Hashtable GetIcons()
        {
            var lstIcons = new System.Collections.Hashtable();
            lstIcons.Add("AUSGANGSPUNKT", Properties.Resources.icoSurveyTool);
            lstIcons.Add("BEZUGSPUNKT", Properties.Resources.icoSurveyPoint);
            lstIcons.Add("POLAR", Properties.Resources.icoPointPolar);
            lstIcons.Add("VORWÄRTS", Properties.Resources.icoPointForward);
            lstIcons.Add("RÜCKWÄRTS", Properties.Resources.icoPointBackward);
            lstIcons.Add("ABSTAND", Properties.Resources.icoDist);
            lstIcons.Add("PUNKT", Properties.Resources.icoDot);
            lstIcons.Add("REGENERIEREN", Properties.Resources.icoRegen);
            lstIcons.Add("NEUZEICHNEN", Properties.Resources.icoRedraw);
            lstIcons.Add("ZURÜCK", Properties.Resources.icoUndo);
            lstIcons.Add("EIGENSCHAFTEN", Properties.Resources.icoSettings);
            lstIcons.Add("WARTEN", Properties.Resources.icoTime);
            lstIcons.Add("SCHLIEßEN", Properties.Resources.icoPlineClose);
            lstIcons.Add("BOGEN", Properties.Resources.icoArc);
            lstIcons.Add("VERFOLGEN", Properties.Resources.icoPlineFollower);
            lstIcons.Add("ZENTRUM", Properties.Resources.icoCenter);
            lstIcons.Add("WECHSELN", Properties.Resources.icoReverseSegment);
            lstIcons.Add("TANGENTIAL", Properties.Resources.icoArcTangential);
            lstIcons.Add("ABRUNDEN", Properties.Resources.icoArcFillet);
            lstIcons.Add("FESTPUNKT", 	Properties.Resources.icoArc3P);
            lstIcons.Add("RADIUS", Properties.Resources.icoArcRadius);
            lstIcons.Add("BOGENENDE", Properties.Resources.icoArcBulge);
            lstIcons.Add("GERADE", Properties.Resources.icoArcLine);
            return lstIcons;
        }

        /// <summary>
        /// Icon für ein einzelnes Schlüsselwort holen, oder null falls nicht vorhanden.
        /// </summary>
        /// <param name="strKey"></param>
        /// <returns></returns>
        private static System.Drawing.Image GetIcon(string strKey)
        {
            // The lookup is upper-cased, so "polar" and "POLAR" get the same icon; the table keys
            // must therefore be stored in upper case.
            if (_Icons.ContainsKey(strKey.ToUpper()))
            {
                return Common.ImageFile.RessourceImage(_Icons[strKey.ToUpper()] as System.Drawing.Icon);
            }
            else
                return null;
        }
        #endregion Static Extension
    }
}
