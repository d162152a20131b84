/*
 * Shows the used object definitions of the palette's current statistic as one list row each, with
 * a status icon, code, profile name, designation and count, and exports the same data to a text
 * file, a dBase table, Excel or OpenOffice Calc. All data comes from
 * StatisticPalette.CurrentStatistic through the Current property. Rebuild clears and refills the
 * list from Current.UsedDefinitions. A column click sorts that shared collection in place and then
 * rebuilds, so exports follow the order on screen. OnLoad creates the columns and fills the image
 * list whose keys Add chooses, so icons and the column resizing only work once the control has
 * loaded.
 */
#region "Imports"
using braraVia.AutoCAD;
using braraVia.Analyse;
using braraVia.Common;
using braraVia.Office;
using braraVia.Properties;
using Version = braraVia.Properties.Version;
using Autodesk.AutoCAD.DatabaseServices;
using AnchorStyles = System.Windows.Forms.AnchorStyles;
using ColumnClickEventArgs = System.Windows.Forms.ColumnClickEventArgs;
using ColumnHeader = System.Windows.Forms.ColumnHeader;
using ColumnHeaderStyle = System.Windows.Forms.ColumnHeaderStyle;
using ContainerControl = System.Windows.Forms.ContainerControl;
using ControlEventArgs = System.Windows.Forms.ControlEventArgs;
using Control = System.Windows.Forms.Control;
using DialogResult = System.Windows.Forms.DialogResult;
using Encoding = System.Text.Encoding;
using EventArgs = System.EventArgs;
using Exception = System.Exception;
using File = System.IO.File;
using HorizontalAlignment = System.Windows.Forms.HorizontalAlignment;
using IContainer = System.ComponentModel.IContainer;
using Image = System.Drawing.Image;
using ImageList = System.Windows.Forms.ImageList;
using Keys = System.Windows.Forms.Keys;
using ListView = System.Windows.Forms.ListView;
using ListViewItem = System.Windows.Forms.ListViewItem;
using MemoryStream = System.IO.MemoryStream;
using Message = System.Windows.Forms.Message;
using RenderMode = System.Windows.Forms.ToolStripRenderMode;
using ResourceManager = System.Resources.ResourceManager;
using Stream = System.IO.Stream;
using StreamWriter = System.IO.StreamWriter;
using ToolStripGripStyle = System.Windows.Forms.ToolStripGripStyle;
using ToolStripItemAlignment = System.Windows.Forms.ToolStripItemAlignment;
using ToolStripItemDisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle;
using ToolStripProgressBar = System.Windows.Forms.ToolStripProgressBar;
using ToolStripStatusLabel = System.Windows.Forms.ToolStripStatusLabel;
using Type = System.Type;
using UserControl = System.Windows.Forms.UserControl;
using View = System.Windows.Forms.View;
using ToolStrip = System.Windows.Forms.ToolStrip;
using ToolStripButton = System.Windows.Forms.ToolStripButton;
using ComponentResourceManager = System.ComponentModel.ComponentResourceManager;
using StatusStrip = System.Windows.Forms.StatusStrip;
#endregion
namespace braraVia.Forms
{
	/// <summary>
	/// Die Übersicht über die Objekte in einer Zeichnungsdatei
	/// </summary>
	public class StatisticOverview : UserControl
	{
		#region "Felder"
		/// <summary>
		/// Image keys "Error", "Unknown", "Folder", "Polygon", "Polyline" and "Point" are added in
		/// OnLoad and must match the strings Add assigns as the item's image key.
		/// </summary>
		private ImageList imgOverview;
		private ListView lstOverview;
		private ToolStrip buttonBar;
		private ToolStripButton pbText;
		private ToolStripButton pbdBase;
		private ToolStripButton pbExcel;
		private ToolStripButton pbOCalc;
		private ToolStripButton pbHelp;
		private ToolStripButton pbRebuild;
		private StatusStrip statusBar;
		/// <summary>
		/// Status text that Rebuild and Clear set and that the text export copies verbatim into its
		/// file header.
		/// </summary>
		private ToolStripStatusLabel txtInfo;
		/// <summary>
		/// Hidden on load and shown only while a spreadsheet export runs, stepping once per
		/// definition.
		/// </summary>
		private ToolStripProgressBar pgProgress;
		#endregion
		#region "Eigenschaften"
		/// <summary>
		/// Re-read from the palette on every access, so handlers always act on whatever statistic
		/// is current at that moment.
		/// </summary>
		private Statistic Current => StatisticPalette.CurrentStatistic;
		#endregion
		#region "Variablen"
		/// <summary>
		/// Flipped before each sort, so the first column click sorts descending (false is passed to
		/// Sort).
		/// </summary>
		private bool _Ascending = true;
		/// <summary>
		/// Holds the one-based column of the last click, matching the index passed to Sort.
		/// </summary>
		private int _LastColumn = 0;
		private IContainer components = null;
		#endregion
		#region "Öffentliche Arbeitsroutinen"
		/// <summary>
		/// Initialisiert die Übersicht
		/// </summary>
		public StatisticOverview()
		{
			InitializeComponent();
		}
		/// <summary>
		/// Leert die Übersicht
		/// </summary>
		public void Clear()
		{
			// Only the list and status text are reset; the current statistic and its sort order
			// are left untouched.
			txtInfo.Text = "Bitte klicken Sie auf die Schaltfläche Aktualisieren, um die Statistik für diese Zeichnung zu berechnen!";
			lstOverview.Items.Clear();
		}
		/// <summary>
		/// Aktualisiert die Übersicht
		/// </summary>
		public void Rebuild()
		{
			// With no statistic the method returns before clearing, so any rows already shown stay
			// visible.
			if (Current == null)
				return;
			// A German plural ending is appended unless a count is exactly 1, so 0 is plural too:
			// 1 object and 3 definitions give "1 <Name>-Objekt; 3 Objektdefinitionen".
			txtInfo.Text = Current.Objects.Count.ToString() + " " + Version.Name + "-Objekt" + (Current.Objects.Count == 1 ? "" : "e") + "; " + Current.UsedDefinitions.Count.ToString() + " Objektdefinition" + (Current.UsedDefinitions.Count == 1 ? "" : "en");
			lstOverview.Items.Clear();

			// Rows appear in collection order, which is whatever the last OnColumnClick sort left.
			foreach (ScStatisticObjDef definition in Current.UsedDefinitions)
				Add(definition);
		}
		#endregion
		#region "Arbeitsroutinen"
		/// <summary>
		/// Builds and appends one row; the returned item count is not used by Rebuild.
		/// </summary>
		private int Add(ScStatisticObjDef oDef)
		{
			// Any error code that is not OK and carries neither the Touched nor the NewEntry flag
			// keeps the "Error" icon.
			string mType = "Error";
			// Either flag alone is enough for "Unknown", whatever other bits the error code also
			// holds.
			if ((oDef.ErrorCode & SelraTix.ScDataState.Touched) == SelraTix.ScDataState.Touched ||
				(oDef.ErrorCode & SelraTix.ScDataState.NewEntry) == SelraTix.ScDataState.NewEntry)
				mType = "Unknown";
			else if (oDef.ErrorCode == SelraTix.ScDataState.OK)
			{
				// An OK definition that is not valid also shows "Unknown"; a valid one with a
				// geometry type other than polygon, line or point gets the folder icon.
				if (!(oDef.IsValid))
					mType = "Unknown";
				else
					switch (oDef.GeomDef)
					{
						case SelraTix.GeometryType.Poly: mType = "Polygon"; break;
						case SelraTix.GeometryType.Line: mType = "Polyline"; break;
						case SelraTix.GeometryType.Point: mType = "Point"; break;
						default: mType = "Folder"; break;
					}
			}

			// A null code becomes an empty label so the row text is never null.
			string mCode = oDef.Code;
			if (mCode == null) mCode = "";

			// Subitems must follow the column order created in OnLoad: key, profile, designation,
			// count.
			ListViewItem lstItem = new ListViewItem(mCode, mType);
			lstItem.SubItems.Add(oDef.ProfileName);
			lstItem.SubItems.Add(oDef.Typus);
			lstItem.SubItems.Add(oDef.Count.ToString());

			lstOverview.Items.Add(lstItem);

			return lstOverview.Items.Count;
		}
		#endregion

		#region "Event-Handler"
		/// <summary>
		/// Tastatur-basierte Aktualisierung der Übersicht.
		/// </summary>
		protected override bool ProcessCmdKey(ref Message msgWin, Keys keyData)
		{
			// F5 rebuilds, and the key is still passed on to the base so normal command-key
			// handling continues.
			if (keyData == Keys.F5)
				Rebuild();
			return base.ProcessCmdKey(ref msgWin, keyData);
		}
		/// <summary>
		/// Reads a byte-array resource from the shared resource manager and decodes it into a
		/// Bitmap; the MemoryStream is left open, which a GDI+ Bitmap built from a stream needs for
		/// its whole lifetime.
		/// </summary>
		private Image GetNet10Icon(string resourceName)
		{
			byte[] iconBytes = (byte[])ImageResourceManager.GetObject(resourceName);
			return new System.Drawing.Bitmap(new MemoryStream(iconBytes));
		}
		private void OnLoad(object sender, EventArgs e)
		{
			pgProgress.Visible = false;
			// These keys are the values Add writes as each item's image key; renaming one here
			// without Add leaves rows without an icon.
			imgOverview.Images.Add("Error", GetNet10Icon("icoError_bytes"));
			imgOverview.Images.Add("Unknown", GetNet10Icon("icoQuest_bytes"));
			imgOverview.Images.Add("Folder", GetNet10Icon("icoFolderClosed_bytes"));
			imgOverview.Images.Add("Polygon", GetNet10Icon("icoPolygon_bytes"));
			imgOverview.Images.Add("Polyline", GetNet10Icon("icoLine_bytes"));
			imgOverview.Images.Add("Point", GetNet10Icon("icoPoint_bytes"));
			// The designer images are replaced here by icons from the project resources.
			pbHelp.Image = GetNet10Icon("icoHelp_bytes");
			pbHelp.ToolTipText = "Zeigt die Hilfe zur " + Version.Name + "-Statistik an";
			pbdBase.Image = GetNet10Icon("icoDatabase_bytes");
			pbdBase.ToolTipText = "Exportiert die Übersicht in eine dBase-Datenbank";
			// Excel and Calc buttons stay hidden when the product is not installed, and their
			// icons are only loaded when visible.
			pbExcel.Visible = Excel.IsInstalled;
			if (pbExcel.Visible)
			{
				pbExcel.Image = GetNet10Icon("icoExcel_bytes");
				pbExcel.ToolTipText = "Exportiert die Übersicht in eine Microsoft " + Excel.ProductName + "-Tabelle";
			}
			pbOCalc.Visible = OOCalc.IsInstalled;
			if (pbOCalc.Visible)
			{
				pbOCalc.Image = GetNet10Icon("icoOoCalc_bytes");
				pbOCalc.ToolTipText = "Exportiert die Übersicht nach " + OOCalc.ProductName;
			}
			pbText.Image = GetNet10Icon("icoText_bytes");
			pbText.ToolTipText = "Exportiert die Übersicht in ein Text-Dokument";
			pbRebuild.Image = GetNet10Icon("icoRebuild_bytes");
			pbRebuild.ToolTipText = "Aktualisiert die Übersicht";
			// Columns are created here rather than in the designer, so indices 0 to 3 exist only
			// after load; OnSizeChanged reads them by index.
			lstOverview.Columns.Add("Schlüssel", 75, HorizontalAlignment.Left);
			lstOverview.Columns.Add("Profil", 75, HorizontalAlignment.Left);
			lstOverview.Columns.Add("Bezeichnung", 200, HorizontalAlignment.Left);
			lstOverview.Columns.Add("Anzahl", 50, HorizontalAlignment.Right);
			// Sorting and resizing are wired only after the columns exist; the direct call sizes
			// the designation column once for the initial size.
			lstOverview.ColumnClick += OnColumnClick;
			DisplayThemeExtension.ApplyTheme(this);
			base.SizeChanged += OnSizeChanged;
			OnSizeChanged(sender, e);
		}
		private void OnMouseOff(object sender, EventArgs e)
		{
			// Leaving the control clears the palette's KeepFocus flag and hands keyboard focus
			// back to AutoCAD.
			if (StatisticPalette.KeepFocus)
				StatisticPalette.KeepFocus = false;

			AcadApp.SetFocusToAutoCAD();
		}
		private void OnMouseEnter(object sender, EventArgs e)
		{
			// Exact type comparison, so derived control types do not match; a hovered menu item
			// focuses its owning strip, a list or tree view focuses itself.
			Type lastType = sender.GetType();
			if (lastType == typeof(System.Windows.Forms.ToolStripMenuItem)) //ToolBarMenue!
			{
				var mmItem = sender as System.Windows.Forms.ToolStripMenuItem;
				if ((mmItem != null) && (!(mmItem.Owner.Focused)))
					mmItem.Owner.Focus();
			}
			else if (lastType == typeof(ListView) || lastType == typeof(System.Windows.Forms.TreeView))
			{
				System.Windows.Forms.Control obj = sender as System.Windows.Forms.Control;
				if ((obj != null) && (!(obj.Focused)))
					obj.Focus();
			}
		}
		private void OnColumnClick(object sender, ColumnClickEventArgs e)
		{
			if (Current == null)
				return;
			// ColumnClick is zero-based while Sort gets a one-based index: clicking "Anzahl"
			// (e.Column 3) sorts by column 4.
			int mColumn = e.Column + 1;
			// The direction flips on every click, including the first click on a newly chosen
			// column.
			_Ascending = !(_Ascending);
			if (!(_LastColumn == mColumn))
				_LastColumn = mColumn;

			// Sorts the statistic's own collection, so the new order also drives all later
			// exports.
			Current.UsedDefinitions.Sort(mColumn, _Ascending);
			Rebuild();
		}
		private void OnSizeChanged(object sender, EventArgs e)
		{
			// Gives the designation column whatever width is left: at width 400, 400 - 22 = 378,
			// minus 75 + 75 + 50 = 200 leaves 178.
			int width = lstOverview.Size.Width - 22;
			int mCode = lstOverview.Columns[0].Width;
			int mProfile = lstOverview.Columns[1].Width;
			int mName = lstOverview.Columns[2].Width;
			int mMenge = lstOverview.Columns[3].Width;
			width = width - (mCode + mProfile + mMenge);
			// At 20 pixels or less the column keeps its previous width instead of collapsing.
			if (width > 20)
				lstOverview.Columns[2].Width = width;
		}
		private void pbText_Click(object sender, EventArgs e)
		{
			if (Current == null)
			{
				return;
			}
			else if (!(Current.HasScObjects))
			{
				MsgBox.ShowHint("In dieser Zeichnung sind keine " + Version.Name + "-Objekte enthalten, " + SelraTix.ScProduct.ScUserName + "!", "Übersicht nach " + Excel.ProductName + " exportieren");
				AcadApp.SetFocusToAutoCAD();
				return;
			}
			// The text file sits next to the drawing, with the drawing's extension replaced by
			// .txt.
			string mName = Current.AcadDoc.Name;
			string mTxtFile = FileSystem.FileNameReplaceExtension(mName, ".txt");
			// An existing file is deleted first; if that fails the error is shown, and the
			// File.Exists check below then skips writing.
			if (File.Exists(mTxtFile)) //Delete file prior to Export!
			{
				try
				{
					File.Delete(mTxtFile);
				}
				catch
				{
					MsgBox.ShowError("Ich kann die Datei " + mTxtFile + " nicht überschreiben, " + SelraTix.ScProduct.ScUserName + "!\nEntweder ist sie schreibgeschützt oder aktuell in Benutzung!", "Übersicht in eine Textdatei exportieren");
					AcadApp.SetFocusToAutoCAD();
				}
			}
			StreamWriter mStream = null;
			// Writing only happens when no file is present, that is, after a successful delete or
			// when none existed.
			if (!(File.Exists(mTxtFile)))
			{
				try
				{
					mStream = new StreamWriter(mTxtFile, false, Encoding.Default);
					mStream.WriteLine("Übersicht über die verwendeten Planzeichen in der Zeichnungsdatei");
					mStream.WriteLine(mName);
					mStream.WriteLine("~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~");
					// The header repeats the current status text, so it reflects the last Rebuild
					// or Clear.
					mStream.WriteLine(txtInfo.Text);
					mStream.WriteLine("~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~");
					mStream.WriteLine("Quellprofil\tCode\tTyp\tAnzahl\tBeschreibung");
					foreach (ScStatisticObjDef oDef in Current.UsedDefinitions)
					{
						string mStr = "";
						if (oDef.IsValid)
							mStr = SelraTix.GeometryTypeReader.DisplayName(oDef.GeomDef);

						// Tab-separated fields: profile, code, geometry display name (empty for
						// invalid definitions), count, designation; this order differs from the
						// list view.
						mStream.WriteLine(oDef.ProfileName.ToString() + "\t" + (oDef.Code ?? "") + "\t" + mStr + "\t" + oDef.Count.ToString() + "\t" + oDef.Typus.ToString());
					}
					// Any exception while creating or writing the file ends in the catch below,
					// which reports missing write access.
					mStream.Close();
					mStream.Dispose();
					if (MsgBox.Ask("Ich habe die Übersicht in die Datei " + mTxtFile + " exportiert, " + SelraTix.ScProduct.ScUserName + ".\nSoll ich das Dokument jetzt öffnen?", Version.Name + "-Statistik", false))
					{
						Windows.OpenFile(mTxtFile);
					}
					AcadApp.SetFocusToAutoCAD();
				}
				catch
				{
					MsgBox.ShowError("Ich kann die Datei " + mTxtFile + " nicht zum Schreiben öffnen, " + SelraTix.ScProduct.ScUserName + "!\nWahrscheinlich verfügen Sie nicht über genügend Schreibrechte!", "Übersicht in eine Textdatei exportieren");
					AcadApp.SetFocusToAutoCAD();
				}
			}
		}
		private void pbExcel_Click(object sender, EventArgs e)
		{
			if (Current == null)
			{
				return;
			}
			else if (!Current.HasScObjects)
			{
				MsgBox.ShowHint("In dieser Zeichnung sind keine " + Version.Name + "-Objekte enthalten, " + SelraTix.ScProduct.ScUserName + "!", "Übersicht exportieren");
				AcadApp.SetFocusToAutoCAD();
				return;
			}
			else if (!Excel.IsInstalled)
			{
				MsgBox.ShowError("Auf diesem Arbeitsplatz ist kein Microsoft Excel installiert, " + SelraTix.ScProduct.ScUserName + "!", "Übersicht exportieren");
				AcadApp.SetFocusToAutoCAD();
				return;
			}
			// The status text is saved here and restored after the export.
			var xMsg = txtInfo.Text;
			txtInfo.Text = "Ich exportiere die Übersicht nach Microsoft " + Excel.ProductName + "...";
			pgProgress.Minimum = 0;
			pgProgress.Maximum = Current.UsedDefinitions.Count;
			pgProgress.Value = 0;
			pgProgress.Visible = true;

			// One-based rows: title in row 1 (13 pt bold), drawing name in row 2 (not bold),
			// counts in rows 3 and 4 (size 11), row 5 left empty, bold header in row 6, data from
			// row 7.
			object xlApp = Excel.GetOrCreateInstance();
			object xlSheet = Excel.GetOrCreateSingleWorksheet(xlApp, "Übersicht");
			object xlCells = Excel.Get(xlSheet, "Cells");
			var mFormat = Excel.FormatOptions(13d, true);
			int mRow = 1;
			Excel.SetCellContent(xlCells, mRow, 1, "Übersicht über die " + Version.Name + "-Objekte", 1, mFormat);
			mFormat["Bold"] = false;
			mRow += 1;
			Excel.SetCellContent(xlCells, mRow, 1, "für die Zeichnung " + Current.AcadDoc.Name, 1, mFormat);
			mFormat["Size"] = 11.0;
			mRow += 1;
			Excel.SetCellContent(xlCells, mRow, 1, "Anzahl der " + Version.Name + "-Objekte: " + Current.Objects.Count.ToString(), 3, null);
			mRow += 1;
			Excel.SetCellContent(xlCells, mRow, 1, "Anzahl der verwendeten " + Version.Name + "-Planzeichen: " + Current.UsedDefinitions.Count.ToString(), 3, null);
			mRow += 1;
			mFormat["Bold"] = true;
			mRow += 1;
			Excel.SetCellContent(xlCells, mRow, 1, "Quellprofil", 1, mFormat);
			Excel.SetCellContent(xlCells, mRow, 2, "Code", 1, mFormat);
			Excel.SetCellContent(xlCells, mRow, 3, "Typ", 1, mFormat);
			Excel.SetCellContent(xlCells, mRow, 4, "Anzahl", 1, mFormat);
			Excel.SetCellContent(xlCells, mRow, 5, "Beschreibung", 1, mFormat);
			mFormat["Bold"] = false;
			mRow += 1;
			int mStartRow = mRow;
			foreach (ScStatisticObjDef oDef in Current.UsedDefinitions)
			{
				pgProgress.Value += 1;
				string mStr = "";
				if (oDef.IsValid)
					mStr = SelraTix.GeometryTypeReader.DisplayName(oDef.GeomDef);

				Excel.SetCellContent(xlCells, mRow, 1, oDef.ProfileName.ToString(), 3, mFormat);
				Excel.SetCellContent(xlCells, mRow, 2, oDef.Code ?? "", 3, mFormat);
				Excel.SetCellContent(xlCells, mRow, 3, mStr, 1, mFormat);
				Excel.SetCellContent(xlCells, mRow, 4, oDef.Count, 3, mFormat);
				Excel.SetCellContent(xlCells, mRow, 5, oDef.Typus.ToString(), 3, mFormat);
				mRow += 1;
			}
			// The autofit range runs from the header row (mStartRow - 1) to mRow, which after the
			// loop is one past the last data row, across columns A to E.
			object xlRange = Excel.Get(xlCells, "Range", "A" + (mStartRow - 1).ToString(), "E" + mRow.ToString());
			Excel.AutoFitRange(xlRange);
			pgProgress.Value = 0;
			pgProgress.Visible = false;
			txtInfo.Text = xMsg;
			// COM references are released in reverse order of acquisition, with the application
			// last.
			Excel.Release(xlRange);
			Excel.Release(xlCells);
			Excel.Release(xlSheet);
			Excel.Release(xlApp);
			MsgBox.ShowInfo("Ich habe die Übersicht nach Microsoft " + Excel.ProductName + " exportiert, " + SelraTix.ScProduct.ScUserName + ".", "");
			AcadApp.SetFocusToAutoCAD();
		}
		private void pbOCalc_Click(object sender, EventArgs e)
		{
			if (Current == null)
			{
				return;
			}
			else if (!Current.HasScObjects)
			{
				MsgBox.ShowHint("In dieser Zeichnung sind keine " + Version.Name + "-Objekte enthalten, " + SelraTix.ScProduct.ScUserName + "!", "Übersicht exportieren");
				AcadApp.SetFocusToAutoCAD();
				return;
			}
			else if (!OOCalc.IsInstalled)
			{
				MsgBox.ShowError("Auf diesem Arbeitsplatz ist kein OpenOffice StarCalc installiert, " + SelraTix.ScProduct.ScUserName + "!", "Übersicht exportieren");
				AcadApp.SetFocusToAutoCAD();
				return;
			}
			var xMsg = txtInfo.Text;
			txtInfo.Text = "Ich exportiere die Übersicht nach " + OOCalc.ProductName + "...";
			pgProgress.Minimum = 0;
			pgProgress.Maximum = Current.UsedDefinitions.Count;
			pgProgress.Value = 0;
			pgProgress.Visible = true;

			// Calc rows and columns are zero-based, so the same layout puts the title at row 0,
			// the header at row 5 and data from row 6.
			object oDoc = OOCalc.New();
			object oSheet = OOCalc.GetOrCreateSingleWorksheet(oDoc, "Übersicht");
			// The format dictionary is changed in place between rows; CharWeight switches between
			// 150 for the title and header and 100 for the other rows.
			var mFormat = OOCalc.FormatOptions(13d, 150d);
			int Row = 0;
			OOCalc.SetCellContent(oSheet, Row, 0, "Übersicht über die " + Version.Name + "-Objekte", true, mFormat);
			mFormat["CharWeight"] = 100.0;
			Row += 1; //Row[1, "A"]
			OOCalc.SetCellContent(oSheet, Row, 0, "für die Zeichnung " + Current.AcadDoc.Name, true, mFormat);
			mFormat["CharHeight"] = 10.0;
			Row += 1; //Row[2, "A"]
			OOCalc.SetCellContent(oSheet, Row, 0, "Anzahl der " + Version.Name + "-Objekte: " + Current.Objects.Count.ToString(), true, mFormat);
			Row += 1; //Row[3, "A"]
			OOCalc.SetCellContent(oSheet, Row, 0, "Anzahl der verwendeten " + Version.Name + "-Planzeichen: " + Current.UsedDefinitions.Count.ToString(), true, mFormat);
			Row += 1; //Row[4, "A"]
			mFormat["CharWeight"] = 150.0;
			Row += 1; // Row[5, "A"]
			OOCalc.SetCellContent(oSheet, Row, 0, "Quellprofil", true, mFormat);
			OOCalc.SetCellContent(oSheet, Row, 1, "Code", true, mFormat);
			OOCalc.SetCellContent(oSheet, Row, 2, "Typ", true, mFormat);
			OOCalc.SetCellContent(oSheet, Row, 3, "Anzahl", true, mFormat);
			OOCalc.SetCellContent(oSheet, Row, 4, "Beschreibung", true, mFormat);
			mFormat["CharWeight"] = 100.0;
			Row += 1; // Row[6, "A"]
			int mStartRow = Row;
			foreach (ScStatisticObjDef oDef in Current.UsedDefinitions)
			{
				pgProgress.Value += 1;
				string mStr = "";
				if (oDef.IsValid)
					mStr = SelraTix.GeometryTypeReader.DisplayName(oDef.GeomDef);

				OOCalc.SetCellContent(oSheet, Row, 0, oDef.ProfileName.ToString(), true, mFormat);
				OOCalc.SetCellContent(oSheet, Row, 1, oDef.Code ?? "", true, mFormat);
				OOCalc.SetCellContent(oSheet, Row, 2, mStr, true, mFormat);
				OOCalc.SetCellContent(oSheet, Row, 3, oDef.Count, true, mFormat);
				OOCalc.SetCellContent(oSheet, Row, 4, oDef.Typus.ToString(), true, mFormat);
				Row += 1;
			}
			// Unlike the Excel export this range starts at the first data row, not the header, and
			// ends one row past the last data row, across columns 0 to 4.
			object oRange = OOCalc.Do(oSheet, "GetCellRangeByPosition", 0, mStartRow, 4, Row);
			OOCalc.AutoFitColumns(oRange, -1, -1);
			pgProgress.Value = 0;
			pgProgress.Visible = false;
			txtInfo.Text = xMsg;
			Excel.Release(oRange);
			Excel.Release(oSheet);
			Excel.Release(oDoc);
			MsgBox.ShowInfo("Ich habe die Übersicht nach " + OOCalc.ProductName + " exportiert, " + SelraTix.ScProduct.ScUserName + ".", "");
			AcadApp.SetFocusToAutoCAD();
		}
		private void pbdBase_Click(object sender, EventArgs e)
		{
			if (Current == null)
				return;
			// The dBase export is delegated entirely; a null result means no file, and then
			// nothing is shown and focus is not returned.
			string mTable = Export.ReportSummaryDatabase(null);
			if (mTable != null)
			{
				if (MsgBox.Ask("Ich habe die Übersicht in die Datei " + mTable + " exportiert, " + SelraTix.ScProduct.ScUserName + ".\nSoll ich das Dokument jetzt öffnen?", Version.Name + "-Statistik", false))
				{
					Windows.OpenFile(mTable);
				}
				AcadApp.SetFocusToAutoCAD();
			}
		}
		private void pbRebuild_Click(object sender, EventArgs e)
		{
			// Rebuilding goes through the palette, which recalculates the statistic rather than
			// just refilling this list from the current data.
			StatisticPalette.Rebuild(true);
		}
		private void pbHelp_Click(object sender, EventArgs e)
		{
			// Opens the help topic for the statistic with this control as owner.
			ScHelp.Show(this, "c_SCSTATISTIC");
		}
		#endregion

		#region "Visual Studio Project-Designer generierter Code"
		/// <summary>
		/// Disposing the designer container also disposes the image list created with it.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}
		/// <summary>
		/// Designer layout: each button's Click goes to its handler, every button, the list and the
		/// control share OnMouseEnter, Load runs OnLoad and MouseLeave runs OnMouseOff; the
		/// progress value of 50 is never seen because OnLoad hides the bar.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			ComponentResourceManager resources = new ComponentResourceManager(typeof(StatisticOverview));
			this.imgOverview = new ImageList(this.components);
			this.lstOverview = new ListView();
			this.buttonBar = new ToolStrip();
			this.pbText = new ToolStripButton();
			this.pbdBase = new ToolStripButton();
			this.pbExcel = new ToolStripButton();
			this.pbOCalc = new ToolStripButton();
			this.pbHelp = new ToolStripButton();
			this.pbRebuild = new ToolStripButton();
			this.statusBar = new StatusStrip();
			this.txtInfo = new ToolStripStatusLabel();
			this.pgProgress = new ToolStripProgressBar();
			this.buttonBar.SuspendLayout();
			this.statusBar.SuspendLayout();
			this.SuspendLayout();
			//
			// imgOverview
			//
			this.imgOverview.ColorDepth = System.Windows.Forms.ColorDepth.Depth8Bit;
			this.imgOverview.ImageSize = new System.Drawing.Size(16, 16);
			this.imgOverview.TransparentColor = System.Drawing.Color.Transparent;
			//
			// lstOverview
			//
			this.lstOverview.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom) 
			| AnchorStyles.Left 
			| AnchorStyles.Right;
			this.lstOverview.FullRowSelect = true;
			this.lstOverview.HideSelection = false;
			this.lstOverview.LabelWrap = false;
			this.lstOverview.Location = new System.Drawing.Point(4, 28);
			this.lstOverview.MultiSelect = false;
			this.lstOverview.Name = "lstOverview";
			this.lstOverview.ShowItemToolTips = true;
			this.lstOverview.Size = new System.Drawing.Size(393, 143);
			this.lstOverview.SmallImageList = this.imgOverview;
			this.lstOverview.TabIndex = 0;
			this.lstOverview.UseCompatibleStateImageBehavior = false;
			this.lstOverview.View = View.Details;
			this.lstOverview.MouseEnter += this.OnMouseEnter;
			//
			// buttonBar
			//
			this.buttonBar.GripStyle = ToolStripGripStyle.Hidden;
			this.buttonBar.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
				this.pbText,
				this.pbdBase,
				this.pbExcel,
				this.pbOCalc,
				this.pbHelp,
				this.pbRebuild});
			this.buttonBar.Location = new System.Drawing.Point(0, 0);
			this.buttonBar.Name = "buttonBar";
			this.buttonBar.Size = new System.Drawing.Size(400, 25);
			this.buttonBar.TabIndex = 8;
			//
			// pbText
			//
			this.pbText.DisplayStyle = ToolStripItemDisplayStyle.Image;
			this.pbText.Image = (System.Drawing.Image)(resources.GetObject("pbText.Image"));
			this.pbText.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.pbText.Name = "pbText";
			this.pbText.Size = new System.Drawing.Size(23, 22);
			this.pbText.Click += this.pbText_Click;
			this.pbText.MouseEnter += this.OnMouseEnter;
			//
			// pbdBase
			//
			this.pbdBase.DisplayStyle = ToolStripItemDisplayStyle.Image;
			this.pbdBase.Image = (System.Drawing.Image)(resources.GetObject("pbdBase.Image"));
			this.pbdBase.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.pbdBase.Name = "pbdBase";
			this.pbdBase.Size = new System.Drawing.Size(23, 22);
			this.pbdBase.Click += this.pbdBase_Click;
			this.pbdBase.MouseEnter += this.OnMouseEnter;
			//
			// pbExcel
			//
			this.pbExcel.DisplayStyle = ToolStripItemDisplayStyle.Image;
			this.pbExcel.Image = (System.Drawing.Image)(resources.GetObject("pbExcel.Image"));
			this.pbExcel.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.pbExcel.Name = "pbExcel";
			this.pbExcel.Size = new System.Drawing.Size(23, 22);
			this.pbExcel.Click += this.pbExcel_Click;
			this.pbExcel.MouseEnter += this.OnMouseEnter;
			//
			// pbOCalc
			//
			this.pbOCalc.DisplayStyle = ToolStripItemDisplayStyle.Image;
			this.pbOCalc.Image = (System.Drawing.Image)(resources.GetObject("pbOCalc.Image"));
			this.pbOCalc.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.pbOCalc.Name = "pbOCalc";
			this.pbOCalc.Size = new System.Drawing.Size(23, 22);
			this.pbOCalc.Click += this.pbOCalc_Click;
			this.pbOCalc.MouseEnter += this.OnMouseEnter;
			//
			// pbHelp
			//
			this.pbHelp.Alignment = ToolStripItemAlignment.Right;
			this.pbHelp.DisplayStyle = ToolStripItemDisplayStyle.Image;
			this.pbHelp.Image = (System.Drawing.Image)(resources.GetObject("pbHelp.Image"));
			this.pbHelp.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.pbHelp.Name = "pbHelp";
			this.pbHelp.Size = new System.Drawing.Size(23, 22);
			this.pbHelp.Click += this.pbHelp_Click;
			this.pbHelp.MouseEnter += this.OnMouseEnter;
			//
			// pbRebuild
			//
			this.pbRebuild.Alignment = ToolStripItemAlignment.Right;
			this.pbRebuild.DisplayStyle = ToolStripItemDisplayStyle.Image;
			this.pbRebuild.Image = (System.Drawing.Image)(resources.GetObject("pbRebuild.Image"));
			this.pbRebuild.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.pbRebuild.Name = "pbRebuild";
			this.pbRebuild.Size = new System.Drawing.Size(23, 22);
			this.pbRebuild.Click += this.pbRebuild_Click;
			this.pbRebuild.MouseEnter += this.OnMouseEnter;
			//
			// statusBar
			//
			this.statusBar.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
				this.txtInfo,
				this.pgProgress});
			this.statusBar.Location = new System.Drawing.Point(0, 178);
			this.statusBar.Name = "statusBar";
			this.statusBar.RenderMode = RenderMode.ManagerRenderMode;
			this.statusBar.Size = new System.Drawing.Size(400, 22);
			this.statusBar.TabIndex = 9;
			//
			// txtInfo
			//
			this.txtInfo.Name = "txtInfo";
			this.txtInfo.Size = new System.Drawing.Size(0, 17);
			//
			// pgProgress
			//
			this.pgProgress.Name = "pgProgress";
			this.pgProgress.Size = new System.Drawing.Size(100, 16);
			this.pgProgress.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
			this.pgProgress.Value = 50;
			//
			// StatisticOverview
			//
			this.Controls.Add(this.statusBar);
			this.Controls.Add(this.buttonBar);
			this.Controls.Add(this.lstOverview);
			this.Name = "StatisticOverview";
			this.Size = new System.Drawing.Size(400, 200);
			this.Load += this.OnLoad;
			this.MouseEnter += this.OnMouseEnter;
			this.MouseLeave += this.OnMouseOff;
			this.buttonBar.ResumeLayout(false);
			this.buttonBar.PerformLayout();
			this.statusBar.ResumeLayout(false);
			this.statusBar.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		
		// 
		// Cache resource manager to avoid repeated initialization
		// 
		private static readonly ResourceManager ImageResourceManager = braraVia.Properties.Resources.ResourceManager;
		#endregion
	}
}
