/*
 * A dockable AutoCAD panel that lists the drawing's objects in a tree of groups on the left and a
 * detail list on the right, pairing each object's XPlanGML entity with its own object record by
 * ObjectId. A full read runs on a background worker under a document lock, builds a new item list,
 * and then the UI thread fills the tree's per-code nodes and reselects the "xp" group. Tree
 * selection filters the shared item list into the list view through SelectGroup. In selection mode
 * the list is owner-drawn with a checkbox in the XPlanGML column, and clicks toggle the items'
 * Selected flag. Otherwise the panel re-reads whenever another document is activated and lets
 * Delete strip XPlanGML data.
 */
using Autodesk.AutoCAD.ApplicationServices;
using braraVia.AutoCAD;
using braraVia.Common;
using braraVia.SelraTix;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Autodesk.AutoCAD.DatabaseServices;
using static braraVia.AutoCAD.Docs;

namespace braraVia.SelraTix.XPlanGML
{
    public class XOverviewControl : UserControl
    {
        private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// Shared item list: replaced by ReRead, patched by ReRead(ObjectId) and by Delete, and
        /// filtered by SelectGroup; it is null until InitializeContent runs.
        /// </summary>
        private List<XOverviewItem> overviewitems;
        /// <summary>
        /// Feature class names of the schema's plans and plan areas, filled by ReRead and used by
        /// the "plan" and "area" filters.
        /// </summary>
        private string[] plans, planareas;
        private XEntities xpobjects;
        private ScObjs scobjects;
        /// <summary>
        /// Snapshot of the list's selected indices, taken on MouseDown and KeyUp before a click can
        /// collapse the selection; OnClicked uses it to apply a checkbox toggle to every row that
        /// was selected.
        /// </summary>
        private int[] selectednths;
        /// <summary>
        /// Name of the last activated document, so re-activating the same drawing does not trigger
        /// another read.
        /// </summary>
        private string lastDoc;

        #pragma warning disable CS3016
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool ForSelection { get; set; }
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), ReadOnly(true)]
        public SchemaVersion Schema { get; private set; }
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), ReadOnly(true)]
        public IEnumerable<XOverviewItem> Items { get => overviewitems; }
        #pragma warning restore CS3016
        private Button pbReRead;
        private SplitContainer splOverview;
        private TreeView treeItems;
        private ListView lstObjects;
        private ColumnHeader colScCode;
        private ColumnHeader colScName;
        private ColumnHeader colScProfile;
        private ColumnHeader colScText;
        private ColumnHeader colXPClass;
        private ColumnHeader colXPDescription;
        private ImageList imgList;
        private Label txtContent;

        // Hier jetzt die Ereignisse:
        public event EventHandler ReadingStarted;
        public event EventHandler ReadingFinished;

        public XOverviewControl()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Must run before the control loads, because OnLoad starts a read whose completion looks
        /// up the "sc" and "xp" nodes created here.
        /// </summary>
        public void InitializeContent(bool forSelection)
        {
            ForSelection = forSelection;
            overviewitems = new List<XOverviewItem>();
            // Owner drawing is only switched on in selection mode, so OnDrawSubItem paints
            // checkboxes only there.
            lstObjects.OwnerDraw = ForSelection;
            // The node keys are the cases that SelectGroup switches on; image 0 is the closed
            // folder and image 1 the open one.
            treeItems.Nodes.Add("xp", "Alle XPlan-Objekte", 0, 1);
            treeItems.Nodes.Add("sc", "Alle " + braraVia.Properties.Version.Name + "-Objekte", 0, 1);
            treeItems.Nodes.Add("geom", "Geometrie-Objekte", 0, 1);
            treeItems.Nodes.Add("plan", "Pläne", 0, 1);
            treeItems.Nodes.Add("area", "Bereiche", 0, 1);
            treeItems.Nodes.Add("text", "Textabschnitte", 0, 1);
            treeItems.Nodes.Add("begr", "Begründungen", 0, 1);
            treeItems.Nodes.Add("raster", "Rasterbilder", 0, 1);
        }

        /// <summary>
        /// Outside selection mode, OnDocumentActivated is hooked so that a document switch
        /// refreshes the panel; StopAutomaticRefresh must be called to unhook it.
        /// </summary>
        public void StartAutomaticRefresh()
        {
            if (!ForSelection)
            {
                Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.DocumentActivated += new DocumentCollectionEventHandler(OnDocumentActivated);
            }
        }
        public void StopAutomaticRefresh()
        {
            if (!ForSelection)
            {
                // Removing a new delegate works because delegates to the same method on the same
                // instance compare equal.
                Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.DocumentActivated -= new DocumentCollectionEventHandler(OnDocumentActivated);
            }
        }

        private void OnDocumentActivated(object sender, DocumentCollectionEventArgs e)
        {
            if (e.Document != null && (string.IsNullOrEmpty(lastDoc) || lastDoc != e.Document.Name))
            {
                lastDoc = e.Document.Name;
                // A one-shot WinForms timer defers the read to a later pass of the UI message loop
                // instead of starting it inside the activation event; the timer stops itself
                // before reading and is then disposed.
                Timer timer = new Timer() { Interval = 1 };
                timer.Tick += new EventHandler((timerobj, args) => {
                    timer.Stop();
                    this.ReReadAsync();
                    timer.Dispose();
                });
                timer.Start();
            }
        }

        /// <summary>
        /// The worker runs ReRead under a document lock, and its completion handler is raised back
        /// on the UI thread, where it fills the tree. The button stays disabled until then, so the
        /// user cannot start a second read while one is running.
        /// </summary>
        public void ReReadAsync()
        {
            BackgroundWorker bw = new BackgroundWorker() { WorkerSupportsCancellation = false, WorkerReportsProgress = false };
            bw.DoWork += new DoWorkEventHandler(ReReadStarted);
            bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(ReReadCompleted);
            bw.RunWorkerAsync();
            txtContent.Text = "Bitte warten, während die XPlanGML-Informationen gesucht werden...";
            pbReRead.Enabled = false;
            this.ReadingStarted?.Invoke(this, new EventArgs());
        }
        private void ReReadStarted(object sender, DoWorkEventArgs e)
        {
            using (CurrentDoc.LockDocument())
            {
                this.ReRead();
            }
        }
        /// <summary>
        /// On error the "please wait" text stays, but the button is re-enabled and ReadingFinished
        /// is still raised. Each code node is keyed by its Comb value, which SelectGroup's default
        /// case matches against.
        /// </summary>
        private void ReReadCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error == null)
            {
                txtContent.Text = "XPlanGML-Schema-Version " + this.Schema.ReleaseString;
                treeItems.Nodes["sc"].Nodes.Clear();
                foreach (ScObjData item in scobjects.UsedCodes)
                    treeItems.Nodes["sc"].Nodes.Add(item.ScData.Comb, item.ScData.Code + " - " + item.Name, 0, 1);
                treeItems.ExpandAll();
                // Setting SelectedNode raises AfterSelect only when the node actually changes, so
                // if "xp" is already selected the list is refreshed by a direct call.
                if (treeItems.SelectedNode == null || treeItems.SelectedNode != treeItems.Nodes["xp"])
                    treeItems.SelectedNode = treeItems.Nodes["xp"];
                else
                    this.SelectGroup(treeItems.Nodes["xp"]);
            }
            pbReRead.Enabled = true;
            this.ReadingFinished?.Invoke(this, new EventArgs());
        }
        /// <summary>
        /// Each object record is paired with the entity of the same ObjectId. Matched entities are
        /// removed from a copy of the entity list, so the ones left over become entity-only items.
        /// Example: records A and B with entities B and C give the items (–,A), (B,B) and (C,–).
        /// </summary>
        private void ReRead()
        {
            this.Schema = SelraTix.XPlanGML.Settings.FromDrawing().Version;
            this.xpobjects = XEntities.Create(this.Schema);
            this.scobjects = ScObjs.FromDrawing().GetValidOnly();
            // The items are collected in a new list that replaces overviewitems once it is complete.
            List<XOverviewItem> items = new List<XOverviewItem>();
            this.plans = this.Schema.Plans.Select(p => p.FClassName).ToArray();
            this.planareas = this.Schema.Planareas.Select(p => p.Name).ToArray();
            List<XEntity> xentlist = new List<XEntity>(this.xpobjects);
            foreach (ScObj scobj in scobjects.ToArray())
            {
                ObjectId id = scobj.ObjectId;
                if (this.xpobjects.Any(x => x.ObjectId == id))
                {
                    XEntity xent = xentlist.First(u => u.ObjectId == id);
                    xentlist.Remove(xent);
                    items.Add(new XOverviewItem(xent, scobj, this.ForSelection));
                }
                else
                    items.Add(new XOverviewItem(null, scobj, this.ForSelection));
            }
            foreach (XEntity xent in xentlist)
                items.Add(new XOverviewItem(xent, null, this.ForSelection));
            // The new list is published in a single assignment, after every item has been built.
            this.overviewitems = items;
        }
        /// <summary>
        /// Refreshes one object without a full read. It needs Schema and overviewitems from an
        /// earlier read, replaces the first item for that ObjectId or appends a new one, and then
        /// redraws the current group.
        /// </summary>
        public void ReRead(ObjectId obj)
        {
            ScObj scobj = new ScObj(obj);
            XEntity? xent = null;
            // If Read yields null, the item is built with no XPlanGML part.
            TransactionHelper.RunIn(obj.Database, (trans) => xent = XEntity.Read(trans, trans.GetObject(obj, OpenMode.ForRead) as Entity, Schema));
            XOverviewItem xpitem = new XOverviewItem(xent, scobj, this.ForSelection);
            if (this.overviewitems.Any(o => o.Element == obj))
            {
                for (int i=0; i<this.overviewitems.Count; i++)
                    if (this.overviewitems[i].Element == obj)
                    {
                        this.overviewitems[i] = xpitem;
                        break;
                    }
            }
            else
                this.overviewitems.Add(xpitem);
            this.SelectGroup();
        }
        /// <summary>
        /// Redraws the list for the current tree node, if one is selected.
        /// </summary>
        private void SelectGroup() { if (treeItems.SelectedNode != null) this.SelectGroup(treeItems.SelectedNode);  }
        private void SelectGroup(TreeNode node)
        {
            if (node != null)
            {
                lstObjects.Items.Clear();
                // The list is rebuilt here, so earlier row indices no longer match and the
                // snapshot is dropped.
                this.selectednths = null;
                switch (node.Name)
                {
                    case "xp":
                        lstObjects.Items.AddRange(this.overviewitems.Select((i) => i.CreateItem()).ToArray());
                        break;
                    case "sc":
                        lstObjects.Items.AddRange(this.overviewitems.Where((i) => i.ScObject != null).Select((i) => i.CreateItem()).ToArray());
                        break;
                    case "geom":
                        lstObjects.Items.AddRange(this.overviewitems.Where((i) => i.IsGeometry).Select((i) => i.CreateItem()).ToArray());
                        break;
                    case "plan":
                        // Matches the item's feature class name against the plan class names taken
                        // from the schema during ReRead.
                        lstObjects.Items.AddRange(this.overviewitems.Where((i) => i.XpObject != null && plans.Contains(i.XpObject.Value.FeatureClass.Name)).Select((i) => i.CreateItem()).ToArray());
                        break;
                    case "area":
                        lstObjects.Items.AddRange(this.overviewitems.Where((i) => i.XpObject != null && planareas.Contains(i.XpObject.Value.FeatureClass.Name)).Select((i) => i.CreateItem()).ToArray());
                        break;
                    case "text":
                        // EndsWith matches the class name with any prefix in front of it.
                        lstObjects.Items.AddRange(this.overviewitems.Where((i) => i.XpObject != null && i.XpObject.Value.FeatureClass.Name.EndsWith("P_TextAbschnitt")).Select((i) => i.CreateItem()).ToArray());
                        break;
                    case "begr":
                        lstObjects.Items.AddRange(this.overviewitems.Where((i) => i.XpObject != null && i.XpObject.Value.FeatureClass.Name.EndsWith("P_BegruendungAbschnitt")).Select((i) => i.CreateItem()).ToArray());
                        break;
                    case "raster":
                        lstObjects.Items.AddRange(this.overviewitems.Where((i) => i.XpObject != null && i.XpObject.Value.FeatureClass.IsRaster).Select((i) => i.CreateItem()).ToArray());
                        break;
                    default:
                        // Any other node is one of the code nodes added in ReReadCompleted, whose
                        // key is the Comb value.
                        lstObjects.Items.AddRange(this.overviewitems.Where((i) => i.ScObject != null && ((ScObjData)i.ScObject).ScData.Comb == node.Name).Select((i) => i.CreateItem()).ToArray());
                        break;
                }
            }
        }

        private void OnLoad(object sender, EventArgs e)
        {
            this.ReReadAsync();
        }
        private void OnSelChanged(object sender, TreeViewEventArgs e)
        {
            this.SelectGroup(e.Node);
        }
        private void OnDrawColumnHeader(object sender, DrawListViewColumnHeaderEventArgs e)
        {
            e.DrawDefault = true;
        }
        private void OnDrawItem(object sender, DrawListViewItemEventArgs e)
        {
            e.DrawDefault = true;
        }
        /// <summary>
        /// Only the fifth column, which holds the XPlanGML class, of rows with an XPlanGML object
        /// is painted by hand. It draws a highlight or normal background, then image 10 ("checked")
        /// or 9 ("unchecked") from the image list, then the text 2 pixels to the right of the
        /// image. Every other cell keeps the default drawing.
        /// </summary>
        private void OnDrawSubItem(object sender, DrawListViewSubItemEventArgs e)
        {
            XOverviewItem xpitem = (XOverviewItem)e.Item.Tag;
            if (e.Item.SubItems.IndexOf(e.SubItem) == 4 && xpitem.XpObject != null)
            {
                bool itemselected = lstObjects.SelectedIndices.Contains(e.ItemIndex);
                if (itemselected)
                    e.Graphics.FillRectangle(new SolidBrush(Color.FromKnownColor(KnownColor.Highlight)), e.Bounds);
                else
                    e.DrawBackground();
                Size imgsize = lstObjects.SmallImageList.ImageSize;
                Bitmap img = (Bitmap)lstObjects.SmallImageList.Images[xpitem.Selected ? 10 : 9];
                Rectangle rect = new Rectangle(e.Bounds.Location, imgsize);
                e.Graphics.DrawImage(img, rect);
                e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                e.Graphics.DrawString(e.SubItem.Text, lstObjects.Font, new SolidBrush(Color.FromKnownColor(itemselected ? KnownColor.HighlightText : KnownColor.WindowText)), e.Bounds.X + imgsize.Width + 2, e.Bounds.Y + 1);
            }
            else
                e.DrawDefault = true;
        }
        /// <summary>
        /// Delete, after the user confirms, removes the XPlanGML data from the selected rows that
        /// have it, all in one transaction. Ctrl+A selects only the rows whose XPlanGML object has
        /// a feature. The key counts as handled whenever rows are selected.
        /// </summary>
        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            if (lstObjects.SelectedIndices.Count > 0)
            {
                if (e.KeyCode == Keys.Delete)
                {
                    ListViewItem[] selitems = lstObjects.SelectedItems.Cast<ListViewItem>().Where((i) => ((XOverviewItem)i.Tag).XpObject != null).ToArray();
                    if (selitems.Length > 0 && MsgBox.Ask("Wollen Sie wirklich die XPlanGML-Daten von den gewählten Objekten löschen, " + ScProduct.ScUserName + "?", "Sachdaten entfernen", false))
                    {
                        using (CurrentDoc.LockDocument())
                        using (Transaction trans = CurrentDb.TransactionManager.StartTransaction())
                        {
                            foreach (ListViewItem lstitem in selitems)
                            {
                                XOverviewItem xpitem = (XOverviewItem)lstitem.Tag;
                                xpitem.XpObject.Value.Delete(trans);
                                // A row that also has an object record stays in the list with its
                                // two XPlanGML columns cleared; a row with only XPlanGML data is
                                // removed from both the list and overviewitems.
                                if (xpitem.ScObject != null)
                                {
                                    xpitem.RemoveXPInfo();
                                    lstitem.SubItems[4].Text = string.Empty;
                                    lstitem.SubItems[5].Text = string.Empty;
                                }
                                else
                                {
                                    lstObjects.Items.Remove(lstitem);
                                    this.overviewitems.Remove(xpitem);
                                }
                            }
                            // A single commit after the loop saves all deletions together.
                            trans.Commit();
                        }
                    }
                }
                else if (e.KeyCode == Keys.A && (e.Modifiers.HasFlag(Keys.ControlKey) || e.Modifiers.HasFlag(Keys.Control)))
                {
                    lstObjects.SelectedIndices.Clear();
                    // Layout is suspended while rows are selected one by one, then resumed with a
                    // single layout pass.
                    lstObjects.SuspendLayout();
                    for (int i = 0; i < lstObjects.Items.Count; i++)
                    {
                        ListViewItem lstitem = lstObjects.Items[i];
                        XOverviewItem xpitem = (XOverviewItem)lstitem.Tag;
                        if (xpitem.XpObject != null && xpitem.XpObject.Value.HasFeature)
                            lstObjects.SelectedIndices.Add(i);
                    }
                    lstObjects.ResumeLayout(true);
                }
                e.Handled = true;
            }
        }
        private void OnReRead(object sender, EventArgs e)
        {
            this.ReReadAsync();
        }
        /// <summary>
        /// Zooms only for a single selected geometry item. BeginInvoke runs the zoom after the
        /// double-click handler has returned.
        /// </summary>
        private void OnDblClicked(object sender, EventArgs e)
        {
            if (this.lstObjects.SelectedItems.Count == 1)
            {
                ListViewItem lstitem = this.lstObjects.SelectedItems[0];
                XOverviewItem xpitem = (XOverviewItem)lstitem.Tag;
                if (xpitem.IsGeometry && !IsDisposed)
                    BeginInvoke(new Action(() => braraVia.AutoCAD.View.ZoomToObj(xpitem.Element, 1.1, true)));
            }
        }
        /// <summary>
        /// Worker handler that takes an ObjectId as its argument and zooms to that object while its
        /// database is locked.
        /// </summary>
        private void SelectionStarted(object sender, DoWorkEventArgs e)
        {
            ObjectId id = (ObjectId)e.Argument;
            using (Docs.Lock(id.Database))
            {
                braraVia.AutoCAD.View.ZoomToObj(id, 1.1, true);
            }
        }
        /// <summary>
        /// In selection mode, a click on the XPlanGML cell toggles that item's Selected flag. If
        /// the clicked row was in the snapshot, every row in the snapshot gets the same state and
        /// the multi-selection is restored. Example: rows 2, 5 and 7 are selected and row 5's box
        /// is clicked, so all three become checked and stay selected. Otherwise only the clicked
        /// row is set, and it becomes the new snapshot.
        /// </summary>
        private void OnClicked(object sender, EventArgs e)
        {
            if (ForSelection)
            {
                Point mousePt = lstObjects.PointToClient(Control.MousePosition);
                ListViewHitTestInfo hit = lstObjects.HitTest(mousePt);
                if (hit != null && hit.Item != null && hit.Item.Tag != null)
                {
                    int subidx = hit.Item.SubItems.IndexOf(hit.SubItem);
                    XOverviewItem xpitem = (XOverviewItem)hit.Item.Tag;
                    if (subidx == 4 && xpitem.XpObject != null)
                    {
                        xpitem.Selected = !xpitem.Selected;
                        // With no snapshot from MouseDown or KeyUp, the current selection is used
                        // instead.
                        if ((this.selectednths == null || this.selectednths.Length == 0) && lstObjects.SelectedIndices.Count > 0)
                            this.selectednths = lstObjects.SelectedIndices.Cast<int>().ToArray();
                        if (this.selectednths != null && this.selectednths.Length > 0)
                        {
                            lstObjects.SuspendLayout();
                            if (this.selectednths.Contains(hit.Item.Index))
                            {
                                foreach (int j in this.selectednths)
                                {
                                    ListViewItem elitem = lstObjects.Items[j];
                                    if (elitem.Tag != null)
                                    {
                                        XOverviewItem exitem = (XOverviewItem)elitem.Tag;
                                        if (exitem.XpObject != null && exitem.XpObject != null)
                                        {
                                            exitem.Selected = xpitem.Selected;
                                        }
                                    }
                                }
                                lstObjects.SelectedIndices.Clear();
                                foreach (int j in this.selectednths) lstObjects.SelectedIndices.Add(j);
                            }
                            else
                            {
                                ListViewItem elitem = hit.Item;
                                if (elitem.Tag != null)
                                {
                                    XOverviewItem exitem = (XOverviewItem)elitem.Tag;
                                    if (exitem.XpObject != null && exitem.XpObject != null)
                                    {
                                        exitem.Selected = xpitem.Selected;
                                    }
                                }
                                lstObjects.SelectedIndices.Clear();
                                lstObjects.SelectedIndices.Add(hit.Item.Index);
                                this.selectednths = new int[] { hit.Item.Index };
                            }
                            lstObjects.ResumeLayout(true);
                        }
                    }
                }
            }
        }
        private void OnKeyUp(object sender, KeyEventArgs e)
        {
            // Records the selection after keyboard navigation, for the next checkbox click.
            this.selectednths = lstObjects.SelectedIndices.Cast<int>().ToArray();
        }
        private void OnMouseDown(object sender, MouseEventArgs e)
        {
            // Runs before Click, so the snapshot holds the selection as it was before the click
            // changed it.
            this.selectednths = lstObjects.SelectedIndices.Cast<int>().ToArray();
        }

        protected override void Dispose(bool disposing)
        {
            // Disposes the designer container, which owns the image list.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Vom Komponentendesigner generierter Code

        /// <summary>
        /// Erforderliche Methode für die Designerunterstützung.
        /// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(XOverviewControl));
            this.pbReRead = new System.Windows.Forms.Button();
            this.splOverview = new System.Windows.Forms.SplitContainer();
            this.treeItems = new System.Windows.Forms.TreeView();
            this.imgList = new System.Windows.Forms.ImageList(this.components);
            this.lstObjects = new System.Windows.Forms.ListView();
            this.colScCode = new System.Windows.Forms.ColumnHeader();
            this.colScName = new System.Windows.Forms.ColumnHeader();
            this.colScProfile = new System.Windows.Forms.ColumnHeader();
            this.colScText = new System.Windows.Forms.ColumnHeader();
            this.colXPClass = new System.Windows.Forms.ColumnHeader();
            this.colXPDescription = new System.Windows.Forms.ColumnHeader();
            this.txtContent = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.splOverview)).BeginInit();
            this.splOverview.Panel1.SuspendLayout();
            this.splOverview.Panel2.SuspendLayout();
            this.splOverview.SuspendLayout();
            this.SuspendLayout();
            // 
            // pbReRead
            // 
            this.pbReRead.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.pbReRead.Location = new System.Drawing.Point(0, 654);
            this.pbReRead.Margin = new System.Windows.Forms.Padding(5, 6, 5, 6);
            this.pbReRead.Name = "pbReRead";
            this.pbReRead.Size = new System.Drawing.Size(125, 44);
            this.pbReRead.TabIndex = 6;
            this.pbReRead.Text = "Einlesen";
            this.pbReRead.UseVisualStyleBackColor = true;
            this.pbReRead.Click += new System.EventHandler(this.OnReRead);
            // 
            // splOverview
            // 
            this.splOverview.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.splOverview.Location = new System.Drawing.Point(0, 0);
            this.splOverview.Margin = new System.Windows.Forms.Padding(5, 6, 5, 6);
            this.splOverview.Name = "splOverview";
            // 
            // splOverview.Panel1
            // 
            this.splOverview.Panel1.Controls.Add(this.treeItems);
            // 
            // splOverview.Panel2
            // 
            this.splOverview.Panel2.Controls.Add(this.lstObjects);
            this.splOverview.Size = new System.Drawing.Size(1490, 642);
            this.splOverview.SplitterDistance = 351;
            this.splOverview.SplitterWidth = 7;
            this.splOverview.TabIndex = 5;
            // 
            // treeItems
            // 
            this.treeItems.Dock = System.Windows.Forms.DockStyle.Fill;
            this.treeItems.ImageIndex = 0;
            this.treeItems.ImageList = this.imgList;
            this.treeItems.Location = new System.Drawing.Point(0, 0);
            this.treeItems.Margin = new System.Windows.Forms.Padding(5, 6, 5, 6);
            this.treeItems.Name = "treeItems";
            this.treeItems.SelectedImageIndex = 0;
            this.treeItems.Size = new System.Drawing.Size(351, 642);
            this.treeItems.TabIndex = 0;
            this.treeItems.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.OnSelChanged);
            // 
            // imgList
            // 
            this.imgList.ColorDepth = System.Windows.Forms.ColorDepth.Depth8Bit;
            this.imgList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imgList.ImageStream")));
            this.imgList.TransparentColor = System.Drawing.Color.Transparent;
            this.imgList.Images.SetKeyName(0, "folderClosed");
            this.imgList.Images.SetKeyName(1, "folderOpen");
            this.imgList.Images.SetKeyName(2, "polygon");
            this.imgList.Images.SetKeyName(3, "line");
            this.imgList.Images.SetKeyName(4, "point");
            this.imgList.Images.SetKeyName(5, "data");
            this.imgList.Images.SetKeyName(6, "dimension");
            this.imgList.Images.SetKeyName(7, "text");
            this.imgList.Images.SetKeyName(8, "image");
            this.imgList.Images.SetKeyName(9, "unchecked");
            this.imgList.Images.SetKeyName(10, "checked");
            this.imgList.Images.SetKeyName(11, "fpo");
            this.imgList.Images.SetKeyName(12, "lpo");
            this.imgList.Images.SetKeyName(13, "ppo");
            this.imgList.Images.SetKeyName(14, "lto");
            this.imgList.Images.SetKeyName(15, "pto");
            this.imgList.Images.SetKeyName(16, "ns");
            // 
            // lstObjects
            // 
            this.lstObjects.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.colScCode,
            this.colScName,
            this.colScProfile,
            this.colScText,
            this.colXPClass,
            this.colXPDescription});
            this.lstObjects.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lstObjects.FullRowSelect = true;
            this.lstObjects.LabelWrap = false;
            this.lstObjects.Location = new System.Drawing.Point(0, 0);
            this.lstObjects.Margin = new System.Windows.Forms.Padding(5, 6, 5, 6);
            this.lstObjects.Name = "lstObjects";
            this.lstObjects.Size = new System.Drawing.Size(1132, 642);
            this.lstObjects.SmallImageList = this.imgList;
            this.lstObjects.TabIndex = 0;
            this.lstObjects.UseCompatibleStateImageBehavior = false;
            this.lstObjects.View = System.Windows.Forms.View.Details;
            this.lstObjects.DrawColumnHeader += new System.Windows.Forms.DrawListViewColumnHeaderEventHandler(this.OnDrawColumnHeader);
            this.lstObjects.DrawItem += new System.Windows.Forms.DrawListViewItemEventHandler(this.OnDrawItem);
            this.lstObjects.DrawSubItem += new System.Windows.Forms.DrawListViewSubItemEventHandler(this.OnDrawSubItem);
            this.lstObjects.Click += new System.EventHandler(this.OnClicked);
            this.lstObjects.DoubleClick += new System.EventHandler(this.OnDblClicked);
            this.lstObjects.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnKeyDown);
            this.lstObjects.KeyUp += new System.Windows.Forms.KeyEventHandler(this.OnKeyUp);
            this.lstObjects.MouseDown += new System.Windows.Forms.MouseEventHandler(this.OnMouseDown);
            // 
            // colScCode
            // 
            this.colScCode.Text = "Schlüsselnummer";
            // 
            // colScName
            // 
            this.colScName.Text = "Bezeichnung";
            this.colScName.Width = 150;
            // 
            // colScProfile
            // 
            this.colScProfile.Text = "Profil";
            this.colScProfile.Width = 150;
            // 
            // colScText
            // 
            this.colScText.Text = "Text";
            // 
            // colXPClass
            // 
            this.colXPClass.Text = "XPlanGML-Fachobjekt";
            this.colXPClass.Width = 150;
            // 
            // colXPDescription
            // 
            this.colXPDescription.Text = "Beschreibung";
            this.colXPDescription.Width = 300;
            // 
            // txtContent
            // 
            this.txtContent.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.txtContent.AutoSize = true;
            this.txtContent.Location = new System.Drawing.Point(135, 663);
            this.txtContent.Margin = new System.Windows.Forms.Padding(5, 0, 5, 0);
            this.txtContent.Name = "txtContent";
            this.txtContent.Size = new System.Drawing.Size(117, 25);
            this.txtContent.TabIndex = 7;
            this.txtContent.Text = "Bitte warten...";
            // 
            // XOverviewControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(10F, 25F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.txtContent);
            this.Controls.Add(this.pbReRead);
            this.Controls.Add(this.splOverview);
            this.Margin = new System.Windows.Forms.Padding(5, 6, 5, 6);
            this.Name = "XOverviewControl";
            this.Size = new System.Drawing.Size(1490, 698);
            this.Load += new System.EventHandler(this.OnLoad);
            this.splOverview.Panel1.ResumeLayout(false);
            this.splOverview.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splOverview)).EndInit();
            this.splOverview.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
