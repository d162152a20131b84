/*
 * Menu handlers and helpers for a panel that lists the analysed objects of the current drawing in
 * a list view and a tree, and writes changes back into the drawing. Edit-menu commands reassign
 * layers, re-evaluate islands and polygons, select, copy and zoom to rows. View-menu commands
 * toggle columns, error highlighting, filters and error markers drawn into the drawing. Drawing
 * edits share one pattern: set _SuppressRebuildTree, clear _HasDeletedObjects, lock the current
 * document and run the work in a transaction, then rebuild the tree once only if
 * _HasDeletedObjects was raised during the pass. View settings are read from the "\ScAnalysis"
 * subkey in OnLoad and written back whenever they change.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.ComponentModel;
using braraVia.Common;
using braraVia.Analyse;
using braraVia.Office;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.ApplicationServices;
using braraVia.AutoCAD;
using braraVia.StObjects;
using braraVia.SelraTix;
using braraVia.Properties;
using braraVia.Drawing;
using Version = braraVia.Properties.Version;
using Convert = System.Convert;

namespace braraVia.Forms
{
  public partial class StatisticDetails : UserControl
  {

    /// <summary>
    /// Sort direction, loaded from ScStatisticLastOrder where any nonzero int means ascending;
    /// mnuViewError_Click forces it back to true when a selected row points at an object no longer
    /// in Current.Objects.
    /// </summary>
    private bool _Ascending = true;
    /// <summary>
    /// Index of the active list filter, 0 to 11, shared by the View filter menu and the status-bar
    /// filter menu; UpdateFilter keeps both sets of check marks in step with it.
    /// </summary>
    private int _LastFilter = 0;
    /// <summary>
    /// Last sort column index, loaded from ScStatisticLastSort in OnLoad when the stored value is
    /// an int.
    /// </summary>
    private int _LastColumn = 0;
    /// <summary>
    /// Kept as 1 or 0 rather than a bool because the HighlightErrors setter writes it to the
    /// settings subkey as an int and OnLoad reads it back as an int.
    /// </summary>
    private int _HighlightErrors = 1;
    /// <summary>
    /// Raised only around a RebuildTree call that follows a pass with deleted objects, and lowered
    /// right after, so the tree is rebuilt without the list being refilled in the same step.
    /// </summary>
    private bool _SuppressRebuildList = false;
    /// <summary>
    /// Raised for the whole of an edit pass over the selected rows and lowered after it, so the
    /// tree is not rebuilt while objects are still being changed.
    /// </summary>
    private bool _SuppressRebuildTree = false;
    /// <summary>
    /// Cleared before each edit pass and checked after it; when set, the tree is rebuilt once after
    /// the transaction instead of during the loop.
    /// </summary>
    private bool _HasDeletedObjects = false;
    /// <summary>
    /// Raised only while RebuildTree runs after islands or polygons were re-evaluated, then lowered
    /// again.
    /// </summary>
    private bool _HasChangedCodes = false;
    private string[] _ChangedCode = new String[2];
    private System.Drawing.Point _TreeMousePos = new System.Drawing.Point(0, 0);
    private bool _FocusOnSearch = false;
    /// <summary>
    /// Set by a left mouse-down on a checkable menu item and by the toggle handlers;
    /// DropDown_Closing cancels the close caused by that click, so several options can be toggled
    /// without the menu closing.
    /// </summary>
    private bool _PreventMnuClose = false;

    #region Designer
    private IContainer components = null;

    public StatisticDetails()
    {
      InitializeComponent();
    }
    #endregion
    /// <summary>
    /// The getter reads the palette's shared state, and the setter updates the menu check mark
    /// before delegating, so the menu and the palette never disagree after a set.
    /// </summary>
    public bool Automatic { get => StatisticPalette.Automatic; set { mnuEditAuto.Checked = value; StatisticPalette.AutomaticSet(value); } }
    public bool ReadSonder { get => Statistic.ReadSonder; set { mnuEditSonder.Checked = value; Statistic.ReadSonderSet(value); } }
    public bool ReadIslands { get => Analyse.Islands.ReadIslands; set { mnuEditIsl.Checked = value; Analyse.Islands.ReadIslandsSet(value); } }
    /// <summary>
    /// Unlike the three toggles above, this one assigns Statistic.ReadErrors directly instead of
    /// calling a setter method.
    /// </summary>
    public bool ReadErrors { get => Statistic.ReadErrors; set { mnuEditVal.Checked = value; Statistic.ReadErrors = value; } }
    /// <summary>
    /// Every set writes 1 or 0 to ScStatisticHighlightErrors right away, so the choice survives a
    /// reload through OnLoad.
    /// </summary>
    public bool HighlightErrors { get => _HighlightErrors == 1; set { _HighlightErrors = value ? 1 : 0; mnuViewBack.Checked = value; ScProduct.ScSubKeyValueSet("\\ScAnalysis", "ScStatisticHighlightErrors", _HighlightErrors); } }

    /// <summary>
    /// Moves every selected list row's entity to strNewLayer inside one transaction. A null layer
    /// shows the no-selection hint; an empty selection does nothing except return focus. The layer
    /// must exist in the product data model and be addable to the editable layers, or the action
    /// aborts. It is created in the drawing's layer table if missing. Each entity's colour,
    /// linetype, lineweight and transparency are reset to ByLayer unless they are ByProfile, so the
    /// new layer decides the appearance.
    /// </summary>
    public void ChangeLayer(string strNewLayer)
    {
      var oColl = lstObjectList.SelectedItems;
      if (oColl != null && oColl.Count > 0)
      {
        if (strNewLayer != null)
        {
          // Progress text shown before the transaction; UpdateStatus replaces it once the pass
          // ends.
          txtInfo.Text = "Ich weise den gewählten Objekten den Layer\"" + strNewLayer + "\" zu...";
          // The bar counts one step per selected row; Refresh paints the status bar before the
          // long loop, because the loop itself gives the UI no chance to repaint.
          pgProgress.Minimum = 0; pgProgress.Value = 0; pgProgress.Maximum = oColl.Count; pgProgress.Visible = true; statusBar.Refresh();
          ObjectId? oId = null;
          _SuppressRebuildTree = true; _HasDeletedObjects = false;
          Document CurrentDoc = Docs.CurrentDoc;
          // The document lock must be taken before the transaction opens, because the delegate
          // writes entities and layer table records of the active drawing.
          using (CurrentDoc.LockDocument())
            TransactionHelper.RunIn(CurrentDoc.Database, delegate
            {
              // MAKEUSREV is read as a bool and switched off for the duration of the edit; the
              // saved value is written back on each of the three ways out of the delegate, both
              // aborts and the normal end.
              bool bl = Converter.CSVToBool(AcadApp.GetSystemVariable("MAKEUSREV")); if (bl) AcadApp.SetSystemVariable("MAKEUSREV", 0);
              // Empties the editor's pickfirst selection before the entities are modified.
              AcadApp.DocumentManager.MdiActiveDocument.Editor.SetImpliedSelection(new ObjectId[0]);
              // Checks the product's own layer list, which is separate from the drawing's
              // LayerTable; a layer unknown there aborts the whole action before anything changes.
              if (ScProduct.ScCurDb.Layers.Has(strNewLayer) == false)
              {
                if (bl) AcadApp.SetSystemVariable("MAKEUSREV", Converter.BoolToCSV(bl));
                MsgBox.ShowError("Ich konnte den gewünschten Layer nicht im Datenmodell finden, " + ScProduct.ScUserName + "!\nDie Ausführung der Aktion wird abgebrochen.", "Layer nicht vorhanden"); return;
              }
              // A non-null strError means the layer could not be made editable; the action aborts
              // and the error text is shown to the user.
              ScFilterObject.AddRequiredLayer(strNewLayer, out var strError);
              if (strError != null)
              {
                if (bl) AcadApp.SetSystemVariable("MAKEUSREV", Converter.BoolToCSV(bl));
                MsgBox.ShowError("Ich konnte den gewünschten Layer in Ihre bearbeitbaren Layer aufnehmen, " + ScProduct.ScUserName + "! " + strError + "\nDie Ausführung der Aktion wird abgebrochen.", "&Layer nicht bearbeitbar"); return;
              }
              // The layer table is opened for read and upgraded to write only when the layer is
              // missing; the new record is added to the table and registered with the transaction,
              // then the drawing is regenerated.
              var oLayTab = (LayerTable)Docs.CurrentDoc.Database.LayerTableId.GetObject(OpenMode.ForRead);
              if (!oLayTab.Has(strNewLayer))
              {
                oLayTab.UpgradeOpen();
                var oLayRec = new LayerTableRecord();
                oLayRec.Name = strNewLayer;
                oLayTab.Add(oLayRec);
                Docs.CurrentDoc.Database.AddToTransaction(oLayRec);
                AcadApp.DocumentManager.MdiActiveDocument.Editor.Regen();
              }

              foreach (ListViewItem Row in oColl)
              {
                // Rows for which GetObject returns null are skipped and do not advance the
                // progress bar, so the bar can stop short of its maximum.
                var sObj = GetObject(Row); if (sObj != null)
                {
                  oId = (ObjectId)sObj;
                  var oEnt = (Entity)oId.Value.GetObject(OpenMode.ForWrite);
                  // Each attribute is reset to its ByLayer value only when it is not already
                  // ByProfile, so profile-driven styling survives the layer change.
                  if (oEnt.ColorIndex != (int)ColorMethod.ByProfile) oEnt.ColorIndex = (short)ColorMethod.ByLayer;
                  if (oEnt.LinetypeId != AcadApp.CLinetypes[AcadApp.CLINETYPE_BYPROFILE]) oEnt.LinetypeId = AcadApp.CLinetypes[AcadApp.CLINETYPE_BYLAYER];
                  if (oEnt.LineWeight != LineWeight.ByProfile) oEnt.LineWeight = (LineWeight)AcadApp.CLINEWEIGHT_BYLAYER;
                  if (oEnt.Transparency.IsByProfile == false) oEnt.Transparency = new Transparency(TransparencyMethod.ByLayer);
                  // Thickness is zeroed so the entity stays flat after the move.
                  if (oEnt.Thickness != 0.0) oEnt.Thickness = 0.0;
                  oEnt.Layer = strNewLayer;
                  // For a switchable layer, the drawing's insert layer (for block references) or
                  // current layer (for other entities) is set to the returned switch layer; this
                  // runs per entity, so the last selected entity decides the final setting.
                  if (ProfileContent.IsLayerSwitchable(strNewLayer, out var strSwitchLayer))
                  {
                    if (oEnt is BlockReference) Docs.CurrentDoc.SetInsertLayer(strSwitchLayer);
                    else Docs.CurrentDoc.SetCurrentLayer(strSwitchLayer);
                  }
                  pgProgress.Increment(1);
                }
              }
              if (bl) AcadApp.SetSystemVariable("MAKEUSREV", Converter.BoolToCSV(bl));
            });
          // Runs after the transaction has closed, so the tree is rebuilt from committed data and
          // the list keeps its rows.
          if (_HasDeletedObjects)
          {
            _SuppressRebuildList = true;
            RebuildTree(true);
            _SuppressRebuildList = false;
          }
          _SuppressRebuildTree = false;
          _HasDeletedObjects = false;
          pgProgress.Value = 0; pgProgress.Visible = false;
          UpdateStatus();
        }
        else
          ShowNoSelected();
      }
      // Focus goes back to AutoCAD on every path, including an empty selection.
      AcadApp.SetFocusToAutoCAD();
    }

    /// <summary>
    /// Leaves the tree with a single root node keyed "*"; SetProfile treats that key like no
    /// selection at all.
    /// </summary>
    public void Clear()
    {
      txtInfo.Text = "Bitte klicken Sie auf die Schaltfläche Aktualisieren, um die Statistik für diese Zeichnung zu berechnen!";
      lstObjectList.Items.Clear(); treeStructure.Nodes.Clear(); treeStructure.Nodes.Add("*", "Alle", "DWG", "DWG");
    }

    public void Rebuild()
    {
      // The "e" suffix makes the plural: a count of 1 gives "Objekt", a count of 3 gives
      // "Objekte".
      txtInfo.Text = Current.Objects.Count.ToString() + " " + Version.Name + "-Objekt" +
        (Current.Objects.Count == 1 ? "" : "e") + " gefunden";
      RebuildTree(true);
    }

    /// <summary>
    /// Restores the persisted view settings, each accepted only when the stored value is a boxed
    /// int, so a missing or mistyped value leaves the field default. It then sets icons and texts,
    /// wires the menu events, builds the list columns and the column menu, and applies the theme.
    /// </summary>
    private void OnLoad(object sender, EventArgs e)
    {
      var x = ScProduct.ScSubKeyValueGet("\\ScAnalysis", "ScStatisticHighlightErrors");
      if (x != null && x.GetType() == typeof(int)) _HighlightErrors = Convert.ToInt32(x);
      x = ScProduct.ScSubKeyValueGet("\\ScAnalysis", "ScStatisticLastSort");
      if (x != null && x.GetType() == typeof(int)) _LastColumn = Convert.ToInt32(x);
      x = ScProduct.ScSubKeyValueGet("\\ScAnalysis", "ScStatisticLastFilter");
      if (x != null && x.GetType() == typeof(int)) _LastFilter = Convert.ToInt32(x);
      x = ScProduct.ScSubKeyValueGet("\\ScAnalysis", "ScStatisticLastOrder");
      if (x != null && x.GetType() == typeof(int)) _Ascending = Convert.ToInt32(x) != 0;

      pbHelp.Image = ImageFile.GetNet10Bitmap("icoHelp_bytes");
      pbHelp.ToolTipText = "Zeigt die Hilfe zur " + Version.Name + "-Statistik an";
      pbRebuild.Image = ImageFile.GetNet10Bitmap("icoRebuild_bytes");
      pbRebuild.ToolTipText = "Aktualisiert die Übersicht";
      mnuSBFilter.Image = ImageFile.GetNet10Bitmap("icoFilter_bytes");
      mnuDataCode.Text = "Neues " + Version.Name + "-Objekt zuweisen";
      mnuDataDel.Text = Version.Name + "-Sachdaten entfernen";
      mnuText.Image = ImageFile.GetNet10Bitmap("icoText_bytes");
      // The Excel and OpenOffice Calc export items are visible only when that program is
      // installed.
      mnuExcel.Visible = Excel.IsInstalled;
      mnuExcel.Image = ImageFile.GetNet10Bitmap("icoExcel_bytes");
      mnuOCalc.Visible = OOCalc.IsInstalled;
      mnuOCalc.Image = ImageFile.GetNet10Bitmap("icoOoCalc_bytes");

      // Placeholder text in grey italic for the empty search box.
      edtSearch.Text = "Objekt suchen"; edtSearch.ForeColor = System.Drawing.SystemColors.ScrollBar;
      edtSearch.Font = new System.Drawing.Font(edtSearch.Font, System.Drawing.FontStyle.Italic);
      edtSearch.CharacterCasing = CharacterCasing.Normal;

      // These handlers on the Edit drop-down, together with the MouseDown handlers below, keep it
      // open while options are toggled.
      mnuEdit.DropDown.Opening += DropDown_Opening;
      mnuEdit.DropDown.Closing += DropDown_Closing;
      mnuEditUpdate.Image = ImageFile.GetNet10Bitmap("icoRebuild_bytes");
      // Check marks start from the shared state through the properties, and each checkable item
      // raises _PreventMnuClose on mouse-down.
      mnuEditAuto.Checked = Automatic; mnuEditAuto.MouseDown += DropDown_MouseDown;
      mnuEditSonder.Checked = ReadSonder; mnuEditSonder.MouseDown += DropDown_MouseDown;
      mnuEditIsl.Checked = ReadIslands; mnuEditIsl.MouseDown += DropDown_MouseDown;
      mnuEditVal.Checked = ReadErrors; mnuEditVal.MouseDown += DropDown_MouseDown;
      mnuViewBack.Checked = HighlightErrors;
      // Applies the filter index loaded above to both filter menus and the status-bar filter
      // label.
      UpdateFilter();

      // One string with an ampersand access key is shared by the list, data and tree context
      // menus; it overwrites the mnuDataCode text set a few lines earlier.
      var sDummy = "Neues " + Version.Name + "-&Objekt zuweisen";
      mnuListCode.Text = sDummy; mnuDataCode.Text = sDummy; mnuTreeCode.Text = sDummy;
      sDummy = Version.Name + "-Sachdaten &entfernen";
      mnuListDataDel.Text = sDummy; mnuDataDel.Text = sDummy; mnuTreeDel.Text = sDummy;

      pgProgress.Visible = false;

      // Image keys used by the tree and list nodes; "DWG" and "Profile" share the same icon.
      imgList.Images.Add("DWG", ImageFile.GetNet10Bitmap("icoProfile_bytes"));
      imgList.Images.Add("Profile", ImageFile.GetNet10Bitmap("icoProfile_bytes"));
      imgList.Images.Add("Unknown", ImageFile.GetNet10Bitmap("icoQuest_bytes"));
      imgList.Images.Add("Error", ImageFile.GetNet10Bitmap("icoError_bytes"));
      imgList.Images.Add("Folder", ImageFile.GetNet10Bitmap("icoFolderClosed_bytes"));
      imgList.Images.Add("Polygon", ImageFile.GetNet10Bitmap("icoPolygon_bytes"));
      imgList.Images.Add("Polyline", ImageFile.GetNet10Bitmap("icoLine_bytes"));
      imgList.Images.Add("Point", ImageFile.GetNet10Bitmap("icoPoint_bytes"));
      imgList.Images.Add("Geometry", ImageFile.GetNet10Bitmap("icoMultiClass_bytes"));

      // 22 columns; the first argument is the column Name, which the column menu below reuses as
      // item Name so ChangeColumnVisibleState and OnOpenListViewColumns can find the column from
      // the menu item.
      var lstCols = lstObjectList.Columns;
      lstCols.Add("Code", "Schlüssel", 75);
      lstCols.Add("Handle", "Handle", 50);
      lstCols.Add("Ist", "Ist", 50);
      lstCols.Add("Soll", "Soll", 50);
      lstCols.Add("Typus", "Bezeichnung", 75);
      lstCols.Add("Sonder", "Abweichende Gebietsbezeichnung", 75);
      lstCols.Add("Length", "Länge", 60, HorizontalAlignment.Right);
      lstCols.Add("Area", "Fläche", 60, HorizontalAlignment.Right);
      lstCols.Add("Layout", "Bereich", 75);
      lstCols.Add("Vertices", "Punkte", 50, HorizontalAlignment.Right);
      lstCols.Add("Valid", "Polygon gültig", 75);
      lstCols.Add("Layer", "Layer", 75);
      lstCols.Add("Block", "Block", 75);
      lstCols.Add("RxClass", "Objektart", 75);
      lstCols.Add("Visible", "Sichtbar", 60, HorizontalAlignment.Center);
      lstCols.Add("Profile", "Profil", 75);
      lstCols.Add("IslType", "Inseltyp", 75);
      lstCols.Add("IslArea", "Fläche m. Inseln", 60, HorizontalAlignment.Right);
      lstCols.Add("IslCnt", "Inseln", 75, HorizontalAlignment.Right);
      lstCols.Add("IdentCnt", "Ident. Flächen", 75, HorizontalAlignment.Right);
      lstCols.Add("IslList", "Liste Inseln", 75);
      lstCols.Add("IdentList", "Liste Ident. Flächen", 75);

      // Rebuilds the column submenu with one item per list column, in column order and named like
      // the column.
      var mnuCols = mnuViewCol.DropDownItems; mnuCols.Clear();
      foreach (ColumnHeader Col in lstObjectList.Columns)
      {
        var mnuColsCol = new ToolStripMenuItem(Col.Text);
        mnuColsCol.Name = Col.Name;
        mnuColsCol.Click += ChangeColumnVisibleState;
        mnuColsCol.MouseDown += DropDown_MouseDown;
        mnuCols.Add(mnuColsCol);
      }
      mnuViewCol.DropDownOpening += OnOpenListViewColumns;
      mnuViewCol.DropDown.Closing += DropDown_Closing;

      DisplayThemeExtension.ApplyTheme(this);
    }

    /// <summary>
    /// Clears any leftover flag each time the Edit menu opens, so a stale value cannot block the
    /// next normal close.
    /// </summary>
    private void DropDown_Opening(object sender, CancelEventArgs e) { _PreventMnuClose = false; }

    /// <summary>
    /// Only closes caused by an item click are cancelled; Escape or clicking outside still closes
    /// the menu. The flag is cleared after every closing event, so one mouse-down keeps the menu
    /// open for one click only.
    /// </summary>
    private void DropDown_Closing(object sender, ToolStripDropDownClosingEventArgs e)
    {
      if (e.CloseReason == ToolStripDropDownCloseReason.ItemClicked && _PreventMnuClose) e.Cancel = true; _PreventMnuClose = false;
    }

    /// <summary>
    /// Only the left button raises the flag; other buttons leave the menu's normal close behaviour
    /// untouched.
    /// </summary>
    private void DropDown_MouseDown(object sender, MouseEventArgs e) { if (e.Button == System.Windows.Forms.MouseButtons.Left) _PreventMnuClose = true; }

    private void mnuEditRegen_Click(object sender, EventArgs e) { Rebuild(); AcadApp.SetFocusToAutoCAD(); }

    /// <summary>
    /// Recomputes islands for all objects (null argument) under a document lock, then rebuilds the
    /// tree with _HasChangedCodes raised only for that call.
    /// </summary>
    private void mnuEditIslands_Click(object sender, EventArgs e)
    {
      using (Docs.CurrentDoc.LockDocument())
      {
        Current.Objects.UpdateIslands(null);
        _SuppressRebuildList = false; _HasChangedCodes = true; RebuildTree(true); _HasChangedCodes = false;
      }
    }

    /// <summary>
    /// Re-evaluates polygon validity and rebuilds the tree with ReadErrors forced on, then restores
    /// the previous value. Example: if ReadErrors was false, it is set true, the tree is rebuilt,
    /// and it is set false again, so the user's choice is unchanged.
    /// </summary>
    private void mnuEditValid_Click(object sender, EventArgs e)
    {
      using (Docs.CurrentDoc.LockDocument())
      {
        Current.Objects.UpdatePolygons(null);
        var r = Statistic.ReadErrors;
        if (!r) Statistic.ReadErrors = true;
        _SuppressRebuildList = false; _HasChangedCodes = true; RebuildTree(true); _HasChangedCodes = false;
        if (!r) Statistic.ReadErrors = false;
      }
    }

    /// <summary>
    /// Each toggle flips its property, which also updates the check mark and shared state, and
    /// raises _PreventMnuClose so the menu stays open.
    /// </summary>
    private void mnuEditAuto_Click(object sender, EventArgs e) { Automatic = !Automatic; _PreventMnuClose = true; }
    private void mnuEditSonder_Click(object sender, EventArgs e) { ReadSonder = !ReadSonder; _PreventMnuClose = true; }
    private void mnuEditIsl_Click(object sender, EventArgs e) { ReadIslands = !ReadIslands; _PreventMnuClose = true; }
    private void mnuEditVal_Click(object sender, EventArgs e) { ReadErrors = !ReadErrors; _PreventMnuClose = true; }

    /// <summary>
    /// UpdateStatus refreshes the "ausgewählt" count after every row has been marked selected.
    /// </summary>
    private void mnuEditSelAll_Click(object sender, EventArgs e)
    {
      if (lstObjectList.Items.Count > 0)
      {
        foreach (ListViewItem Row in lstObjectList.Items) Row.Selected = true;
      }
      UpdateStatus();
      AcadApp.SetFocusToAutoCAD();
    }

    /// <summary>
    /// Copies the selected rows as tab-separated text: a header line from all column texts, then
    /// one line per row from its subitems, each line ending in CRLF after the last tab is trimmed
    /// by Substring. Hidden columns (width 0) are copied too. The confirmation appears only if the
    /// clipboard reports text; the clipboard is then cleared and set again with the same text.
    /// </summary>
    private void mnuEditCopy_Click(object sender, EventArgs e)
    {
      var oColl = lstObjectList.SelectedItems;
      if (oColl != null && oColl.Count > 0)
      {
        var strWk = "";
        foreach (ColumnHeader Col in lstObjectList.Columns) strWk = strWk + Col.Text + "\t";
        strWk = strWk.Substring(0, strWk.Length - 1) + "\r\n";
        foreach (ListViewItem Row in oColl)
        {
          foreach (ListViewItem.ListViewSubItem Cell in Row.SubItems) strWk = strWk + Cell.Text + "\t";
          strWk = strWk.Substring(0, strWk.Length - 1) + "\r\n";
        }
        System.Windows.Forms.Clipboard.Clear();
        System.Windows.Forms.Clipboard.SetText(strWk);
        if (System.Windows.Forms.Clipboard.ContainsText()) MsgBox.ShowInfo("Ich habe die ausgewählten Zeilen in die Zwischenablage kopiert, " + ScProduct.ScUserName + "!", "Daten in die Zwischenablage kopieren");
        System.Windows.Forms.Clipboard.Clear();
        System.Windows.Forms.Clipboard.SetText(strWk);
      }
      else
        ShowNoSelected();
      AcadApp.SetFocusToAutoCAD();
    }

    /// <summary>
    /// Collects the ObjectIds of the selected rows that GetObject resolves and zooms to them in one
    /// call with factor 1.3; rows that resolve to null are left out, and nothing zooms when none
    /// resolve.
    /// </summary>
    private void mnuEditSelObj_Click(object sender, EventArgs e)
    {
      var oColl = lstObjectList.SelectedItems;
      if (oColl != null && oColl.Count > 0)
      {
        object sObj = null;
        _SuppressRebuildTree = true; _HasDeletedObjects = false;
        using (Docs.CurrentDoc.LockDocument())
        {
          var oObjs = new List<ObjectId>();
          foreach (ListViewItem Row in oColl) if ((sObj = GetObject(Row)) != null) oObjs.Add((ObjectId)sObj);
          if (oObjs.Count > 0) braraVia.AutoCAD.View.ZoomToObj(oObjs.ToArray(), 1.3, true);
        }
        if (_HasDeletedObjects)
        {
          // Only after deleted objects were found is the tree rebuilt without the list, then the
          // status counts are refreshed.
          _SuppressRebuildList = true; RebuildTree(true); _SuppressRebuildList = false; UpdateStatus();
        }
        _SuppressRebuildTree = false;
        _HasDeletedObjects = false;
      }
      else
        ShowNoSelected();
      AcadApp.SetFocusToAutoCAD();
    }

    /// <summary>
    /// Before the column submenu opens, each item is checked exactly when its column's width is
    /// above zero, since a hidden column is one of width 0.
    /// </summary>
    private void OnOpenListViewColumns(object sender, EventArgs e)
    {
      if (sender is ToolStripMenuItem mnu)
      {
        var mnus = mnu.DropDownItems;
        foreach (ColumnHeader Col in lstObjectList.Columns) ((ToolStripMenuItem)mnus[Col.Name]).Checked = Col.Width > 0;
      }
      _PreventMnuClose = true;
    }

    /// <summary>
    /// Toggles a column: a width of 0 makes it visible again, sized to its header; any other width
    /// hides it by setting 0. The menu item's Name selects the column, so an item whose name
    /// matches no column leaves Col null.
    /// </summary>
    private void ChangeColumnVisibleState(object sender, EventArgs e)
    {
      var mnu = sender as ToolStripMenuItem;
      var Col = lstObjectList.Columns[mnu.Name.ToString()];
      var bState = Col.Width == 0;
      if (bState) Col.AutoResize(ColumnHeaderAutoResizeStyle.HeaderSize);
      else Col.Width = 0;
      mnu.Checked = bState;
      _PreventMnuClose = true;
    }

    /// <summary>
    /// Flips the highlight setting, which is saved at once, then refills the list so row colours
    /// follow it.
    /// </summary>
    private void mnuViewBack_Click(object sender, EventArgs e) { HighlightErrors = !HighlightErrors; RebuildList(); AcadApp.SetFocusToAutoCAD(); }

    /// <summary>
    /// Marks the errors of the selected rows in the drawing, in two phases within one transaction.
    /// The first phase prepares a symbol for every entry of CStatisticDatum.StatisticDatums,
    /// building geometry or a named block depending on BlockState and DefBlockRef. The second phase
    /// collects StatisticError entries for each selected polyline from deletion state,
    /// area-definition errors, share comparisons, island checks and the minimum-area rule. When
    /// ReadErrors is on, it draws them with MarkErrors.
    /// </summary>
    private void mnuViewError_Click(object sender, EventArgs e)
    {
      var oColl = lstObjectList.SelectedItems;
      if (oColl != null && oColl.Count > 0)
      {
        ObjectId? oId = null;
        var oStObjs = Current.Objects;
        _SuppressRebuildTree = true;
        _HasDeletedObjects = false;
        using (Docs.CurrentDoc.LockDocument())
          TransactionHelper.Run(delegate
          {
            var hDatums1 = CStatisticDatum.StatisticDatums;
            // A drawing-unit length derived from the current view; every datum scale below is
            // DefBlocKScale, read as a percentage, times this value.
            double dSize = Docs.CurrentDoc.Editor.GetScreenSize(0.0125);
            // Closed unit diamond through (-1,0), (0,-1), (1,0) and (0,1), cloned as the outline
            // of the datum symbols.
            var pathSB = new Polyline3d() { Closed = true };
            pathSB.AddLoc(new Point3d(-1.0, 0.0, 0.0)); pathSB.AddLoc(new Point3d(0.0, -1.0, 0.0));
            pathSB.AddLoc(new Point3d(1.0, 0.0, 0.0)); pathSB.AddLoc(new Point3d(0.0, 1.0, 0.0));
            var pathD = new Polyline3d() { Closed = true };
            pathD.AddLoc(new Point3d(0.0, 0.0, 0.0)); pathD.AddLoc(new Point3d(0.0, 0.0, 0.0));
            pathD.AddLoc(new Point3d(0.0, 0.0, 0.0)); pathD.AddLoc(new Point3d(0.0, 0.0, 0.0));

            // Container record for the definitions of BlockState -3 and "{SB}" datums; the value
            // returned by AddEntToTableRecord is stored in DefBlockRef.
            var oBTabRec = new BlockTableRecord();
            oBTabRec.Name = "***$$$$SBDATUM_404";
            oBTabRec.Origin = new Point3d(0.0, 0.0, 0.0);
            oBTabRec.Units = UnitsValue.Meters;
            oBTabRec.Explodable = true;
            oBTabRec.Annotative = AnnotativeStates.False;
            foreach (KeyValuePair<string, CStatisticDatum> kvpDatum in hDatums1)
            {
              // Three cases: BlockState -3 builds either a hatch (for "{SB}") or a plain diamond;
              // a "{SB}" reference with any other state builds a plain diamond; everything else
              // gets a named block.
              if (kvpDatum.Value.BlockState == -3)
              {
                // Example: DefBlocKScale 50 with dSize 2.0 gives 0.5 × 2.0 = 1.0; the result
                // replaces the percentage in DefBlocKScale further down.
                double dScale = kvpDatum.Value.DefBlocKScale / 100.0 * dSize;
                EntityCollection oSubColl; Entity oDefEnt;
                if (kvpDatum.Value.DefBlockRef == "{SB}")
                {
                  oDefEnt = pathSB.Clone() as Polyline3d; oSubColl = new EntityCollection();
                  // Both boundary curves get the datum's type, colour, lineweight and linetype
                  // through TechHandler.ApplyAttribs before they form the hatch's outermost loop.
                  oSubColl.Add(TechHandler.ApplyAttribs(oDefEnt, kvpDatum.Value.DefType, kvpDatum.Value.DefColor, kvpDatum.Value.DefLWeight, kvpDatum.Value.DefLType, 90, 0.0));
                  oSubColl.Add(TechHandler.ApplyAttribs(pathD.Clone() as Polyline3d, kvpDatum.Value.DefType, kvpDatum.Value.DefColor, kvpDatum.Value.DefLWeight, kvpDatum.Value.DefLType, 90, 0.0));
                  var oEnt = new Hatch();
                  // Solid fill at transparency 90 in the datum's colour, placed on the datums
                  // layer like every symbol built here.
                  oEnt.SetHatchPattern(HatchPatternType.PreDefined, "SOLIDASSOC");
                  oEnt.AppendLoop(HatchLoopTypes.Outermost, oSubColl);
                  oEnt.EvaluateHatch(true);
                  oEnt.Transparency = new Transparency(90);
                  oEnt.Color = kvpDatum.Value.DefColor;
                  oEnt.LineWeight = kvpDatum.Value.DefLWeight;
                  oEnt.Linetype = kvpDatum.Value.DefLType;
                  oEnt.Thickness = 0.0;
                  oEnt.Layer = ScAcAdDb.ScDatumsLayer;
                  // The dictionary entry is unlocked only around the write to DefBlockRef and
                  // locked again right after; every DefBlockRef write in this method follows the
                  // same order.
                  hDatums1.Unlock(kvpDatum.Key); kvpDatum.Value.DefBlockRef = oBTabRec.AddEntToTableRecord(oEnt); hDatums1.Lock(kvpDatum.Key);
                }
                else
                {
                  oDefEnt = pathSB.Clone() as Polyline3d; oDefEnt.Transparency = new Transparency(90);
                  oDefEnt.Color = kvpDatum.Value.DefColor; oDefEnt.LineWeight = kvpDatum.Value.DefLWeight;
                  oDefEnt.Thickness = 0.0; oDefEnt.Linetype = kvpDatum.Value.DefLType; oDefEnt.Layer = ScAcAdDb.ScDatumsLayer;
                  hDatums1.Unlock(kvpDatum.Key); kvpDatum.Value.DefBlockRef = oBTabRec.AddEntToTableRecord(oDefEnt); hDatums1.Lock(kvpDatum.Key);
                }
                // Registers the container with the transaction after each datum has added its
                // entity.
                Docs.CurrentDoc.Database.AddToTransaction(oBTabRec);
                kvpDatum.Value.DefBlocKScale = dScale;
              }
              else if (kvpDatum.Value.DefBlockRef == "{SB}")
              {
                double dScale = kvpDatum.Value.DefBlocKScale / 100.0 * dSize;
                Entity oDefEnt = pathSB.Clone() as Polyline3d; oDefEnt.Transparency = new Transparency(90);
                oDefEnt.Color = kvpDatum.Value.DefColor; oDefEnt.LineWeight = kvpDatum.Value.DefLWeight;
                oDefEnt.Thickness = 0.0; oDefEnt.Linetype = kvpDatum.Value.DefLType; oDefEnt.Layer = ScAcAdDb.ScDatumsLayer;
                hDatums1.Unlock(kvpDatum.Key); kvpDatum.Value.DefBlockRef = oBTabRec.AddEntToTableRecord(oDefEnt); hDatums1.Lock(kvpDatum.Key);
                Docs.CurrentDoc.Database.AddToTransaction(oBTabRec);
                kvpDatum.Value.DefBlocKScale = dScale;
              }
              else
              {
                double dScale = kvpDatum.Value.DefBlocKScale / 100.0 * dSize;
                // Scales of 25 percent or less hide the circle and the coordinate layout and are
                // enlarged by 100/25. Example: DefBlocKScale 20 with dSize 1.0 gives 0.2, then 0.2
                // / 25 × 100 = 0.8.
                bool bShowEText = kvpDatum.Value.DefBlocKScale > 25;
                if (bShowEText == false) dScale = dScale / 25.0 * 100.0;
                var oBTabRec1 = (BlockTable)ScAcAdDb.ScCurDb.BlockTableId.GetObject(OpenMode.ForRead);
                // A block is built only when no block with the DefBlockRef name exists yet, so a
                // datum that shares a name with an existing block reuses it.
                if (oBTabRec1.Has(kvpDatum.Value.DefBlockRef) == false)
                {
                  var oBlockTable = (BlockTable)ScAcAdDb.ScCurDb.BlockTableId.GetObject(OpenMode.ForRead);
                  oBlockTable.UpgradeOpen();
                  // The first record named after DefBlockRef collects the source entities: the
                  // pathD curve, an optional circle, the main letter and the optional coordinate
                  // labels.
                  var oBTabRec2 = new BlockTableRecord();
                  oBTabRec2.Name = kvpDatum.Value.DefBlockRef;
                  oBTabRec2.Origin = new Point3d(0.0, 0.0, 0.0);
                  oBTabRec2.Units = UnitsValue.Meters;
                  oBTabRec2.Explodable = true;
                  oBTabRec2.Annotative = AnnotativeStates.False;
                  oBlockTable.Add(oBTabRec2);
                  Docs.CurrentDoc.Database.AddToTransaction(oBTabRec2);
                  oBTabRec2.AddEntToTableRecord(pathD.Clone() as Polyline3d);
                  // The arc runs from -π/2 to 3π/2, a full turn of radius 1.415 around the origin,
                  // and is drawn only when bShowEText is true.
                  if (bShowEText) oBTabRec2.AddEntToTableRecord(new Arc(new Point3d(0.0, 0.0, 0.0), new Vector3d(0.0, 0.0, 1.0), 1.415, -Math.PI / 2.0, 3 * Math.PI / 2.0));
                  Point3d oPos1, oPos2, oPos3;
                  // With type bit 2 set and text shown, a nonzero latitude or longitude moves the
                  // main letter. Example: DefLat 60 puts it at (0.2, 0.2); DefLong -70 then moves
                  // X to 0.8, giving (0.8, 0.2). With both values 0 or the bit clear, the default
                  // (-0.2, 0.2) is used.
                  if ((kvpDatum.Value.DefType & 2) == 2 && bShowEText)
                  {
                    if (kvpDatum.Value.DefLat == 0 && kvpDatum.Value.DefLong == 0) { oPos1 = new Point3d(-0.2, 0.2, 0.0); oPos2 = new Point3d(1.1, 1.2, 0.0); oPos3 = new Point3d(1.1, -1.2, 0.0); }
                    else
                    {
                      if (kvpDatum.Value.DefLat > 50) oPos1 = new Point3d(0.2, 0.2, 0.0); else if (kvpDatum.Value.DefLat < -50) oPos1 = new Point3d(0.2, -0.7, 0.0); else oPos1 = new Point3d(0.2, -0.2, 0.0);
                      if (kvpDatum.Value.DefLong > 50) oPos1 = new Point3d(oPos1.X + 0.5, 0.2, 0.0);
                      else if (kvpDatum.Value.DefLong < -50) oPos1 = new Point3d(0.8, oPos1.Y, 0.0);
                      else oPos1 = new Point3d(0.2, oPos1.Y, 0.0);
                      oPos2 = new Point3d(1.1, 1.2, 0.0); oPos3 = new Point3d(1.1, -1.2, 0.0);
                    }
                  }
                  else { oPos1 = new Point3d(-0.2, 0.2, 0.0); oPos2 = new Point3d(1.1, 1.2, 0.0); oPos3 = new Point3d(1.1, -1.2, 0.0); }
                  // Main letter of height 1.8: "D" when type bit 2 is set, "K" otherwise; centred
                  // on its position with an opaque white background.
                  var oEnt = new DBText();
                  oEnt.Position = oPos1;
                  oEnt.Height = 1.8;
                  if ((kvpDatum.Value.DefType & 2) == 2) oEnt.TextString = "D";
                  else oEnt.TextString = "K";
                  oEnt.Layer = ScAcAdDb.ScDatumsLayer;
                  oEnt.Color = kvpDatum.Value.DefColor; oEnt.LineWeight = kvpDatum.Value.DefLWeight;
                  oEnt.Thickness = 0.0; oEnt.Linetype = kvpDatum.Value.DefLType; oEnt.Layer = ScAcAdDb.ScDatumsLayer;
                  TechHandler.SetBackground(Transparency.Opaque, 0.3, oEnt, System.Drawing.Color.White);
                  oEnt.AlignmentPoint = oEnt.Position;
                  oEnt.HorizontalMode = TextHorizontalMode.TextMid;
                  oBTabRec2.AddEntToTableRecord(oEnt);
                  // Ids to be deep-cloned: the source record itself plus each coordinate label
                  // added below.
                  var oBTabRecIds = new ObjectIdCollection();
                  oBTabRecIds.Add(oBTabRec2.ObjectId);
                  // The latitude label is added only when DefLat is nonzero, left- and
                  // base-aligned at oPos2; the longitude label follows only when DefLong is
                  // nonzero, right- and top-aligned at oPos3.
                  if (kvpDatum.Value.DefLat != 0)
                  {
                    var oEnt2 = new DBText();
                    oEnt2.Position = oPos2;
                    oEnt2.Height = 1.0;
                    oEnt2.TextString = kvpDatum.Value.DefLat.ToString();
                    oEnt2.Layer = ScAcAdDb.ScDatumsLayer;
                    oEnt2.Color = kvpDatum.Value.DefColor; oEnt2.LineWeight = kvpDatum.Value.DefLWeight;
                    oEnt2.Thickness = 0.0; oEnt2.Linetype = kvpDatum.Value.DefLType; oEnt2.Layer = ScAcAdDb.ScDatumsLayer;
                    TechHandler.SetBackground(Transparency.Opaque, 0.3, oEnt2, System.Drawing.Color.White);
                    oEnt2.AlignmentPoint = oEnt2.Position;
                    oEnt2.HorizontalMode = TextHorizontalMode.TextLeft;
                    oEnt2.VerticalMode = TextVerticalMode.TextBase;
                    oBTabRec2.AddEntToTableRecord(oEnt2);
                    oBTabRecIds.Add(oEnt2.ObjectId);
                  }
                  if (kvpDatum.Value.DefLong != 0)
                  {
                    var oEnt3 = new DBText();
                    oEnt3.Position = oPos3;
                    oEnt3.Height = 1.0;
                    oEnt3.TextString = kvpDatum.Value.DefLong.ToString();
                    oEnt3.Layer = ScAcAdDb.ScDatumsLayer;
                    oEnt3.Color = kvpDatum.Value.DefColor; oEnt3.LineWeight = kvpDatum.Value.DefLWeight;
                    oEnt3.Thickness = 0.0; oEnt3.Linetype = kvpDatum.Value.DefLType; oEnt3.Layer = ScAcAdDb.ScDatumsLayer;
                    TechHandler.SetBackground(Transparency.Opaque, 0.3, oEnt3, System.Drawing.Color.White);
                    oEnt3.AlignmentPoint = oEnt3.Position;
                    oEnt3.HorizontalMode = TextHorizontalMode.TextRight;
                    oEnt3.VerticalMode = TextVerticalMode.TextTop;
                    oBTabRec2.AddEntToTableRecord(oEnt3);
                    oBTabRecIds.Add(oEnt3.ObjectId);
                  }
                  // A second record with the same name receives deep clones of the collected ids;
                  // each cloned entity is then transformed and appended.
                  var oBTabRec3 = new BlockTableRecord();
                  oBTabRec3.Name = oBTabRec2.Name;
                  oBTabRec3.Origin = new Point3d(0.0, 0.0, 0.0);
                  oBTabRec3.Units = UnitsValue.Meters;
                  oBTabRec3.Explodable = true;
                  oBTabRec3.Annotative = AnnotativeStates.False;
                  oBlockTable.Add(oBTabRec3);
                  Docs.CurrentDoc.Database.AddToTransaction(oBTabRec3);

                  var oCopier = new IdMapping();
                  ScAcAdDb.ScCurDb.DeepCloneObjects(oBTabRecIds, oBTabRec3.ObjectId, oCopier, false);
                  foreach (IdPair oPair in oCopier) if (oPair.IsCloned) oBTabRec3.AppendEntity((Entity)oPair.Value.GetObject(OpenMode.ForWrite));
                  var oTRans = new Matrix3d();
                  // Each child's matrix is built by post-multiplication in the listed order: two
                  // fixed matrices, a scaling by dScale about the child's own extents centre, and
                  // a displacement from that centre to (TxtX, TxtY). The extents are read before
                  // TransformBy runs.
                  foreach (ObjectId oChildId in oBTabRec3)
                  {
                    var oChildEnt = (Entity)oChildId.GetObject(OpenMode.ForWrite);
                    oTRans = Matrix3d.Identity;
                    oTRans = oTRans.PostMultiplyBy(new Matrix3d(new double[] { 0.9735964, 0.2283276, 0.0, -0.3475819,
                           1.4812889, 0.0, 0.0, 0.0, 1.0, -0.2249365, -1.1475509, 0.0 }));
                    oTRans = oTRans.PostMultiplyBy(new Matrix3d(new double[] { 0.99999999999960002, 2.5049063003300001E-07,
                                   0.0, -5.5145668964200001E-07, 0.99999999999960002, 0.0, 0.0, 0.0, 1.0, 1.1473778123,  -1.41865194497 }));
                    oTRans = oTRans.PostMultiplyBy(Matrix3d.Scaling(dScale, Extents3d.BoxCenter(oChildEnt.GeometricExtents)));
                    oTRans = oTRans.PostMultiplyBy(Matrix3d.Displacement(new Point3d(kvpDatum.Value.TxtX, kvpDatum.Value.TxtY, 0.0) -
                           Extents3d.BoxCenter(oChildEnt.GeometricExtents)));
                    oChildEnt.TransformBy(oTRans);
                  }
                  // Writes the block name back into DefBlockRef under the same unlock and lock
                  // order as above.
                  hDatums1.Unlock(kvpDatum.Key); kvpDatum.Value.DefBlockRef = oBTabRec3.Name; hDatums1.Lock(kvpDatum.Key);
                }
              }
            }

            // Second phase: one error list per selected row whose object GetObject resolves.
            foreach (ListViewItem Row in oColl)
            {
              var sObj = GetObject(Row);
              if (sObj != null)
              {
                var listmarks = new List<StatisticError>();
                // The object is opened as a lightweight Polyline, so each selected row must refer
                // to one.
                oId = (ObjectId)sObj; var oPoly = (Polyline)oId.Value.GetObject(OpenMode.ForRead);
                string strShortInfo, strExtraInfo;
                // An object missing from Current.Objects counts as deleted: the tree is marked for
                // a rebuild, and a message explains the case. For a closed polyline the type name
                // gains "-Profilkomponente" when MasterKey is set; an open polyline gets a
                // not-closed error instead.
                if (Current.Objects.ContainsKey(oId.Value) == false)
                {
                  _Ascending = true; _HasDeletedObjects = true;
                  if (oPoly.Closed)
                  {
                    string strTyp = Version.Name;
                    if (string.IsNullOrEmpty(oPoly.MasterKey) == false) strTyp = Version.Name + "-Profilkomponente";
                    listmarks.Add(new StatisticError("Fehlerbeschreibung", strTyp + "-Objekt zwischenzeitlich gelöscht", "Das " + strTyp.ToLower() + "-Objekt wurde zwischenzeitlich gelöscht.", StatisticErrorType.FLAG));
                    strShortInfo = "ist verschwunden"; strExtraInfo = "Die ausgewählte geschlossene " + StatisticPalette.SelectedObjectType + " wurde zwischenzeitlich gelöscht, " + ScProduct.ScUserName + "!";
                  }
                  else
                  {
                    listmarks.Add(new StatisticError("Fehlerbeschreibung", "Polylinie ist nicht geschlossen", "Es wurde eine geschlossene Polylinie aus dem " + Version.Name + "-Wasseratlas erwartet!", StatisticErrorType.FLAG));
                    strShortInfo = "bearbeiten"; strExtraInfo = "Die ausgewählte Polylinie ist nicht geschlossen!\n" + Version.Name + "-Objekte sind immer Polylinien, " + ScProduct.ScUserName + "!";
                  }
                  MsgBox.ShowInfo(strExtraInfo, "Element " + strShortInfo);
                }
                else
                {
                  // Starts from the stored area-definition errors, and the checks below append to
                  // that list.
                  listmarks = oStObjs.GetAreaDefinitionErrors(oId.Value);
                  strShortInfo = "zuweisen"; strExtraInfo = "Dieser Linie konnte keine gültige Gebietsdefinition zugewiesen werden,\nda sie ungültig ist!";

                  // strGCV1 and strGCV2 hold newline-joined "key value name" lines from Geteilt of
                  // the Ist entry for CurrentCode and the Soll entry for CorrectCode. Each stays
                  // empty when its entry is missing, so two missing entries also count as equal.
                  bool bEqualGCVs = false; var strGCV1 = String.Empty; var strGCV2 = String.Empty;
                  var curObj = Current.Objects[oId.Value];
                  if (oStObjs.m_Ist.ContainsKey(Current.Objects[oId.Value].CurrentCode))
                  {
                    strGCV1 = string.Join("\n", oStObjs.m_Ist[curObj.CurrentCode].Geteilt.Select(value => string.Format("{0} {1} {2}", value.Key, value.Value, Main.GetTypusName(value.Key))));
                  }
                  if (oStObjs.m_Soll.ContainsKey(Current.Objects[oId.Value].CorrectCode))
                  {
                    strGCV2 = string.Join("\n", oStObjs.m_Soll[curObj.CorrectCode].Geteilt.Select(value => string.Format("{0} {1} {2}", value.Key, value.Value, Main.GetTypusName(value.Key))));
                  }

                  // Example: shares 0.501 and 0.5025 differ by 0.0015, which is under 0.002, so
                  // they count as equal.
                  bool bEqualTests(double val1, double val2) => Math.Abs(val1 - val2) < 0.002;

                  if (string.Equals(strGCV1, strGCV2))
                  {
                    bEqualGCVs = true;
                  }
                  // Compares Ist and Soll shares index by index. Where the values differ beyond
                  // tolerance but TIndx matches, it adds an SBDATUM entry carrying the Ist share
                  // and a GCV entry carrying both TIndx values. The Soll Teile and TIndx lists are
                  // read with the same index, so they need at least as many entries as the Ist
                  // Teile.
                  if (oStObjs.m_Soll.ContainsKey(Current.Objects[oId.Value].CorrectCode) && oStObjs.m_Ist.ContainsKey(Current.Objects[oId.Value].CurrentCode))
                  {
                    int iIdx = 0;
                    foreach (var oVal in oStObjs.m_Ist[Current.Objects[oId.Value].CurrentCode].Teile)
                    {
                      bool bOK = bEqualTests(oVal, oStObjs.m_Soll[Current.Objects[oId.Value].CorrectCode].Teile[iIdx]);
                      if (bOK == false && oStObjs.m_Ist[Current.Objects[oId.Value].CurrentCode].TIndx[iIdx] == oStObjs.m_Soll[Current.Objects[oId.Value].CorrectCode].TIndx[iIdx])
                      {
                        double teile = oStObjs.m_Ist[Current.Objects[oId.Value].CurrentCode].Teile[iIdx];
                        listmarks.Add(new StatisticError("Gebietsanteile", strGCV1, "Gebietsanteile entsprechen Sollvorgabe", StatisticErrorType.SBDATUM)
                        {
                          DefBlocKScale = teile,
                          DefBlocKScaleMin = teile,
                          DefLat = teile.ToString(),
                          DefLong = ""
                        });
                        listmarks.Add(new StatisticError("Gebietsanteile", strGCV2, "Gebietsanteile entsprechen Sollvorgabe", StatisticErrorType.GCV)
                        {
                          TxtX = oStObjs.m_Ist[Current.Objects[oId.Value].CurrentCode].TIndx[iIdx],
                          TxtY = oStObjs.m_Soll[Current.Objects[oId.Value].CorrectCode].TIndx[iIdx],
                        });
                      }
                      iIdx++;
                    }
                  }

                  if (oPoly != null) using (oPoly.ForWrite())
                    {
                      double dArea = oPoly.Area;
                      // Island checks run only when an Ist entry exists, the object has a nonzero
                      // IslArea, and Ausdehnung differs from Fläche.
                      if (oStObjs.m_Ist.ContainsKey(Current.Objects[oId.Value].CurrentCode) && Current.Objects[oId.Value].IslArea != 0.0 &&
                          oStObjs.m_Ist[Current.Objects[oId.Value].CurrentCode].Ausdehnung != oStObjs.m_Ist[Current.Objects[oId.Value].CurrentCode].Fläche)
                      {
                        // Only polylines with a nonzero area below 700000 are checked.
                        double dMyArea = oPoly.Area; if (dMyArea < 700000.0 && dMyArea != 0.0)
                        {
                          // With more than one key in Geteilt and differing share texts,
                          // ANLERS_MIX is added when the area is under 80 % of Max. Example: Max
                          // 1000 gives a limit of 800, so an area of 750 is flagged.
                          if (oStObjs.m_Ist[Current.Objects[oId.Value].CurrentCode].Geteilt.Keys.Count > 1)
                          {
                            if (bEqualGCVs == false)
                            {
                              double dVal = oStObjs.m_Ist[Current.Objects[oId.Value].CurrentCode].Max.Value;
                              if (dMyArea < dVal / 100.0 * 80.0) listmarks.Add(new StatisticError(strExtraInfo, "Anlers " + Version.Name + " mit Inselproblem", "Es liegen mehrere " + Version.Name + "-Flächen auf dem Untergrund. Der Anlers " + Version.Name + " dürfen aber nur rein nach der flächenmäßig dominanten Gebietsart bzw. nur rein nach der räumlich dominanten Gebietsart ausgerichtet werden. Ihre Anlersfläche ist verschwindend gering zu dem Untergrund, den Sie markiert haben, " + ScProduct.ScUserName + "! In aller Regel müssen sie noch was am räumlichen Layout ändern", 0.55, StatisticErrorType.ANLERS_MIX));

                              // Compares the area without islands, Area minus IslFlaeche, with 80
                              // % of the area left after subtracting Fläche; a smaller value adds
                              // the error typed by the object's Code through Statistic.TypusIndex.
                              if (Current.Objects[oId.Value].IslArea != 0.0 && dMyArea - Current.Objects[oId.Value].IslFlaeche < (dArea - oStObjs.m_Ist[Current.Objects[oId.Value].CurrentCode].Fläche) / 100.0 * 80.0)
                                listmarks.Add(new StatisticError(strExtraInfo, "Ohne-Inseln-Problem", "Bei diesem " + Version.Name + "-Typ müssen mindestens 80% der Untergrundfläche von Flächen gefüllt sein. Bitte prüfen Sie möglichst schnell, ob Teilflächen nicht bereits durch angrenzende Typen hinreichend aufgefüllt sind. Sie sollten dann diese Teilfläche löschen!", Statistic.TypusIndex[Current.Objects[oId.Value].Code]));
                            }
                          }
                          // A coverage gap is reported when islands exist, Geteilt has several
                          // keys and Nichtschlüssel is not empty; the message lists each key as
                          // "Name [key]TypusName" on its own line.
                          if (Current.Objects[oId.Value].IslArea != 0.0 && oStObjs.m_Ist[Current.Objects[oId.Value].CurrentCode].Geteilt.Keys.Count > 1 && oStObjs.m_Ist[Current.Objects[oId.Value].CurrentCode].Nichtschlüssel.Count > 0)
                          {
                            string strKeyList = Version.Name + "-Gebiete an dieser Stelle:";
                            var colKeys = oStObjs.m_Ist[Current.Objects[oId.Value].CurrentCode].Geteilt.Keys;
                            if (colKeys != null)
                            {
                              foreach (string strKey in colKeys) strKeyList = strKeyList + "\r\n" + Version.Name + " [" + strKey + "]" + Main.GetTypusName(strKey);
                            }
                            listmarks.Add(new StatisticError(strKeyList, "Anlers " + Version.Name + " Deckungslücke", Version.Name + "-Flächen ohne moderierende Hintergrundfarbe!Der räumlich im Datenmodell dominierende " +
                             Version.Name + "-Typ muss auf der Fläche jeweils den Hintergrund bestimmen. Bitte prüfen Sie möglichst schnell, welches " + Version.Name + " diese Aufgabe übernehmen soll. Neben räumlich dominanten " + Version.Name + "-Gebieten dürfen es aber such flächenmäßig dominante " + Version.Name + "-Gebiete sein. Dazu definieren Sie bitte einfach die räumliche Lage Ihrer " + Version.Name + "-Typen neu und legen dann ein entsprechendes " + Version.Name + "-Grundgebiet unten darunter an, " + ScProduct.ScUserName + "!", Statistic.TypusIndex[Current.Objects[oId.Value].Code]));
                          }
                        }
                      }
                      // The minimum-area check runs only when ReadErrors is on and the profile
                      // value PlGebSize is true (default "False"); it flags areas above 0 but
                      // below HypsometricArea[0].
                      if (Statistic.ReadErrors &&
                          Std.CSVToBool(ScProduct.ScProfileVal(Version.ProfilKey, "PlGebSize", "False")) &&
                          dArea > 0.0 && dArea < Version.HypsometricArea[0])
                        listmarks.Add(new StatisticError(String.Format("Flächeninhalt: {0: ##0.000} m²", dArea), "Triviales " + Version.Name + "-Objekt gefunden", Version.Name + "-Flächen müssen mindestens so eine Ausdehnung haben, damit sie gerendert werden können. Zudem wird mindestens eine Fläche erwartet, aus der später " + Version.Name + "-Höhe, Volumen oder weitere Kenngrößen aggregiert werden können. Ihre " + Version.Name + "-Fläche ist kleiner als "
                         + String.Format("{0: ##0.000}", Version.HypsometricArea[0]) + " m². Sie sollten überprüfen, ob die Fläche nicht einfach von den Nutzern unbemerkt gezeichnet wurde. Sie können solche Flächen löschen, wenn es verantwortungsvoll ist", StatisticErrorType.UNNECESSARY));
                    }
                  _SuppressRebuildList = false;
                }
                // Markers are drawn only while ReadErrors is on and the list is not empty. The
                // datum note is appended to QuickGVPlan once per such row, so several rows append
                // it several times.
                if (Statistic.ReadErrors && listmarks.Count > 0)
                {
                  oPoly.MarkErrors(Docs.CurrentDoc, listmarks);
                  if (!hDatums1.LayerHasDraw) Statistic.QuickGVPlan += "\r\n" + "Lage der Datumsanschlüsse: Es liegen noch keine Zusatzdefinitionen vor, die für die Cockpit-Anzeige in der Spalte <<Datums>> verwendet werden könnten";
                }
              }
            }
          });
        // After the transaction, a tree rebuild without the list runs only if a deleted object was
        // found.
        if (_HasDeletedObjects) { _SuppressRebuildList = true; RebuildTree(true); _SuppressRebuildList = false; UpdateStatus(); }
        _SuppressRebuildTree = false; _HasDeletedObjects = false;
      }
      else
        ShowNoSelected();
      // Refreshes the screen through the palette's current statistic document so the new markers
      // appear.
      StatisticPalette.CurrentStatistic.AcadDoc.Editor.UpdateScreen();
      AcadApp.SetFocusToAutoCAD();
    }

    /// <summary>
    /// Removes every error marker from the current drawing under a document lock, then refreshes
    /// the screen.
    /// </summary>
    private void mnuViewNoError_Click(object sender, EventArgs e)
    {
      Document CurrentDoc = Docs.CurrentDoc;
      using (CurrentDoc.LockDocument())
      {
        PlineErrorMarkerCollection.RemoveAll(CurrentDoc, true);
      }
      CurrentDoc.Editor.UpdateScreen(); AcadApp.SetFocusToAutoCAD();
    }

    /// <summary>
    /// Switches the object profile of the given rows. The old profile comes from the tree: no node,
    /// the root "*" or an unnamed node mean the active profile, a top-level node its own name, and
    /// a child node its parent's name. Only for a child node must the chosen profile differ from
    /// the old one; otherwise a cancelled or unchanged choice still proceeds.
    /// </summary>
    private void SetProfile(List<ListViewItem> lstItems)
    {
      if (lstItems.Count > 0)
      {
        var strActiveId = ObjectProfiles.ActiveProfileID; string strOldId;
        bool bHoldProf = true;
        TreeNode oNode = treeStructure.SelectedNode;
        if (oNode == null || oNode.Name == "*" || oNode.Name == "") strOldId = strActiveId;
        else
        {
          TreeNode tnSeek;
          if ((tnSeek = oNode.Parent) == null) strOldId = oNode.Name;
          else
          {
            bHoldProf = false;
            strOldId = tnSeek.Name;
          }
        }
        string strNewProf = null;
        // A null result means no profile was chosen, and nothing changes.
        var p = ObjectProfiles.Select(ObjectProfiles.Installed[strOldId], false);
        if (p != null) strNewProf = p.ID;
        if (strNewProf != null && (bHoldProf || strNewProf != strOldId))
        {
          txtInfo.Text = "Ich tausche an den gewählten Objekten das Objektprofil ...";
          pgProgress.Minimum = 0; pgProgress.Value = 0; pgProgress.Maximum = lstItems.Count; pgProgress.Visible = true;
          ObjectId? oId = null;
          using (Docs.CurrentDoc.LockDocument())
            TransactionHelper.Run(delegate
            {
              foreach (ListViewItem Row in lstItems)
              {
                var sObj = GetObject(Row);
                if (sObj != null)
                {
                  oId = (ObjectId)sObj;
                  // Only LWPOLYLINE entities are switched, yet the bar advances for every row,
                  // including unresolved ones.
                  if (oId.Value.ObjectClass.DxfName == "LWPOLYLINE")
                  {
                    var oLW = (Polyline)oId.Value.GetObject(OpenMode.ForWrite);
                    oLW.SwitchProfile(strNewProf);
                  }
                }
                pgProgress.Increment(1);
              }
            });
          _HasDeletedObjects = false; _SuppressRebuildList = false; _SuppressRebuildTree = false;
          // Clears all rebuild flags and then runs the same full rebuild as the Rebuild button.
          pgProgress.Value = 0; pgProgress.Visible = false; pbRebuild_Click(null, null);
        }
      }
      else ShowNoSelected();
      AcadApp.SetFocusToAutoCAD();
    }

    /// <summary>
    /// Checks exactly one item per filter menu for indices 0 to 11. The status-bar label copies
    /// item 0 for filter 0 and item _LastFilter + 1 otherwise; for example, filter 3 takes item 4
    /// of mnuViewFilter.
    /// </summary>
    private void UpdateFilter()
    {
      mnuViewFilterNone.Checked = _LastFilter == 0;
      mnuViewFilterData.Checked = _LastFilter == 1;
      mnuViewFilterProfile.Checked = _LastFilter == 2;
      mnuViewFilterLayout.Checked = _LastFilter == 3;
      mnuViewFilterTopol.Checked = _LastFilter == 4;
      mnuViewFilterOpen.Checked = _LastFilter == 5;
      mnuViewFilterObject.Checked = _LastFilter == 6;
      mnuViewFilter2Points.Checked = _LastFilter == 7;
      mnuViewFilterSmallArea.Checked = _LastFilter == 8;
      mnuViewFilterSmallLength.Checked = _LastFilter == 9;
      mnuViewFilterDoubled.Checked = _LastFilter == 10;
      mnuViewFilterInvalidPolygon.Checked = _LastFilter == 11;

      mnuSBNone.Checked = _LastFilter == 0;
      mnuSBData.Checked = _LastFilter == 1;
      mnuSBProfile.Checked = _LastFilter == 2;
      mnuSBLayout.Checked = _LastFilter == 3;
      mnuSBTopol.Checked = _LastFilter == 4;
      mnuSBOpen.Checked = _LastFilter == 5;
      mnuSBObject.Checked = _LastFilter == 6;
      mnuSB2Points.Checked = _LastFilter == 7;
      mnuSBSmallArea.Checked = _LastFilter == 8;
      mnuSBSmallLength.Checked = _LastFilter == 9;
      mnuSBDoubled.Checked = _LastFilter == 10;
      mnuSBInvalidPolygon.Checked = _LastFilter == 11;
      if (_LastFilter == 0) mnuSBFilter.Text = mnuViewFilter.DropDownItems[0].Text;
      else mnuSBFilter.Text = mnuViewFilter.DropDownItems[_LastFilter + 1].Text;
    }

    /// <summary>
    /// Acts only on a change of value: it saves the index, updates both menus and refills the list.
    /// Choosing the active filter again does nothing.
    /// </summary>
    private void UpdateFilter(int nFilter)
    {
      if (nFilter != _LastFilter)
      {
        _LastFilter = nFilter;
        ScProduct.ScSubKeyValueSet("\\ScAnalysis", "ScStatisticLastFilter", nFilter);
        UpdateFilter(); RebuildList();
      }
    }

    private void ShowNoSelected()
    {
      MsgBox.ShowHint("Leider kann ich die gewünschte Aktion nicht ausführen, da in der gewählten Kategorie entweder keine Objekte enthalten oder ausgewählt sind, " + ScProduct.ScUserName + "!\n" + "Bitte wählen Sie zunächst ein Objektprofil oder eine " + Version.Name + "-Objektdefinition bzw. markieren die zu bearbeitenden Elemente in der Liste!", "Keine Objekte ausgewählt");
    }

    /// <summary>
    /// Example: 120 objects, 40 listed rows and 3 selected give "120 …-Objekte gefunden; 40
    /// ausgefiltert; 3 ausgewählt"; without a Current statistic the text is emptied.
    /// </summary>
    private void UpdateStatus()
    {
      if (Current != null) txtInfo.Text = Current.Objects.Count.ToString() + " " + Version.Name + "-Objekt" +
          (Current.Objects.Count == 1 ? "" : "e") + " gefunden; " + lstObjectList.Items.Count.ToString() +
          " ausgefiltert; " + lstObjectList.SelectedIndices.Count.ToString() + " ausgewählt";
      else txtInfo.Text = "";
    }
  }
}
