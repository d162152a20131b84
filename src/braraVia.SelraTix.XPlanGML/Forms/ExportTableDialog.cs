/*
 * Lets the user map the codes of an object profile to XPlan cases for export, storing each mapping
 * as a CONV_EXPORT row in the SQLite file of the current schema version. Selection drives a
 * cascade: choosing a profile loads its codes, while choosing a plan loads its features, the first
 * feature loads its cases and the first case loads its attributes. Each load goes through a
 * BackgroundWorker whose DoWork only posts the matching Fill method back to the UI thread. Two
 * reading flags hold back the relation overlay on the code list until both the code list and the
 * feature list have loaded. Mappings are added by drag and drop or double click, removed with
 * Delete or double click, copied from another profile or from an import table, and exchanged with
 * XML files; the import runs on a cancellable worker that also passes on the schema version's
 * progress events.
 */
namespace braraVia.SelraTix.XPlanGML.Forms
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.IO;
    using System.Linq;
    using System.Windows.Forms;
    using braraVia.ADO;
    using braraVia.Common;
    using braraVia.SelraTix.XPlanGML.SQL;
    using Convert = System.Convert;

    public partial class ExportTableDialog : braraVia.Forms.StdModal
    {
        /// <summary>
        /// Resource manager that GetNet10Icon reads its byte-array images from; it is the same
        /// manager the constructor reads the button images from.
        /// </summary>
        private static readonly System.Resources.ResourceManager ImageResourceManager = braraVia.Properties.Resources.ResourceManager;
        /// <summary>
        /// Die letzte Fehlermeldung aus SQLite
        /// </summary>
        private string sqliteErrorMessage;
        /// <summary>
        /// Collects the texts of errors that the schema version reports during an import, one per
        /// line. OnImportCases empties it before starting, and OnImportCasesCompleted logs it and
        /// then replaces it with a fixed hint suffix.
        /// </summary>
        private string importErrorMessage;

        /// <summary>
        /// Lesen der Zuordnungen läüft
        /// </summary>
        private bool ScDbReading;

        /// <summary>
        /// Lesen der XPlan Daten läuft
        /// </summary>
        private bool XPDbReading;

        /// <summary>
        /// Schema version whose DatabaseFile every query and write in this dialog targets; its
        /// error and progress events are wired to the import handlers in OnLoad.
        /// </summary>
        private SchemaVersion version;
        /// <summary>
        /// Worker of the running or last import. OnImportCasesProgress forwards to it only while it
        /// is busy, and OnImportCasesCancel signals it.
        /// </summary>
        private BackgroundWorker currentWorker;

        /// <summary>
        /// Plan selected in the plan list, or null when nothing is selected, because casting a null
        /// reference gives null.
        /// </summary>
        private XPlan ActivePlan => (XPlan)lstPlans.SelectedItem;

        /// <summary>
        /// Id of the profile selected in the combo box; it filters the relation query and is the
        /// source profile for copies.
        /// </summary>
        private string ActiveProfile => cbbProfiles.SelectedProfileId;

        /// <summary>
        /// Becomes true after any mapping write (add, remove or copy), and nothing in this class
        /// sets it back to false, so a caller can check after the dialog closes whether the export
        /// table changed.
        /// </summary>
        public bool RelationsModified { get; private set; }

        /// <summary>
        /// Assign before the dialog loads: OnLoad subscribes to the events of the instance held at
        /// that moment, while the queries read the field each time they run.
        /// </summary>
        public SchemaVersion Version
        {
            get
            {
                return version;
            }

            set
            {
                version = value;
            }
        }

        /// <summary>
        /// Starts with the default schema version, lets the designer build the controls, then
        /// replaces the images of both copy buttons with bitmaps decoded from byte-array resources.
        /// </summary>
        public ExportTableDialog()
        {
            version = SchemaVersion.Default;
            InitializeComponent();
            byte[] bits = (byte[])braraVia.Properties.Resources.ResourceManager.GetObject("icoProfileCopy_bytes");
            // The MemoryStream stays open because a Bitmap built from a stream needs that stream
            // for as long as the bitmap lives.
            pbCopyToProfile.Image = new System.Drawing.Bitmap(new MemoryStream(bits));
            bits = (byte[])braraVia.Properties.Resources.ResourceManager.GetObject("icoTableCopy_bytes");
            pbCopyFromImport.Image = new System.Drawing.Bitmap(new MemoryStream(bits));
        }

        #region Fill methods

        /// <summary>
        /// Zeichen für das gewählte ObjektProfil anzeigen
        /// </summary>
        /// <param name="oProf">ObjektProfil</param>
        private void FillProfile(ObjectProfile oProf)
        {
            // Loads the codes of the profile; codes of type ts are left out, so they never appear
            // in the list and can't be mapped.
            ScDbObjs codes = ObjectManager.Query(oProf);
            List<ListViewItem> items = new List<ListViewItem>();
            // One array is reused for every row; each ListViewItem builds its own subitems from
            // the strings when it is constructed, so later overwrites don't change earlier rows.
            string[] contents = new string[2];
            foreach (ScDbObj code in codes.Where(o => o.Type != SelraTix.GeometryType.ts))
            {
                contents[0] = code.Code;
                contents[1] = code.Name;
                // The image index comes from the geometry type; values above 3 are shifted by 2 so
                // they skip the multi-class and red triangle images at positions 4 and 5 of
                // lstImg, e.g. a type value of 4 shows image 6 and a value of 7 shows image 9.
                int kind = GeometryTypeReader.ToInt(code.Type);
                kind += kind > 3 ? 2 : 0;
                // The tag keeps the ScDbObj; drag over, drop, double click, relation filling and
                // AddRelation all read the code back from here.
                ListViewItem li = new ListViewItem(contents, kind) { Tag = code };
                items.Add(li);
            }

            // The list is replaced inside BeginUpdate and EndUpdate so it repaints once; relation
            // columns shown before go away with the old items and come back only when
            // FillRelations runs.
            lstCodes.BeginUpdate();
            lstCodes.Items.Clear();
            if (items.Count > 0)
            {
                lstCodes.Items.AddRange(items.ToArray());
            }

            lstCodes.EndUpdate();
        }

        /// <summary>
        /// Zeichen für das gewählte ObjektProfil anzeigen
        /// </summary>
        /// <param name="oProf">ObjektProfil</param>
        private void FillProfileAsync(ObjectProfile oProf)
        {
            // Marks the code list as loading, so FillRelationsAsync won't start until
            // OnReadProfileCompleted clears the flag.
            ScDbReading = true;
            BackgroundWorker bgWorker = new BackgroundWorker()
            {
                WorkerReportsProgress = false,
                WorkerSupportsCancellation = false,
            };
            // DoWork only posts FillProfile to the UI thread; the completion handler then clears
            // the flag and requests the relation overlay.
            bgWorker.RunWorkerCompleted += OnReadProfileCompleted;
            bgWorker.DoWork += OnReadProfile;
            bgWorker.RunWorkerAsync(oProf);
        }

        /// <summary>
        /// Existierende Planarten anzeigen
        /// </summary>
        private void FillPlans()
        {
            // Runs on the UI thread, posted there by OnReadPlans; an SQLite error text, if any,
            // lands in sqliteErrorMessage and is not read here.
            var results = braraVia.ADO.SQLite.SelectWithUpperKeys(version.DatabaseFile, ResourceHelper.GetSQL("GetSortedPlannames"), out sqliteErrorMessage);
            List<object> Plans = new List<object>();
            foreach (var row in results)
            {
                // Each row becomes an XPlan with its id, name and the id and name of its plan
                // object; lstPlans is Sorted, so the order shown follows the item text, not the
                // query order.
                Plans.Add(new XPlan(row.GetInt("ID"), row.GetString("PLAN_NAME"), row.GetInt("PLAN_OBJID"), row.GetString("OBJ_NAME")));
            }

            // With no rows, every dependent list is cleared as well, since no plan can be selected
            // to drive them.
            if (Plans.Count > 0)
            {
                lstPlans.BeginUpdate();
                lstPlans.Items.Clear();
                lstPlans.Items.AddRange(Plans.ToArray());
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
        /// Existierende Planarten anzeigen
        /// </summary>
        private void FillPlansAsync()
        {
            // Sets no reading flag; the flag that holds back the relation overlay is set only once
            // a plan is chosen and its features start loading.
            BackgroundWorker bgWorker = new BackgroundWorker()
            {
                WorkerReportsProgress = false,
                WorkerSupportsCancellation = false,
            };
            bgWorker.RunWorkerCompleted += OnReadPlansCompleted;
            bgWorker.DoWork += OnReadPlans;
            bgWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Existierende Fachobjekte für das gewählte XPlan-Objekt anzeigen
        /// </summary>
        /// <param name="plan">XPlan-Objekt</param>
        private void FillObjects(XPlan plan)
        {
            string sql = null;
            // Plan id 0 selects a query without a plan filter; every other id restricts the
            // features to that plan.
            if (plan.Id == 0)
            {
                sql = ResourceHelper.GetSQL("GetPresObjectWithTopology");
            }
            else
            {
                sql = ResourceHelper.GetSQL("GetAnyObjectWithTopologyOfPlan", plan.Id);
            }

            var results = braraVia.ADO.SQLite.SelectWithUpperKeys(version.DatabaseFile, sql, out sqliteErrorMessage);
            List<object> Objects = new List<object>();
            foreach (var row in results)
            {
                // Each feature keeps the plan it was loaded for; AddRelation later takes the plan
                // id of a new mapping from the case's feature.
                Objects.Add(new XFeature(version, row.GetInt("OBJ_ID"), row.GetString("OBJ_NAME"), row.GetInt("OBJ_TOPOL").ToGeometryType(), plan, string.Empty));
            }

            if (Objects.Count > 0)
            {
                lstObjects.BeginUpdate();
                lstObjects.Items.Clear();
                // Distinct drops rows whose XFeature values compare equal, so such a feature shows
                // only once.
                lstObjects.Items.AddRange(Objects.Distinct().ToArray());
                lstObjects.EndUpdate();
            }
            else
            {
                // An empty result also clears cases and attributes, so they don't keep showing
                // data of the previous plan.
                lstObjects.Items.Clear();
                lstCases.Items.Clear();
                lstAtts.Items.Clear();
            }
        }

        /// <summary>
        /// Existierende Fachobjekte für das gewählte XPlan-Objekt anzeigen
        /// </summary>
        /// <param name="plan">XPlan-Objekt</param>
        private void FillObjectsAsync(XPlan plan)
        {
            // Holds back FillRelationsAsync until OnReadObjectsCompleted has run for this plan.
            XPDbReading = true;
            BackgroundWorker bgWorker = new BackgroundWorker()
            {
                WorkerReportsProgress = false,
                WorkerSupportsCancellation = false,
            };
            bgWorker.RunWorkerCompleted += OnReadObjectsCompleted;
            bgWorker.DoWork += OnReadObjects;
            bgWorker.RunWorkerAsync(plan);
        }

        /// <summary>
        /// Existierende Fachobjekte für das gewählte Fachobjekt anzeigen
        /// </summary>
        /// <param name="obj">XPlan-Objekt</param>
        private void FillCases(XFeature obj)
        {
            var results = braraVia.ADO.SQLite.SelectWithUpperKeys(version.DatabaseFile, ResourceHelper.GetSQL("GetCasesForObject", obj.Id), out sqliteErrorMessage);
            List<ListViewItem> items = new List<ListViewItem>();
            foreach (var row in results)
            {
                // Each case keeps its feature, so a case dropped or double-clicked onto a code
                // brings feature and plan along into AddRelation.
                XCase xCase = new XCase(row.GetInt("ID"), row.GetString("OBJ_DESC"), row.GetInt("OBJ_TOPOL").ToGeometryType(), obj);
                // The first column shows the raw ID text; the image index is the geometry type
                // value used as is, without the shift FillProfile applies.
                ListViewItem li = new ListViewItem(new string[] { row.GetString("ID"), xCase.Feature.Name, xCase.Name }, xCase.GeometryType.ToInt()) { Tag = xCase };
                items.Add(li);
            }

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
        /// Existierende Fälle für das gewählte Fachobjekt anzeigen
        /// </summary>
        /// <param name="obj"></param>
        private void FillCasesAsync(XFeature obj)
        {
            BackgroundWorker bgWorker = new BackgroundWorker()
            {
                WorkerReportsProgress = false,
                WorkerSupportsCancellation = false,
            };
            bgWorker.RunWorkerCompleted += OnReadCasesCompleted;
            bgWorker.DoWork += OnReadCases;
            bgWorker.RunWorkerAsync(obj);
        }

        /// <summary>
        /// Existierende Attribute für den gewählten Fall anzeigen
        /// </summary>
        /// <param name="nCase">ID des Falls</param>
        private void FillCaseAtts(int nCase)
        {
            var results = braraVia.ADO.SQLite.SelectWithUpperKeys(version.DatabaseFile, ResourceHelper.GetSQL("GetCaseAttsForCase", nCase), out sqliteErrorMessage);
            List<ListViewItem> items = new List<ListViewItem>();
            foreach (var item in results)
            {
                string[] contents = new string[] { item.GetString("ATT_NAME"), item.GetString("ATT_VALUE"), item.GetString("ATT_DESC") };
                ListViewItem li;
                // Identifying attributes get image 5 of lstImg; all others are shown without an
                // image.
                if (item.GetBoolean("ATT_ISIDENT"))
                {
                    li = new ListViewItem(contents, 5);
                }
                else
                {
                    li = new ListViewItem(contents);
                }

                // The tag holds the ID value of the row as the reader returned it, without
                // converting it to int.
                li.Tag = item["ID"];
                items.Add(li);
            }

            // Unlike the other fills, the list is replaced even when the query returns nothing,
            // which simply leaves it empty.
            lstAtts.BeginUpdate();
            lstAtts.Items.Clear();
            lstAtts.Items.AddRange(items.ToArray());
            lstAtts.EndUpdate();
        }

        /// <summary>
        /// Existierende Attribute für den gewählten Fall anzeigen
        /// </summary>
        /// <param name="nCase">ID des Falls</param>
        private void FillCaseAttsAsync(int nCase)
        {
            BackgroundWorker bgWorker = new BackgroundWorker()
            {
                WorkerReportsProgress = false,
                WorkerSupportsCancellation = false,
            };
            bgWorker.RunWorkerCompleted += OnReadCaseAttsCompleted;
            bgWorker.DoWork += OnReadCaseAtts;
            bgWorker.RunWorkerAsync(nCase);
        }

        /// <summary>
        /// Vorhandene Zuordnungen für Planart und gewähltes ObjektProfil anzeigen
        /// </summary>
        private void FillRelations()
        {
            // With no plan selected, e.g. while the plans are still loading, nothing is overlaid
            // and the code rows keep their current columns.
            string sProf = ActiveProfile;
            XPlan plan = ActivePlan;
            if (plan == null)
            {
                return;
            }

            // The query returns the mappings of this profile for this plan together with case and
            // feature data, so each row can be rebuilt into an XExchange without further lookups.
            string sql = ResourceHelper.GetSQL("GetExportIdForProfileAndPlan", sProf, plan.Id);
            var results = braraVia.ADO.SQLite.SelectWithUpperKeys(version.DatabaseFile, sql, out sqliteErrorMessage);
            XExchanges exports = new XExchanges();
            foreach (var row in results)
            {
                GeometryType gType = row.GetInt("OBJ_TOPOL").ToGeometryType();
                // Case and feature share the row's geometry type, and OBJ_DESC serves as both the
                // case name and the feature's last argument.
                XExchange exp = new XExchange(row.GetInt("EXPORT_ID"), new ScCode(sProf, row.GetString("SC_CODE")),
                        new XCase(row.GetInt("CASE_ID"), row.GetString("OBJ_DESC"), gType, new XFeature(version, row.GetInt("OBJ_ID"), row.GetString("OBJ_NAME"), gType, plan, row.GetString("OBJ_DESC"))));
                exports.Add(exp);
            }

            lstCodes.BeginUpdate();
            // Each code row is matched by calling Equals of a mapping's code with the row's
            // ScDbObj; rows without a match get null, which strips any old relation columns. The
            // lookup scans all mappings for every row, so the cost grows with codes times
            // mappings.
            foreach (ListViewItem item in lstCodes.Items)
            {
                ScDbObj scobj = (ScDbObj)item.Tag;
                XExchange found = exports.Where(exp => exp.Code.Equals(scobj)).FirstOrDefault();
                FillRelationSubItems(item, found);
            }

            lstCodes.EndUpdate();
        }

        /// <summary>
        /// Eine Zuordnung in der Liste anzeigen
        /// </summary>
        /// <param name="item">Liste der SelraTix-Zeichen</param>
        /// <param name="exportid">Zuordnung oder null</param>
        private void FillRelationSubItems(ListViewItem item, XExchange exportid)
        {
            // Keeps only code and name, subitems 0 and 1, so a row never shows two relations; e.g.
            // a row with 5 subitems is cut back to 2 before anything is added.
            while (item.SubItems.Count > 2)
            {
                item.SubItems.RemoveAt(2);
            }

            if (exportid != null)
            {
                // Adds feature name, case id and case name to match the columns Fachobjekt, Id
                // XPlan-Objekt (zero width, so hidden) and XPlan-Objekt.
                item.SubItems.AddRange(new string[] { exportid.Case.Feature.Name, exportid.Case.Id.ToString(), exportid.Case.Name });
                // The XExchange sits on subitem 2; RemoveRelations treats a non-null tag there as
                // the sign of a stored mapping and takes its export id from it.
                item.SubItems[2].Tag = exportid;
            }
        }

        /// <summary>
        /// Vorhandene Zuordnungen für Planart und gewähltes ObjektProfil anzeigen
        /// </summary>
        private void FillRelationsAsync()
        {
            // Runs only when neither the code list nor the feature list is loading; both
            // completion handlers call this after clearing their flag, so whichever finishes last
            // triggers the overlay. A call made while a flag is set is dropped, not queued.
            if (!ScDbReading && !XPDbReading)
            {
                BackgroundWorker bgWorker = new BackgroundWorker()
                {
                    WorkerReportsProgress = false,
                    WorkerSupportsCancellation = false,
                };
                bgWorker.RunWorkerCompleted += OnFillRelationsCompleted;
                bgWorker.DoWork += OnFillRelations;
                bgWorker.RunWorkerAsync();
            }
        }
        #endregion

        #region Work methods
        /// <summary>
        /// Eine neue Zuordnung zwischen der SelraTix-Konvertabelle und den XPlan-Fällen erstellen
        /// </summary>
        /// <param name="item">SelraTix-Objekt</param>
        /// <param name="xcase">XPlan-Fall</param>
        private void AddRelation(ListViewItem item, XCase xcase)
        {
            ScDbObj scobj = (ScDbObj)item.Tag;
            // A mismatched geometry type makes the call do nothing; drag over shows this as a
            // refused drop, but a double click gives no sign.
            if (xcase.GeometryType.IsMatching(scobj.Type))
            {
                // Only CASE_ID is written when a row is updated; profile and code are added to the
                // values only for a new row.
                Dictionary<string, object> values = new Dictionary<string, object>() { { "CASE_ID", xcase.Id } };
                int expid;
                // Looks up the mapping for this profile, code and plan; when one exists it is
                // pointed at the new case instead of adding a second row for the same key.
                string sql = ResourceHelper.GetSQL("GetExportIdForScObjectAndPlan", scobj.Prof, scobj.Code, xcase.Feature.Plan.Id.ToString());
                var expobj = braraVia.ADO.SQLite.ExecuteScalar(version.DatabaseFile, sql, out sqliteErrorMessage);

                // A null or DBNull scalar means no row exists yet.
                if (expobj == null || expobj == DBNull.Value)
                {
                    values.Add("SC_PROF", scobj.Prof);
                    values.Add("SC_CODE", scobj.Code);
                    // Insert returns the new row id; a value of 0 or less leaves the list row
                    // unchanged below.
                    expid = braraVia.ADO.SQLite.Insert(version.DatabaseFile, "CONV_EXPORT", values, ref sqliteErrorMessage);
                }
                else
                {
                    expid = Convert.ToInt32(expobj);
                    // Here the id is already known from the lookup and is used to refresh the list
                    // row below.
                    braraVia.ADO.SQLite.Update(version.DatabaseFile, "CONV_EXPORT", "ID", expid, values, ref sqliteErrorMessage);
                }

                if (expid > 0)
                {
                    // The row is refreshed from a new XExchange in memory, without reading the
                    // table again.
                    RelationsModified = true;
                    XExchange exportid = new XExchange(expid, scobj, xcase);
                    FillRelationSubItems(item, exportid);
                }
            }
        }

        /// <summary>
        /// Bereits existierende Konvertierungszuordnungen aufheben
        /// </summary>
        private void RemoveRelations()
        {
            if (lstCodes.Items.Count > 0)
            {
                // Only selected rows that carry an XExchange on subitem 2 contribute ids; if none
                // do, no question is asked and nothing is deleted.
                var items = lstCodes.SelectedItems.Cast<ListViewItem>();
                if (items.Count() > 0)
                {
                    var relitems = items.Where(item => item.SubItems.Count > 2 && item.SubItems[2].Tag != null)
                        .Select(item => (XExchange)item.SubItems[2].Tag);
                    // Deletion is permanent, so it runs only after the user confirms; a declined
                    // question leaves database and list untouched.
                    if (relitems.Count() > 0 && MsgBox.Ask("Soll ich wirklich die Zuordnungen lösen, " + ScProduct.ScUserName + "?\nACHTUNG: Die Zuordnungen werden unwiederbringlich aus der Datenbank entfernt!", "Zuordnungen aufheben", true))
                    {
                        // All export ids go into one statement as a comma list, e.g. ids 12 and 15
                        // give "12,15".
                        string sql = ResourceHelper.GetSQL("DeleteExportItems", string.Join(",", relitems.Select(item => item.Id)));
                        braraVia.ADO.SQLite.Execute(version.DatabaseFile, sql, out sqliteErrorMessage);
                        RelationsModified = true;
                        lstCodes.BeginUpdate();
                        // Every selected row loses its relation columns, including rows that had
                        // none, which changes nothing for them.
                        foreach (ListViewItem item in lstCodes.SelectedItems)
                        {
                            while (item.SubItems.Count > 2)
                            {
                                item.SubItems.RemoveAt(2);
                            }
                        }

                        lstCodes.EndUpdate();
                    }
                }
            }
        }

        /// <summary>
        /// Bereits existierende Konvertierungszuordnungen eines Profils in ein anderes kopieren
        /// </summary>
        private int CopyToObjectProfile(string sourceProf, ObjectProfile destProf)
        {
            int count = 0;
            // Loads the codes of the destination profile, so that only mappings whose code exists
            // there with a matching geometry type are copied.
            ScDbObjs old = ObjectManager.Query(destProf);
            string sql = ResourceHelper.GetSQL("ExportTableCopyToProfile", sourceProf, destProf.ID, destProf.ID);
            var results = braraVia.ADO.SQLite.SelectWithUpperKeys(version.DatabaseFile, sql, out sqliteErrorMessage);
            DataRecords records = new DataRecords();

            // A null code collection or an empty result returns 0 without writing anything.
            if (old != null && results.Count > 0)
            {
                string prof = destProf.ID;
                foreach (var result in results)
                {
                    GeometryType gType = result.GetInt("OBJ_TOPOL").ToGeometryType();
                    string code = result.GetString("SC_CODE");
                    // A source mapping is kept only if the destination has the same code and the
                    // mapping's topology matches that code's type; any other mapping is skipped
                    // without notice.
                    if (old.Contains(prof, code) && gType.IsMatching(old[prof, code].Type))
                    {
                        records.Add(new string[] { "SC_PROF", "SC_CODE", "SC_TEXT", "CASE_ID" },
                            new string[] { prof, code, result.GetString("SC_TEXT"), result.GetInt("CASE_ID").ToString() });
                    }
                }

                if (records.Count > 0)
                {
                    // All kept mappings go in as one bulk insert; count stays 0 when
                    // sqliteErrorMessage is not empty afterwards, although RelationsModified is
                    // already set.
                    braraVia.ADO.SQLite.Insert(version.DatabaseFile, "CONV_EXPORT", records, ref sqliteErrorMessage);
                    RelationsModified = true;
                    if (string.IsNullOrEmpty(sqliteErrorMessage))
                    {
                        count = records.Count;
                    }
                }
            }

            return count;
        }

        /// <summary>
        /// Bereits existierende Konvertierungszuordnungen eines Profils in ein anderes kopieren
        /// </summary>
        private void CopyToObjectProfileAsync(ObjectProfile destProf)
        {
            BackgroundWorker bgWorker = new BackgroundWorker()
            {
                WorkerReportsProgress = false,
                WorkerSupportsCancellation = false,
            };
            bgWorker.RunWorkerCompleted += OnCopyToObjectProfileCompleted;
            bgWorker.DoWork += OnCopyToObjectProfile;
            // The source profile id is read here on the UI thread and passed with the destination
            // as an object array, because the worker calls CopyToObjectProfile directly and off
            // the UI thread.
            bgWorker.RunWorkerAsync(new object[] { ActiveProfile, destProf });
        }

        /// <summary>
        /// Bereits existierende Konvertierungszuordnungen aus der Importtabelle kopieren
        /// </summary>
        /// <param name="schema">Importtabelle</param>
        private int CopyFromImportTable(XImportSchema schema, ObjectProfile destProf)
        {
            int count = 0;
            // Selects the mappings of the chosen import schema for the destination profile; the
            // same existence and geometry filter as in CopyToObjectProfile decides which rows
            // become CONV_EXPORT rows.
            string sql = ResourceHelper.GetSQL("ExportTableCopyFromImportTable", schema.Id, destProf.ID);
            var results = braraVia.ADO.SQLite.SelectWithUpperKeys(version.DatabaseFile, sql, out sqliteErrorMessage);
            DataRecords records = new DataRecords();

            if (results.Count > 0)
            {
                // The profile codes are loaded only when the import table returned rows.
                ScDbObjs old = ObjectManager.Query(destProf);
                string prof = destProf.ID;
                if (old != null)
                {
                    foreach (var result in results)
                    {
                        GeometryType gType = result.GetInt("OBJ_TOPOL").ToGeometryType();
                        string code = result.GetString("SC_CODE");
                        if (old.Contains(prof, code) && gType.IsMatching(old[prof, code].Type))
                        {
                            records.Add(new string[] { "SC_PROF", "SC_CODE", "SC_TEXT", "CASE_ID" },
                                new string[] { prof, code, result.GetString("SC_TEXT"), result.GetInt("CASE_ID").ToString() });
                        }
                    }

                    if (records.Count > 0)
                    {
                        braraVia.ADO.SQLite.Insert(version.DatabaseFile, "CONV_EXPORT", records, ref sqliteErrorMessage);
                        RelationsModified = true;
                        if (string.IsNullOrEmpty(sqliteErrorMessage))
                        {
                            count = records.Count;
                        }
                    }
                }
            }

            return count;
        }

        /// <summary>
        /// Bereits existierende Konvertierungszuordnungen aus der Importtabelle kopieren
        /// </summary>
        private void CopyFromImportTableAsync(XImportSchema schema)
        {
            BackgroundWorker bgWorker = new BackgroundWorker()
            {
                WorkerReportsProgress = false,
                WorkerSupportsCancellation = false,
            };
            bgWorker.RunWorkerCompleted += OnCopyFromImportTableCompleted;
            bgWorker.DoWork += OnCopyFromImportTable;
            // The destination is the installed profile with the active id, looked up on the UI
            // thread before the worker starts.
            bgWorker.RunWorkerAsync(new object[] { schema, ObjectProfiles.Installed[ActiveProfile] });
        }
        #endregion

        #region Window and Controls
        /// <summary>
        /// Eine Ressourcen-Bilddatei als net1.0-Bild zur Verfügung stellen
        /// </summary>
        /// <param name="resourceName">Name der Ressource</param>
        /// <returns>Das net1.0-Bild</returns>
        private Image GetNet10Icon(string resourceName)
        {
            // Decodes a byte-array resource into a Bitmap; the stream is left open because the
            // bitmap needs it while it lives, and the caller owns the returned image, as
            // OnDrawPlan does by disposing its copy.
            byte[] bits = (byte[])ImageResourceManager.GetObject(resourceName);
            MemoryStream stream = new MemoryStream(bits);
            Image image = new Bitmap(stream);
            return image;
        }

        /// <summary>
        /// Initialise the form
        /// </summary>
        private void OnLoad(object sender, EventArgs e)
        {
            // Item heights of the owner-drawn lists follow the window scaling factor, e.g. 1.5
            // gives 16 × 1.5 = 24 pixels, and the draw handlers size their icons to that height.
            double scale = Windows.GetWindowScaling();

            lstObjects.ItemHeight = Convert.ToInt32(scale * 16);
            lstPlans.ItemHeight = Convert.ToInt32(scale * 16);

            txtVersion.Text = "XPlanGML-Version: " + version.ReleaseString;

            // The image list is filled only once, and its order must stay fixed because
            // FillProfile, FillCases and FillCaseAtts pick images by index.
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

            // The import controls stay hidden until an import starts.
            pbCancelImport.Visible = false;
            progressBar.Visible = false;
            // Errors reported by the schema version are collected for the final import message,
            // and its progress is passed on through the import worker.
            version.ErrorOccured += new ErrorEventHandler(OnImportCasesErrorOccured);
            version.ProgressChanged += new ProgressChangedEventHandler(OnImportCasesProgress);
            // Filling and selecting a profile raises OnProfileSelected, which starts loading the
            // codes; plans and then features load alongside, and the relation overlay waits for
            // both through the reading flags.
            cbbProfiles.FillList();
            cbbProfiles.SelectProfile();
            FillPlansAsync();
        }

        /// <summary>
        /// Neues ObjektProfil ausgewählt, Zeichenliste aktualisieren
        /// </summary>
        private void OnProfileSelected(object sender, EventArgs e)
        {
            // Also called with null arguments after a successful import to reload codes and
            // relations; nothing happens while no profile is selected.
            if (cbbProfiles.SelectedProfile != null)
            {
                FillProfileAsync(cbbProfiles.SelectedProfile);
            }
        }

        /// <summary>
        /// Zeichen für das gewählte ObjektProfil anzeigen
        /// </summary>
        private void OnReadProfile(object sender, DoWorkEventArgs e)
        {
            // Runs on the worker thread but does no work there: it posts FillProfile to the UI
            // thread, because the fill touches list controls, and the IsDisposed check skips the
            // post once the dialog is gone.
            if (!IsDisposed)
            {
                BeginInvoke(new Action(() => 
                {
                    FillProfile((ObjectProfile)e.Argument);
                }));
            }
        }

        private void OnReadProfileCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // The flag is cleared before the call, so FillRelationsAsync can start if the feature
            // list is not loading either.
            ScDbReading = false;
            FillRelationsAsync();
        }

        private void OnCodesKeyDown(object sender, KeyEventArgs e)
        {
            // Delete removes the mappings of all selected codes after confirmation.
            if (e.KeyCode == Keys.Delete)
            {
                RemoveRelations();
            }
        }

        /// <summary>
        /// Drag &amp; Drop verwalten vom Objekt ins Planzeichen
        /// </summary>
        private void OnCodesDragOver(object sender, DragEventArgs e)
        {
            // Control.MousePosition is in screen coordinates and is converted to list coordinates
            // to find the row under the cursor; outside any row the effect is left as it was.
            Point cp = lstCodes.PointToClient(Control.MousePosition);
            var item = lstCodes.GetItemAt(cp.X, cp.Y);
            if (item != null)
            {
                int index = lstCodes.Items.IndexOf(item);
                // Makes the row under the cursor the only selected one: e.g. with rows 2 and 5
                // selected and the cursor on 5, the selection is cleared and 5 is selected again,
                // while a lone selected row under the cursor is left as it is.
                if (lstCodes.SelectedIndices.Count > 1 || !lstCodes.SelectedIndices.Contains(index))
                {
                    lstCodes.SelectedIndices.Clear();
                }

                if (lstCodes.SelectedIndices.Count == 0)
                {
                    lstCodes.SelectedIndices.Add(index);
                }

                object selected = e.Data.GetData(typeof(XCase));
                // Link is offered only for an exact ScDbObj tag, XCase data and matching geometry
                // types, the same geometry check that AddRelation applies on drop.
                if (item.Tag != null && item.Tag.GetType() == typeof(ScDbObj) && selected != null && selected.GetType() == typeof(XCase) && ((XCase)selected).GeometryType.IsMatching(((ScDbObj)item.Tag).Type))
                {
                    e.Effect = DragDropEffects.Link;
                }
                else
                {
                    e.Effect = DragDropEffects.None;
                }
            }
        }

        /// <summary>
        /// Abgelegten XPlan-Fall dem Planzeichen zuordnen
        /// </summary>
        private void OnCodesDragDrop(object sender, DragEventArgs e)
        {
            Point cp = lstCodes.PointToClient(Control.MousePosition);
            var item = lstCodes.GetItemAt(cp.X, cp.Y);
            object selected = e.Data.GetData(typeof(XCase));
            // Geometry isn't checked here because AddRelation checks it and ignores a mismatch.
            if (item != null && item.Tag != null && item.Tag.GetType() == typeof(ScDbObj) && selected != null && selected.GetType() == typeof(XCase))
            {
                XCase xCase = (XCase)selected;
                AddRelation(item, xCase);
            }
        }

        /// <summary>
        /// Vorhandene Zuordnungen aufheben
        /// </summary>
        private void OnCodesDblClick(object sender, EventArgs e)
        {
            RemoveRelations();
        }
        #endregion

        #region Planarten
        /// <summary>
        /// Planarten anzeigen
        /// </summary>
        private void OnReadPlans(object sender, DoWorkEventArgs e)
        {
            // Same pattern as OnReadProfile: the fill is posted to the UI thread.
            if (!IsDisposed)
            {
                BeginInvoke(new Action(() =>
                {
                    FillPlans();
                }));
            }
        }

        private void OnReadPlansCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Selecting the first plan raises OnPlanSelected, which starts the feature load; since
            // lstPlans is sorted, this is the first plan by its text.
            if (e.Error == null && lstPlans.Items.Count > 0)
            {
                lstPlans.SelectedItem = lstPlans.Items[0];
            }
        }

        /// <summary>
        /// Zeichnen eines Planlisteneintrags
        /// </summary>
        private void OnDrawPlan(object sender, DrawItemEventArgs e)
        {
            // A negative index can arrive with an empty list and is skipped.
            if (e.Index < 0)
            {
                return;
            }

            e.DrawBackground();
            XPlan plan = (XPlan)lstPlans.Items[e.Index];
            // The text starts one item height plus 4 pixels from the left to leave room for the
            // square icon, e.g. a height of 16 puts the text at x = 20 and a 16 × 16 icon at the
            // margin.
            using (SolidBrush brush = new SolidBrush(e.ForeColor))
                e.Graphics.DrawString(plan.Name, e.Font, brush,
                    new Rectangle(e.Bounds.Height + 4, e.Bounds.Top, e.Bounds.Width, e.Bounds.Height), StringFormat.GenericDefault);
            // The plan icon is decoded from the resources on every draw and disposed right after.
            using (Bitmap bit = (Bitmap)GetNet10Icon("icoPlan_bytes"))
                e.Graphics.DrawImage(bit, new Rectangle(lstPlans.Margin.Left, e.Bounds.Top, e.Bounds.Height, e.Bounds.Height));
            e.DrawFocusRectangle();
        }

        /// <summary>
        /// Neue Planart ausgewählt, XPlan-Objekte zur Planart anzeigen
        /// </summary>
        private void OnPlanSelected(object sender, EventArgs e)
        {
            // With no plan, the dependent lists are cleared directly instead of through a query.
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

        #region Fachobjekte
        /// <summary>
        /// Existierende Fachobjekte für das ausgewählte XPlan-Objekt anzeigen
        /// </summary>
        /// <param name="sender">der Sender</param>
        /// <param name="e">Parameter</param>
        private void OnReadObjects(object sender, DoWorkEventArgs e)
        {
            if (!IsDisposed)
            {
                BeginInvoke(new Action(() =>
                {
                    FillObjects((XPlan)e.Argument);
                }));
            }
        }

        private void OnReadObjectsCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Clears the feature-loading flag and requests the overlay for the new plan; selecting
            // the first feature then starts the case load, and OnReadCasesCompleted goes on to the
            // first case's attributes.
            XPDbReading = false;
            FillRelationsAsync();
            if (e.Error == null && lstObjects.Items.Count > 0)
            {
                lstObjects.SelectedItem = lstObjects.Items[0];
            }
        }

        /// <summary>
        /// Zeichnen eines XPlan-Objekteintrags
        /// </summary>
        private void OnDrawObject(object sender, DrawItemEventArgs e)
        {
            if (e.Index < 0)
            {
                return;
            }

            e.DrawBackground();
            XFeature obj = (XFeature)lstObjects.Items[e.Index];
            using (SolidBrush brush = new SolidBrush(e.ForeColor))
                e.Graphics.DrawString(obj.Name, e.Font, brush,
                    new Rectangle(e.Bounds.Height + 4, e.Bounds.Top, e.Bounds.Width, e.Bounds.Height), StringFormat.GenericDefault);
            // The icon comes from the feature's geometry type rather than from lstImg and is drawn
            // in the same square as in OnDrawPlan.
            e.Graphics.DrawIcon(obj.GeometryType.GetIcon(), new Rectangle(lstObjects.Margin.Left, e.Bounds.Top, e.Bounds.Height, e.Bounds.Height));
            e.DrawFocusRectangle();
        }

        /// <summary>
        /// XPlan-Objekt aus der Liste ausgewählt
        /// </summary>
        /// <param name="sender">der Sender</param>
        /// <param name="e">Parameter</param>
        private void OnObjectSelected(object sender, EventArgs e)
        {
            if (lstObjects.SelectedItem == null)
            {
                lstCases.Items.Clear();
                lstAtts.Items.Clear();
            }
            else
            {
                XFeature obj = (XFeature)lstObjects.SelectedItem;
                FillCasesAsync(obj);
            }
        }

        /// <summary>
        /// Drag &amp; Drop von XPlan-Fällen starten
        /// </summary>
        private void OnObjectDragBegin(object sender, ItemDragEventArgs e)
        {
            // Only a left-button drag of a row whose tag is exactly an XCase starts a drag; the
            // XCase itself is the drag data, which OnCodesDragOver and OnCodesDragDrop read back
            // by type.
            if (e.Button == MouseButtons.Left && e.Item is ListViewItem && ((ListViewItem)e.Item).Tag != null && ((ListViewItem)e.Item).Tag.GetType() == typeof(XCase))
            {
                lstCases.DoDragDrop((XCase)((ListViewItem)e.Item).Tag, DragDropEffects.Link);
            }
        }
        #endregion

        #region Fall
        /// <summary>
        /// XPlan-Fälle für das gewählte Objekt anzeigen
        /// </summary>
        private void OnReadCases(object sender, DoWorkEventArgs e)
        {
            if (!IsDisposed)
            {
                BeginInvoke(new Action(() =>
                {
                    FillCases((XFeature)e.Argument);
                }));
            }
        }

        private void OnReadCasesCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error == null && lstCases.Items.Count > 0)
            {
                // Selecting index 0 raises OnCaseSelected, which loads the attributes of that
                // case.
                lstCases.SelectedIndices.Add(0);
            }
        }

        /// <summary>
        /// XPlan-Fall ausgewählt, die zugehörigen Attribute zum Fall anzeigen
        /// </summary>
        /// <param name="sender">der Sender</param>
        /// <param name="e">Parameter</param>
        private void OnCaseSelected(object sender, EventArgs e)
        {
            if (lstCases.SelectedIndices.Count == 0)
            {
                lstAtts.Items.Clear();
            }
            else
            {
                // lstCases allows only a single selection, so the first selected item is the
                // selected case.
                XCase xcase = (XCase)lstCases.SelectedItems[0].Tag;
                FillCaseAttsAsync(xcase.Id);
            }
        }

        /// <summary>
        /// Doppelklick auf einen XPlan-Fall ordnet ihn den markierten Planzeichen zu
        /// </summary>
        /// <param name="sender">der Sender</param>
        /// <param name="e">Parameter</param>
        private void OnCaseDblClicked(object sender, EventArgs e)
        {
            if (lstCases.SelectedIndices.Count > 0)
            {
                XCase obj = (XCase)lstCases.SelectedItems[0].Tag;
                if (lstCodes.SelectedItems.Count > 0)
                {
                    // The case is assigned to every selected code; codes with a different geometry
                    // type are skipped by AddRelation without notice.
                    foreach (ListViewItem item in lstCodes.SelectedItems)
                    {
                        if (item.Tag != null && item.Tag.GetType() == typeof(ScDbObj))
                        {
                            AddRelation(item, obj);
                        }
                    }
                }
            }
        }
        #endregion

        #region Attribute
        /// <summary>
        /// XPlan-Attribute für den gewählten Fall anzeigen
        /// </summary>
        /// <param name="sender">der Sender</param>
        /// <param name="e">Parameter</param>
        private void OnReadCaseAtts(object sender, DoWorkEventArgs e)
        {
            if (!IsDisposed)
            {
                BeginInvoke(new Action(() =>
                {
                    // The argument is the boxed case id passed by FillCaseAttsAsync.
                    FillCaseAtts((int)e.Argument);
                }));
            }
        }

        private void OnReadCaseAttsCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
        }
        #endregion

        #region Zuordnungen lesen
        /// <summary>
        /// Vorhandene Zuordnungen für Planart und gewähltes ObjektProfil lesen
        /// </summary>
        private void OnFillRelations(object sender, DoWorkEventArgs e)
        {
            if (!IsDisposed)
            {
                // FillRelations reads the selected profile and plan when the posted call runs, not
                // when the worker was started.
                BeginInvoke(new Action(() => 
                {
                    FillRelations();
                }));
            }
        }

        private void OnFillRelationsCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
        }
        #endregion

        #region Konvertierung
        /// <summary>
        /// Vorhandene Zuordnungen des aktiven Profils in ein neues Profil kopieren
        /// </summary>
        /// <param name="sender">der Sender</param>
        /// <param name="e">Parameter</param>
        private void OnCopyToObjectProfileClicked(object sender, EventArgs e)
        {
            // A null result from the profile picker starts nothing.
            ObjectProfile newProf = ObjectProfiles.Select(null, false, new string[] { ActiveProfile });
            if (newProf != null)
            {
                CopyToObjectProfileAsync(newProf);
            }
        }

        /// <summary>
        /// Asynchrone Bearbeitung des Kopierens von Zuordnungen in ein ausgewähltes Profil
        /// </summary>
        private void OnCopyToObjectProfile(object sender, DoWorkEventArgs e)
        {
            // Unlike the load handlers, the copy runs on the worker thread itself; it uses only
            // the database and the arguments passed in, not the controls.
            if (e.Argument != null)
            {
                object[] arg = (object[])e.Argument;
                ObjectProfile destProf = (ObjectProfile)arg[1];
                int count = CopyToObjectProfile(arg[0].ToString(), destProf);

                // The result stays null when nothing was copied, which the completion handler
                // turns into the hint message.
                if (count > 0)
                {
                    e.Result = new object[] { count, destProf };
                }
            }
        }

        private void OnCopyToObjectProfileCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // An exception thrown during the copy arrives in e.Error and produces no message here.
            if (e.Error == null && !e.Cancelled)
            {
                if (e.Result != null)
                {
                    // bei Änderung des Profils werden die Relationen neu geladen
                    object[] res = (object[])e.Result;
                    cbbProfiles.SelectProfile((ObjectProfile)res[1]);
                    MsgBox.ShowInfo("Ich habe " + ((int)res[0]).ToString() + " Zuordnungen aus der Importtabelle übernommen, " + ScProduct.ScUserName + "!", "Zuordnungen kopieren");
                }
                else
                {
                    MsgBox.ShowHint("Ich konnte keine passenden Zuordnungen übernehmen, " + ScProduct.ScUserName + "!", "Zuordnungen kopieren");
                }
            }
        }

        /// <summary>
        /// Vorhandene Zuordnungen in der Importtabelle in das aktive Profil kopieren
        /// </summary>
        /// <param name="sender">der Sender</param>
        /// <param name="e">Parameter</param>
        private void OnCopyFromImportTableClicked(object sender, EventArgs e)
        {
            string sProf = ActiveProfile;
            // The user picks an import schema of the current version; null means nothing was
            // chosen and no copy starts.
            XImportSchema importSchema = XImportSchema.Select(null, version);
            if (importSchema != null)
            {
                CopyFromImportTableAsync(importSchema);
            }
        }

        /// <summary>
        /// Asynchrone Bearbeitung des Kopierens von Zuordnungen aus der Importtabelle in das aktive Profil
        /// </summary>
        private void OnCopyFromImportTable(object sender, DoWorkEventArgs e)
        {
            if (e.Argument != null)
            {
                object[] arg = (object[])e.Argument;
                XImportSchema importSchema = (XImportSchema)arg[0];
                ObjectProfile objProf = (ObjectProfile)arg[1];
                int count = CopyFromImportTable(importSchema, objProf);
                // Always returns the count together with schema and profile, so the completion
                // handler can name the schema in both the success and the hint message.
                e.Result = new object[] { count, importSchema, objProf };
            }
        }

        private void OnCopyFromImportTableCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error == null && !e.Cancelled)
            {
                if (e.Result != null)
                {
                    object[] res = (object[])e.Result;
                    int count = (int)res[0];
                    XImportSchema schema = (XImportSchema)res[1];
                    ObjectProfile prof = (ObjectProfile)res[2];
                    if (count > 0)
                    {
                        // The mappings were written for the profile active when the copy started,
                        // so only the relation overlay is refreshed, not the code list.
                        FillRelationsAsync();
                        MsgBox.ShowInfo("Ich habe " + count.ToString() + " Zuordnungen aus der Importtabelle \"" + schema.Name + "\" übernommen, " + ScProduct.ScUserName + "!", "Zuordnungen kopieren");
                    }
                    else
                    {
                        MsgBox.ShowHint("Ich konnte keine passenden Zuordnungen aus der Importtabelle \"" + schema.Name + "\" übernehmen, " + ScProduct.ScUserName + "!", "Zuordnungen kopieren");
                    }
                }
            }
        }

        /// <summary>
        /// Zuordnungen in eine Austauschdatei exportieren
        /// </summary>
        /// <param name="sender">der Sender</param>
        /// <param name="e">Parameter</param>
        private void OnExportCases(object sender, EventArgs e)
        {
            using (SaveFileDialog assignSaveDlg = new SaveFileDialog())
            {
                assignSaveDlg.AddExtension = true;
                assignSaveDlg.DefaultExt = "xml";
                assignSaveDlg.Filter = "XPlanGML-Zuordnungen (*.xml)|*.xml";
                assignSaveDlg.FilterIndex = 0;
                assignSaveDlg.FileName = "ScXPlanExportAssigns.xml";
                assignSaveDlg.ShowHelp = false;
                assignSaveDlg.Title = "Zuordnungen speichern unter";

                if (assignSaveDlg.ShowDialog(this) == DialogResult.OK)
                {
                    // Writes the export table to the chosen file; a false result shows no message
                    // here.
                    if (version.ExportFromExportTable(assignSaveDlg.FileName, null))
                    {
                        MsgBox.ShowInfo("Ich habe die Export-Definitionen erfolgreich exportiert, " + ScProduct.ScUserName + "!", "Zuordnungen exportieren");
                    }
                }
            }
        }

        /// <summary>
        /// Zuordnungen aus einer Austauschdatei importieren
        /// </summary>
        /// <param name="sender">der Sender</param>
        /// <param name="e">Parameter</param>
        private void OnImportCases(object sender, EventArgs e)
        {
            using (OpenFileDialog assignOpenDlg = new OpenFileDialog())
            {
                assignOpenDlg.AddExtension = true;
                assignOpenDlg.DefaultExt = "xml";
                assignOpenDlg.Filter = "XPlanGML-Zuordnungen (*.xml)|*.xml";
                assignOpenDlg.FilterIndex = 0;
                assignOpenDlg.FileName = "ScXPlanExportAssigns.xml";
                assignOpenDlg.ShowHelp = false;
                assignOpenDlg.Multiselect = false;
                assignOpenDlg.Title = "Zuordnungen importieren";

                if (assignOpenDlg.ShowDialog(this) == DialogResult.OK)
                {
                    // Fehlermeldungen erst ermöglichen, wenn die Import-Daten geholt wurden
                    importErrorMessage = string.Empty;

                    // A new worker with progress and cancellation is kept in currentWorker, so
                    // progress forwarding and the cancel button can reach it.
                    currentWorker = new BackgroundWorker()
                    {
                        WorkerReportsProgress = true,
                        WorkerSupportsCancellation = true,
                    };
                    currentWorker.DoWork += OnImportCasesStarted;
                    currentWorker.ProgressChanged += OnImportCasesProgress;
                    currentWorker.RunWorkerCompleted += OnImportCasesCompleted;

                    currentWorker.RunWorkerAsync(assignOpenDlg.FileName);

                    // Showing the progress controls after the start works because the completion
                    // handler runs on the UI thread and can't run before this handler returns.
                    progressBar.Value = 0;
                    progressBar.Visible = true;
                    pbCancelImport.Visible = true;
                }
            }
        }

        /// <summary>
        /// Import von Exportzuordnungen starten
        /// </summary>
        private void OnImportCasesStarted(object sender, DoWorkEventArgs e)
        {
            // Runs on the worker thread; Count() enumerates the import result, and the number
            // becomes e.Result.
            e.Result = version.ImportToExportTable(e.Argument.ToString()).Count();
            // Cancellation is checked only after the import returns; the cancel button also sets
            // version.CancelOperation for the schema version.
            if (((BackgroundWorker)sender).CancellationPending)
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Fortschrittsanzeige ausgeben
        /// </summary>
        private void OnImportCasesProgress(object sender, ProgressChangedEventArgs e)
        {
            // Handles two sources: the import worker's own ProgressChanged, which arrives on the
            // UI thread and moves the bar, and the schema version's ProgressChanged, which is
            // passed on through ReportProgress so the bar is also updated on the UI thread.
            if (sender is BackgroundWorker)
            {
                // The bar is touched only when the value changes; the value must lie between the
                // bar's Minimum and Maximum, 0 and 100 unless changed, or the setter throws.
                if (e.ProgressPercentage != progressBar.Value)
                {
                    progressBar.Value = e.ProgressPercentage;
                    // Refresh and Update repaint at once, so the bar moves even while other
                    // messages are waiting.
                    progressBar.Refresh();
                    progressBar.Update();
                }
            }
            else if (currentWorker != null && currentWorker.IsBusy)
            {
                // from SchemaVersion.ProgressChanged
                currentWorker.ReportProgress(e.ProgressPercentage, e.UserState);
            }
        }

        /// <summary>
        /// Import von Exportzuordnungen beenden
        /// </summary>
        private void OnImportCasesCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Hides and resets the progress controls whatever the outcome.
            pbCancelImport.Visible = false;
            progressBar.Visible = false;
            progressBar.Value = 0;
            if (e.Error != null)
            {
                MsgBox.ShowError("Ich konnte die Export-Definitionen nicht importieren, " + ScProduct.ScUserName + ":\r\n" + e.Error.Message, "Zuordnungen importieren");
            }
            else
            {
                // The collected errors go to the error log before the text is replaced below.
                if (!string.IsNullOrEmpty(importErrorMessage))
                {
                    ScError.Add("braraVia.SelraTix.XPlanGML.Forms.ExportTableDialog.OnImportCases", importErrorMessage, "Meldung");
                }

                // From here importErrorMessage is either empty or a fixed hint appended to every
                // message; e.g. one collected error turns an otherwise successful import into a
                // hint box with that suffix.
                importErrorMessage = importErrorMessage.Length == 0 ? string.Empty : "\r\nEs sind beim Import Fehler aufgetreten, bitte überprüfen Sie das Fehlerprotokoll!";
                string message = string.Empty;
                // A cancelled run counts as 0 even if the worker stored a result.
                int num = e.Cancelled || e.Result == null ? 0 : Convert.ToInt32(e.Result);
                if (num > 0)
                {
                    // Reloading the active profile reads the codes again and, through its
                    // completion, the relation overlay, so imported mappings show up.
                    OnProfileSelected(null, null);
                }

                if (e.Cancelled)
                {
                    message += "Ich habe den Import vorzeitig beendet, " + ScProduct.ScUserName + "!" + importErrorMessage;
                }
                else if (num > 0)
                {
                    message += "Ich habe " + num.ToString() + " Export-Definitionen erfolgreich importiert, " + ScProduct.ScUserName + "!" + importErrorMessage;
                }
                else
                {
                    message += "Die gewählte Datei enthielt keine gültigen Zuordnungen für die Schemaversion " + version.ReleaseString + ", " + ScProduct.ScUserName + "!" + importErrorMessage;
                }

                // The info box is used only for an import that finished without errors or
                // cancellation and brought at least one definition; every other outcome uses the
                // hint box.
                if (string.IsNullOrEmpty(importErrorMessage) && !e.Cancelled && num > 0)
                {
                    MsgBox.ShowInfo(message, "Zuordnungen importieren");
                }
                else
                {
                    MsgBox.ShowHint(message, "Zuordnungen importieren");
                }
            }
        }

        private void OnImportCasesErrorOccured(object sender, ErrorEventArgs e)
        {
            // Appends each reported error on its own line; the handler is wired in OnLoad and
            // stays attached for every later import.
            importErrorMessage += e.GetException().Message + "\r\n";
        }

        /// <summary>
        /// Import von Exportzuordnungen abbrechen
        /// </summary>
        private void OnImportCasesCancel(object sender, EventArgs e)
        {
            // CancelAsync only sets CancellationPending, which OnImportCasesStarted reads after
            // the import returns; CancelOperation on the version is set in every case, even with
            // no worker.
            if (currentWorker != null)
            {
                currentWorker.CancelAsync();
            }

            version.CancelOperation = true;
        }
        #endregion
    }
}
