using System.ComponentModel;
using System.Windows.Forms;

namespace braraVia.Forms {
    public partial class StatisticDetails : UserControl {
        #region Designer generated code 

        /// <summary>
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            components = new Container();
            statusBar = new StatusStrip();
            txtInfo = new ToolStripStatusLabel();
            pgProgress = new ToolStripProgressBar();
            mnuSBFilter = new ToolStripDropDownButton();
            mnuSBNone = new ToolStripMenuItem();
            toolStripSeparator11 = new ToolStripSeparator();
            mnuSBData = new ToolStripMenuItem();
            mnuSBProfile = new ToolStripMenuItem();
            mnuSBLayout = new ToolStripMenuItem();
            mnuSBTopol = new ToolStripMenuItem();
            mnuSBOpen = new ToolStripMenuItem();
            mnuSBObject = new ToolStripMenuItem();
            mnuSB2Points = new ToolStripMenuItem();
            mnuSBSmallArea = new ToolStripMenuItem();
            mnuSBSmallLength = new ToolStripMenuItem();
            mnuSBDoubled = new ToolStripMenuItem();
            mnuSBInvalidPolygon = new ToolStripMenuItem();
            mnuViewFilterNone = new ToolStripMenuItem();
            toolStripSeparator10 = new ToolStripSeparator();
            mnuViewFilterData = new ToolStripMenuItem();
            mnuViewFilterProfile = new ToolStripMenuItem();
            mnuViewFilterLayout = new ToolStripMenuItem();
            mnuViewFilterOpen = new ToolStripMenuItem();
            mnuViewFilterObject = new ToolStripMenuItem();
            mnuViewFilter2Points = new ToolStripMenuItem();
            mnuViewFilterSmallArea = new ToolStripMenuItem();
            mnuViewFilterSmallLength = new ToolStripMenuItem();
            mnuViewFilterDoubled = new ToolStripMenuItem();
            mnuViewFilterInvalidPolygon = new ToolStripMenuItem();
            mnuBar = new MenuStrip();
            mnuEdit = new ToolStripMenuItem();
            mnuEditRegen = new ToolStripMenuItem();
            mnuEditUpdate = new ToolStripMenuItem();
            mnuEditIslands = new ToolStripMenuItem();
            mnuEditValid = new ToolStripMenuItem();
            linEdit2 = new ToolStripSeparator();
            mnuEditAuto = new ToolStripMenuItem();
            mnuEditSonder = new ToolStripMenuItem();
            mnuEditIsl = new ToolStripMenuItem();
            mnuEditVal = new ToolStripMenuItem();
            linEdit3 = new ToolStripSeparator();
            mnuEditSel = new ToolStripMenuItem();
            mnuEditCopy = new ToolStripMenuItem();
            mnuEditSelect = new ToolStripMenuItem();
            mnuView = new ToolStripMenuItem();
            mnuViewCol = new ToolStripMenuItem();
            mnuViewBack = new ToolStripMenuItem();
            toolStripSeparator8 = new ToolStripSeparator();
            mnuViewError = new ToolStripMenuItem();
            mnuViewNoError = new ToolStripMenuItem();
            toolStripSeparator9 = new ToolStripSeparator();
            mnuViewFilter = new ToolStripMenuItem();
            mnuViewFilterTopol = new ToolStripMenuItem();
            mnuMod = new ToolStripMenuItem();
            mnuModLayer = new ToolStripMenuItem();
            mnuModVisible = new ToolStripMenuItem();
            linMod1 = new ToolStripSeparator();
            mnuModClean = new ToolStripMenuItem();
            mnuModClose = new ToolStripMenuItem();
            linMod2 = new ToolStripSeparator();
            mnuModDel = new ToolStripMenuItem();
            mnuData = new ToolStripMenuItem();
            mnuDataCode = new ToolStripMenuItem();
            mnuDataProf = new ToolStripMenuItem();
            linData1 = new ToolStripSeparator();
            mnuDataText = new ToolStripMenuItem();
            linData2 = new ToolStripSeparator();
            mnuDataUeberl0 = new ToolStripMenuItem();
            mnuDataUeberl1 = new ToolStripMenuItem();
            mnuDataUeberl2 = new ToolStripMenuItem();
            mnuDataUeberl3 = new ToolStripMenuItem();
            linData3 = new ToolStripSeparator();
            mnuDataDel = new ToolStripMenuItem();
            mnuExport = new ToolStripMenuItem();
            mnuText = new ToolStripMenuItem();
            mnuExcel = new ToolStripMenuItem();
            mnuOCalc = new ToolStripMenuItem();
            pbHelp = new ToolStripMenuItem();
            pbRebuild = new ToolStripMenuItem();
            edtSearch = new ToolStripTextBox();
            splitContainer1 = new SplitContainer();
            treeStructure = new TreeView();
            mnuTreeContext = new ContextMenuStrip(components);
            mnuTreeCode = new ToolStripMenuItem();
            mnuTreeProf = new ToolStripMenuItem();
            toolStripSeparator5 = new ToolStripSeparator();
            mnuTreeDel = new ToolStripMenuItem();
            imgList = new ImageList(components);
            lstObjectList = new ListView();
            mnuListContext = new ContextMenuStrip(components);
            mnuListSelAll = new ToolStripMenuItem();
            mnuListCopy = new ToolStripMenuItem();
            mnuListSelObj = new ToolStripMenuItem();
            mnuListError = new ToolStripMenuItem();
            toolStripSeparator1 = new ToolStripSeparator();
            mnuListEdit = new ToolStripMenuItem();
            mnuListLayer = new ToolStripMenuItem();
            mnuListVisible = new ToolStripMenuItem();
            toolStripSeparator2 = new ToolStripSeparator();
            mnuListPlClean = new ToolStripMenuItem();
            mnuListPlClose = new ToolStripMenuItem();
            toolStripSeparator3 = new ToolStripSeparator();
            mnuListDelete = new ToolStripMenuItem();
            mnuListData = new ToolStripMenuItem();
            mnuListCode = new ToolStripMenuItem();
            mnuListProf = new ToolStripMenuItem();
            toolStripSeparator6 = new ToolStripSeparator();
            mnuListTypus = new ToolStripMenuItem();
            toolStripSeparator4 = new ToolStripSeparator();
            mnuListOvl0 = new ToolStripMenuItem();
            mnuListOvl1 = new ToolStripMenuItem();
            mnuListOvl2 = new ToolStripMenuItem();
            mnuListOvl3 = new ToolStripMenuItem();
            toolStripSeparator7 = new ToolStripSeparator();
            mnuListDataDel = new ToolStripMenuItem();
            statusBar.SuspendLayout();
            mnuBar.SuspendLayout();
            splitContainer1.Panel1.SuspendLayout();
            splitContainer1.Panel2.SuspendLayout();
            splitContainer1.SuspendLayout();
            mnuTreeContext.SuspendLayout();
            mnuListContext.SuspendLayout();
            SuspendLayout();
            // 
            // statusBar
            // 
            statusBar.Items.AddRange(new ToolStripItem[] { txtInfo, pgProgress, mnuSBFilter });
            statusBar.Location = new System.Drawing.Point(0, 268);
            statusBar.Name = "statusBar";
            statusBar.RenderMode = ToolStripRenderMode.ManagerRenderMode;
            statusBar.Size = new System.Drawing.Size(461, 22);
            statusBar.TabIndex = 0;
            // 
            // txtInfo
            // 
            txtInfo.Name = "txtInfo";
            txtInfo.Size = new System.Drawing.Size(0, 17);
            // 
            // pgProgress
            // 
            pgProgress.Name = "pgProgress";
            pgProgress.Size = new System.Drawing.Size(100, 16);
            pgProgress.Style = ProgressBarStyle.Continuous;
            // 
            // mnuSBFilter
            // 
            mnuSBFilter.Alignment = ToolStripItemAlignment.Right;
            mnuSBFilter.DropDownItems.AddRange(new ToolStripItem[] {
            mnuSBNone,
            toolStripSeparator11,
            mnuSBData,
            mnuSBProfile,
            mnuSBLayout,
            mnuSBTopol,
            mnuSBOpen,
            mnuSBObject,
            mnuSB2Points,
            mnuSBSmallArea,
            mnuSBSmallLength,
            mnuSBDoubled,
            mnuSBInvalidPolygon});
            mnuSBFilter.ImageTransparentColor = System.Drawing.Color.Magenta;
            mnuSBFilter.Name = "mnuSBFilter";
            mnuSBFilter.Size = new System.Drawing.Size(46, 20);
            mnuSBFilter.Text = "Filter";
            mnuSBFilter.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            mnuSBFilter.DropDownOpening += new System.EventHandler(this.mnuSBFilter_DropDownOpening);
            // 
            // mnuSBNone
            // 
            mnuSBNone.Name = "mnuSBNone";
            mnuSBNone.Size = new System.Drawing.Size(368, 22);
            mnuSBNone.Text = "&Alle anzeigen";
            mnuSBNone.Click += new System.EventHandler(this.mnuViewFilterNone_Click);
            // 
            // toolStripSeparator11
            // 
            toolStripSeparator11.Name = "toolStripSeparator11";
            toolStripSeparator11.Size = new System.Drawing.Size(365, 6);
            // 
            // mnuSBData
            // 
            mnuSBData.Name = "mnuSBData";
            mnuSBData.Size = new System.Drawing.Size(368, 22);
            mnuSBData.Text = "Objekte mit ungültigen Sachdatenzuweisungen";
            mnuSBData.Click += new System.EventHandler(this.mnuViewFilterData_Click);
            // 
            // mnuSBProfile
            // 
            mnuSBProfile.Name = "mnuSBProfile";
            mnuSBProfile.Size = new System.Drawing.Size(368, 22);
            mnuSBProfile.Text = "Objekte ohne Profilinformationen";
            mnuSBProfile.Click += new System.EventHandler(this.mnuViewFilterProfile_Click);
            // 
            // mnuSBLayout
            // 
            mnuSBLayout.Name = "mnuSBLayout";
            mnuSBLayout.Size = new System.Drawing.Size(368, 22);
            mnuSBLayout.Text = "Objekte mit SelraTix-Informationen in Layouts";
            mnuSBLayout.Click += new System.EventHandler(this.mnuViewFilterLayout_Click);
            // 
            // mnuSBTopol
            // 
            mnuSBTopol.Name = "mnuSBTopol";
            mnuSBTopol.Size = new System.Drawing.Size(368, 22);
            mnuSBTopol.Text = "Objekte mit nicht zulässiger Topologie";
            mnuSBTopol.Click += new System.EventHandler(this.mnuViewFilterTopol_Click);
            // 
            // mnuSBOpen
            // 
            mnuSBOpen.Name = "mnuSBOpen";
            mnuSBOpen.Size = new System.Drawing.Size(368, 22);
            mnuSBOpen.Text = "Flächenobjekte mit nicht geschlossener Umgrenzung";
            mnuSBOpen.Click += new System.EventHandler(this.mnuViewFilterOpen_Click);
            // 
            // mnuSBObject
            // 
            mnuSBObject.Name = "mnuSBObject";
            mnuSBObject.Size = new System.Drawing.Size(368, 22);
            mnuSBObject.Text = "Objekte mit nicht zulässigen Objektarten";
            mnuSBObject.Click += new System.EventHandler(this.mnuViewFilterObject_Click);
            // 
            // mnuSB2Points
            // 
            mnuSB2Points.Name = "mnuSB2Points";
            mnuSB2Points.Size = new System.Drawing.Size(368, 22);
            mnuSB2Points.Text = "Flächenobjekte mit 2 Stützpunkten";
            mnuSB2Points.Click += new System.EventHandler(this.mnuViewFilter2Points_Click);
            // 
            // mnuSBSmallArea
            // 
            mnuSBSmallArea.Name = "mnuSBSmallArea";
            mnuSBSmallArea.Size = new System.Drawing.Size(368, 22);
            mnuSBSmallArea.Text = "Flächenobjekte mit einem Flächeninhalt kleiner als 1 m²";
            mnuSBSmallArea.Click += new System.EventHandler(this.mnuViewFilterSmallArea_Click);
            // 
            // mnuSBSmallLength
            // 
            mnuSBSmallLength.Name = "mnuSBSmallLength";
            mnuSBSmallLength.Size = new System.Drawing.Size(368, 22);
            mnuSBSmallLength.Text = "Polylinien mit einer Gesamtlänge weniger als 1 Meter";
            mnuSBSmallLength.Click += new System.EventHandler(this.mnuViewFilterSmallLength_Click);
            // 
            // mnuSBDoubled
            // 
            mnuSBDoubled.Name = "mnuSBDoubled";
            mnuSBDoubled.Size = new System.Drawing.Size(368, 22);
            mnuSBDoubled.Text = "Identische Flächenobjekte ohne Überlagerungskennung";
            mnuSBDoubled.Click += new System.EventHandler(this.mnuViewFilterDoubled_Click);
            // 
            // mnuSBInvalidPolygon
            // 
            mnuSBInvalidPolygon.Name = "mnuSBInvalidPolygon";
            mnuSBInvalidPolygon.Size = new System.Drawing.Size(368, 22);
            mnuSBInvalidPolygon.Text = "Flächenobjekte mit fehlerhafter Geometrie";
            mnuSBInvalidPolygon.Click += new System.EventHandler(this.mnuViewFilterInvalidPolygon_Click);
            // 
            // mnuViewFilterNone
            // 
            mnuViewFilterNone.Name = "mnuViewFilterNone";
            mnuViewFilterNone.Size = new System.Drawing.Size(368, 22);
            mnuViewFilterNone.Text = "&Alle anzeigen";
            mnuViewFilterNone.Click += new System.EventHandler(this.mnuViewFilterNone_Click);
            // 
            // toolStripSeparator10
            // 
            toolStripSeparator10.Name = "toolStripSeparator10";
            toolStripSeparator10.Size = new System.Drawing.Size(365, 6);
            // 
            // mnuViewFilterData
            // 
            mnuViewFilterData.Name = "mnuViewFilterData";
            mnuViewFilterData.Size = new System.Drawing.Size(368, 22);
            mnuViewFilterData.Text = "Objekte mit ungültigen Sachdatenzuweisungen";
            mnuViewFilterData.Click += new System.EventHandler(this.mnuViewFilterData_Click);
            // 
            // mnuViewFilterProfile
            // 
            mnuViewFilterProfile.Name = "mnuViewFilterProfile";
            mnuViewFilterProfile.Size = new System.Drawing.Size(368, 22);
            mnuViewFilterProfile.Text = "Objekte ohne Profilinformationen";
            mnuViewFilterProfile.Click += new System.EventHandler(this.mnuViewFilterProfile_Click);
            // 
            // mnuViewFilterLayout
            // 
            mnuViewFilterLayout.Name = "mnuViewFilterLayout";
            mnuViewFilterLayout.Size = new System.Drawing.Size(368, 22);
            mnuViewFilterLayout.Text = "Objekte mit SelraTix-Informationen in Layouts";
            mnuViewFilterLayout.Click += new System.EventHandler(this.mnuViewFilterLayout_Click);
            // 
            // mnuViewFilterOpen
            // 
            mnuViewFilterOpen.Name = "mnuViewFilterOpen";
            mnuViewFilterOpen.Size = new System.Drawing.Size(368, 22);
            mnuViewFilterOpen.Text = "Flächenobjekte mit nicht geschlossener Umgrenzung";
            mnuViewFilterOpen.Click += new System.EventHandler(this.mnuViewFilterOpen_Click);
            // 
            // mnuViewFilterObject
            // 
            mnuViewFilterObject.Name = "mnuViewFilterObject";
            mnuViewFilterObject.Size = new System.Drawing.Size(368, 22);
            mnuViewFilterObject.Text = "Objekte mit nicht zulässigen Objektarten";
            mnuViewFilterObject.Click += new System.EventHandler(this.mnuViewFilterObject_Click);
            // 
            // mnuViewFilter2Points
            // 
            mnuViewFilter2Points.Name = "mnuViewFilter2Points";
            mnuViewFilter2Points.Size = new System.Drawing.Size(368, 22);
            mnuViewFilter2Points.Text = "Flächenobjekte mit 2 Stützpunkten";
            mnuViewFilter2Points.Click += new System.EventHandler(this.mnuViewFilter2Points_Click);
            // 
            // mnuViewFilterSmallArea
            // 
            mnuViewFilterSmallArea.Name = "mnuViewFilterSmallArea";
            mnuViewFilterSmallArea.Size = new System.Drawing.Size(368, 22);
            mnuViewFilterSmallArea.Text = "Flächenobjekte mit einem Flächeninhalt kleiner als 1 m²";
            mnuViewFilterSmallArea.Click += new System.EventHandler(this.mnuViewFilterSmallArea_Click);
            // 
            // mnuViewFilterSmallLength
            // 
            mnuViewFilterSmallLength.Name = "mnuViewFilterSmallLength";
            mnuViewFilterSmallLength.Size = new System.Drawing.Size(368, 22);
            mnuViewFilterSmallLength.Text = "Polylinien mit einer Gesamtlänge weniger als 1 Meter";
            mnuViewFilterSmallLength.Click += new System.EventHandler(this.mnuViewFilterSmallLength_Click);
            // 
            // mnuViewFilterDoubled
            // 
            mnuViewFilterDoubled.Name = "mnuViewFilterDoubled";
            mnuViewFilterDoubled.Size = new System.Drawing.Size(368, 22);
            mnuViewFilterDoubled.Text = "Identische Flächenobjekte ohne Überlagerungskennung";
            mnuViewFilterDoubled.Click += new System.EventHandler(this.mnuViewFilterDoubled_Click);
            // 
            // mnuViewFilterInvalidPolygon
            // 
            mnuViewFilterInvalidPolygon.Name = "mnuViewFilterInvalidPolygon";
            mnuViewFilterInvalidPolygon.Size = new System.Drawing.Size(368, 22);
            mnuViewFilterInvalidPolygon.Text = "Flächenobjekte mit fehlerhafter Geometrie";
            mnuViewFilterInvalidPolygon.Click += new System.EventHandler(this.mnuViewFilterInvalidPolygon_Click);
            // 
            // mnuBar
            // 
            mnuBar.Items.AddRange(new ToolStripItem[] { mnuEdit, mnuView, mnuMod, mnuData, mnuExport, pbHelp, pbRebuild, edtSearch });
            mnuBar.Location = new System.Drawing.Point(0, 0);
            mnuBar.Name = "mnuBar";
            mnuBar.Size = new System.Drawing.Size(461, 27);
            mnuBar.TabIndex = 2;
            // 
            // mnuEdit
            // 
            mnuEdit.DropDownItems.AddRange(new ToolStripItem[] { mnuEditRegen, mnuEditUpdate, mnuEditIslands, mnuEditValid, linEdit2, mnuEditAuto, mnuEditSonder, mnuEditIsl, mnuEditVal, linEdit3, mnuEditSel, mnuEditCopy, mnuEditSelect });
            mnuEdit.Name = "mnuEdit";
            mnuEdit.Size = new System.Drawing.Size(75, 23);
            mnuEdit.Text = "&Bearbeiten";
            // 
            // mnuEditRegen
            // 
            mnuEditRegen.Name = "mnuEditRegen";
            mnuEditRegen.ShortcutKeyDisplayString = "Strg-R";
            mnuEditRegen.Size = new System.Drawing.Size(307, 22);
            mnuEditRegen.Text = "An&sicht aktualisieren";
            mnuEditRegen.Click += new System.EventHandler(this.mnuEditRegen_Click);
            // 
            // mnuEditUpdate
            // 
            mnuEditUpdate.Name = "mnuEditUpdate";
            mnuEditUpdate.ShortcutKeyDisplayString = "Strg-U";
            mnuEditUpdate.Size = new System.Drawing.Size(307, 22);
            mnuEditUpdate.Text = "Statistik &neu berechnen";
            mnuEditUpdate.Click += new System.EventHandler(this.pbRebuild_Click);
            // 
            // mnuEditIslands
            // 
            mnuEditIslands.Name = "mnuEditIslands";
            mnuEditIslands.ShortcutKeyDisplayString = "Strg-I";
            mnuEditIslands.Size = new System.Drawing.Size(307, 22);
            mnuEditIslands.Text = "&Inseln neu berechnen";
            mnuEditIslands.Click += new System.EventHandler(this.mnuEditIslands_Click);
            // 
            // mnuEditValid
            // 
            mnuEditValid.Name = "mnuEditValid";
            mnuEditValid.ShortcutKeyDisplayString = "Strg-Y";
            mnuEditValid.Size = new System.Drawing.Size(307, 22);
            mnuEditValid.Text = "Polygone neu pr&üfen";
            mnuEditValid.Click += new System.EventHandler(this.mnuEditValid_Click);
            // 
            // linEdit2
            // 
            linEdit2.Name = "linEdit2";
            linEdit2.Size = new System.Drawing.Size(304, 6);
            // 
            // mnuEditAuto
            // 
            mnuEditAuto.Name = "mnuEditAuto";
            mnuEditAuto.Size = new System.Drawing.Size(307, 22);
            mnuEditAuto.Text = "Statistik automatisch &berechnen";
            mnuEditAuto.Click += new System.EventHandler(this.mnuEditAuto_Click);
            // 
            // mnuEditSonder
            // 
            mnuEditSonder.Name = "mnuEditSonder";
            mnuEditSonder.Size = new System.Drawing.Size(307, 22);
            mnuEditSonder.Text = "Abweichende &Gebietsbezeichnung ermitteln";
            mnuEditSonder.Click += new System.EventHandler(this.mnuEditSonder_Click);
            // 
            // mnuEditIsl
            // 
            mnuEditIsl.DisplayStyle = ToolStripItemDisplayStyle.Text;
            mnuEditIsl.Name = "mnuEditIsl";
            mnuEditIsl.Size = new System.Drawing.Size(307, 22);
            mnuEditIsl.Text = "&Inseln automatisch berechnen";
            mnuEditIsl.Click += new System.EventHandler(this.mnuEditIsl_Click);
            // 
            // mnuEditVal
            // 
            mnuEditVal.Name = "mnuEditVal";
            mnuEditVal.Size = new System.Drawing.Size(307, 22);
            mnuEditVal.Text = "&Polygone automatisch prüfen";
            mnuEditVal.Click += new System.EventHandler(this.mnuEditVal_Click);
            // 
            // linEdit3
            // 
            linEdit3.Name = "linEdit3";
            linEdit3.Size = new System.Drawing.Size(304, 6);
            // 
            // mnuEditSel
            // 
            mnuEditSel.Name = "mnuEditSel";
            mnuEditSel.ShortcutKeyDisplayString = "Strg-A";
            mnuEditSel.Size = new System.Drawing.Size(307, 22);
            mnuEditSel.Text = "&Alles auswählen";
            mnuEditSel.Click += new System.EventHandler(this.mnuEditSelAll_Click);
            // 
            // mnuEditCopy
            // 
            mnuEditCopy.Name = "mnuEditCopy";
            mnuEditCopy.ShortcutKeyDisplayString = "Strg-C";
            mnuEditCopy.Size = new System.Drawing.Size(307, 22);
            mnuEditCopy.Text = "In die &Zwischenablage kopieren";
            mnuEditCopy.Click += new System.EventHandler(this.mnuEditCopy_Click);
            // 
            // mnuEditSelect
            // 
            mnuEditSelect.Name = "mnuEditSelect";
            mnuEditSelect.ShortcutKeyDisplayString = "Strg-W";
            mnuEditSelect.Size = new System.Drawing.Size(307, 22);
            mnuEditSelect.Text = "&Gewählte Objekte hervorheben";
            mnuEditSelect.Click += new System.EventHandler(this.mnuEditSelObj_Click);
            // 
            // mnuView
            // 
            mnuView.DropDownItems.AddRange(new ToolStripItem[] { mnuViewCol, mnuViewBack, toolStripSeparator8, mnuViewError, mnuViewNoError, toolStripSeparator9, mnuViewFilter });
            mnuView.Name = "mnuView";
            mnuView.Size = new System.Drawing.Size(59, 23);
            mnuView.Text = "An&sicht";
            // 
            // mnuViewCol
            // 
            mnuViewCol.Name = "mnuViewCol";
            mnuViewCol.Size = new System.Drawing.Size(285, 22);
            mnuViewCol.Text = "&Spalten auswählen";
            // 
            // mnuViewBack
            // 
            mnuViewBack.Name = "mnuViewBack";
            mnuViewBack.Size = new System.Drawing.Size(285, 22);
            mnuViewBack.Text = "Fehler in der Liste &hervorheben";
            mnuViewBack.Click += new System.EventHandler(this.mnuViewBack_Click);
            // 
            // toolStripSeparator8
            // 
            toolStripSeparator8.Name = "toolStripSeparator8";
            toolStripSeparator8.Size = new System.Drawing.Size(282, 6);
            // 
            // mnuViewError
            // 
            mnuViewError.Name = "mnuViewError";
            mnuViewError.ShortcutKeyDisplayString = "Strg-M";
            mnuViewError.Size = new System.Drawing.Size(285, 22);
            mnuViewError.Text = "Geometrische Fehler &markieren";
            mnuViewError.Click += new System.EventHandler(this.mnuViewError_Click);
            // 
            // mnuViewNoError
            // 
            mnuViewNoError.Name = "mnuViewNoError";
            mnuViewNoError.ShortcutKeyDisplayString = "Strg-U";
            mnuViewNoError.Size = new System.Drawing.Size(285, 22);
            mnuViewNoError.Text = "Fehlermarkierungen a&usblenden";
            mnuViewNoError.Click += new System.EventHandler(this.mnuViewNoError_Click);
            // 
            // toolStripSeparator9
            // 
            toolStripSeparator9.Name = "toolStripSeparator9";
            toolStripSeparator9.Size = new System.Drawing.Size(282, 6);
            // 
            // mnuViewFilter
            // 
            mnuViewFilter.DropDownItems.AddRange(new ToolStripItem[] {
            mnuViewFilterNone,
            toolStripSeparator10,
            mnuViewFilterData,
            mnuViewFilterProfile,
            mnuViewFilterLayout,
            mnuViewFilterTopol,
            mnuViewFilterOpen,
            mnuViewFilterObject,
            mnuViewFilter2Points,
            mnuViewFilterSmallArea,
            mnuViewFilterSmallLength,
            mnuViewFilterDoubled,
            mnuViewFilterInvalidPolygon});
            mnuViewFilter.Name = "mnuViewFilter";
            mnuViewFilter.Size = new System.Drawing.Size(285, 22);
            mnuViewFilter.Text = "&Filter";
            mnuViewFilter.DropDownOpening += new System.EventHandler(this.mnuViewFilter_DropDownOpening);
            // 
            // mnuViewFilterTopol
            // 
            mnuViewFilterTopol.Name = "mnuViewFilterTopol";
            mnuViewFilterTopol.Size = new System.Drawing.Size(368, 22);
            mnuViewFilterTopol.Text = "Objekte mit nicht zulässiger Topologie";
            mnuViewFilterTopol.Click += new System.EventHandler(this.mnuViewFilterTopol_Click);
            // 
            // mnuMod
            // 
            mnuMod.DropDownItems.AddRange(new ToolStripItem[] { mnuModLayer, mnuModVisible, linMod1, mnuModClean, mnuModClose, linMod2, mnuModDel });
            mnuMod.Name = "mnuMod";
            mnuMod.Size = new System.Drawing.Size(58, 23);
            mnuMod.Text = "&Ändern";
            // 
            // mnuModLayer
            // 
            mnuModLayer.Name = "mnuModLayer";
            mnuModLayer.ShortcutKeyDisplayString = "Strg-L";
            mnuModLayer.Size = new System.Drawing.Size(217, 22);
            mnuModLayer.Text = "&Layer ändern";
            mnuModLayer.Click += new System.EventHandler(this.mnuModLayer_Click);
            // 
            // mnuModVisible
            // 
            mnuModVisible.Name = "mnuModVisible";
            mnuModVisible.ShortcutKeyDisplayString = "Strg-V";
            mnuModVisible.Size = new System.Drawing.Size(217, 22);
            mnuModVisible.Text = "&Sichtbar schalten";
            mnuModVisible.Click += new System.EventHandler(this.mnuModVisible_Click);
            // 
            // linMod1
            // 
            linMod1.Name = "linMod1";
            linMod1.Size = new System.Drawing.Size(214, 6);
            // 
            // mnuModClean
            // 
            mnuModClean.Name = "mnuModClean";
            mnuModClean.ShortcutKeyDisplayString = "Strg-B";
            mnuModClean.Size = new System.Drawing.Size(217, 22);
            mnuModClean.Text = "Polygon &bereinigen";
            mnuModClean.Click += new System.EventHandler(this.mnuModClean_Click);
            // 
            // mnuModClose
            // 
            mnuModClose.Name = "mnuModClose";
            mnuModClose.ShortcutKeyDisplayString = "Strg-S";
            mnuModClose.Size = new System.Drawing.Size(217, 22);
            mnuModClose.Text = "Polylinie s&chließen";
            mnuModClose.Click += new System.EventHandler(this.mnuModClose_Click);
            // 
            // linMod2
            // 
            linMod2.Name = "linMod2";
            linMod2.Size = new System.Drawing.Size(214, 6);
            // 
            // mnuModDel
            // 
            mnuModDel.Name = "mnuModDel";
            mnuModDel.ShortcutKeyDisplayString = "Entf";
            mnuModDel.Size = new System.Drawing.Size(217, 22);
            mnuModDel.Text = "L&öschen";
            mnuModDel.ToolTipText = "Die gewählten Zeichnungselemente werden aus der Zeichnung entfernt.";
            mnuModDel.Click += new System.EventHandler(this.mnuModDel_Click);
            // 
            // mnuData
            // 
            mnuData.DropDownItems.AddRange(new ToolStripItem[] { mnuDataCode, mnuDataProf, linData1, mnuDataText, linData2, mnuDataUeberl0, mnuDataUeberl1, mnuDataUeberl2, mnuDataUeberl3, linData3, mnuDataDel });
            mnuData.Name = "mnuData";
            mnuData.Size = new System.Drawing.Size(50, 23);
            mnuData.Text = "&Daten";
            // 
            // mnuDataCode
            // 
            mnuDataCode.Name = "mnuDataCode";
            mnuDataCode.ShortcutKeyDisplayString = "Strg-O";
            mnuDataCode.Size = new System.Drawing.Size(297, 22);
            mnuDataCode.Text = "Neues SelraTix-&Objekt zuweisen";
            mnuDataCode.ToolTipText = "Weist den gewählten Objekten eine neue Schlüsselnummer zu.\r\nDiese Funktion wird angewandt, wenn die bestehende Schlüsselnummer\r\nnicht mehr gefunden werden kann. Die Plangrafik bleibt unberührt.";
            mnuDataCode.Click += new System.EventHandler(this.mnuDataCode_Click);
            // 
            // mnuDataProf
            // 
            mnuDataProf.Name = "mnuDataProf";
            mnuDataProf.ShortcutKeyDisplayString = "Strg-P";
            mnuDataProf.Size = new System.Drawing.Size(297, 22);
            mnuDataProf.Text = "Neues Objekt&profil zuweisen";
            mnuDataProf.ToolTipText = "Weist den gewählten Objekten ein neues Quellprofil zu.\r\nDiese Funktion wird angewandt, wenn das bestehende Objektprofil\r\nnicht mehr gefunden werden kann. Die Plangrafik bleibt unberührt.";
            mnuDataProf.Click += new System.EventHandler(this.mnuDataProf_Click);
            // 
            // linData1
            // 
            linData1.Name = "linData1";
            linData1.Size = new System.Drawing.Size(294, 6);
            // 
            // mnuDataText
            // 
            mnuDataText.Name = "mnuDataText";
            mnuDataText.ShortcutKeyDisplayString = "Strg-G";
            mnuDataText.Size = new System.Drawing.Size(297, 22);
            mnuDataText.Text = "Abweichende &Gebietsbezeichnung";
            mnuDataText.ToolTipText = "Weist den Objekten eine andere abweichende Gebietsbezeichnung zu.\r\nDamit können spezielle Nutzungen von beispielsweise Sondergebieten\r\nund Maßnahmenflächen angepasst werden.";
            mnuDataText.Click += new System.EventHandler(this.mnuDataText_Click);
            // 
            // linData2
            // 
            linData2.Name = "linData2";
            linData2.Size = new System.Drawing.Size(294, 6);
            // 
            // mnuDataUeberl0
            // 
            mnuDataUeberl0.Name = "mnuDataUeberl0";
            mnuDataUeberl0.ShortcutKeyDisplayString = "Strg-0";
            mnuDataUeberl0.Size = new System.Drawing.Size(297, 22);
            mnuDataUeberl0.Text = "&Inselkennung zuweisen";
            mnuDataUeberl0.Click += new System.EventHandler(this.mnuDataUeberl0_Click);
            // 
            // mnuDataUeberl1
            // 
            mnuDataUeberl1.Name = "mnuDataUeberl1";
            mnuDataUeberl1.ShortcutKeyDisplayString = "Strg-1";
            mnuDataUeberl1.Size = new System.Drawing.Size(297, 22);
            mnuDataUeberl1.Text = "&Überlagerungskennung zuweisen";
            mnuDataUeberl1.Click += new System.EventHandler(this.mnuDataUeberl1_Click);
            // 
            // mnuDataUeberl2
            // 
            mnuDataUeberl2.Name = "mnuDataUeberl2";
            mnuDataUeberl2.ShortcutKeyDisplayString = "Strg-2";
            mnuDataUeberl2.Size = new System.Drawing.Size(297, 22);
            mnuDataUeberl2.Text = "&Absolute Inselkennung zuweisen";
            mnuDataUeberl2.Click += new System.EventHandler(this.mnuDataUeberl2_Click);
            // 
            // mnuDataUeberl3
            // 
            mnuDataUeberl3.Name = "mnuDataUeberl3";
            mnuDataUeberl3.ShortcutKeyDisplayString = "Strg-3";
            mnuDataUeberl3.Size = new System.Drawing.Size(297, 22);
            mnuDataUeberl3.Text = "A&usschlusskennung zuweisen";
            mnuDataUeberl3.Click += new System.EventHandler(this.mnuDataUeberl3_Click);
            // 
            // linData3
            // 
            linData3.Name = "linData3";
            linData3.Size = new System.Drawing.Size(294, 6);
            // 
            // mnuDataDel
            // 
            mnuDataDel.Name = "mnuDataDel";
            mnuDataDel.ShortcutKeyDisplayString = "Strg-D";
            mnuDataDel.Size = new System.Drawing.Size(297, 22);
            mnuDataDel.Text = "SelraTix-Sachdaten &entfernen";
            mnuDataDel.ToolTipText = "Löscht die Sachinformationen von den gewählten Objekten.\r\nDie Zeichnungselemente bleiben in der Zeichnung erhalten,\r\nwerden allerdings nicht mehr als Planzeichen identifiziert.";
            mnuDataDel.Click += new System.EventHandler(this.mnuDataDel_Click);
            // 
            // mnuExport
            // 
            mnuExport.DropDownItems.AddRange(new ToolStripItem[] { mnuText, mnuExcel, mnuOCalc });
            mnuExport.Name = "mnuExport";
            mnuExport.Size = new System.Drawing.Size(65, 23);
            mnuExport.Text = "&Ausgabe";
            // 
            // mnuText
            // 
            mnuText.Name = "mnuText";
            mnuText.Size = new System.Drawing.Size(219, 22);
            mnuText.Text = "Export in eine &Textdatei";
            mnuText.Click += new System.EventHandler(this.mnuText_Click);
            // 
            // mnuExcel
            // 
            mnuExcel.Name = "mnuExcel";
            mnuExcel.Size = new System.Drawing.Size(219, 22);
            mnuExcel.Text = "Export nach Microsoft &Excel";
            mnuExcel.Click += new System.EventHandler(this.mnuExcel_Click);
            // 
            // mnuOCalc
            // 
            mnuOCalc.Name = "mnuOCalc";
            mnuOCalc.Size = new System.Drawing.Size(219, 22);
            mnuOCalc.Text = "Export nach &OpenOffice";
            mnuOCalc.Click += new System.EventHandler(this.mnuOCalc_Click);
            // 
            // pbHelp
            // 
            pbHelp.Alignment = ToolStripItemAlignment.Right;
            pbHelp.Name = "pbHelp";
            pbHelp.Size = new System.Drawing.Size(12, 23);
            pbHelp.Click += new System.EventHandler(this.pbHelp_Click);
            // 
            // pbRebuild
            // 
            pbRebuild.Alignment = ToolStripItemAlignment.Right;
            pbRebuild.Name = "pbRebuild";
            pbRebuild.Size = new System.Drawing.Size(12, 23);
            pbRebuild.Click += new System.EventHandler(this.pbRebuild_Click);
            // 
            // edtSearch
            // 
            edtSearch.AcceptsReturn = true;
            edtSearch.Alignment = ToolStripItemAlignment.Right;
            edtSearch.AutoToolTip = true;
            edtSearch.ForeColor = System.Drawing.SystemColors.ScrollBar;
            edtSearch.Name = "edtSearch";
            edtSearch.Size = new System.Drawing.Size(100, 23);
            edtSearch.Text = "Objekt suchen";
            edtSearch.TextBoxTextAlign = HorizontalAlignment.Center;
            edtSearch.ToolTipText = "Geben Sie das Handle des gewünschten Objekts ein";
            edtSearch.Enter += new System.EventHandler(this.OnSetFocus);
            edtSearch.Leave += new System.EventHandler(this.OnKillFocus);
            edtSearch.KeyPress += new KeyPressEventHandler(edtSearch_KeyPress);
            // 
            // splitContainer1
            // 
            splitContainer1.Dock = DockStyle.Fill;
            splitContainer1.Location = new System.Drawing.Point(0, 27);
            splitContainer1.Name = "splitContainer1";
            // 
            // splitContainer1.Panel1
            // 
            splitContainer1.Panel1.Controls.Add(treeStructure);
            // 
            // splitContainer1.Panel2
            // 
            splitContainer1.Panel2.Controls.Add(lstObjectList);
            splitContainer1.Size = new System.Drawing.Size(461, 241);
            splitContainer1.SplitterDistance = 153;
            splitContainer1.TabIndex = 3;
            // 
            // treeStructure
            // 
            treeStructure.ContextMenuStrip = mnuTreeContext;
            treeStructure.Dock = DockStyle.Fill;
            treeStructure.FullRowSelect = true;
            treeStructure.HideSelection = false;
            treeStructure.ImageIndex = 0;
            treeStructure.ImageList = imgList;
            treeStructure.Location = new System.Drawing.Point(0, 0);
            treeStructure.Name = "treeStructure";
            treeStructure.SelectedImageIndex = 0;
            treeStructure.ShowNodeToolTips = true;
            treeStructure.Size = new System.Drawing.Size(153, 241);
            treeStructure.TabIndex = 0;
            treeStructure.AfterSelect += new TreeViewEventHandler(this.OnTreeSelect);
            treeStructure.MouseDown += new MouseEventHandler(this.OnMouseDown);
            treeStructure.MouseEnter += new System.EventHandler(this.OnMouseEnter);
            // 
            // mnuTreeContext
            // 
            mnuTreeContext.Items.AddRange(new ToolStripItem[] { mnuTreeCode, mnuTreeProf, toolStripSeparator5, mnuTreeDel });
            mnuTreeContext.Name = "mnuTreeContext";
            mnuTreeContext.Size = new System.Drawing.Size(253, 76);
            mnuTreeContext.Opening += new CancelEventHandler(this.OnTreeContextOpening);
            // 
            // mnuTreeCode
            // 
            mnuTreeCode.Name = "mnuTreeCode";
            mnuTreeCode.Size = new System.Drawing.Size(252, 22);
            mnuTreeCode.Text = "Neues SelraTix-&Objekt zuweisen";
            mnuTreeCode.ToolTipText = "Weist den gewählten Objekten eine neue Schlüsselnummer zu.\r\nDiese Funktion wird angewandt, wenn die bestehende Schlüsselnummer\r\nnicht mehr gefunden werden kann. Die Plangrafik bleibt unberührt.";
            mnuTreeCode.Click += new System.EventHandler(this.mnuTreeCode_Click);
            // 
            // mnuTreeProf
            // 
            mnuTreeProf.Name = "mnuTreeProf";
            mnuTreeProf.Size = new System.Drawing.Size(252, 22);
            mnuTreeProf.Text = "Neues Objekt&profil zuweisen";
            mnuTreeProf.ToolTipText = "Weist den gewählten Objekten ein neues Quellprofil zu.\r\nDiese Funktion wird angewandt, wenn das bestehende Objektprofil\r\nnicht mehr gefunden werden kann. Die Plangrafik bleibt unberührt.";
            mnuTreeProf.Click += new System.EventHandler(this.mnuTreeProf_Click);
            // 
            // toolStripSeparator5
            // 
            toolStripSeparator5.Name = "toolStripSeparator5";
            toolStripSeparator5.Size = new System.Drawing.Size(249, 6);
            // 
            // mnuTreeDel
            // 
            mnuTreeDel.Name = "mnuTreeDel";
            mnuTreeDel.ShortcutKeyDisplayString = "";
            mnuTreeDel.Size = new System.Drawing.Size(252, 22);
            mnuTreeDel.Text = "SelraTix-Sachdaten &entfernen";
            mnuTreeDel.ToolTipText = "Löscht die Sachinformationen von den gewählten Objekten.\r\nDie Zeichnungselemente bleiben in der Zeichnung erhalten,\r\nwerden allerdings nicht mehr als Planzeichen identifiziert.";
            mnuTreeDel.Click += new System.EventHandler(this.mnuTreeDel_Click);
            // 
            // imgList
            // 
            imgList.ColorDepth = ColorDepth.Depth8Bit;
            imgList.ImageSize = new System.Drawing.Size(16, 16);
            imgList.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // lstObjectList
            // 
            lstObjectList.AllowColumnReorder = true;
            lstObjectList.ContextMenuStrip = mnuListContext;
            lstObjectList.Dock = DockStyle.Fill;
            lstObjectList.FullRowSelect = true;
            lstObjectList.HideSelection = false;
            lstObjectList.LabelWrap = false;
            lstObjectList.Location = new System.Drawing.Point(0, 0);
            lstObjectList.Name = "lstObjectList";
            lstObjectList.ShowItemToolTips = true;
            lstObjectList.Size = new System.Drawing.Size(304, 241);
            lstObjectList.SmallImageList = imgList;
            lstObjectList.TabIndex = 0;
            lstObjectList.UseCompatibleStateImageBehavior = false;
            lstObjectList.View = View.Details;
            lstObjectList.ColumnClick += new ColumnClickEventHandler(this.OnColumnClick);
            lstObjectList.KeyDown += new KeyEventHandler(this.OnKeyDown);
            lstObjectList.MouseDoubleClick += new MouseEventHandler(this.OnDblClicked);
            lstObjectList.MouseEnter += new System.EventHandler(this.OnMouseEnter);
            lstObjectList.MouseUp += new MouseEventHandler(this.OnMouseUp);
            // 
            // mnuListContext
            // 
            mnuListContext.Items.AddRange(new ToolStripItem[] { mnuListSelAll, mnuListCopy, mnuListSelObj, mnuListError, toolStripSeparator1, mnuListEdit, mnuListData });
            mnuListContext.Name = "mnuListContext";
            mnuListContext.Size = new System.Drawing.Size(283, 142);
            mnuListContext.Opening += new CancelEventHandler(this.OnContextOpening);
            // 
            // mnuListSelAll
            // 
            mnuListSelAll.Name = "mnuListSelAll";
            mnuListSelAll.ShortcutKeyDisplayString = "Strg-A";
            mnuListSelAll.Size = new System.Drawing.Size(282, 22);
            mnuListSelAll.Text = "&Alles auswählen";
            mnuListSelAll.Click += new System.EventHandler(this.mnuEditSelAll_Click);
            // 
            // mnuListCopy
            // 
            mnuListCopy.Name = "mnuListCopy";
            mnuListCopy.ShortcutKeyDisplayString = "Strg-C";
            mnuListCopy.Size = new System.Drawing.Size(282, 22);
            mnuListCopy.Text = "In die &Zwischenablage kopieren";
            mnuListCopy.Click += new System.EventHandler(this.mnuEditCopy_Click);
            // 
            // mnuListSelObj
            // 
            mnuListSelObj.Name = "mnuListSelObj";
            mnuListSelObj.ShortcutKeyDisplayString = "Strg-O";
            mnuListSelObj.Size = new System.Drawing.Size(282, 22);
            mnuListSelObj.Text = "&Gewählte Objekte hervorheben";
            mnuListSelObj.Click += new System.EventHandler(this.mnuEditSelObj_Click);
            // 
            // mnuListError
            // 
            mnuListError.Name = "mnuListError";
            mnuListError.ShortcutKeyDisplayString = "Strg-M";
            mnuListError.Size = new System.Drawing.Size(282, 22);
            mnuListError.Text = "Geometrische Fehler markieren";
            mnuListError.Click += new System.EventHandler(this.mnuViewError_Click);
            // 
            // toolStripSeparator1
            // 
            toolStripSeparator1.Name = "toolStripSeparator1";
            toolStripSeparator1.Size = new System.Drawing.Size(279, 6);
            // 
            // mnuListEdit
            // 
            mnuListEdit.DropDownItems.AddRange(new ToolStripItem[] { mnuListLayer, mnuListVisible, toolStripSeparator2, mnuListPlClean, mnuListPlClose, toolStripSeparator3, mnuListDelete });
            mnuListEdit.Name = "mnuListEdit";
            mnuListEdit.Size = new System.Drawing.Size(282, 22);
            mnuListEdit.Text = "&Ändern";
            // 
            // mnuListLayer
            // 
            mnuListLayer.Name = "mnuListLayer";
            mnuListLayer.ShortcutKeyDisplayString = "Strg-L";
            mnuListLayer.Size = new System.Drawing.Size(218, 22);
            mnuListLayer.Text = "&Layer ändern";
            mnuListLayer.Click += new System.EventHandler(this.mnuModLayer_Click);
            // 
            // mnuListVisible
            // 
            mnuListVisible.Name = "mnuListVisible";
            mnuListVisible.ShortcutKeyDisplayString = "Strg-V";
            mnuListVisible.Size = new System.Drawing.Size(218, 22);
            mnuListVisible.Text = "&Sichtbar schalten";
            mnuListVisible.Click += new System.EventHandler(this.mnuModVisible_Click);
            // 
            // toolStripSeparator2
            // 
            toolStripSeparator2.Name = "toolStripSeparator2";
            toolStripSeparator2.Size = new System.Drawing.Size(215, 6);
            // 
            // mnuListPlClean
            // 
            mnuListPlClean.Name = "mnuListPlClean";
            mnuListPlClean.ShortcutKeyDisplayString = "Strg-B";
            mnuListPlClean.Size = new System.Drawing.Size(218, 22);
            mnuListPlClean.Text = "Polygon &bereinigen";
            mnuListPlClean.Click += new System.EventHandler(this.mnuModClean_Click);
            // 
            // mnuListPlClose
            // 
            mnuListPlClose.Name = "mnuListPlClose";
            mnuListPlClose.ShortcutKeyDisplayString = "Strg-S";
            mnuListPlClose.Size = new System.Drawing.Size(218, 22);
            mnuListPlClose.Text = "Polylinien s&chließen";
            mnuListPlClose.Click += new System.EventHandler(this.mnuModClose_Click);
            // 
            // toolStripSeparator3
            // 
            toolStripSeparator3.Name = "toolStripSeparator3";
            toolStripSeparator3.Size = new System.Drawing.Size(215, 6);
            // 
            // mnuListDelete
            // 
            mnuListDelete.Name = "mnuListDelete";
            mnuListDelete.ShortcutKeyDisplayString = "Entf";
            mnuListDelete.Size = new System.Drawing.Size(218, 22);
            mnuListDelete.Text = "L&öschen";
            mnuListDelete.Click += new System.EventHandler(this.mnuModDel_Click);
            // 
            // mnuListData
            // 
            mnuListData.DropDownItems.AddRange(new ToolStripItem[] { mnuListCode, mnuListProf, toolStripSeparator6, mnuListTypus, toolStripSeparator4, mnuListOvl0, mnuListOvl1, mnuListOvl2, mnuListOvl3, toolStripSeparator7, mnuListDataDel });
            mnuListData.Name = "mnuListData";
            mnuListData.Size = new System.Drawing.Size(282, 22);
            mnuListData.Text = "Daten";
            // 
            // mnuListCode
            // 
            mnuListCode.Name = "mnuListCode";
            mnuListCode.ShortcutKeyDisplayString = "Strg-O";
            mnuListCode.Size = new System.Drawing.Size(297, 22);
            mnuListCode.Text = "Neues SelraTix-&Objekt zuweisen";
            mnuListCode.Click += new System.EventHandler(this.mnuDataCode_Click);
            // 
            // mnuListProf
            // 
            mnuListProf.Name = "mnuListProf";
            mnuListProf.ShortcutKeyDisplayString = "Strg-P";
            mnuListProf.Size = new System.Drawing.Size(297, 22);
            mnuListProf.Text = "Neues &Objektprofil zuweisen";
            mnuListProf.Click += new System.EventHandler(this.mnuDataProf_Click);
            // 
            // toolStripSeparator6
            // 
            toolStripSeparator6.Name = "toolStripSeparator6";
            toolStripSeparator6.Size = new System.Drawing.Size(294, 6);
            // 
            // mnuListTypus
            // 
            mnuListTypus.Name = "mnuListTypus";
            mnuListTypus.ShortcutKeyDisplayString = "Strg-G";
            mnuListTypus.Size = new System.Drawing.Size(297, 22);
            mnuListTypus.Text = "Abweichende Gebietsbezeichnung";
            mnuListTypus.Click += new System.EventHandler(this.mnuDataText_Click);
            // 
            // toolStripSeparator4
            // 
            toolStripSeparator4.Name = "toolStripSeparator4";
            toolStripSeparator4.Size = new System.Drawing.Size(294, 6);
            // 
            // mnuListOvl0
            // 
            mnuListOvl0.Name = "mnuListOvl0";
            mnuListOvl0.ShortcutKeyDisplayString = "Strg-0";
            mnuListOvl0.Size = new System.Drawing.Size(297, 22);
            mnuListOvl0.Text = "&Inselkennung zuweisen";
            mnuListOvl0.Click += new System.EventHandler(this.mnuDataUeberl0_Click);
            // 
            // mnuListOvl1
            // 
            mnuListOvl1.Name = "mnuListOvl1";
            mnuListOvl1.ShortcutKeyDisplayString = "Strg-1";
            mnuListOvl1.Size = new System.Drawing.Size(297, 22);
            mnuListOvl1.Text = "&Überlagerungskennung zuweisen";
            mnuListOvl1.Click += new System.EventHandler(this.mnuDataUeberl1_Click);
            // 
            // mnuListOvl2
            // 
            mnuListOvl2.Name = "mnuListOvl2";
            mnuListOvl2.ShortcutKeyDisplayString = "Strg-2";
            mnuListOvl2.Size = new System.Drawing.Size(297, 22);
            mnuListOvl2.Text = "&Absolute Inselkennung zuweisen";
            mnuListOvl2.Click += new System.EventHandler(this.mnuDataUeberl2_Click);
            // 
            // mnuListOvl3
            // 
            mnuListOvl3.Name = "mnuListOvl3";
            mnuListOvl3.ShortcutKeyDisplayString = "Strg-3";
            mnuListOvl3.Size = new System.Drawing.Size(297, 22);
            mnuListOvl3.Text = "A&usschlusskennung zuweisen";
            mnuListOvl3.Click += new System.EventHandler(this.mnuDataUeberl3_Click);
            // 
            // toolStripSeparator7
            // 
            toolStripSeparator7.Name = "toolStripSeparator7";
            toolStripSeparator7.Size = new System.Drawing.Size(294, 6);
            // 
            // mnuListDataDel
            // 
            mnuListDataDel.Name = "mnuListDataDel";
            mnuListDataDel.ShortcutKeyDisplayString = "Strg-D";
            mnuListDataDel.Size = new System.Drawing.Size(297, 22);
            mnuListDataDel.Text = "SelraTix-Sachdaten entfernen";
            mnuListDataDel.Click += new System.EventHandler(this.mnuDataDel_Click);
            // 
            // StatisticDetails
            // 
            Controls.Add(splitContainer1);
            Controls.Add(statusBar);
            Controls.Add(mnuBar);
            Name = "StatisticDetails";
            Size = new System.Drawing.Size(461, 290);
            this.Load += new System.EventHandler(this.OnLoad);
            this.MouseLeave += new System.EventHandler(this.OnMouseOff);
            statusBar.ResumeLayout(false);
            statusBar.PerformLayout();
            mnuBar.ResumeLayout(false);
            mnuBar.PerformLayout();
            splitContainer1.Panel1.ResumeLayout(false);
            splitContainer1.Panel2.ResumeLayout(false);
            splitContainer1.ResumeLayout(false);
            mnuTreeContext.ResumeLayout(false);
            mnuListContext.ResumeLayout(false);
            ResumeLayout(false);
            PerformLayout();
        }
        #endregion
    }
}
