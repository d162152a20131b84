/*
 * Edits import schemes, which map XPlanGML classes to SelraTix plan symbols. Every read and write
 * goes to the SQLite file named by version.DatabaseFile. Loading runs as a chain of selection
 * events: OnLoad reads profiles, schemes and plans; choosing a plan loads its objects, choosing an
 * object loads its classes into lstCases, and choosing one class loads its attributes. Most
 * Fill…Async methods start a BackgroundWorker whose DoWork only posts the matching Fill method
 * back to the UI thread, while the copy, profile-replace and file-import workers do their database
 * work on the worker thread. The flags XPSchemaReading, ScDbReading and XPDbReading hold back
 * FillRelationsAsync until scheme, profile content and classes are loaded.
 */
using braraVia.ADO;
using braraVia.Common;
using braraVia.Forms;
using braraVia.SelraTix.XPlanGML.SQL;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Convert = System.Convert;

namespace braraVia.SelraTix.XPlanGML.Forms
{

  /// <summary>
  /// Formular für den Import von Import-Definitionen für den XPlanGML-Import
  /// </summary>
  public class ImportTableDialog : braraVia.Forms.StdModal
  {
    #region Declarations
    /// <summary>
    /// Snapshot of the scheme, object profile and XPlan feature chosen when a job starts; being a
    /// struct, it is boxed as a copy into the worker argument, so later clicks in the dialog do not
    /// change a running job.
    /// </summary>
    private struct Selection
    {
      public XImportSchema Schema { get; set; }

      public ObjectProfile Profile { get; set; }

      public XFeature Object { get; set; }

      /// <summary>
      /// All three parts are needed for the relation SQL; FillRelationsAsync and
      /// CopyFromExporttableAsync start nothing while any of them is null.
      /// </summary>
      public bool IsValid => Schema != null && Object != null && Profile != null;

      /// <summary>
      /// Chaining to this() initialises the hidden backing fields of the auto-properties, which a
      /// struct constructor must do before it may assign them.
      /// </summary>
      public Selection(XImportSchema schema, ObjectProfile profile, XFeature obj) : this()
      {
        Schema = schema;
        Profile = profile;
        Object = obj;
      }
    }

    #region Fields

    /// <summary>
    /// Resource source used by GetNet10Icon; the constructor reads the same resource manager
    /// directly for the button images.
    /// </summary>
    private static readonly System.Resources.ResourceManager ImageResourceManager = braraVia.Properties.Resources.ResourceManager;
    /// <summary>
    /// Receives the error text of each SQLite call through out or ref and is overwritten by the
    /// next call; CopyFromExporttable reads it right after its insert to decide whether to report a
    /// count.
    /// </summary>
    private string sqliteErrorMessage;
    /// <summary>
    /// Collects the messages raised by version.ErrorOccured during a file import; it is reset
    /// before each import and turned into a hint text in OnImportCasesCompleted.
    /// </summary>
    private string importErrorMessage;
    /// <summary>
    /// True from FillProfileAsync until OnReadProfileCompleted; it blocks FillRelationsAsync
    /// because FillRelationSubItems looks codes up in ActiveProfileContent.
    /// </summary>
    private bool ScDbReading;
    /// <summary>
    /// True while the classes of the chosen object load; relations are matched against lstCases
    /// rows, so they must wait for them.
    /// </summary>
    private bool XPDbReading;
    /// <summary>
    /// True while the scheme list loads; cleared in OnReadSchemesCompleted only after
    /// SelectedSchema has been settled.
    /// </summary>
    private bool XPSchemaReading;

    /// <summary>
    /// Version whose DatabaseFile every query uses; it also raises the error and progress events
    /// that OnLoad wires to the file import.
    /// </summary>
    private SchemaVersion version;

    #region Controls

    /// <summary>
    /// Container for the designer components built with it (image list and tooltip); Dispose
    /// releases it.
    /// </summary>
    private System.ComponentModel.IContainer components = null;
    /// <summary>
    /// Worker of the running file import, kept so OnImportCasesProgress can forward progress to it
    /// and OnImportCasesCancel can cancel it.
    /// </summary>
    private BackgroundWorker currentWorker;
    private SplitContainer splImport;
    private GroupBox grpSchema;
    private Button pbAdd;
    private Button pbCopy;
    private Button pbRename;
    private Button pbDelete;
    private ComboBox cbbSchema;
    private Label txtSchema;
    /// <summary>
    /// Image list shared by lstCodes, lstCases and lstAtts; it is filled once in OnLoad, and the
    /// image indexes used in FillProfile, FillCases and FillCaseAtts depend on that order.
    /// </summary>
    private ImageList lstImg;
    private GroupBox grpObj;
    private ToolTip tpTip;
    private Button pbCopyToProfile;
    /// <summary>
    /// Plan symbols of the active profile; each row's Tag is its ScDbObj, which drag and double
    /// click read back.
    /// </summary>
    private ListView lstCodes;
    private ColumnHeader colScCode;
    private ColumnHeader colScName;
    private Label txtSc;
    /// <summary>
    /// Profile chooser; its SelectedIndexChanged starts loading the profile content through
    /// OnProfileSelected.
    /// </summary>
    private braraVia.Controls.ObjectProfilesCombobox cbbProfiles;
    private Button pbCopyFromImport;
    private GroupBox frmXPlan;
    private Label txtVersion;
    private SplitContainer splXPlan;
    private SplitContainer splXPlanObj;
    private ListBox lstPlans;
    private Label txtXPlanPlanart;
    private ListBox lstObjects;
    private Label txtXPlanObjects;
    private SplitContainer splXPlanCase;
    /// <summary>
    /// One row per XPlanGML class of the chosen object, with Tag set to the XCase. Sub-items 0 to 2
    /// hold id, feature and name; sub-items from index 3 hold the assigned code, name and profile,
    /// with the XExchange in SubItems[3].Tag.
    /// </summary>
    private ListView lstCases;
    private ColumnHeader colCaseId;
    private ColumnHeader colCaseObj;
    private ColumnHeader colCaseName;
    private Label txtXPlanCase;
    private ListView lstAtts;
    private ColumnHeader colAttName;
    private ColumnHeader colAttValue;
    private ColumnHeader colAttDesc;
    private Label txtAtt;
    private TextBox txtSchemaDesc;
    private ColumnHeader colCode;
    private ColumnHeader colDesc;
    private ColumnHeader colProf;
    private Button pbCancelImport;
    private ProgressBar progressBar;
    private Button pbImport;
    private Button pbExport;
    #endregion

    #endregion

    #endregion

    /// <summary>
    /// Das aktive Objektprofil
    /// </summary>
    private string ActiveProfile => cbbProfiles.SelectedProfileId;

    /// <summary>
    /// Die aktuelle Auswahl für Schema und XPlan bzw. ALKIS-Fachobjekt
    /// </summary>
    private Selection CurrentSelection => new Selection(SelectedSchema, cbbProfiles.SelectedProfile, SelectedObject);

    /// <summary>
    /// Der geladene Inhalt des gewählten Profils
    /// </summary>
    private ScDbObjs ActiveProfileContent { get; set; }

    /// <summary>
    /// Der gewählte XPlan
    /// </summary>
    private XPlan SelectedPlan => (XPlan)lstPlans.SelectedItem;

    /// <summary>
    /// Die gewählte XPlan-Objektart
    /// </summary>
    private XFeature SelectedObject
    {
      // Returns null when the list is empty or nothing is selected, which makes CurrentSelection
      // invalid.
      get
      {
        if (lstObjects.Items.Count > 0 && lstObjects.SelectedItem != null)
          return (XFeature)lstObjects.SelectedItem;
        else
          return null;
      }
    }

    /// <summary>
    /// Die aktuelle XPlanGML-Version
    /// </summary>
    public SchemaVersion Version { get { return version; } set { version = value; } }

    /// <summary>
    /// Das gewählte Schema
    /// </summary>
    public XImportSchema SelectedSchema { get; set; }

    #region Constructor / Destructor


    /// <summary>
    /// Sets the default version, builds the controls and puts resource images on the six icon
    /// buttons. Version may still be replaced before the dialog loads, because OnLoad and every
    /// query read the field only when they run.
    /// </summary>
    public ImportTableDialog()
    {
      version = SchemaVersion.Default;
      SuppressScaling = false;
      InitializeComponent();

      #region Load Resources
      // Each resource is a byte array that is decoded into a Bitmap through a MemoryStream; the
      // six loads differ only in resource name and target button.
      byte[] buffer = (byte[])braraVia.Properties.Resources.ResourceManager.GetObject("icoRecordNew_bytes");
      pbAdd.Image = new Bitmap(new MemoryStream(buffer));
      buffer = (byte[])braraVia.Properties.Resources.ResourceManager.GetObject("icoRecordCopy_bytes");
      pbCopy.Image = new Bitmap(new MemoryStream(buffer));
      buffer = (byte[])braraVia.Properties.Resources.ResourceManager.GetObject("icoRecordEdit_bytes");
      pbRename.Image = new Bitmap(new MemoryStream(buffer));
      buffer = (byte[])braraVia.Properties.Resources.ResourceManager.GetObject("icoRecordDel_bytes");
      pbDelete.Image = new Bitmap(new MemoryStream(buffer));
      buffer = (byte[])braraVia.Properties.Resources.ResourceManager.GetObject("icoProfileCopy_bytes");
      pbCopyToProfile.Image = new Bitmap(new MemoryStream(buffer));
      buffer = (byte[])braraVia.Properties.Resources.ResourceManager.GetObject("icoTableCopy_bytes");
      pbCopyFromImport.Image = new Bitmap(new MemoryStream(buffer));
      #endregion
    }
    #endregion  // Constructor / Destructor

    #region Profilverwaltung

    /// <summary>
    /// Liest die SelraTix Planzeichenvereinbarung zum übergebeben Profil
    /// /// </summary>
    /// <param name="oProf">Name des einzulesenden Profils</param>
    private void FillProfile(ObjectProfile oProf)
    {
      // Loads the complete symbol list of the profile; it stays in ActiveProfileContent for the
      // relation display and the geometry checks in CopyFromExporttable.
      ActiveProfileContent = ObjectManager.Query(oProf);
      // Füllen von lstCodes
      List<ListViewItem> items = new List<ListViewItem>();
      string[] txts = new string[2];
      // Entries with an undefined geometry type are left out, so only symbols that can match a
      // class geometry are offered.
      foreach (ScDbObj entry in ActiveProfileContent.Where(o => o.Type != SelraTix.GeometryType.Undefined))
      {
        txts[0] = entry.Code;
        txts[1] = entry.Name;

        // Worked example of the shift on the next line: ToInt results up to 3 stay as they are,
        // while 4 becomes 6 and 5 becomes 7. Higher icons therefore skip positions 4 and 5 of
        // lstImg, which hold the icoMultiClass_bytes and icoTriangleRed_bytes images loaded in
        // OnLoad.
        int iIcon = GeometryTypeReader.ToInt(entry.Type);    // Index der Grafik in lstImg (ImportTableDialog.cs[Design])

        // Symbole der Punkte vor den Symbolen der Linien bzw. Flächen anordnen (ImageIndex) in lstcodes passen
        iIcon += (iIcon > 3 ? 2 : 0);

        // The Tag carries the ScDbObj so that drag and double click can get the symbol back from
        // the row.
        ListViewItem lstEntry = new ListViewItem(txts, iIcon)
        {
          Tag = entry
        };
        items.Add(lstEntry);
      }
      // Bereinigen und befüllen
      lstCodes.BeginUpdate();
      // The list is cleared even when the profile has no usable entries, so symbols of the
      // previous profile never remain.
      lstCodes.Items.Clear();
      if (items.Count > 0) lstCodes.Items.AddRange(items.ToArray());
      lstCodes.EndUpdate();
    }

    /// <summary>
    /// Startet das hintergründige Lesen der Planzeichenvereinbarung zum übergebenen Objektprofil
    /// /// </summary>
    /// <param name="oProf">Name des einzulesenden Profils</param>
    private void FillProfileAsync(ObjectProfile oProf)
    {
      // Set before the worker starts, so any relation refresh requested in the meantime waits;
      // OnReadProfileCompleted clears it.
      ScDbReading = true;
      BackgroundWorker backgroundWorker = new BackgroundWorker()
      {
        WorkerReportsProgress = false,
        WorkerSupportsCancellation = false
      };
      backgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(OnReadProfileCompleted);
      backgroundWorker.DoWork += new DoWorkEventHandler(OnReadProfile);
      // The profile travels as the worker argument and reaches FillProfile through e.Argument.
      backgroundWorker.RunWorkerAsync(oProf);
    }
    #endregion


    #region Schemaverwaltung


    /// <summary>
    /// Füllt die Schemata für den Import aus der Datei
    /// </summary>
    /// <remarks>
    /// Diese Methode führt in der Klasse XImportSchema keine gegenläufigen Aktivitäten aus
    /// </remarks>
    private void FillSchemes()
    {
      // Reads ID, NAME and DESC of every scheme into XImportSchema objects for the combo box.
      DataRecords drs = SQLite.SelectWithUpperKeys(version.DatabaseFile, ResourceHelper.GetSQL("GetImportSchemes"), out sqliteErrorMessage);
      List<object> items = new List<object>();
      foreach (DataRecord dr in drs)
        items.Add(new XImportSchema(dr.GetInt("ID"), dr.GetString("NAME"), dr.GetString("DESC")));
      cbbSchema.BeginUpdate();
      // The combo box is cleared even for an empty result, so a deleted last scheme disappears;
      // choosing an entry is left to OnReadSchemesCompleted.
      cbbSchema.Items.Clear();
      if (items.Count > 0) cbbSchema.Items.AddRange(items.ToArray());
      cbbSchema.EndUpdate();
    }

    /// <summary>
    /// Startet das hintergründige Lesen der verfügbaren Schemata für den Import
    /// </summary>
    private void FillSchemesAsync()
    {
      // Cleared in OnReadSchemesCompleted, which then retries the relation display.
      XPSchemaReading = true;
      BackgroundWorker backgroundWorker = new BackgroundWorker()
      {
        WorkerReportsProgress = false,
        WorkerSupportsCancellation = false
      };
      backgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(OnReadSchemesCompleted);
      backgroundWorker.DoWork += new DoWorkEventHandler(OnReadSchemes);
      backgroundWorker.RunWorkerAsync();
    }
    #endregion

    #region XPlan
    /// <summary>
    /// Liest aus der Schemaexportdatei die in der Schemadatei enthaltenen XPlanGML-Planarten ein
    /// </summary>
    /// <remarks>
    /// Diese Methode führt in der Klasse XPlan keine gegenläufigen Aktivitäten aus
    /// </remarks>
    private void FillPlans()
    {
      // Unlike the other Fill methods, this one checks drs for null before iterating it.
      DataRecords drs = SQLite.SelectWithUpperKeys(version.DatabaseFile, ResourceHelper.GetSQL("GetSortedPlannames"), out sqliteErrorMessage);
      List<object> items = new List<object>();
      if (drs != null && drs.Count > 0)
      {
        foreach (DataRecord dr in drs)
          items.Add(new XPlan(dr.GetInt("ID"), dr.GetString("PLAN_NAME"), dr.GetInt("PLAN_OBJID"), dr.GetString("OBJ_NAME")));
      }
      // With no plans, the object, class and attribute lists are emptied as well, so they show
      // nothing from an earlier plan.
      if (items.Count > 0)
      {
        lstPlans.BeginUpdate();
        lstPlans.Items.Clear();
        lstPlans.Items.AddRange(items.ToArray());
        lstPlans.EndUpdate();
      }
      else
      {
        lstPlans.Items.Clear();
        lstObjects.Items.Clear();
        lstCases.Items.Clear();
        lstAtts.Items.Clear();
      }
    }

    /// <summary>
    /// Startet das Lesen der verfügbaren XPlanGML-Planarten in der Exportdatei
    /// </summary>
    private void FillPlansAsync()
    {
      // Unlike the profile, scheme and class loaders, this sets no reading flag, so
      // FillRelationsAsync does not wait for it.
      BackgroundWorker backgroundWorker = new BackgroundWorker()
      {
        WorkerReportsProgress = false,
        WorkerSupportsCancellation = false
      };
      backgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(OnReadPlansCompleted);
      backgroundWorker.DoWork += new DoWorkEventHandler(OnReadPlans);
      backgroundWorker.RunWorkerAsync();
    }
    #endregion

    #region XObjects
    /// <summary>
    /// Liest in der Schemadatei alle Objekte zu dem gewählten XPlan und fügt sie in die Listbox ein
    /// </summary>
    /// <param name="plan">Parameter zur Selektion der Daten</param>
    /// <remarks>
    /// Diese Methode führt in der Klasse XFeature keine gegenläufigen Aktivitäten aus
    /// </remarks>
    private void FillObjects(XPlan plan)
    {
      // The plan id goes into the GetAnyObjectWithTopologyOfPlan template. Each row's OBJ_TOPOL
      // number becomes a GeometryType, which OnDrawObject uses for the icon.
      DataRecords drs = SQLite.SelectWithUpperKeys(version.DatabaseFile, ResourceHelper.GetSQL("GetAnyObjectWithTopologyOfPlan", plan.Id), out sqliteErrorMessage);
      List<object> items = new List<object>();
      foreach (DataRecord dr in drs)
        items.Add(new XFeature(version, dr.GetInt("OBJ_ID"), dr.GetString("OBJ_NAME"), dr.GetInt("OBJ_TOPOL").ToGeometryType(), plan, string.Empty));
      // On an empty result the class and attribute lists are cleared as well.
      if (items.Count > 0)
      {
        lstObjects.BeginUpdate();
        lstObjects.Items.Clear();
        lstObjects.Items.AddRange(items.ToArray());
        lstObjects.EndUpdate();
      }
      else
      {
        lstObjects.Items.Clear();
        lstCases.Items.Clear();
        lstAtts.Items.Clear();
      }
    }

    /// <summary>
    /// Startet das hintergründige Lesen der verfügbaren XPlanGML-Fachobjekte in der Exportdatei
    /// </summary>
    /// <param name="plan">Filter für die zu ermittelnden Fachobjekte</param>
    private void FillObjectsAsync(XPlan plan)
    {
      // The plan is passed as the worker argument; OnReadObjectsCompleted selects the first
      // object, which continues the chain.
      BackgroundWorker backgroundWorker = new BackgroundWorker()
      {
        WorkerReportsProgress = false,
        WorkerSupportsCancellation = false
      };
      backgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(OnReadObjectsCompleted);
      backgroundWorker.DoWork += new DoWorkEventHandler(OnReadObjects);
      backgroundWorker.RunWorkerAsync(plan);
    }
    #endregion

    #region Cases
    /// <summary>
    /// Liest in der Schemadatei alle Attribute zu dem gewählten Fachobjekt
    /// </summary>
    /// <param name="obj">Parameter zur Selektion der Daten</param>
    /// <remarks>
    /// Diese Methode führt in der Klasse XCase keine gegenläufigen Aktivitäten aus
    /// </remarks>
    private void FillCases(XFeature obj)
    {
      // Reads the classes of the given feature; the row image index comes straight from
      // GeometryType.ToInt(), without the shift applied in FillProfile.
      DataRecords drs = SQLite.SelectWithUpperKeys(version.DatabaseFile, ResourceHelper.GetSQL("GetCasesForObject", obj.Id), out sqliteErrorMessage);
      List<ListViewItem> items = new List<ListViewItem>();
      foreach (DataRecord dr in drs)
      {
        XCase klasse = new XCase(dr.GetInt("ID"), dr.GetString("OBJ_DESC").ToString(), dr.GetInt("OBJ_TOPOL").ToGeometryType(), obj, null);
        // Columns are class id, feature name and class name; relation sub-items are added later by
        // FillRelationSubItems, starting at index 3.
        ListViewItem item = new ListViewItem(new string[] { dr.GetString("ID"), klasse.Feature.Name, klasse.Name }, klasse.GeometryType.ToInt())
        {
          Tag = klasse
        };
        items.Add(item);
      }
      // With no classes, the attribute list is cleared too, so it shows nothing from the previous
      // object.
      if (items.Count > 0)
      {
        lstCases.BeginUpdate();
        lstCases.Items.Clear();
        lstCases.Items.AddRange(items.ToArray());
        lstCases.EndUpdate();
      }
      else
      {
        lstCases.Items.Clear();
        lstAtts.Items.Clear();
      }
    }

    /// <summary>
    /// Startet das hintergründige Lesen der verfügbaren Klassen in der Exportdatei mit übergabe der Selektionsdaten
    /// </summary>
    /// <param name="obj">Filter für die zu listenden XPlan-Klassen</param>
    private void FillCasesAsync(XFeature obj)
    {
      // Set before starting; OnReadCasesCompleted clears it and retries the relation display,
      // which needs the class rows.
      XPDbReading = true;
      BackgroundWorker backgroundWorker = new BackgroundWorker()
      {
        WorkerReportsProgress = false,
        WorkerSupportsCancellation = false
      };
      backgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(OnReadCasesCompleted);
      backgroundWorker.DoWork += new DoWorkEventHandler(OnReadCases);
      backgroundWorker.RunWorkerAsync(obj);
    }
    #endregion

    #region CaseAtts
    /// <summary>
    /// Liest in der Schemadatei alle Att zu dem gewählten Case
    /// </summary>
    /// <param name="nCase"></param>
    /// <remarks>
    /// Diese Methode führt in der Klasse XExchangeAtts keine gegenläufigen Aktivitäten aus
    /// </remarks>
    private void FillCaseAtts(int nCase)
    {
      // Each row shows name, value and description of one attribute of the given class id.
      DataRecords drs = SQLite.SelectWithUpperKeys(version.DatabaseFile, ResourceHelper.GetSQL("GetCaseAttsForCase", nCase), out sqliteErrorMessage);
      List<ListViewItem> items = new List<ListViewItem>();
      foreach (DataRecord dr in drs)
      {
        string[] strs = new string[] { dr.GetString("ATT_NAME"), dr.GetString("ATT_VALUE"), dr.GetString("ATT_DESC") };
        ListViewItem item;
        // Attributes flagged ATT_ISIDENT get image 5 of lstImg (the icoTriangleRed_bytes image);
        // all others have no image.
        if (dr.GetBoolean("ATT_ISIDENT"))
          item = new ListViewItem(strs, 5);
        else
          item = new ListViewItem(strs);
        // The Tag holds the raw ID value of the row.
        item.Tag = dr["ID"];
        items.Add(item);
      }
      // Unlike the other fills, this list is replaced even when the result is empty.
      lstAtts.BeginUpdate();
      lstAtts.Items.Clear();
      lstAtts.Items.AddRange(items.ToArray());
      lstAtts.EndUpdate();
    }

    /// <summary>
    /// Startet das hintergründige Lesen der verfügbaren Attribute der aktuellen Klasse in der Exportdatei
    /// </summary>
    /// <param name="nCase">Parameter zur Selektion der Daten</param>
    private void FillCaseAttsAsync(int nCase)
    {
      // The class id is boxed as the worker argument and unboxed as int in OnReadCaseAtts.
      BackgroundWorker backgroundWorker = new BackgroundWorker()
      {
        WorkerReportsProgress = false,
        WorkerSupportsCancellation = false
      };
      backgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(OnReadCaseAttsCompleted);
      backgroundWorker.DoWork += new DoWorkEventHandler(OnReadCaseAtts);
      backgroundWorker.RunWorkerAsync(nCase);
    }
    #endregion

    #region Relations
    /// <summary>
    /// Lädt alle Zuordnungen eines Schemas zwischen der XPlanGML und den SelraTix-Objekten in die Listenansicht
    /// </summary>
    /// <param name="selection">Auswahl für Schema und XPlan bzw. ALKIS-Fachobjekt</param>
    private void FillRelations(Selection selection)
    {
      // The template receives scheme id, profile id and object id, in that order.
      string strSql = ResourceHelper.GetSQL("GetImportIdForXPObjectAndProfileAndSchema", selection.Schema.Id, selection.Profile.ID, selection.Object.Id);
      DataRecords drs = SQLite.SelectWithUpperKeys(version.DatabaseFile, strSql, out sqliteErrorMessage);
      XExchanges impIds = new XExchanges();
      foreach (DataRecord dr in drs)
      {
        GeometryType obj_type = dr.GetInt("OBJ_TOPOL").ToGeometryType();
        // Each row is rebuilt as an XExchange whose XCase, XFeature and XPlan all come from the
        // same row; only the case id is used below for matching.
        impIds.Add(new XExchange(dr.GetInt("ID"), new ScCode(dr.GetString("SC_PROF"), dr.GetString("SC_CODE")), new XCase(dr.GetInt("CASE_ID"), dr.GetString("OBJ_DESC"), obj_type, new XFeature(version, dr.GetInt("OBJ_ID"), dr.GetString("OBJ_NAME"), obj_type, new XPlan(dr.GetInt("OBJ_PLAN"), dr.GetString("PLAN_NAME"), dr.GetInt("PLAN_OBJID"), dr.GetString("OBJ_NAME")), dr.GetString("OBJ_DESC")), null), null));
      }
      lstCases.BeginUpdate();
      // Every class row is updated, including rows without an assignment, which
      // FillRelationSubItems strips back to their three base sub-items.
      foreach (ListViewItem lstItem in lstCases.Items)
      {
        XCase klasse = (XCase)lstItem.Tag;
        // If several assignments share a case id, the first one wins; with none, excIds is null
        // and the row shows no assignment.
        XExchange excIds = impIds.Where(imp => imp.Case.Id.Equals(klasse.Id)).FirstOrDefault();
        FillRelationSubItems(lstItem, excIds);
      }

      lstCases.EndUpdate();
    }

    /// <summary>
    /// Liest ALKIS-Attributname und Beschreibung der Import-Zuordnung aus dem Hashset und fügt sie in das entsprechende ListViewItem ein
    /// </summary>
    /// <param name="item">ListViewItem</param>
    /// <param name="importid">Import-Zuordnung</param>
    private void FillRelationSubItems(ListViewItem item, XExchange importid)
    {
      while (item.SubItems.Count > 3) item.SubItems.RemoveAt(3);
      // An assignment is shown only when its profile and code pair exists in the loaded profile
      // content. Example: a row with Id, Fachobjekt, Beschreibung, Code, Bezeichnung and Profil is
      // first cut to three sub-items, then gets the three assignment texts again.
      if (importid != null && ActiveProfileContent.Contains(importid.Code))
      {
        ScDbObj scObject = ActiveProfileContent[importid.Code.Prof, importid.Code.Code];
        item.SubItems.AddRange(new string[] { scObject.Code, scObject.Name, scObject.ProfName });
        // The XExchange is stored on the first added sub-item; RemoveRelations finds assignments
        // through this Tag.
        item.SubItems[3].Tag = importid;
      }
    }

    /// <summary>
    /// Startet das hintergründige Lesen der verfügbaren Zuordnungen in der Exportdatei
    /// </summary>
    private void FillRelationsAsync()
    {
      // Runs only when no scheme, profile or class load is pending and scheme, profile and object
      // are all chosen. Each of those loads calls this again when it completes, so the last one to
      // finish triggers the refresh.
      if (!XPSchemaReading && !ScDbReading && !XPDbReading && CurrentSelection.IsValid)
      {
        BackgroundWorker backgroundWorker = new BackgroundWorker()
        {
          WorkerReportsProgress = false,
          WorkerSupportsCancellation = false
        };
        backgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(OnFillRelationsCompleted);
        backgroundWorker.DoWork += new DoWorkEventHandler(OnFillRelations);
        backgroundWorker.RunWorkerAsync(CurrentSelection);
      }
    }
    #endregion

    #region Copy-Logik
    /// <summary>
    /// Übernahme aus der Exportdatei der Zuordnungen aus dem Schema
    /// </summary>
    /// <param name="selection">Auswahl für Schema und XPlan bzw. ALKIS-Fachobjekt</param>
    /// <returns></returns>
    private int CopyFromExporttable(Selection selection)
    {
      int nCount = 0;
      // The template receives profile id, plan id and scheme id, so the copy covers the whole plan
      // of the chosen object, not just that object.
      string strSql = ResourceHelper.GetSQL("ImportTableCopyFromExportTable", selection.Profile.ID, selection.Object.Plan.Id, selection.Schema.Id);
      DataRecords drs = SQLite.SelectWithUpperKeys(version.DatabaseFile, strSql, out sqliteErrorMessage);
      DataRecords newAssigns = new DataRecords();
      if (drs.Count > 0)
      {
        string strProf = selection.Profile.ID;
        foreach (DataRecord dr in drs)
        {
          GeometryType obj_type = dr.GetInt("OBJ_TOPOL").ToGeometryType();
          string strCode = dr.GetString("SC_CODE");
          // A row is taken only if its code exists in the loaded content of the chosen profile and
          // its topology matches that symbol's geometry type; any other row is skipped without
          // notice.
          if (ActiveProfileContent.Contains(strProf, strCode) && obj_type.IsMatching(ActiveProfileContent[strProf, strCode].Type))
          {
            // Column names and values are given as parallel arrays in the same order.
            newAssigns.Add(
              new string[] { "SCHEMA_ID", "SC_PROF", "SC_CODE", "SC_TEXT", "CASE_ID" },
              new string[] { selection.Schema.Id.ToString(), strProf, strCode, dr.GetString("SC_TEXT"), dr.GetString("CASE_ID") });
          }
        }
        if (newAssigns.Count > 0)
        {
          IEnumerable<int> ids = null;
          // Success is judged afterwards only by an empty error message; the returned ids are not
          // used.
          SQLite.Insert(version.DatabaseFile, "CONV_IMPORT", newAssigns, ref sqliteErrorMessage, ref ids, false);
          // If the insert reports an error, the method returns 0 even though rows were prepared.
          if (string.IsNullOrEmpty(sqliteErrorMessage))
            nCount = newAssigns.Count;
        }
      }
      return nCount;
    }

    /// <summary>
    /// Startet das hintergründige Übernehmen aus der Exportdatei der Zuordnungen aus dem Schema
    /// </summary>
    private void CopyFromExporttableAsync()
    {
      if (CurrentSelection.IsValid)
      {
        BackgroundWorker backgroundWorker = new BackgroundWorker()
        {
          WorkerReportsProgress = false,
          WorkerSupportsCancellation = false
        };
        backgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(OnCopyFromExporttableCompleted);
        backgroundWorker.DoWork += new DoWorkEventHandler(OnCopyFromExporttable);
        backgroundWorker.RunWorkerAsync(CurrentSelection);
      }
    }
    #endregion

    /// <summary>
    /// Übernimmt Zuordnungen mit einem anderen Objektprofil und ersetzt ggf. vorhandene Zuordnungen
    /// </summary>
    /// <param name="oldProf">Alter, zu ersetzender Profilname</param>
    /// <param name="destProf">Neuer, einzusetzender Profilname</param>
    /// <param name="schema">Zu bearbeitendes Schema</param>
    private int ReplaceObjectProfile(string oldProf, string destProf, XImportSchema schema)
    {
      int nCount = 0;
      // Selects the scheme's assignments that still use the old profile.
      string strSql = ResourceHelper.GetSQL("ImportTableReplaceProfile", schema.Id, oldProf);
      DataRecords drRel = SQLite.SelectWithUpperKeys(version.DatabaseFile, strSql, out sqliteErrorMessage);
      if (drRel.Count > 0)
      {
        // The target profile's content is loaded here instead of reusing ActiveProfileContent,
        // which holds the old profile.
        ScDbObjs objMan = ObjectManager.Query(ObjectProfiles.Installed[destProf]);
        List<int> ids = new List<int>();
        foreach (DataRecord dr in drRel)
        {
          GeometryType obj_type = dr.GetInt("OBJ_TOPOL").ToGeometryType();
          string strCode = dr.GetString("SC_CODE");
          // Only rows whose code also exists in the target profile with a matching geometry are
          // switched; all others keep the old profile.
          if (objMan.Contains(destProf, strCode) && obj_type.IsMatching(objMan[destProf, strCode].Type))
            ids.Add(dr.GetInt("ID"));
        }
        if (ids.Count > 0)
        {
          // The ids are joined for the SQL template; for example, ids 3, 7 and 12 become "3,7,12".
          strSql = string.Join(",", ids);
          strSql = ResourceHelper.GetSQL("ImportTableReplaceProfileById", destProf, strSql);
          // The returned count is whatever Execute reports for that statement.
          nCount = SQLite.Execute(version.DatabaseFile, strSql, out sqliteErrorMessage);
        }
      }
      return nCount;
    }

    /// <summary>
    /// Startet das hintergründige Ersetzen der Zuordnungen im auf ein anderes Profil
    /// </summary>
    /// <param name="strNewProf">Profil, welches die Zuordnungen ersetzen soll</param>
    private void ReplaceObjectProfileAsync(string strNewProf)
    {
      // The argument order (active profile, new profile, scheme) must match the unpacking in
      // OnReplaceObjectProfile.
      object[] args = new object[] { ActiveProfile, strNewProf, SelectedSchema };
      BackgroundWorker backgroundWorker = new BackgroundWorker()
      {
        WorkerReportsProgress = false,
        WorkerSupportsCancellation = false
      };
      backgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(OnReplaceObjectProfileCompleted);
      backgroundWorker.DoWork += new DoWorkEventHandler(OnReplaceObjectProfile);
      backgroundWorker.RunWorkerAsync(args);
    }

    #region Plan aus Liste der SelraTix-Objekte

    /// <summary>
    /// Nimmt ein Planzeichen auf eine XCase entgegen und legt eine neue Zuordnung an
    /// </summary>
    /// <param name="schema">Konvertierungsschema</param>
    /// <param name="item">Zuordnungsobjekt</param>
    /// <param name="obj">SelraTix-Planzeichen</param>
    private void AddRelation(XImportSchema schema, ListViewItem item, ScDbObj obj)
    {
      // The row Tag is cast to XCase without a check, so only class rows of lstCases may be
      // passed.
      XCase klasse = (XCase)item.Tag;
      // Nothing is written without a scheme or when the class geometry does not match the symbol
      // geometry.
      if (schema != null && klasse.GeometryType.IsMatching(obj.Type))
      {
        // Both the insert and the update write these four columns, and SC_TEXT is reset to null
        // each time.
        Dictionary<string, object> items = new Dictionary<string, object>
        {
          { "SC_PROF", ((ScCode)obj).Prof },
          { "SC_CODE", ((ScCode)obj).Code },
          { "SC_TEXT", null },
          { "CASE_ID", klasse.Id }
        };
        int nId = 0;
        // Looks for an existing assignment of this class in the scheme, so such a row is
        // overwritten rather than duplicated.
        string sql = ResourceHelper.GetSQL("GetImportIdForSchemaAndCase", schema.Id, klasse.Id);
        object result = SQLite.ExecuteScalar(version.DatabaseFile, sql, out sqliteErrorMessage);
        if (result == null || result == DBNull.Value)
        {
          // SCHEMA_ID is added only for a new row; an update keeps the row's scheme.
          items.Add("SCHEMA_ID", schema.Id);
          nId = SQLite.Insert(version.DatabaseFile, "CONV_IMPORT", items, ref sqliteErrorMessage, true);
        }
        else
        {
          nId = Convert.ToInt32(result);
          SQLite.Update(version.DatabaseFile, "CONV_IMPORT", "ID", nId, items, ref sqliteErrorMessage);
        }
        // The row display is updated directly from the symbol instead of reloading all relations.
        XExchange impId = new XExchange(nId, obj, klasse, null);
        FillRelationSubItems(item, impId);
      }
    }
    #endregion

    #region Zuordnung aufheben
    /// <summary>
    /// Entfernt eine bestehende Schemazuordnung aus der Importtabelle
    /// </summary>
    private void RemoveRelations()
    {
      if (lstCases.Items.Count > 0)
      {
        IEnumerable<ListViewItem> items = lstCases.SelectedItems.Cast<ListViewItem>();
        if (items.Count() > 0)
        {
          // Only selected rows that carry an XExchange in SubItems[3].Tag count; rows without an
          // assignment are ignored.
          IEnumerable<XExchange> impIds = items.Where(item => item.SubItems.Count > 3 && item.SubItems[3].Tag != null).Select(item => (XExchange)item.SubItems[3].Tag);
          if (impIds.Count() > 0)
          {
            // Nothing is deleted unless the user confirms.
            if (MsgBox.Ask("Soll ich wirklich die Zuordnungen lösen, " + ScProduct.ScUserName + "?\nACHTUNG: Die Zuordnungen werden unwiederbringlich aus der Datenbank entfernt!", "Zuordnungen aufheben", true))
            {
              // Deletes all chosen assignments in one statement built from their ids joined by
              // commas.
              string sql = ResourceHelper.GetSQL("DeleteImportItems", string.Join(",", impIds.Select(item => item.Id)));
              SQLite.Execute(version.DatabaseFile, sql, out sqliteErrorMessage);
              lstCases.BeginUpdate();
              // The selected rows are stripped back to their three base columns without reloading
              // from the database.
              foreach (ListViewItem item in lstCases.SelectedItems)
                while (item.SubItems.Count > 3) item.SubItems.RemoveAt(3);
              lstCases.EndUpdate();
            }
          }
        }
      }
    }
    #endregion

    /// <summary>
    /// Holt aus den eingebetteten Resources den Icon-Stream und wandelt ihn in einen Bitmap
    /// </summary>
    /// <param name="resourceName">Resourcename des Icons</param>
    private System.Drawing.Image GetNet10Icon(string resourceName)
    {
      // The resource must be a byte array; each call returns a new Bitmap, which OnDrawPlan
      // disposes after use.
      byte[] buffer = (byte[])ImageResourceManager.GetObject(resourceName);
      return new Bitmap(new MemoryStream(buffer));
    }

    #region Eventhandler

    #region EventHandler des Hauptformulars
    /// <summary>
    /// Initialisierung der GUI-Afterwork-Controls
    /// </summary>
    private void OnLoad(object sender, EventArgs e)
    {
      // Item heights follow the screen scaling; for example, a factor of 1.5 gives 24 pixels
      // instead of 16.
      double scaling = Windows.GetWindowScaling();
      lstObjects.ItemHeight = Convert.ToInt32(scaling * 16);
      lstPlans.ItemHeight = Convert.ToInt32(scaling * 16);
      txtVersion.Text = "XPlanGML-Version: " + version.ReleaseString;
      // Images are added only once; their order defines the indexes used by FillProfile, FillCases
      // and FillCaseAtts.
      if (lstImg.Images.Count == 0)
      {
        lstImg.Images.Add(GetNet10Icon("icoFolderClosed_bytes"));
        lstImg.Images.Add(GetNet10Icon("icoPolygon_bytes"));
        lstImg.Images.Add(GetNet10Icon("icoLine_bytes"));
        lstImg.Images.Add(GetNet10Icon("icoPoint_bytes"));
        lstImg.Images.Add(GetNet10Icon("icoMultiClass_bytes"));
        lstImg.Images.Add(GetNet10Icon("icoTriangleRed_bytes"));
        lstImg.Images.Add(GetNet10Icon("icoFPO_bytes"));
        lstImg.Images.Add(GetNet10Icon("icoLPO_bytes"));
        lstImg.Images.Add(GetNet10Icon("icoPPO_bytes"));
        lstImg.Images.Add(GetNet10Icon("icoLTO_bytes"));
        lstImg.Images.Add(GetNet10Icon("icoPTO_bytes"));
        lstImg.Images.Add(GetNet10Icon("icoNS_bytes"));
      }
      pbCancelImport.Visible = false;
      progressBar.Visible = false;
      // Version events drive the file import: errors collect in importErrorMessage, and progress
      // goes to OnImportCasesProgress, which passes it on to the running worker.
      version.ErrorOccured += new ErrorEventHandler(OnImportCasesErrorOccured);
      version.ProgressChanged += new ProgressChangedEventHandler(OnImportCasesProgress);

      // Füllen der Combobox Profilname und Anzeige des aktivierten Profils
      cbbProfiles.FillList();
      cbbProfiles.SelectProfile();

      // Alle verfügbaren Import-Schemata einlesen
      FillSchemesAsync();
      // Alle verfügbaren XPlanGML-Planarten einlesen
      FillPlansAsync();
    }
    #endregion

    #region EventHandler des Forms zum Anzeigen der ALKIS-Planzeichenvereinbarungen
    /// <summary>
    /// Änderung des gewählten Objektprofils
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void OnProfileSelected(object sender, EventArgs e)
    {
      // Without a chosen profile nothing is loaded, and the old content stays.
      if (cbbProfiles.SelectedProfile != null)
      {
        FillProfileAsync(cbbProfiles.SelectedProfile);
      }
    }

    /// <summary>
    /// Hintergründiges Lesen der SelraTix-Planzeichenvereinbarung während des Ladens des Formulars
    /// </summary>
    /// <param name="sender">Aufrufer</param>
    /// <param name="e">Argumente</param>
    private void OnReadProfile(object sender, DoWorkEventArgs e)
    {
      // The worker thread only posts FillProfile to the UI thread, because FillProfile fills
      // lstCodes, so the query also runs there; nothing is posted once the form is disposed.
      if (!IsDisposed)
        BeginInvoke((Action)(() =>
        {
          FillProfile((ObjectProfile)e.Argument);
        }));
    }

    /// <summary>
    /// Abschließende Aktivitäten für das Lesen der SelraTix-Planzeichenvereinbarung
    /// </summary>
    /// <param name="sender">Aufrufer</param>
    /// <param name="e">Argumente</param>
    private void OnReadProfileCompleted(object sender, RunWorkerCompletedEventArgs e)
    {
      // Clears the flag and tries the relation refresh, which may still wait for other loads.
      ScDbReading = false;
      FillRelationsAsync();
    }

    /// <summary>
    /// Extrahiert nach einem Doppelklick in der Liste der SelraTix-Planzeichen das ausgewählte Planzeichen
    /// und startet die Zuweisung auf das gewählte XCase
    /// </summary>
    /// <param name="sender">Aufrufer</param>
    /// <param name="e">Argumente</param>
    private void OnScObjectDoubledClicked(object sender, EventArgs e)
    {
      XImportSchema schema = SelectedSchema;
      // Requires exactly one symbol and at least one class row; the symbol is then offered to
      // every selected class, and AddRelation skips classes whose geometry does not match.
      if (lstCodes.SelectedItems.Count == 1 && lstCases.SelectedItems.Count > 0)
      {
        ScDbObj obj = (ScDbObj)lstCodes.SelectedItems[0].Tag;
        IEnumerable<ListViewItem> lstCasesSelItems = lstCases.SelectedItems.Cast<ListViewItem>();
        for (int index = 0; index < lstCasesSelItems.Count(); index++)
          AddRelation(
            schema,
            lstCasesSelItems.ElementAt(index), obj);
      }
    }
    #endregion

    #region EventHandler des Forms zur Anzeige und Verwaltung der XPlanGML-Planarten


    /// <summary>
    /// Änderung des gewählten Konvertierungsschemas
    /// </summary>
    /// <param name="sender">Aufrufer</param>
    /// <param name="e">Argumente</param>
    private void OnSchemaSelected(object sender, EventArgs e)
    {
      XImportSchema selSchema = (XImportSchema)cbbSchema.SelectedItem;
      SelectedSchema = selSchema;
      // A null or empty description is shown as an empty box.
      txtSchemaDesc.Text = string.IsNullOrEmpty(selSchema.Description) ? "" : selSchema.Description;
      FillRelationsAsync();
    }

    /// <summary>
    /// Anlegen eines neuen Schemas
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void OnSchemaAddClicked(object sender, EventArgs e)
    {
      // Proposes a name and description the user can edit; on cancel nothing is written.
      string name = "Neues Schema", desc = "Neues Schema für Zuordnungen zwischen importierten XPlan-Objekten und " + braraVia.Properties.Version.Name + "-Objekten";
      if (braraVia.Forms.TextDescriptionInput.GetText("Neues Schema anlegen", "Name und Beschreibung des neuen Schemas", ref name, ref desc, Help, false))
      {
        // The new row id becomes SelectedSchema, so OnReadSchemesCompleted selects it once the
        // list reloads.
        int newId = SQLite.Insert(version.DatabaseFile, "CONV_SCHEMES", new string[] { "NAME", "DESC" }, new string[] { name, desc }, ref sqliteErrorMessage, true);
        SelectedSchema = new XImportSchema(newId, name, desc);
        FillSchemesAsync();
      }
    }

    /// <summary>
    /// Schema kopieren
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void OnSchemaCopyClicked(object sender, EventArgs e)
    {
      if (SelectedSchema != null)
      {
        // The copy's proposed name is the current name with -Kopie appended.
        string name = SelectedSchema.Name + "-Kopie", desc = SelectedSchema.Description;
        if (braraVia.Forms.TextDescriptionInput.GetText("Schema kopieren", "Name und Beschreibung des neuen Schemas", ref name, ref desc, Help, false))
        {
          int newId = SQLite.Insert(version.DatabaseFile, "CONV_SCHEMES", new string[] { "NAME", "DESC" }, new string[] { name, desc }, ref sqliteErrorMessage, true);
          // Copies the assignments of the current scheme into the new one through the
          // CopyImportSchema template, which gets the new id first.
          string strSql = ResourceHelper.GetSQL("CopyImportSchema", newId, SelectedSchema.Id);
          SQLite.Execute(version.DatabaseFile, strSql, out sqliteErrorMessage);
          SelectedSchema = new XImportSchema(newId, name, desc);
          FillSchemesAsync();
        }
      }
    }

    /// <summary>
    /// Schemabezeichnung und -beschreibung ändern
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void OnSchemaRenameClicked(object sender, EventArgs e)
    {
      if (SelectedSchema != null)
      {
        string name = SelectedSchema.Name, desc = SelectedSchema.Description;
        if (braraVia.Forms.TextDescriptionInput.GetText("Schema ändern", "Name und Beschreibung des Schemas ändern", ref name, ref desc, Help, false))
        {
          // The list entry is replaced only when exactly one row was updated.
          if (SQLite.Update(version.DatabaseFile, "CONV_SCHEMES", "ID", SelectedSchema.Id, new string[] { "NAME", "DESC" }, new string[] { name, desc }, ref sqliteErrorMessage) == 1)
          {
            SelectedSchema = new XImportSchema(SelectedSchema.Id, name, desc);
            // Replacing the item at the selected index refreshes the shown text without reloading
            // all schemes.
            cbbSchema.Items[cbbSchema.SelectedIndex] = SelectedSchema;
          }
        }
      }
    }

    /// <summary>
    /// Schema löschen
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void OnSchemaDeleteClicked(object sender, EventArgs e)
    {
      if (SelectedSchema != null)
      {
        if (MsgBox.Ask("Wollen Sie wirklich das Importschema \"" + SelectedSchema.Name + "\" löschen, " + ScProduct.ScUserName + "?", "Importschema löschen", true))
        {
          // Deletes the scheme row by its ID before the combo box is touched.
          SQLite.Delete(version.DatabaseFile, "CONV_SCHEMES", "ID", SelectedSchema.Id, ref sqliteErrorMessage);
          // Mono's ComboBox reports the removal of the selected item as a change to no item; Windows does not.
          cbbSchema.SelectedIndexChanged -= OnSchemaSelected;
          cbbSchema.Items.Remove(cbbSchema.SelectedItem);
          cbbSchema.SelectedIndexChanged += OnSchemaSelected;
          // Choosing the first remaining scheme fires OnSchemaSelected again, which sets
          // SelectedSchema and reloads the relations.
          if (cbbSchema.Items.Count > 0) cbbSchema.SelectedIndex = 0;
        }
      }
    }

    /// <summary>
    /// Hintergründiges Einlesen der Schemata\Planzeichenvereinbarungen
    /// </summary>
    /// <param name="sender">Aufrufer</param>
    /// <param name="e">Argumente</param>
    private void OnReadSchemes(object sender, DoWorkEventArgs e)
    {
      // Posts FillSchemes to the UI thread, since it fills cbbSchema; nothing is posted once the
      // form is disposed.
      if (!IsDisposed)
        BeginInvoke((Action)(() =>
        {
          FillSchemes();
        }));
    }

    /// <summary>
    /// Abschließendes Einlesen der Schemata\Planzeichenvereinbarungen, Auswahl des ersten Items
    /// </summary>
    /// <param name="sender">Aufrufer</param>
    /// <param name="e">Argumente</param>
    private void OnReadSchemesCompleted(object sender, RunWorkerCompletedEventArgs e)
    {
      // After a load error or with no schemes, the selection is left as it is.
      if (e.Error == null && cbbSchema.Items.Count > 0)
      {
        int index = 0;
        // Keeps a scheme chosen before the reload, as after add or copy: for scheme ids 4, 9 and
        // 12 and SelectedSchema id 9, the index is 1. Otherwise the first scheme becomes
        // SelectedSchema.
        if (SelectedSchema != null && cbbSchema.Items.Cast<XImportSchema>().Any(item => item.Id == SelectedSchema.Id))
          index = cbbSchema.Items.Cast<XImportSchema>().Select(item => item.Id).ToList().IndexOf(SelectedSchema.Id);
        else
          SelectedSchema = (XImportSchema)cbbSchema.Items[index];
        // Setting the index raises SelectedIndexChanged when the index changes, which runs
        // OnSchemaSelected.
        cbbSchema.SelectedIndex = index;
      }
      // Cleared only after the selection, so FillRelationsAsync runs with the scheme settled.
      XPSchemaReading = false;
      FillRelationsAsync();
    }
    #endregion

    #region EventHandler des Forms zur Anzeige und Verwaltung der XPlanGML-Planarten
    /// <summary>
    /// Hintergründiges Lesen der verfügbaren XPlanGML-Planarten während des Ladens des Formulars
    /// </summary>
    /// <param name="sender">Aufrufer</param>
    /// <param name="e">Argumente</param>
    private void OnReadPlans(object sender, DoWorkEventArgs e)
    {
      // Posts FillPlans to the UI thread; nothing is posted once the form is disposed.
      if (!IsDisposed)
        BeginInvoke((Action)(() =>
        {
          FillPlans();
        }));
    }

    /// <summary>
    /// Abschließendes Lesen der verfügbaren XPlanGML-Planarten
    /// </summary>
    /// <param name="sender">Aufrufer</param>
    /// <param name="e">Argumente</param>
    private void OnReadPlansCompleted(object sender, RunWorkerCompletedEventArgs e)
    {
      // Selecting the first entry of the sorted plan list starts the chain to objects, classes and
      // attributes through OnPlanSelected.
      if (e.Error == null && lstPlans.Items.Count > 0) lstPlans.SelectedItem = lstPlans.Items[0];
    }

    /// <summary>
    /// XPlanGML-Planart in Hauptform zeichnen
    /// </summary>
    /// <param name="sender">Aufrufer</param>
    /// <param name="e">Argumente</param>
    private void OnDrawPlan(object sender, DrawItemEventArgs e)
    {
      // The background is drawn on every call; an index below 0 draws only that.
      e.DrawBackground();
      if (e.Index < 0) return;
      XPlan lstPlan = (XPlan)lstPlans.Items[e.Index];
      // The text starts one item height plus 4 pixels from the left, leaving a square for the
      // icon; at a height of 16 the text starts at x = 20.
      using (SolidBrush brush = new SolidBrush(e.ForeColor))
        e.Graphics.DrawString(lstPlan.Name, e.Font, brush, new Rectangle(e.Bounds.Height + 4, e.Bounds.Top, e.Bounds.Width, e.Bounds.Height), StringFormat.GenericDefault);
      // The plan icon is loaded anew and disposed on every draw.
      using (Bitmap bitmap = (Bitmap)GetNet10Icon("icoPlan_bytes"))
        e.Graphics.DrawImage(bitmap, new Rectangle(lstPlans.Margin.Left, e.Bounds.Top, e.Bounds.Height, e.Bounds.Height));
      e.DrawFocusRectangle();
    }

    /// <summary>
    /// XPlanGML-Planart wurde gewählt, Fachobjekte einlesen
    /// </summary>
    /// <param name="sender">Aufrufer</param>
    /// <param name="e">Argumente</param>
    private void OnPlanSelected(object sender, EventArgs e)
    {
      // Losing the plan selection clears every dependent list.
      if (lstPlans.SelectedItem == null)
      {
        lstObjects.Items.Clear();
        lstCases.Items.Clear();
        lstAtts.Items.Clear();
      }
      else
      {
        XPlan plan = (XPlan)lstPlans.SelectedItem;
        FillObjectsAsync(plan);
      }
    }
    #endregion

    #region EventHandler des Forms zur Anzeige und Verwaltung der XPlanGML-Fachobjekte
    /// <summary>
    /// Hintergründiges Lesen der Objekte während des Ladens des Formulars
    /// </summary>
    /// <param name="sender">Aufrufer</param>
    /// <param name="e">Argumente</param>
    private void OnReadObjects(object sender, DoWorkEventArgs e)
    {
      // Posts FillObjects with the plan from the worker argument to the UI thread.
      if (!IsDisposed)
        BeginInvoke((Action)(() =>
        {
          FillObjects((XPlan)e.Argument);
        }));
    }

    /// <summary>
    /// Abschließendes Lesen der Objekte
    /// </summary>
    /// <param name="sender">Aufrufer</param>
    /// <param name="e">Argumente</param>
    private void OnReadObjectsCompleted(object sender, RunWorkerCompletedEventArgs e)
    {
      // Selecting the first object continues the chain to its classes.
      if (e.Error == null && lstObjects.Items.Count > 0) lstObjects.SelectedItem = lstObjects.Items[0];
    }

    /// <summary>
    /// XPlanGML-Objektart in Hauptform zeichnen
    /// </summary>
    /// <param name="sender">Aufrufer</param>
    /// <param name="e">Argumente</param>
    private void OnDrawObject(object sender, DrawItemEventArgs e)
    {
      e.DrawBackground();
      if (e.Index < 0) return;
      XFeature lstObject = (XFeature)lstObjects.Items[e.Index];
      using (SolidBrush brush = new SolidBrush(e.ForeColor))
        e.Graphics.DrawString(lstObject.Name, e.Font, brush, new Rectangle(e.Bounds.Height + 4, e.Bounds.Top, e.Bounds.Width, e.Bounds.Height), StringFormat.GenericDefault);
      // The icon comes from the object's geometry type and fills a square of item height at the
      // list margin.
      e.Graphics.DrawIcon(lstObject.GeometryType.GetIcon(), new Rectangle(lstObjects.Margin.Left, e.Bounds.Top, e.Bounds.Height, e.Bounds.Height));
      e.DrawFocusRectangle();
    }

    /// <summary>
    /// XPlanGML-Fachobjekt wurde gewählt
    /// </summary>
    /// <param name="sender">Aufrufer</param>
    /// <param name="e">Argumente</param>
    private void OnObjectSelected(object sender, EventArgs e)
    {
      // Losing the object selection clears classes and attributes; otherwise the classes of the
      // new object are loaded.
      if (lstObjects.SelectedItem == null)
      {
        lstCases.Items.Clear();
        lstAtts.Items.Clear();
      }
      else
      {
        XFeature feature = (XFeature)lstObjects.SelectedItem;
        FillCasesAsync(feature);
      }
    }

    /// <summary>
    /// Planzeichen auf SelraTix-Code-Liste wird gezogen
    /// </summary>
    /// <param name="sender">Aufrufer</param>
    /// <param name="e">Argumente</param>
    private void OnObjectDragBegin(object sender, ItemDragEventArgs e)
    {
      // Starts a link drag only for left-button drags of rows whose Tag is exactly an ScDbObj;
      // OnCaseDragOver and OnCaseDragDrop accept the same type.
      if (e.Button == MouseButtons.Left && e.Item is ListViewItem && ((ListViewItem)e.Item).Tag != null && (((ListViewItem)e.Item).Tag.GetType() == typeof(ScDbObj)))
        lstObjects.DoDragDrop((ScDbObj)((ListViewItem)e.Item).Tag, DragDropEffects.Link);
    }
    #endregion

    #region EventHandler des Forms zur Anzeige und Verwaltung der XPlanGML-Klassen
    /// <summary>
    /// Hintergründiges Lesen der XPlanGML-Klassen während des Ladens des Formulars
    /// </summary>
    /// <param name="sender">Aufrufer</param>
    /// <param name="e">Argumente</param>
    private void OnReadCases(object sender, DoWorkEventArgs e)
    {
      // Posts FillCases with the feature from the worker argument to the UI thread.
      if (!IsDisposed)
        BeginInvoke((Action)(() =>
        {
          FillCases((XFeature)e.Argument);
        }));
    }

    /// <summary>
    /// Abschließendes Einlesen der XPlanGML-Klassen und Pseudoklassen
    /// </summary>
    /// <param name="sender">Aufrufer</param>
    /// <param name="e">Argumente</param>
    private void OnReadCasesCompleted(object sender, RunWorkerCompletedEventArgs e)
    {
      // Selecting the first class loads its attributes; the flag is then cleared and the relations
      // are refreshed for the new rows.
      if (e.Error == null && lstCases.Items.Count > 0) lstCases.SelectedIndices.Add(0);
      XPDbReading = false;
      FillRelationsAsync();
    }

    /// <summary>
    /// Laden der XPlanGML-Attribute für die gewählte XPlanGML-Klasse aus der Schemadatei
    /// </summary>
    /// <param name="sender">Aufrufer</param>
    /// <param name="e">Argumente</param>
    private void OnCaseSelected(object sender, EventArgs e)
    {
      // Attributes are shown only when exactly one class is selected; any other selection clears
      // them.
      if (lstCases.SelectedIndices.Count != 1)
      {
        lstAtts.Items.Clear();
      }
      else
      {
        XCase klasse = (XCase)lstCases.SelectedItems[0].Tag;
        FillCaseAttsAsync(klasse.Id);
      }
    }

    /// <summary>
    /// Löscht die Zuordnungen aus der XPlanGML-Klasse(n)
    /// </summary>
    /// <param name="sender">Aufrufer</param>
    /// <param name="e">Argumente</param>
    private void OnCaseDoubleClicked(object sender, EventArgs e)
    {
      // A double click removes the assignments of all selected classes after confirmation.
      RemoveRelations();
    }

    /// <summary>
    /// Löscht die Zuordnungen aus der XPlanGML-Klasse(n) mit der Entf-Taste
    /// </summary>
    /// <param name="sender">Aufrufer</param>
    /// <param name="e">Argumente</param>
    private void OnCasesKeyDown(object sender, KeyEventArgs e)
    {
      // The Delete key does the same as a double click.
      if (e.KeyCode == Keys.Delete) RemoveRelations();
    }

    /// <summary>
    /// Einziehen in Zuordnungsliste vorbereiten
    /// </summary>
    /// <param name="sender">Aufrufer</param>
    /// <param name="e">Argumente</param>
    private void OnCaseDragOver(object sender, DragEventArgs e)
    {
      // Uses the current mouse position, converted to list coordinates, to find the row under the
      // cursor.
      Point clientPoint = lstCases.PointToClient(Control.MousePosition);
      ListViewItem item = lstCases.GetItemAt(clientPoint.X, clientPoint.Y);
      if (item != null)
      {
        int itemIndex = lstCases.Items.IndexOf(item);
        // Makes the hovered row the only selection: with rows 2 and 5 selected and row 7 hovered,
        // only row 7 stays selected, and if row 7 alone was selected it stays so.
        if (lstCases.SelectedIndices.Count > 1 || !lstCases.SelectedIndices.Contains(itemIndex)) lstCases.SelectedIndices.Clear();
        if (lstCases.SelectedIndices.Count == 0) lstCases.SelectedIndices.Add(itemIndex);
        object data = e.Data.GetData(typeof(ScDbObj));
        // A link is allowed only over a class row whose geometry matches the dragged symbol;
        // hovering over empty space leaves the effect unchanged.
        if (item.Tag != null && item.Tag.GetType() == typeof(XCase) && data != null && data.GetType() == typeof(ScDbObj) && ((XCase)item.Tag).GeometryType.IsMatching(((ScDbObj)data).Type))
          e.Effect = DragDropEffects.Link;
        else
          e.Effect = DragDropEffects.None;
      }
    }

    /// <summary>
    /// Drag- und Drop-Operation zur Zuweisung einer
    /// Objektart (SelraTix) zu einer XPlanGML-Klasse oder einem Berechnungsverfahren
    /// </summary>
    /// <param name="sender">Aufrufer</param>
    /// <param name="e">Argumente</param>
    private void OnCaseDragDrop(object sender, DragEventArgs e)
    {
      Point clientPoint = lstCases.PointToClient(Control.MousePosition);
      ListViewItem item = lstCases.GetItemAt(clientPoint.X, clientPoint.Y);
      object data = e.Data.GetData(typeof(ScDbObj));
      // AddRelation checks the geometry again, so a drop that DragOver rejected writes nothing.
      if (item != null && item.Tag != null && item.Tag.GetType() == typeof(XCase) && data != null && data.GetType() == typeof(ScDbObj))
      {
        ScDbObj scObj = (ScDbObj)data;
        AddRelation(SelectedSchema, item, scObj);
      }
    }
    #endregion

    #region EventHandler des Forms zur Anzeige und Verwaltung der XPlanGML-Attribute
    /// <summary>
    /// Hintergründiges Lesen der Attribute während des Ladens der XPlanGML-Klasse
    /// </summary>
    /// <param name="sender">Aufrufer</param>
    /// <param name="e">Argumente</param>
    private void OnReadCaseAtts(object sender, DoWorkEventArgs e)
    {
      // Posts FillCaseAtts with the class id from the worker argument to the UI thread.
      if (!IsDisposed)
        BeginInvoke((Action)(() =>
        {
          FillCaseAtts((int)e.Argument);
        }));
    }

    /// <summary>
    /// Abschließendes Lesen der Attribute
    /// </summary>
    /// <param name="sender">Aufrufer</param>
    /// <param name="e">Argumente</param>
    private void OnReadCaseAttsCompleted(object sender, RunWorkerCompletedEventArgs e)
    {
    }
    #endregion

    #region Handling der Zuordnungen
    /// <summary>
    /// Hintergründiges Lesen der bestehenden Zuordnungen
    /// </summary>
    /// <param name="sender">Aufrufer</param>
    /// <param name="e">Argumente</param>
    private void OnFillRelations(object sender, DoWorkEventArgs e)
    {
      // FillRelations uses the Selection snapshot taken when the worker started, not the current
      // controls.
      if (!IsDisposed)
        BeginInvoke((Action)(() =>
        {
          FillRelations((Selection)e.Argument);
        }));
    }

    /// <summary>
    /// Abschließendes Lesen der bestehenden Zuordnungen
    /// </summary>
    /// <param name="sender">Aufrufer</param>
    /// <param name="e">Argumente</param>
    private void OnFillRelationsCompleted(object sender, RunWorkerCompletedEventArgs e)
    {
    }
    #endregion

    #region Ersetzen Objektprofilzuordnungen
    /// <summary>
    /// Ersetzen des Objektprofils der gewählten Zuordnungen durch ein anderes Profil
    /// </summary>
    /// <param name="sender">Aufrufer</param>
    /// <param name="e">Argumente</param>
    private void OnReplaceObjectProfileClicked(object sender, EventArgs e)
    {
      // Lets the user pick a target profile, passing the active profile id in an array; nothing
      // starts without a target, an active profile and a scheme.
      ObjectProfile oProf = ObjectProfiles.Select(null, false, new string[] { ActiveProfile });
      if (oProf != null && !string.IsNullOrEmpty(ActiveProfile) && SelectedSchema != null)
      {
        ReplaceObjectProfileAsync(oProf.ID);
      }
    }

    /// <summary>
    /// Hintergründiges Ersetzen der Zuordnungen im auf ein anderes Profil
    /// </summary>
    /// <param name="sender">Aufrufer</param>
    /// <param name="e">Argumente</param>
    private void OnReplaceObjectProfile(object sender, DoWorkEventArgs e)
    {
      // Runs on the worker thread and unpacks the arguments in the order set by
      // ReplaceObjectProfileAsync.
      object[] args = (object[])e.Argument;
      int nCount = ReplaceObjectProfile((string)args[0], (string)args[1], (XImportSchema)args[2]);
      // The result also carries the installed profile object for the new id, so the completion
      // handler can select it.
      e.Result = new object[] { nCount, ObjectProfiles.Installed[(string)args[1]] };
    }

    /// <summary>
    /// Abschließender Bericht des Ergebnisses des Ersetzens der Zuordnungen im auf ein anderes Profil
    /// </summary>
    /// <param name="sender">Aufrufer</param>
    /// <param name="e">Argumente</param>
    private void OnReplaceObjectProfileCompleted(object sender, RunWorkerCompletedEventArgs e)
    {
      // An exception thrown in ReplaceObjectProfile arrives in e.Error and suppresses every
      // message.
      if (e.Error == null && !e.Cancelled)
      {
        if (e.Result != null)
        {
          object[] results = (object[])e.Result;
          int nCount = (int)results[0];

          // Switches the profile chooser to the target profile whether or not anything was
          // replaced.
          cbbProfiles.SelectProfile((ObjectProfile)results[1]);
          if (nCount > 0)
            MsgBox.ShowInfo("Ich habe in " + ((int)results[0]).ToString() + " Zuordnungen das Objektprofil ersetzt, " + ScProduct.ScUserName + "!", "Objektprofil in Zuordnungen ersetzen");
          else
            MsgBox.ShowHint("Ich konnte keine passenden Zuordnungen ersetzen, " + ScProduct.ScUserName + "!", "Objektprofil in Zuordnungen ersetzen");
        }
      }
    }
    #endregion

    #region Übernahme der Zuordnungen aus der Exportdatei
    /// <summary>
    /// Übernahme der Zuordnungen aus der Exportdatei
    /// </summary>
    /// <param name="sender">Aufrufer</param>
    /// <param name="e">Argumente</param>
    private void OnCopyFromExporttableClicked(object sender, EventArgs e)
    {
      CopyFromExporttableAsync();
    }

    /// <summary>
    /// Hintergründiges Übernehmen der Zuordnungen
    /// </summary>
    /// <param name="sender">Aufrufer</param>
    /// <param name="e">Argumente</param>
    private void OnCopyFromExporttable(object sender, DoWorkEventArgs e)
    {
      // Runs CopyFromExporttable on the worker thread and hands count and selection to the
      // completion handler.
      if (e.Argument != null)
      {
        Selection selection = (Selection)e.Argument;
        int nCount = CopyFromExporttable(selection);
        e.Result = new object[] { nCount, selection };
      }
    }

    /// <summary>
    /// Abschließender Bericht des Ergebnisses der Übernahme der Zuordnungen
    /// </summary>
    /// <param name="sender">Aufrufer</param>
    /// <param name="e">Argumente</param>
    private void OnCopyFromExporttableCompleted(object sender, RunWorkerCompletedEventArgs e)
    {
      // An exception thrown while copying arrives in e.Error, and no message is shown.
      if (e.Error == null && !e.Cancelled)
      {
        if (e.Result != null)
        {
          object[] results = (object[])e.Result;
          int nCount = (int)results[0];
          if (nCount > 0)
          {
            // Relations are reloaded only when rows were inserted.
            FillRelationsAsync();
            // The message names the plan currently selected in lstPlans.
            MsgBox.ShowInfo("Ich habe " + nCount.ToString() + " Zuordnungen aus der Exporttabelle für die Planart \"" + SelectedPlan.Name + "\" übernommen, " + ScProduct.ScUserName + "!", "Zuordnungen kopieren");
          }
          else
          {
            MsgBox.ShowHint("Ich konnte keine passenden Zuordnungen aus der Exporttabelle für die Planart \"" + SelectedPlan.Name + "\" übernehmen, " + ScProduct.ScUserName + "!", "Zuordnungen kopieren");
          }
        }
      }
    }
    #endregion

    #region Schemabearbeitung (Im-/Export)
    /// <summary>
    /// Exportiert die Zuordnungen des gewählten Schemas
    /// </summary>
    /// <param name="sender">Aufrufer</param>
    /// <param name="e">Argumente</param>
    private void OnExportCases(object sender, EventArgs e)
    {
      //Den Dateinamen für den Export ermitteln
      using (SaveFileDialog fileDlg = new SaveFileDialog())
      {
        fileDlg.AddExtension = true;
        fileDlg.DefaultExt = "xml";
        fileDlg.Filter = "XPlanGML-Zuordnungen (*.xml)|*.xml";
        fileDlg.FilterIndex = 0;
        fileDlg.FileName = "ScXPlanImportAssigns.xml";
        fileDlg.ShowHelp = false;
        fileDlg.Title = "Zuordnungen speichern unter";
        // A success message appears only when ExportFromImportTable returns true; the export
        // covers SelectedSchema.
        if (fileDlg.ShowDialog(this) == DialogResult.OK)
          if (version.ExportFromImportTable(fileDlg.FileName, SelectedSchema, null))
          {
            MsgBox.ShowInfo("Ich habe die Import-Definitionen des Konvertierungsschemas \"" + SelectedSchema.Name + "\" erfolgreich exportiert, " + ScProduct.ScUserName + "!", "Zuordnungen exportieren");
          }
      }
    }

    /// <summary>
    /// Importiert die Zuordnungen in das gewählte Schema
    /// </summary>
    /// <param name="sender">Aufrufer</param>
    /// <param name="e">Argumente</param>
    private void OnImportCases(object sender, EventArgs e)
    {
      //Den Dateinamen für den Import ermitteln
      using (OpenFileDialog fileDlg = new OpenFileDialog())
      {
        fileDlg.AddExtension = true;
        fileDlg.DefaultExt = "xml";
        fileDlg.Filter = "XPlanGML-Zuordnungen (*.xml)|*.xml";
        fileDlg.FilterIndex = 0;
        fileDlg.FileName = "ScXPlanImportAssigns.xml";
        fileDlg.ShowHelp = false;
        fileDlg.Multiselect = false;
        fileDlg.Title = "Zuordnungen importieren";
        if (fileDlg.ShowDialog(this) == DialogResult.OK)
        {
          // Reset before the start, so only errors of this import are reported.
          importErrorMessage = string.Empty;
          // Unlike the other workers, this one reports progress and supports cancelling; it is
          // kept in currentWorker for both.
          currentWorker = new BackgroundWorker()
          {
            WorkerReportsProgress = true,
            WorkerSupportsCancellation = true
          };
          currentWorker.DoWork += OnImportCasesStarted;
          currentWorker.ProgressChanged += OnImportCasesProgress;
          currentWorker.RunWorkerCompleted += OnImportCasesCompleted;
          currentWorker.RunWorkerAsync(fileDlg.FileName);
          // The progress bar and cancel button are visible only while the import runs;
          // OnImportCasesCompleted hides them again.
          progressBar.Value = 0;
          progressBar.Visible = true;
          pbCancelImport.Visible = true;
        }
      }
    }

    /// <summary>
    /// Hintergründiges Importieren der Zuordnungen
    /// </summary>
    /// <param name="sender">Aufrufer</param>
    /// <param name="e">Argumente</param>
    private void OnImportCasesStarted(object sender, DoWorkEventArgs e)
    {
      // Count() enumerates the returned sequence, and its length becomes the result. Cancellation
      // is checked only after the import call returns, so stopping early relies on
      // version.CancelOperation.
      e.Result = version.ImportToImportTable(e.Argument.ToString(), SelectedSchema).Count();
      if ((sender as BackgroundWorker).CancellationPending) e.Cancel = true;
    }


    /// <summary>
    /// Serves two senders. From the worker it moves the bar when the percentage has changed; from
    /// version.ProgressChanged it forwards the value through ReportProgress, which raises this
    /// handler again with the worker as sender.
    /// </summary>
    private void OnImportCasesProgress(object sender, ProgressChangedEventArgs e)
    {
      if (sender is BackgroundWorker)
      {
        if (e.ProgressPercentage != progressBar.Value)
        {
          progressBar.Value = e.ProgressPercentage;
          progressBar.Refresh();
          progressBar.Update();
        }
      }
      else
      {
        // Progress is forwarded only while the import worker is busy; otherwise it is dropped.
        if (currentWorker != null && currentWorker.IsBusy) currentWorker.ReportProgress(e.ProgressPercentage, e.UserState);
      }
    }

    /// <summary>
    /// Hides the progress controls, then reports: an exception ends in an error box; otherwise the
    /// collected errors are logged, and the message says cancelled, N imported, or no valid
    /// assignments for this version.
    /// </summary>
    private void OnImportCasesCompleted(object sender, RunWorkerCompletedEventArgs e)
    {
      pbCancelImport.Visible = false;
      progressBar.Visible = false;
      progressBar.Value = 0;
      if (e.Error != null)
        MsgBox.ShowError("Ich konnte die Import-Definitionen nicht importieren, " + ScProduct.ScUserName + ":\r\n" + e.Error.Message, "Zuordnungen importieren");
      else
      {
        // Collected errors go to the error log under this method name before the status text is
        // built.
        if (!string.IsNullOrEmpty(importErrorMessage)) ScError.Add("braraVia.SelraTix.XPlanGML.Forms.ImportTableDialog.OnImportCases", importErrorMessage, "Meldung");
        // From here on, importErrorMessage holds only the hint appended to the status text, or is
        // empty when no error was collected.
        importErrorMessage = importErrorMessage.Length == 0 ? string.Empty : "\r\nEs sind beim Import Fehler aufgetreten, bitte überprüfen Sie das Fehlerprotokoll!";
        string strStatus = string.Empty;
        // A cancelled run or a missing result counts as 0; a result of 12 gives nCount 12 and
        // triggers a relation refresh.
        int nCount = !(e.Cancelled || e.Result == null) ? Convert.ToInt32(e.Result) : 0;
        if (nCount > 0) FillRelationsAsync();
        if (e.Cancelled)
        {
          strStatus += "Ich habe den Import vorzeitig beendet, " + ScProduct.ScUserName + "!" + importErrorMessage;
        }
        else if (nCount > 0)
        {
          strStatus += "Ich habe " + nCount.ToString() + " Import-Definitionen erfolgreich importiert, " + ScProduct.ScUserName + "!" + importErrorMessage;
        }
        else
        {
          strStatus += "Die gewählte Datei enthielt keine gültigen Zuordnungen für die Schemaversion " + version.ReleaseString + ", " + ScProduct.ScUserName + "!" + importErrorMessage;
        }
        // An info box appears only for an error-free, uncancelled run with at least one
        // definition; every other outcome shows a hint.
        if (string.IsNullOrEmpty(importErrorMessage) && !e.Cancelled && nCount > 0)
          MsgBox.ShowInfo(strStatus, "Zuordnungen importieren");
        else
          MsgBox.ShowHint(strStatus, "Zuordnungen importieren");
      }
    }

    /// <summary>
    /// Appends each error message with a line break, so several errors are logged together.
    /// </summary>
    private void OnImportCasesErrorOccured(object sender, ErrorEventArgs e)
    {
      importErrorMessage = importErrorMessage + e.GetException().Message + "\r\n";
    }

    /// <summary>
    /// Sets both the worker's cancel request and the version's flag, because the worker checks its
    /// own flag only after the import call returns.
    /// </summary>
    private void OnImportCasesCancel(object sender, EventArgs e)
    {
      if (currentWorker != null) currentWorker.CancelAsync();
      version.CancelOperation = true;
    }
    #endregion
    #endregion

    /// <summary>
    /// Releases the designer components before the base form is disposed.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region InitializeComponent
    /// <summary>
    /// Builds the layout and wires the event handlers: scheme combo and scheme buttons, profile
    /// combo and its buttons, drag and double click on lstCodes, owner drawing and selection on the
    /// plan and object lists, selection, drag, drop, double click and Delete key on lstCases, the
    /// import, export and cancel buttons, and Load to OnLoad. It also hides pbAccept, relabels
    /// pbCancel and sets the help id.
    /// </summary>
    private void InitializeComponent()
    {
      components = new System.ComponentModel.Container();
      splImport = new System.Windows.Forms.SplitContainer();
      grpSchema = new System.Windows.Forms.GroupBox();
      txtSchemaDesc = new System.Windows.Forms.TextBox();
      txtSchema = new System.Windows.Forms.Label();
      cbbSchema = new System.Windows.Forms.ComboBox();
      pbAdd = new System.Windows.Forms.Button();
      pbCopy = new System.Windows.Forms.Button();
      pbRename = new System.Windows.Forms.Button();
      pbDelete = new System.Windows.Forms.Button();
      grpObj = new System.Windows.Forms.GroupBox();
      cbbProfiles = new braraVia.Controls.ObjectProfilesCombobox();
      pbCopyToProfile = new System.Windows.Forms.Button();
      pbCopyFromImport = new System.Windows.Forms.Button();
      txtSc = new System.Windows.Forms.Label();
      lstCodes = new System.Windows.Forms.ListView();
      colScCode = new System.Windows.Forms.ColumnHeader();
      colScName = new System.Windows.Forms.ColumnHeader();
      lstImg = new System.Windows.Forms.ImageList(components);
      frmXPlan = new System.Windows.Forms.GroupBox();
      txtVersion = new System.Windows.Forms.Label();
      splXPlan = new System.Windows.Forms.SplitContainer();
      splXPlanObj = new System.Windows.Forms.SplitContainer();
      lstPlans = new System.Windows.Forms.ListBox();
      txtXPlanPlanart = new System.Windows.Forms.Label();
      lstObjects = new System.Windows.Forms.ListBox();
      txtXPlanObjects = new System.Windows.Forms.Label();
      splXPlanCase = new System.Windows.Forms.SplitContainer();
      lstCases = new System.Windows.Forms.ListView();
      colCaseId = new System.Windows.Forms.ColumnHeader();
      colCaseObj = new System.Windows.Forms.ColumnHeader();
      colCaseName = new System.Windows.Forms.ColumnHeader();
      colCode = new System.Windows.Forms.ColumnHeader();
      colDesc = new System.Windows.Forms.ColumnHeader();
      colProf = new System.Windows.Forms.ColumnHeader();
      txtXPlanCase = new System.Windows.Forms.Label();
      lstAtts = new System.Windows.Forms.ListView();
      colAttName = new System.Windows.Forms.ColumnHeader();
      colAttValue = new System.Windows.Forms.ColumnHeader();
      colAttDesc = new System.Windows.Forms.ColumnHeader();
      txtAtt = new System.Windows.Forms.Label();
      tpTip = new System.Windows.Forms.ToolTip(components);
      pbCancelImport = new System.Windows.Forms.Button();
      pbImport = new System.Windows.Forms.Button();
      pbExport = new System.Windows.Forms.Button();
      progressBar = new System.Windows.Forms.ProgressBar();
      ((System.ComponentModel.ISupportInitialize)splImport).BeginInit();
      splImport.Panel1.SuspendLayout();
      splImport.Panel2.SuspendLayout();
      splImport.SuspendLayout();
      grpSchema.SuspendLayout();
      grpObj.SuspendLayout();
      frmXPlan.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)splXPlan).BeginInit();
      splXPlan.Panel1.SuspendLayout();
      splXPlan.Panel2.SuspendLayout();
      splXPlan.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)splXPlanObj).BeginInit();
      splXPlanObj.Panel1.SuspendLayout();
      splXPlanObj.Panel2.SuspendLayout();
      splXPlanObj.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)splXPlanCase).BeginInit();
      splXPlanCase.Panel1.SuspendLayout();
      splXPlanCase.Panel2.SuspendLayout();
      splXPlanCase.SuspendLayout();
      SuspendLayout();
      // 
      // pbHelp
      // 
      pbHelp.Location = new System.Drawing.Point(884, 526);
      pbHelp.Margin = new System.Windows.Forms.Padding(4);
      pbHelp.Size = new System.Drawing.Size(110, 30);
      // 
      // pbCancel
      // 
      pbCancel.Location = new System.Drawing.Point(790, 526);
      pbCancel.Margin = new System.Windows.Forms.Padding(4);
      pbCancel.Size = new System.Drawing.Size(110, 30);
      pbCancel.Text = "Schließen";
      // 
      // pbAccept
      // 
      pbAccept.Location = new System.Drawing.Point(696, 526);
      pbAccept.Margin = new System.Windows.Forms.Padding(4);
      pbAccept.Size = new System.Drawing.Size(110, 30);
      pbAccept.Visible = false;
      // 
      // splImport
      // 
      splImport.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
      splImport.Location = new System.Drawing.Point(0, 0);
      splImport.Name = "splImport";
      // 
      // splImport.Panel1
      // 
      splImport.Panel1.Controls.Add(grpSchema);
      splImport.Panel1.Controls.Add(grpObj);
      // 
      // splImport.Panel2
      // 
      splImport.Panel2.Controls.Add(frmXPlan);
      splImport.Size = new System.Drawing.Size(984, 520);
      splImport.SplitterDistance = 328;
      splImport.TabIndex = 3;
      // 
      // grpSchema
      // 
      grpSchema.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right;
      grpSchema.Controls.Add(txtSchemaDesc);
      grpSchema.Controls.Add(txtSchema);
      grpSchema.Controls.Add(cbbSchema);
      grpSchema.Controls.Add(pbAdd);
      grpSchema.Controls.Add(pbCopy);
      grpSchema.Controls.Add(pbRename);
      grpSchema.Controls.Add(pbDelete);
      grpSchema.Location = new System.Drawing.Point(12, 12);
      grpSchema.Name = "grpSchema";
      grpSchema.Size = new System.Drawing.Size(313, 118);
      grpSchema.TabIndex = 0;
      grpSchema.TabStop = false;
      grpSchema.Text = "Konvertierungsschema wählen";
      // 
      // txtSchemaDesc
      // 
      txtSchemaDesc.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right;
      txtSchemaDesc.Location = new System.Drawing.Point(6, 49);
      txtSchemaDesc.Multiline = true;
      txtSchemaDesc.Name = "txtSchemaDesc";
      txtSchemaDesc.ReadOnly = true;
      txtSchemaDesc.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
      txtSchemaDesc.Size = new System.Drawing.Size(301, 40);
      txtSchemaDesc.TabIndex = 6;
      txtSchemaDesc.Text = "Beschreibung";
      // 
      // txtSchema
      // 
      txtSchema.AutoSize = true;
      txtSchema.Location = new System.Drawing.Point(6, 24);
      txtSchema.Name = "txtSchema";
      txtSchema.Size = new System.Drawing.Size(59, 19);
      txtSchema.TabIndex = 0;
      txtSchema.Text = "Schema:";
      // 
      // cbbSchema
      // 
      cbbSchema.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right;
      cbbSchema.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      cbbSchema.FormattingEnabled = true;
      cbbSchema.Location = new System.Drawing.Point(71, 21);
      cbbSchema.Name = "cbbSchema";
      cbbSchema.Size = new System.Drawing.Size(236, 27);
      cbbSchema.TabIndex = 1;
      cbbSchema.SelectedIndexChanged += OnSchemaSelected;
      // 
      // pbAdd
      // 
      pbAdd.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
      pbAdd.FlatAppearance.BorderColor = System.Drawing.Color.Gray;
      pbAdd.FlatAppearance.BorderSize = 0;
      pbAdd.FlatAppearance.MouseDownBackColor = System.Drawing.SystemColors.GradientActiveCaption;
      pbAdd.FlatAppearance.MouseOverBackColor = System.Drawing.SystemColors.GradientInactiveCaption;
      pbAdd.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
      pbAdd.Location = new System.Drawing.Point(206, 89);
      pbAdd.Name = "pbAdd";
      pbAdd.Size = new System.Drawing.Size(23, 23);
      pbAdd.TabIndex = 5;
      pbAdd.UseVisualStyleBackColor = true;
      pbAdd.Click += OnSchemaAddClicked;
      // 
      // pbCopy
      // 
      pbCopy.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
      pbCopy.FlatAppearance.BorderColor = System.Drawing.Color.Gray;
      pbCopy.FlatAppearance.BorderSize = 0;
      pbCopy.FlatAppearance.MouseDownBackColor = System.Drawing.SystemColors.GradientActiveCaption;
      pbCopy.FlatAppearance.MouseOverBackColor = System.Drawing.SystemColors.GradientInactiveCaption;
      pbCopy.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
      pbCopy.Location = new System.Drawing.Point(232, 89);
      pbCopy.Name = "pbCopy";
      pbCopy.Size = new System.Drawing.Size(23, 23);
      pbCopy.TabIndex = 4;
      pbCopy.UseVisualStyleBackColor = true;
      pbCopy.Click += OnSchemaCopyClicked;
      // 
      // pbRename
      // 
      pbRename.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
      pbRename.FlatAppearance.BorderColor = System.Drawing.Color.Gray;
      pbRename.FlatAppearance.BorderSize = 0;
      pbRename.FlatAppearance.MouseDownBackColor = System.Drawing.SystemColors.GradientActiveCaption;
      pbRename.FlatAppearance.MouseOverBackColor = System.Drawing.SystemColors.GradientInactiveCaption;
      pbRename.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
      pbRename.Location = new System.Drawing.Point(258, 89);
      pbRename.Name = "pbRename";
      pbRename.Size = new System.Drawing.Size(23, 23);
      pbRename.TabIndex = 3;
      pbRename.UseVisualStyleBackColor = true;
      pbRename.Click += OnSchemaRenameClicked;
      // 
      // pbDelete
      // 
      pbDelete.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
      pbDelete.FlatAppearance.BorderColor = System.Drawing.Color.Gray;
      pbDelete.FlatAppearance.BorderSize = 0;
      pbDelete.FlatAppearance.MouseDownBackColor = System.Drawing.SystemColors.GradientActiveCaption;
      pbDelete.FlatAppearance.MouseOverBackColor = System.Drawing.SystemColors.GradientInactiveCaption;
      pbDelete.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
      pbDelete.Location = new System.Drawing.Point(284, 89);
      pbDelete.Name = "pbDelete";
      pbDelete.Size = new System.Drawing.Size(23, 23);
      pbDelete.TabIndex = 2;
      pbDelete.UseVisualStyleBackColor = true;
      pbDelete.Click += OnSchemaDeleteClicked;
      // 
      // grpObj
      // 
      grpObj.Anchor = (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right);
      grpObj.Controls.Add(cbbProfiles);
      grpObj.Controls.Add(pbCopyToProfile);
      grpObj.Controls.Add(pbCopyFromImport);
      grpObj.Controls.Add(txtSc);
      grpObj.Controls.Add(lstCodes);
      grpObj.Location = new System.Drawing.Point(12, 136);
      grpObj.Name = "grpObj";
      grpObj.Size = new System.Drawing.Size(313, 384);
      grpObj.TabIndex = 1;
      grpObj.TabStop = false;
      grpObj.Text = "SelraTix-Objekte";
      // 
      // cbbProfiles
      // 
      cbbProfiles.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right;
      cbbProfiles.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
      cbbProfiles.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      cbbProfiles.FormattingEnabled = true;
      cbbProfiles.Items.AddRange(new object[] {
        "Liste der Objektprofile", "Liste der Objektprofile", "Liste der Objektprofile", "Liste der Objektprofile", "Liste der Objektprofile",
        "Liste der Objektprofile", "Liste der Objektprofile", "Liste der Objektprofile", "Liste der Objektprofile", "Liste der Objektprofile",
        "Liste der Objektprofile", "Liste der Objektprofile", "Liste der Objektprofile", "Liste der Objektprofile", "Liste der Objektprofile",
        "Liste der Objektprofile", "Liste der Objektprofile", "Liste der Objektprofile", "Liste der Objektprofile", "Liste der Objektprofile",
        "Liste der Objektprofile", "Liste der Objektprofile", "Liste der Objektprofile", "Liste der Objektprofile", "Liste der Objektprofile",
        "Liste der Objektprofile" });
      cbbProfiles.Location = new System.Drawing.Point(9, 21);
      cbbProfiles.Name = "cbbProfiles";
      cbbProfiles.Size = new System.Drawing.Size(243, 27);
      cbbProfiles.TabIndex = 4;
      cbbProfiles.SelectedIndexChanged += OnProfileSelected;
      // 
      // pbCopyToProfile
      // 
      pbCopyToProfile.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
      pbCopyToProfile.FlatAppearance.BorderColor = System.Drawing.Color.Gray;
      pbCopyToProfile.FlatAppearance.BorderSize = 0;
      pbCopyToProfile.FlatAppearance.MouseDownBackColor = System.Drawing.SystemColors.GradientActiveCaption;
      pbCopyToProfile.FlatAppearance.MouseOverBackColor = System.Drawing.SystemColors.GradientInactiveCaption;
      pbCopyToProfile.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
      pbCopyToProfile.Location = new System.Drawing.Point(258, 21);
      pbCopyToProfile.Name = "pbCopyToProfile";
      pbCopyToProfile.Size = new System.Drawing.Size(23, 23);
      pbCopyToProfile.TabIndex = 7;
      pbCopyToProfile.UseVisualStyleBackColor = true;
      pbCopyToProfile.Click += OnReplaceObjectProfileClicked;
      // 
      // pbCopyFromImport
      // 
      pbCopyFromImport.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
      pbCopyFromImport.FlatAppearance.BorderSize = 0;
      pbCopyFromImport.FlatAppearance.MouseDownBackColor = System.Drawing.SystemColors.GradientActiveCaption;
      pbCopyFromImport.FlatAppearance.MouseOverBackColor = System.Drawing.SystemColors.GradientInactiveCaption;
      pbCopyFromImport.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
      pbCopyFromImport.Location = new System.Drawing.Point(284, 21);
      pbCopyFromImport.Name = "pbCopyFromImport";
      pbCopyFromImport.Size = new System.Drawing.Size(23, 23);
      pbCopyFromImport.TabIndex = 8;
      pbCopyFromImport.UseVisualStyleBackColor = true;
      pbCopyFromImport.Click += OnCopyFromExporttableClicked;
      // 
      // txtSc
      // 
      txtSc.AutoSize = true;
      txtSc.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      txtSc.Location = new System.Drawing.Point(6, 50);
      txtSc.Name = "txtSc";
      txtSc.Size = new System.Drawing.Size(328, 19);
      txtSc.TabIndex = 5;
      txtSc.Text = "Liste der Planzeichen in dem gewählten Objektprofil:";
      // 
      // lstCodes
      // 
      lstCodes.Anchor = (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right);
      lstCodes.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] { colScCode, colScName });
      lstCodes.FullRowSelect = true;
      lstCodes.HideSelection = false;
      lstCodes.LabelWrap = false;
      lstCodes.Location = new System.Drawing.Point(9, 74);
      lstCodes.MultiSelect = false;
      lstCodes.Name = "lstCodes";
      lstCodes.ShowGroups = false;
      lstCodes.ShowItemToolTips = true;
      lstCodes.Size = new System.Drawing.Size(298, 304);
      lstCodes.SmallImageList = lstImg;
      lstCodes.TabIndex = 6;
      lstCodes.UseCompatibleStateImageBehavior = false;
      lstCodes.View = System.Windows.Forms.View.Details;
      lstCodes.ItemDrag += OnObjectDragBegin;
      lstCodes.DoubleClick += OnScObjectDoubledClicked;
      // 
      // colScCode
      // 
      colScCode.Text = "Code";
      // 
      // colScName
      // 
      colScName.Text = "Beschreibung";
      colScName.Width = 210;
      // 
      // lstImg
      // 
      lstImg.ColorDepth = System.Windows.Forms.ColorDepth.Depth8Bit;
      lstImg.ImageSize = new System.Drawing.Size(16, 16);
      lstImg.TransparentColor = System.Drawing.Color.Transparent;
      // 
      // frmXPlan
      // 
      frmXPlan.Anchor = (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right);
      frmXPlan.Controls.Add(txtVersion);
      frmXPlan.Controls.Add(splXPlan);
      frmXPlan.Location = new System.Drawing.Point(3, 12);
      frmXPlan.Name = "frmXPlan";
      frmXPlan.Size = new System.Drawing.Size(646, 508);
      frmXPlan.TabIndex = 1;
      frmXPlan.TabStop = false;
      frmXPlan.Text = "Schema XPlanGML";
      // 
      // txtVersion
      // 
      txtVersion.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
      txtVersion.Location = new System.Drawing.Point(511, 1);
      txtVersion.Name = "txtVersion";
      txtVersion.Size = new System.Drawing.Size(130, 14);
      txtVersion.TabIndex = 1;
      txtVersion.Text = "XPlanGML-Version 4.00";
      txtVersion.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
      // 
      // splXPlan
      // 
      splXPlan.Dock = System.Windows.Forms.DockStyle.Fill;
      splXPlan.Location = new System.Drawing.Point(3, 22);
      splXPlan.Name = "splXPlan";
      splXPlan.Orientation = System.Windows.Forms.Orientation.Horizontal;
      // 
      // splXPlan.Panel1
      // 
      splXPlan.Panel1.Controls.Add(splXPlanObj);
      // 
      // splXPlan.Panel2
      // 
      splXPlan.Panel2.Controls.Add(splXPlanCase);
      splXPlan.Size = new System.Drawing.Size(640, 483);
      splXPlan.SplitterDistance = 141;
      splXPlan.TabIndex = 0;
      // 
      // splXPlanObj
      // 
      splXPlanObj.Dock = System.Windows.Forms.DockStyle.Fill;
      splXPlanObj.Location = new System.Drawing.Point(0, 0);
      splXPlanObj.Name = "splXPlanObj";
      // 
      // splXPlanObj.Panel1
      // 
      splXPlanObj.Panel1.Controls.Add(lstPlans);
      splXPlanObj.Panel1.Controls.Add(txtXPlanPlanart);
      splXPlanObj.Panel1MinSize = 100;
      // 
      // splXPlanObj.Panel2
      // 
      splXPlanObj.Panel2.Controls.Add(lstObjects);
      splXPlanObj.Panel2.Controls.Add(txtXPlanObjects);
      splXPlanObj.Panel2MinSize = 100;
      splXPlanObj.Size = new System.Drawing.Size(640, 141);
      splXPlanObj.SplitterDistance = 211;
      splXPlanObj.TabIndex = 0;
      // 
      // lstPlans
      // 
      lstPlans.Anchor = (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right);
      lstPlans.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
      lstPlans.FormattingEnabled = true;
      lstPlans.IntegralHeight = false;
      lstPlans.ItemHeight = 16;
      lstPlans.Location = new System.Drawing.Point(3, 19);
      lstPlans.Name = "lstPlans";
      lstPlans.ScrollAlwaysVisible = true;
      lstPlans.Size = new System.Drawing.Size(205, 119);
      lstPlans.Sorted = true;
      lstPlans.TabIndex = 0;
      lstPlans.DrawItem += OnDrawPlan;
      lstPlans.SelectedIndexChanged += OnPlanSelected;
      // 
      // txtXPlanPlanart
      // 
      txtXPlanPlanart.AutoSize = true;
      txtXPlanPlanart.Location = new System.Drawing.Point(3, 3);
      txtXPlanPlanart.Name = "txtXPlanPlanart";
      txtXPlanPlanart.Size = new System.Drawing.Size(67, 19);
      txtXPlanPlanart.TabIndex = 1;
      txtXPlanPlanart.Text = "Planarten";
      // 
      // lstObjects
      // 
      lstObjects.Anchor = (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right);
      lstObjects.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
      lstObjects.FormattingEnabled = true;
      lstObjects.IntegralHeight = false;
      lstObjects.ItemHeight = 16;
      lstObjects.Location = new System.Drawing.Point(3, 19);
      lstObjects.Name = "lstObjects";
      lstObjects.ScrollAlwaysVisible = true;
      lstObjects.Size = new System.Drawing.Size(422, 119);
      lstObjects.TabIndex = 1;
      lstObjects.DrawItem += OnDrawObject;
      lstObjects.SelectedIndexChanged += OnObjectSelected;
      // 
      // txtXPlanObjects
      // 
      txtXPlanObjects.AutoSize = true;
      txtXPlanObjects.Location = new System.Drawing.Point(3, 3);
      txtXPlanObjects.Name = "txtXPlanObjects";
      txtXPlanObjects.Size = new System.Drawing.Size(152, 19);
      txtXPlanObjects.TabIndex = 0;
      txtXPlanObjects.Text = "XPlanGML-Fachobjekte";
      // 
      // splXPlanCase
      // 
      splXPlanCase.Dock = System.Windows.Forms.DockStyle.Fill;
      splXPlanCase.Location = new System.Drawing.Point(0, 0);
      splXPlanCase.Name = "splXPlanCase";
      splXPlanCase.Orientation = System.Windows.Forms.Orientation.Horizontal;
      // 
      // splXPlanCase.Panel1
      // 
      splXPlanCase.Panel1.Controls.Add(lstCases);
      splXPlanCase.Panel1.Controls.Add(txtXPlanCase);
      splXPlanCase.Panel1MinSize = 100;
      // 
      // splXPlanCase.Panel2
      // 
      splXPlanCase.Panel2.Controls.Add(lstAtts);
      splXPlanCase.Panel2.Controls.Add(txtAtt);
      splXPlanCase.Panel2MinSize = 100;
      splXPlanCase.Size = new System.Drawing.Size(640, 338);
      splXPlanCase.SplitterDistance = 233;
      splXPlanCase.TabIndex = 0;
      // 
      // lstCases
      // 
      lstCases.AllowDrop = true;
      lstCases.Anchor = (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right);
      lstCases.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] { colCaseId, colCaseObj, colCaseName, colCode, colDesc, colProf });
      lstCases.FullRowSelect = true;
      lstCases.HideSelection = false;
      lstCases.LabelWrap = false;
      lstCases.Location = new System.Drawing.Point(3, 19);
      lstCases.Name = "lstCases";
      lstCases.ShowGroups = false;
      lstCases.ShowItemToolTips = true;
      lstCases.Size = new System.Drawing.Size(637, 211);
      lstCases.SmallImageList = lstImg;
      lstCases.TabIndex = 3;
      lstCases.UseCompatibleStateImageBehavior = false;
      lstCases.View = System.Windows.Forms.View.Details;
      lstCases.SelectedIndexChanged += OnCaseSelected;
      lstCases.DragDrop += OnCaseDragDrop;
      lstCases.DragOver += OnCaseDragOver;
      lstCases.DoubleClick += OnCaseDoubleClicked;
      lstCases.KeyDown += OnCasesKeyDown;
      // 
      // colCaseId
      // 
      colCaseId.Text = "Id";
      colCaseId.Width = 50;
      // 
      // colCaseObj
      // 
      colCaseObj.Text = "Fachobjekt";
      colCaseObj.Width = 150;
      // 
      // colCaseName
      // 
      colCaseName.Text = "Beschreibung";
      colCaseName.Width = 150;
      // 
      // colCode
      // 
      colCode.Text = "Code";
      colCode.Width = 50;
      // 
      // colDesc
      // 
      colDesc.Text = "Bezeichnung";
      colDesc.Width = 150;
      // 
      // colProf
      // 
      colProf.Text = "Profil";
      // 
      // txtXPlanCase
      // 
      txtXPlanCase.AutoSize = true;
      txtXPlanCase.Location = new System.Drawing.Point(3, 3);
      txtXPlanCase.Name = "txtXPlanCase";
      txtXPlanCase.Size = new System.Drawing.Size(307, 19);
      txtXPlanCase.TabIndex = 2;
      txtXPlanCase.Text = "Liste der XPlan-Objekte in dem gewählten XPlan:";
      // 
      // lstAtts
      // 
      lstAtts.Anchor = (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right);
      lstAtts.BackColor = System.Drawing.SystemColors.ButtonFace;
      lstAtts.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] { colAttName, colAttValue, colAttDesc });
      lstAtts.FullRowSelect = true;
      lstAtts.HideSelection = false;
      lstAtts.LabelWrap = false;
      lstAtts.Location = new System.Drawing.Point(2, 19);
      lstAtts.MultiSelect = false;
      lstAtts.Name = "lstAtts";
      lstAtts.ShowGroups = false;
      lstAtts.ShowItemToolTips = true;
      lstAtts.Size = new System.Drawing.Size(637, 79);
      lstAtts.SmallImageList = lstImg;
      lstAtts.TabIndex = 4;
      lstAtts.UseCompatibleStateImageBehavior = false;
      lstAtts.View = System.Windows.Forms.View.Details;
      // 
      // colAttName
      // 
      colAttName.Text = "Attribut";
      colAttName.Width = 150;
      // 
      // colAttValue
      // 
      colAttValue.Text = "Wert";
      colAttValue.Width = 199;
      // 
      // colAttDesc
      // 
      colAttDesc.Text = "Beschreibung";
      colAttDesc.Width = 209;
      // 
      // txtAtt
      // 
      txtAtt.AutoSize = true;
      txtAtt.Location = new System.Drawing.Point(3, 3);
      txtAtt.Name = "txtAtt";
      txtAtt.Size = new System.Drawing.Size(340, 19);
      txtAtt.TabIndex = 3;
      txtAtt.Text = "Liste der Attributwerte für das gewählte XPlan-Objekt:";
      // 
      // pbCancelImport
      // 
      pbCancelImport.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
      pbCancelImport.Location = new System.Drawing.Point(413, 527);
      pbCancelImport.Name = "pbCancelImport";
      pbCancelImport.Size = new System.Drawing.Size(75, 23);
      pbCancelImport.TabIndex = 11;
      pbCancelImport.Text = "Abbrechen";
      tpTip.SetToolTip(pbCancelImport, "Bricht den Importvorgang ab");
      pbCancelImport.UseVisualStyleBackColor = true;
      pbCancelImport.Click += OnImportCasesCancel;
      // 
      // pbImport
      // 
      pbImport.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
      pbImport.Location = new System.Drawing.Point(93, 527);
      pbImport.Name = "pbImport";
      pbImport.Size = new System.Drawing.Size(75, 23);
      pbImport.TabIndex = 9;
      pbImport.Text = "Importieren";
      tpTip.SetToolTip(pbImport, "Importiert die Zuordnungen aus einer Austauschdatei.");
      pbImport.UseVisualStyleBackColor = true;
      pbImport.Click += OnImportCases;
      // 
      // pbExport
      // 
      pbExport.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
      pbExport.Location = new System.Drawing.Point(12, 527);
      pbExport.Name = "pbExport";
      pbExport.Size = new System.Drawing.Size(75, 23);
      pbExport.TabIndex = 8;
      pbExport.Text = "Exportieren";
      tpTip.SetToolTip(pbExport, "Exportiert die Zuordnungen in eine Austauschdatei.");
      pbExport.UseVisualStyleBackColor = true;
      pbExport.Click += OnExportCases;
      // 
      // progressBar
      // 
      progressBar.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
      progressBar.Location = new System.Drawing.Point(174, 531);
      progressBar.Name = "progressBar";
      progressBar.Size = new System.Drawing.Size(233, 14);
      progressBar.TabIndex = 10;
      // 
      // ImportTableDialog
      // 
      AutoScaleDimensions = new System.Drawing.SizeF(8F, 19F);
      AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      ClientSize = new System.Drawing.Size(984, 562);
      Controls.Add(pbCancelImport);
      Controls.Add(progressBar);
      Controls.Add(pbImport);
      Controls.Add(pbExport);
      Controls.Add(splImport);
      Help = "d_34_XPLANUNG_IMPORT_TABLE";
      Margin = new System.Windows.Forms.Padding(4);
      MinimumSize = new System.Drawing.Size(500, 400);
      Name = "ImportTableDialog";
      Text = "XPlanGML-Import - Konvertierungsschema für den Import";
      Load += OnLoad;
      Controls.SetChildIndex(pbHelp, 0);
      Controls.SetChildIndex(pbCancel, 0);
      Controls.SetChildIndex(pbAccept, 0);
      Controls.SetChildIndex(splImport, 0);
      Controls.SetChildIndex(pbExport, 0);
      Controls.SetChildIndex(pbImport, 0);
      Controls.SetChildIndex(progressBar, 0);
      Controls.SetChildIndex(pbCancelImport, 0);
      splImport.Panel1.ResumeLayout(false);
      splImport.Panel2.ResumeLayout(false);
      ((System.ComponentModel.ISupportInitialize)splImport).EndInit();
      splImport.ResumeLayout(false);
      grpSchema.ResumeLayout(false);
      grpSchema.PerformLayout();
      grpObj.ResumeLayout(false);
      grpObj.PerformLayout();
      frmXPlan.ResumeLayout(false);
      splXPlan.Panel1.ResumeLayout(false);
      splXPlan.Panel2.ResumeLayout(false);
      ((System.ComponentModel.ISupportInitialize)splXPlan).EndInit();
      splXPlan.ResumeLayout(false);
      splXPlanObj.Panel1.ResumeLayout(false);
      splXPlanObj.Panel1.PerformLayout();
      splXPlanObj.Panel2.ResumeLayout(false);
      splXPlanObj.Panel2.PerformLayout();
      ((System.ComponentModel.ISupportInitialize)splXPlanObj).EndInit();
      splXPlanObj.ResumeLayout(false);
      splXPlanCase.Panel1.ResumeLayout(false);
      splXPlanCase.Panel1.PerformLayout();
      splXPlanCase.Panel2.ResumeLayout(false);
      splXPlanCase.Panel2.PerformLayout();
      ((System.ComponentModel.ISupportInitialize)splXPlanCase).EndInit();
      splXPlanCase.ResumeLayout(false);
      ResumeLayout(false);

    }
    #endregion
  }

}
