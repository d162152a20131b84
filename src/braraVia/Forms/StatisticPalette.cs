/*
 * Manages one AutoCAD palette set with an overview tab and a details tab that show a statistic for
 * the active drawing, plus a modal dialog that picks which data the statistic evaluates.
 * Statistics are cached per Document in a hashtable and created lazily; creating one attaches that
 * document's close and command handlers. Show must run first: it builds the palette and both tab
 * controls, which Rebuild and the event handlers then use without null checks. Document activation
 * swaps the current statistic, QUIT or closing the last drawing clears everything, and settings
 * persist as 0/1 integers under the "\ScAnalysis" subkey.
 */
using System;
using System.IO;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;

using Acad = Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Windows;
using CloseReason = System.Windows.Forms.CloseReason;
using Convert = System.Convert;
using Version = braraVia.Properties.Version;

using braraVia.SelraTix;
using braraVia.Common;
using braraVia.AutoCAD;
using braraVia.Analyse;
using braraVia.Properties;

namespace braraVia.Forms
{
    //====================================================================================================
    /// <summary>Statistik-Palette für die Anzeige der Statistik der aktuellen Zeichnung.</summary>
    public static partial class StatisticPalette
    {
    #region Felder
        /// <summary>
        /// The single palette set; null until Show creates it and again after Close, so most public
        /// members check it before use.
        /// </summary>
        private static PaletteSet  _Palette       = null;
        /// <summary>
        /// Tab most recently reported by OnTabActivated; only its name is read, to derive
        /// _CurrentId.
        /// </summary>
        private static Palette     _Current       = null;
        /// <summary>
        /// Document whose statistic OnDocActivated last loaded; comparing against it skips a
        /// rebuild when the same drawing is activated again. Reset on QUIT.
        /// </summary>
        private static Document    _ActiveDocument= null;
        /// <summary>
        /// Overview tab control, created together with the palette in Show and disposed in Close.
        /// </summary>
        private static StatisticOverview _OverView= null;
        /// <summary>
        /// Details tab control, created and disposed together with _OverView.
        /// </summary>
        private static StatisticDetails  _Details = null;
        /// <summary>
        /// Maps each Document to its Statistic; null means the statistic was never opened or has
        /// been closed, which is what Active reports.
        /// </summary>
        private static Hashtable   _Statistics    = null;
        private static Statistic   _CurrentStatistic = null;
        /// <summary>
        /// Tab index, 0 for "Übersicht" and 1 for "Details"; restored from the registry key
        /// ScStatisticLastTab when the palette is built and written back on tab changes.
        /// </summary>
        private static int         _CurrentId     = 0;
        /// <summary>
        /// Fixed identifier passed to the PaletteSet constructor, so the palette set keeps the same
        /// identity every time it is created.
        /// </summary>
        private static Guid        oGuid          = new Guid("B0847D5A-E9F5-4812-A99B-9008D05C30CF");
        /// <summary>
        /// Stays false while Show builds the palette, so tab activation events raised by Add and
        /// Activate do not overwrite the stored tab index or rebuild the overview.
        /// </summary>
        private static bool        _Init          = false;

        /// <summary>
        /// One delegate instance kept in a field so the same handler object is attached to every
        /// document's CommandWillStart event.
        /// </summary>
        private static Autodesk.AutoCAD.ApplicationServices.CommandEventHandler _OnQuitCommand = new Autodesk.AutoCAD.ApplicationServices.CommandEventHandler(OnQuitCommand);

        //====================================================================================================
        private static int _Automatic = AutomaticGet();

        //====================================================================================================
        public static bool Automatic
        {
            // Only the stored value 1 counts as enabled; any other integer reads as false.
            get { return _Automatic == 1; }
            set {  AutomaticSet(value);   }
        }

        //====================================================================================================
        public static int AutomaticGet()
        {
            // Stays 0 when the registry value is missing or not stored as an int.
            int nAutomatic = 0;
            object oValue = ScProduct.ScSubKeyValueGet("\\ScAnalysis", "ScStatisticAnalyseAutomatic");
            if (oValue != null && oValue.GetType() == typeof(int))
                nAutomatic = Convert.ToInt32(oValue);
            return nAutomatic;
        }

        //====================================================================================================
        public static int AutomaticSet(bool doRead)
        {
            int nAutomatic = doRead ? 1 : 0;
            // The registry is written before the cached field, so the next AutomaticGet returns
            // the same value that Automatic reports.
            ScProduct.ScSubKeyValueSet("\\ScAnalysis", "ScStatisticAnalyseAutomatic", nAutomatic);
            _Automatic = nAutomatic;
            return nAutomatic;
        }
    #endregion Felder

    #region Eigenschaften
        //================================================================================================
        /// <summary>Gibt an, ob die Statistik aktiv ist.</summary>
        public static bool Active
        {
            //------------------------------------------------------------------------------------------------
            get { return _Statistics != null; }
        }

        //================================================================================================
        /// <summary>Gibt das Statistic der aktiven Zeichnung.</summary>
        public static Statistic CurrentStatistic
        {
            //------------------------------------------------------------------------------------------------
            get { return _CurrentStatistic; }
        }

        //================================================================================================
        /// <summary>Gibt den letzten Sortierzustand wieder.</summary>
        public static int DetailsLastSort
        {
            //------------------------------------------------------------------------------------------------
            get {
                // Combines sort column and direction into one signed int for the details tab.
                object oValue;
                int nSort = 0;
                bool doAscend = true;
                // Column index; defaults to 0 when missing or not an int.
                oValue = ScProduct.ScSubKeyValueGet("\\ScAnalysis", "ScStatisticLastSort");
                if (oValue != null && oValue.GetType() == typeof(int))
                    nSort = Convert.ToInt32(oValue);
                // Order flag; any non-zero int means ascending, and a missing value also means
                // ascending.
                oValue = ScProduct.ScSubKeyValueGet("\\ScAnalysis", "ScStatisticLastOrder");
                if (oValue != null && oValue.GetType() == typeof(int))
                    doAscend = Convert.ToInt32(oValue) != 0;
                // Example: column 3 with order 0 returns -3, with order 1 returns 3. Column 0
                // comes back as 0 in either direction, since -0 is 0.
                return doAscend ? nSort : nSort * -1;
            }
        }

        //================================================================================================
        /// <summary>Ermittelt und setzt anhand der Window-Eigenschaft KeepFocus.</summary>
        public static bool KeepFocus
        {
            //------------------------------------------------------------------------------------------------
            get { return _Palette == null ? false : _Palette.KeepFocus;}
            //------------------------------------------------------------------------------------------------
            set {
                // Assigns only when a palette exists and KeepFocus is currently false; once it is
                // true this setter leaves it unchanged. Hiding and reshowing makes the palette
                // redisplay with the new setting.
                if (_Palette != null && !_Palette.KeepFocus)
                {
                    _Palette.KeepFocus = value;
                    _Palette.Visible = false;
                    _Palette.Visible = true;
                }
            }
        }

        //================================================================================================
        /// <summary>Ermittelt und setzt anhand der Window-Eigenschaft Visible.</summary>
        public static bool Visible
        {
            //------------------------------------------------------------------------------------------------
            get {
                // Reports false when no palette exists instead of creating one.
                return _Palette == null ? false : _Palette.Visible;
            }
            //------------------------------------------------------------------------------------------------
            set { if (_Palette != null) _Palette.Visible = value; }
        }

    #endregion Eigenschaften

    #region Methoden
        //================================================================================================
        /// <summary>Ändert die Ebene im Detail-Tab.</summary>
        public static void ChangeLayer(string strLayer)
        {
            // Has an effect only after Show created the details tab.
            if (_Details != null)
                _Details.ChangeLayer(strLayer);
        }

        //================================================================================================
        /// <summary>Schließt die Statistik und gibt alle Ressourcen frei.</summary>
        public static void Close()
        {
            // Detaches the same handlers Show attached, empties and disposes the palette, then
            // disposes the tab controls.
            if (_Palette != null)
            {
                _Palette.Visible = false;
                _Palette.Load -= new PalettePersistEventHandler(OnLoad);
                _Palette.Save -= new PalettePersistEventHandler(OnSave);
                _Palette.Help -= new PaletteSetHelpEventHandler(OnHelp);
                _Palette.PaletteActivated -= new PaletteActivatedEventHandler(OnTabActivated);
                // The DocumentActivated handler is attached only once, when Show creates the
                // palette, so it is removed here together with the palette handlers.
                Acad.Core.Application.DocumentManager.DocumentActivated -= new DocumentCollectionEventHandler(OnDocActivated);
                if (_Current != null) _Current = null;
                // Tabs are removed from the last index down so the indices of the remaining tabs
                // stay valid during the loop.
                for (int i = _Palette.Count - 1; i >= 0; --i)
                    _Palette.Remove(i);
                _Palette.Close();
                _Palette.Dispose();
            }
            // Tab controls are disposed after the palette no longer holds them; nulling the fields
            // makes the next Show build everything anew.
            if (_OverView != null) _OverView.Dispose();
            if (_Details  != null) _Details.Dispose();
            _OverView = null;
            _Details = null;
            _Palette = null;
            // Dropping the table discards all cached statistics and makes Active return false.
            _Statistics = null;
        }

        //================================================================================================
        /// <summary>Selektiert anhand des Dokumentes das entsprechende Statistik.</summary>
        private static Statistic GetOrCreateStatistic(Document oDoc) 
        {
            // A null document means the current drawing, the same convention Has uses.
            if (oDoc == null) oDoc = Docs.CurrentDoc;
            if (_Statistics == null) _Statistics = new Hashtable();
            Statistic oResult;
            // An existing entry is reused, so the event handlers below are attached once per
            // document.
            if (Has(oDoc))
                oResult = _Statistics[oDoc] as Statistic;
            else
            {
                oResult = new Statistic(oDoc);
                _Statistics.Add(oDoc, oResult);
                // Lets OnDocClose remove this entry and close the palette when the last drawing
                // closes.
                oDoc.BeginDocumentClose += new DocumentBeginCloseEventHandler(OnDocClose);
                // Lets OnQuitCommand clear all statistics when this document runs QUIT.
                oDoc.CommandWillStart += _OnQuitCommand;
            }
            return oResult;
        }

        //================================================================================================
        /// <summary>Prüft on das Statistic für das Dokument existiert.</summary>
        public static bool Has(Document oDoc)
        {
            if (oDoc == null) oDoc = Docs.CurrentDoc;
            // False when the table is null or empty, before any key lookup.
            return _Statistics != null && _Statistics.Count > 0 && _Statistics.ContainsKey(oDoc);
        }

        //================================================================================================
        /// <summary>Gibt die Position der Statistik wieder.</summary>
        public static Point     GetPos()
        {
            // Point.Empty stands for no palette.
            return _Palette == null ? Point.Empty : _Palette.Location;
        }

        //================================================================================================
        /// <summary>Setzt die Position der Statistik neu.</summary>
        public static void      SetPos(int x, int y)
        {
            if (_Palette != null)
            {
                // Hiding and reshowing makes the palette appear at the new location.
                _Palette.Location = new Point(x, y);
                _Palette.Visible = false;
                _Palette.Visible = true;
            }
        }

        //================================================================================================
        /// <summary>Setzt die Größe der Statistik neu.</summary>
        public static void Resize(int nWidth, int nHeight)
        {
            if (_Palette != null)
            {
                // As in SetPos, the visibility toggle makes the palette apply the new size.
                _Palette.Size = new Size(nWidth, nHeight);
                _Palette.Visible = false;
                _Palette.Visible = true;
            }
        }

        //================================================================================================
        /// <summary>Initialisiert die Inhalte der Tabs in der Statistik.</summary>
        public static void Rebuild(bool doRecalculate)
        {
            // _CurrentStatistic is first set in Show right before the tab controls exist, so both
            // tabs are available whenever this branch runs after Show.
            if (_CurrentStatistic != null)
            {
                // Recalculation runs only on request; without it the tabs are refilled from the
                // statistic's existing data.
                if (doRecalculate) _CurrentStatistic.Recalculate();
                _OverView.Rebuild();
                _Details.Rebuild();
            }
        }

        //================================================================================================
        /// <summary>Zeichnet die Statistik ungedockt neu.</summary>
        public static void Redraw()
        {
            if (_Palette != null)
            {
                // Forces the palette to float and, with DockEnabled None, keeps it from being
                // docked again.
                _Palette.Dock = DockSides.None;
                _Palette.DockEnabled = DockSides.None;
                // AutoRollUp is switched off only once the palette is confirmed undocked.
                if (_Palette.Dock == DockSides.None)
                    _Palette.AutoRollUp = false;
                _Palette.Visible = false;
                _Palette.Visible = true;
            }
        }

        //================================================================================================
        /// <summary>Zeigt die Statistik/PaletteSet an.</summary>
        public static void Show(Document oDoc)
        {
            // Opens directly when the drawing already has a statistic, the palette is visible, or
            // the extension is not initialised; otherwise the settings dialog appears and the
            // statistic opens only if the user confirms with OK.
            if ((Has(oDoc) || (_Palette != null && _Palette.Visible) || !ScStatisticExtension.IsInit) || StatisticSettings.Show())
            {
                // Set before building the palette because Rebuild, called below, works on it.
                _CurrentStatistic = GetOrCreateStatistic(oDoc);
                if (_Palette == null)
                {
                    // Suppresses OnTabActivated persistence while tabs are added and activated.
                    _Init = false;
                    // Keeps the previous _CurrentId, initially 0, when the stored tab is missing
                    // or not an int.
                    object oValue = ScProduct.ScSubKeyValueGet("\\ScAnalysis", "ScStatisticLastTab");
                    if (oValue != null && oValue.GetType() == typeof(int))
                        _CurrentId = Convert.ToInt32(oValue);
                    _Palette = new PaletteSet(Version.Name + "-Statistik", "ScStatistic", oGuid);
                    _Palette.Load += new PalettePersistEventHandler(OnLoad);
                    _Palette.Save += new PalettePersistEventHandler(OnSave);
                    _Palette.Help += new PaletteSetHelpEventHandler(OnHelp);
                    _Palette.PaletteActivated += new PaletteActivatedEventHandler(OnTabActivated);
                    Acad.Core.Application.DocumentManager.DocumentActivated += new DocumentCollectionEventHandler(OnDocActivated);
                    // The icon is decoded from resource bytes into a bitmap and then an icon
                    // handle; this is skipped when the resource is missing or empty.
                    byte[] arrIcon = (byte[])Properties.Resources.ResourceManager.GetObject("icoProduct_bytes");
                    if (arrIcon != null && arrIcon.Length != 0)
                    {
                        using (MemoryStream oMemory = new MemoryStream(arrIcon))
                        {
                            using (Bitmap bitmap = new Bitmap(oMemory))
                            {
                                Icon icon1 = Icon.FromHandle(bitmap.GetHicon());
                                _Palette.Icon = icon1;
                            }
                        }
                    }
                    _Palette.Name = Version.Name + "-Statistik";
                    // The style enables the properties menu, auto-hide and close buttons.
                    _Palette.Style = PaletteSetStyles.ShowPropertiesMenu | PaletteSetStyles.ShowAutoHideButton | PaletteSetStyles.ShowCloseButton;
                    _Palette.MinimumSize = new Size(100, 100);
                    _Palette.KeepFocus = false;
                    _Palette.TitleBarLocation = PaletteSetTitleBarLocation.Left;
                    _Palette.Dock = DockSides.None;
                    _Palette.DockEnabled = DockSides.None;
                    // The palette is made visible before tabs are added and activated.
                    _Palette.Visible = true;
                    _OverView = new StatisticOverview();
                    // Tab order matters: "Übersicht" becomes index 0 and "Details" index 1,
                    // matching Activate(_CurrentId) and the name check in OnTabActivated.
                    _Palette.Add("Übersicht", _OverView);
                    _Details = new StatisticDetails();
                    _Palette.Add("Details", _Details);
                    // Fills both tabs from the statistic without recalculating it.
                    Rebuild(false);
                    _Palette.Activate(_CurrentId);
                    Redraw();
                    // From here on tab changes are stored and rebuild the overview.
                    _Init = true;
                }
                else
                {
                    // For an existing palette the icon is taken from the resource property instead
                    // of the byte resource.
                    _Palette.Icon = Properties.Resources.icoProduct;
                    _Palette.Name = Version.Name + "-Statistik";
                    _Palette.Visible = true;
                    Redraw();
                    // Redraw runs before Rebuild here, the reverse of the first-time path.
                    Rebuild(false);
                }
                // A drawing without matching objects triggers a hint, only when the extension is
                // initialised; focus returns to AutoCAD in both cases.
                if (!_CurrentStatistic.HasScObjects)
                {
                    if (ScStatisticExtension.IsInit) MsgBox.ShowHint("In dieser Zeichnung sind keine " + Version.Name + "-Objekte enthalten!", Version.Name + "-Statistik");
                    AcadApp.SetFocusToAutoCAD();
                }
            }
        }

        //================================================================================================
        /// <summary>Setzt die auszuwertenden Daten der Statistik.</summary>
        public static void UpdateReadableData(bool doReadSonder, bool doReadIslands, bool doReadPolygon)
        {
            // With the details tab present its properties take the new values; the polygon flag
            // maps to ReadErrors.
            if (_Details != null)
            {
                _Details.ReadSonder = doReadSonder;
                _Details.ReadIslands = doReadIslands;
                _Details.ReadErrors = doReadPolygon;
            }
            else
            {
                // Without a details tab the same flags go to the static setters on Islands and
                // Statistic.
                Islands.ReadIslandsSet(doReadIslands);
                Statistic.ReadSonderSet(doReadSonder);
                Statistic.ReadErrorsSet(doReadPolygon);
            }
        }

    #endregion Methoden

    #region Event-Handling
        //================================================================================================
        /// <summary>Leert die Statistik beim Beenden.</summary>
        private static void OnQuitCommand(object sender, CommandEventArgs e)
        {
            // Acts only for the QUIT command while statistics are cached; it empties both tabs and
            // the cache and detaches DocumentActivated so no further rebuilds happen during
            // shutdown.
            if (e.GlobalCommandName == "QUIT"  &&  _Statistics.Count > 0)
            {
                _OverView.Clear();
                _Details.Clear();
                _Statistics.Clear();
                _ActiveDocument = null;
                _CurrentStatistic = null;
                Acad.Core.Application.DocumentManager.DocumentActivated -= new DocumentCollectionEventHandler(OnDocActivated);
            }
        }

        //================================================================================================
        /// <summary>Aktualisiert die Statistik zu der entsprechenden aktiven Zeichnung.</summary>
        private static void OnDocActivated(object sender, DocumentCollectionEventArgs e)
        {
            Document oDoc = null;
            bool doUpdate = false;
            // Nothing changes while the palette is hidden; oDoc then stays null, so neither branch
            // below runs.
            if (_Palette != null && _Palette.Visible && e != null)
            {
                oDoc = e.Document;
                // Rebuilds only for a different, active document that either has a statistic or
                // Automatic is on; with Automatic a new statistic is created.
                if (oDoc != null  &&  oDoc != _ActiveDocument  &&  oDoc.IsActive)
                    doUpdate = Has(oDoc) || Automatic;
            }
            if (doUpdate)
            {
                // Remembered so reactivating the same drawing does not rebuild again.
                _ActiveDocument = oDoc;
                _CurrentStatistic = GetOrCreateStatistic(oDoc);
                _OverView.Rebuild();
                _Details.Rebuild();
            }
            else if (oDoc != null && !Has(oDoc) && !Automatic)
            {
                _OverView.Clear();
                _Details.Clear();
            }
        }

        //================================================================================================
        /// <summary>Entfernt das Statistik für das geschlossene Document.</summary>
        private static void OnDocClose(object sender, DocumentBeginCloseEventArgs e)
        {
            // Only a Document sender is handled, since the sender is the key into the table.
            if (sender.GetType() == typeof(Document))
            {
                Document oDoc = sender as Document;
                if (Has(oDoc))
                {
                    // The entry is set to null before it is removed from the table.
                    _Statistics[oDoc] = null;
                    _Statistics.Remove(oDoc);
                }
                // The whole palette closes together with the last drawing.
                if (Docs.IsLast) Close();
            }
        }

        //================================================================================================
        /// <summary> Behandelt das Event, das eintritt, wenn die StatisticPalette sich öffnet.</summary>
        private static void OnLoad(object sender, PalettePersistEventArgs e) {}

        //================================================================================================
        /// <summary> Behandelt das Event, das eintritt, wenn die StatisticPalette sich schließt.</summary>
        private static void OnSave(object sender, PalettePersistEventArgs e) {}

        //================================================================================================
        /// <summary> Setzt den neuen Tab.</summary>
        private static void OnTabActivated(object sender, PaletteActivatedEventArgs e)
        {
            // _Current is always updated, even during construction.
            _Current = e.Activated;
            if (_Init)
            {
                // Any tab name other than "Übersicht" maps to index 1.
                _CurrentId = _Current.Name == "Übersicht" ? 0 : 1;
                ScProduct.ScSubKeyValueSet("\\ScAnalysis", "ScStatisticLastTab", _CurrentId);
                // The overview is rebuilt on each activation; the details tab is not.
                if (_CurrentId == 0) _OverView.Rebuild();
            }
        }

        //================================================================================================
        /// <summary>Zeigt die Hilfe für das gerade zugehörige Control an.</summary>
        private static void OnHelp(object sender, PaletteSetHelpEventArgs e)
        {
            Control oControl = sender as Control;
            // The same help topic is shown regardless of which tab is active.
            ScHelp.Show(oControl, "c_SC_STATISTIK");
        }
    #endregion Event-Handling
    }

    //======================================================================================================
    /// <summary>Einstellungen der Statistik.</summary>
    public class StatisticSettings : AcStdModal
    {
    #region Windows-Controls

    //------------------------------------------------------------------------------------------------------
        // Variablen
        private Label      txtInfo;
        private Label      txtPolygon;
        private Label      txtIslands;
        private Label      txtSonder;
        private CheckBox   chbPolygon;
        private CheckBox   chbIslands;
        private CheckBox   chbSonder;
        /// <summary>
        /// The group box holds all three checkboxes and their explanatory labels.
        /// </summary>
        private GroupBox   frmSettings;

    #endregion Windows-Controls

        //==================================================================================================
        /// <summary>Konstruktor</summary>
        public StatisticSettings() { InitializeComponent(); }

        //==================================================================================================
        /// <summary>InitializeComponent</summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(StatisticSettings));
            frmSettings = new GroupBox();
            txtInfo = new Label();
            txtPolygon = new Label();
            txtIslands = new Label();
            txtSonder = new Label();
            chbPolygon = new CheckBox();
            chbIslands = new CheckBox();
            chbSonder = new CheckBox();
            frmSettings.SuspendLayout();
            SuspendLayout();
            // 
            // pbHelp
            // 
            pbHelp.Location = new System.Drawing.Point(270, 352);
            pbHelp.TabIndex = 3;
            // 
            // pbCancel
            // 
            pbCancel.Location = new System.Drawing.Point(176, 352);
            pbCancel.TabIndex = 2;
            // 
            // pbAccept
            // 
            pbAccept.Location = new System.Drawing.Point(82, 352);
            pbAccept.Click += new EventHandler(pbAccept_Click);
            // 
            // frmSettings
            // 
            frmSettings.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom)
                        | AnchorStyles.Left)
                        | AnchorStyles.Right)));
            frmSettings.Controls.Add(txtInfo);
            frmSettings.Controls.Add(txtPolygon);
            frmSettings.Controls.Add(txtIslands);
            frmSettings.Controls.Add(txtSonder);
            frmSettings.Controls.Add(chbPolygon);
            frmSettings.Controls.Add(chbIslands);
            frmSettings.Controls.Add(chbSonder);
            frmSettings.FlatStyle = FlatStyle.System;
            frmSettings.Location = new System.Drawing.Point(12, 12);
            frmSettings.Name = "frmSettings";
            frmSettings.Size = new System.Drawing.Size(346, 334);
            frmSettings.TabIndex = 1;
            frmSettings.TabStop = false;
            frmSettings.Text = "Aktivieren Sie die auszuwertenden Daten:";
            // 
            // txtInfo
            // 
            txtInfo.Location = new System.Drawing.Point(6, 24);
            txtInfo.Name = "txtInfo";
            txtInfo.Size = new System.Drawing.Size(333, 85);
            txtInfo.TabIndex = 0;
            txtInfo.Text = resources.GetString("txtInfo.Text");
            // 
            // txtPolygon
            // 
            txtPolygon.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left)
                        | AnchorStyles.Right)));
            txtPolygon.Location = new System.Drawing.Point(24, 278);
            txtPolygon.Margin = new Padding(0);
            txtPolygon.Name = "txtPolygon";
            txtPolygon.Size = new System.Drawing.Size(315, 48);
            txtPolygon.TabIndex = 6;
            txtPolygon.Text = "Die Geometrie von Flächenpolygonen wird auf doppelte Punkte und Schnittpunkte mit anderen Segmenten derselben Polylinie geprüft.";
            // 
            // txtIslands
            // 
            txtIslands.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left)
                        | AnchorStyles.Right)));
            txtIslands.Location = new System.Drawing.Point(24, 207);
            txtIslands.Margin = new Padding(0);
            txtIslands.Name = "txtIslands";
            txtIslands.Size = new System.Drawing.Size(315, 48);
            txtIslands.TabIndex = 4;
            txtIslands.Text = "Der Flächeninhalt von Polygonen mit konkurrierender Nutzung wird von der Fläche subtrahiert, die sie umgibt.";
            // 
            // txtSonder
            // 
            txtSonder.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left)
                        | AnchorStyles.Right)));
            txtSonder.Location = new System.Drawing.Point(24, 134);
            txtSonder.Margin = new Padding(0);
            txtSonder.Name = "txtSonder";
            txtSonder.Size = new System.Drawing.Size(315, 48);
            txtSonder.TabIndex = 2;
            txtSonder.Text = "Abweichende Gebietsbezeichnungen sind zusätzliche Sachinformationen, die die Flächennutzung weiter konkretisieren.";
            // 
            // chbPolygon
            // 
            chbPolygon.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left)
                        | AnchorStyles.Right)));
            chbPolygon.Location = new System.Drawing.Point(6, 256);
            chbPolygon.Name = "chbPolygon";
            chbPolygon.Size = new System.Drawing.Size(333, 20);
            chbPolygon.TabIndex = 5;
            chbPolygon.Text = "&Polygone automatisch prüfen";
            // 
            // chbIslands
            // 
            chbIslands.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left)
                        | AnchorStyles.Right)));
            chbIslands.Location = new System.Drawing.Point(6, 185);
            chbIslands.Name = "chbIslands";
            chbIslands.Size = new System.Drawing.Size(333, 20);
            chbIslands.TabIndex = 3;
            chbIslands.Text = "&Inseln automatisch berechnen";
            // 
            // chbSonder
            // 
            chbSonder.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left)
                        | AnchorStyles.Right)));
            chbSonder.Location = new System.Drawing.Point(6, 112);
            chbSonder.Name = "chbSonder";
            chbSonder.Size = new System.Drawing.Size(333, 20);
            chbSonder.TabIndex = 1;
            chbSonder.Text = "Abweichende &Gebietsbezeichnung ermitteln";
            // 
            // StatisticSettings
            // 
            ClientSize = new System.Drawing.Size(370, 388);
            Controls.Add(frmSettings);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            Help = "d_34_STATISTIC_SETTINGS";
            Name = "StatisticSettings";
            Text = "SelraTix-Statistik";
            Load += new EventHandler(StatisticSettings_Load);
            Controls.SetChildIndex(frmSettings, 0);
            Controls.SetChildIndex(pbHelp, 0);
            Controls.SetChildIndex(pbCancel, 0);
            Controls.SetChildIndex(pbAccept, 0);
            frmSettings.ResumeLayout(false);
            ResumeLayout(false);
        }

        //==================================================================================================
        /// <summary>Liest eine Einstellung der Statistik aus der Windows-Registry.</summary>
        private static bool ReadSetting(string strKey)
        {
            // Only the exact int 1 counts as true; a missing value, another number or another type
            // reads as false.
            bool doRead = false;
            object oValue = ScProduct.ScSubKeyValueGet("\\ScAnalysis", strKey);
            if (oValue != null && oValue.GetType() == typeof(int))
                doRead = Convert.ToInt32(oValue) == 1;
            return doRead;
        }

        //==================================================================================================
        /// <summary>Schreibt eine Einstellung der Statistik in die Windows-Registry.</summary>
        private static void WriteSetting(string strKey, bool doSet)
        {
            // Stores true as 1 and false as 0, the form ReadSetting expects.
            ScProduct.ScSubKeyValueSet("\\ScAnalysis", strKey, doSet ? 1 : 0);
        }

        //==================================================================================================
        /// <summary>Lädt die Einstellungen in den Dialog.</summary>
        private void StatisticSettings_Load(object sender, System.EventArgs e)
        {
            // Gives the group box the label font so its caption matches the texts.
            frmSettings.Font = txtInfo.Font;
            // Each checkbox is filled from its own registry key under "\ScAnalysis".
            chbSonder.Checked = ReadSetting("ScStatisticAnalyseSpecialTypus");
            chbIslands.Checked = ReadSetting("ScStatisticAnalyseIslands");
            chbPolygon.Checked = ReadSetting("ScStatisticAnalysePolygonGeometry");
        }

        //==================================================================================================
        /// <summary>Übernimmt die gewählten Einstellungen.</summary>
        private void pbAccept_Click(object sender, System.EventArgs e)
        {
            // Runs only on accept; the chosen flags go through StatisticPalette.UpdateReadableData
            // rather than being written here.
            StatisticPalette.UpdateReadableData(chbSonder.Checked, chbIslands.Checked, chbPolygon.Checked);
        }

        //==================================================================================================
        /// <summary>Zeigt das Einstellungsdialog an.</summary>
        public static bool Show()
        {
            // Returns true only when the dialog closes with OK, which StatisticPalette.Show uses
            // to decide whether to open the statistic.
            bool doShow = false;
            StatisticSettings frmSettings = new StatisticSettings();
            doShow = frmSettings.ShowDialog() == System.Windows.Forms.DialogResult.OK;
            // The modal form is disposed after its result has been read.
            frmSettings.Dispose();
            return doShow;
        }
    }//End StatisticSettings
}
