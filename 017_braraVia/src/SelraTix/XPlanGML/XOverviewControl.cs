/*
 * Lists drawing objects that carry XPlanGML data, objects of the product's own kind, or both,
 * grouped under a tree of categories. ReReadAsync runs ReRead on a BackgroundWorker while the
 * document is locked. ReRead pairs each ScObj with the XEntity that has the same ObjectId, appends
 * the unpaired entities and stores the result in overviewitems. ReReadCompleted then rebuilds the
 * code nodes under "sc" and selects "xp", so SelectGroup refills the list. InitializeContent must
 * run before the control loads, because it creates the list and the tree nodes that reading and
 * grouping rely on. In selection mode the list is owner-drawn, and clicking the fifth column
 * toggles a check image; outside that mode, activating another document triggers a reread.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;
using braraVia;
using braraVia.AutoCAD;
using static braraVia.AutoCAD.Docs;
using braraVia.Common;
using braraVia.SelraTix;
using braraVia.SelraTix.XPlanGML.Extensions;
using braraVia.SelraTix.XPlanGML.RuleBook;
using Bricscad.ApplicationServices;
using Teigha.DatabaseServices;

namespace braraVia.SelraTix.XPlanGML
{
	using Application = Bricscad.ApplicationServices.Application;
	using View = braraVia.AutoCAD.View;

	public partial class XOverviewControl : UserControl
    {
        /// <summary>
        /// ReadingStarted is raised by ReReadAsync right after the background work is queued.
        /// ReadingFinished is raised by ReReadCompleted whether or not the read failed.
        /// </summary>
        public event EventHandler ReadingStarted;
        public event EventHandler ReadingFinished;

        /// <summary>
        /// Set by InitializeContent. When true, the list is owner-drawn with check images and
        /// document activation is not subscribed.
        /// </summary>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool ForSelection { get; set; }
        /// <summary>
        /// Taken from the drawing's settings on each full ReRead; it has no value from this code
        /// until the first read runs.
        /// </summary>
        [ReadOnly(true)]
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public SchemaVersion Schema { get; private set; }
        /// <summary>
        /// Returns the live list itself, so items replaced or removed by ReRead(ObjectId) or the
        /// Delete key show up to callers.
        /// </summary>
        [ReadOnly(true)]
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IEnumerable<XOverviewItem> Items { get { return overviewitems; } }

        /// <summary>
        /// Null until InitializeContent runs. ReRead replaces the whole list; ReRead(ObjectId) and
        /// deletion edit it in place.
        /// </summary>
        private List<XOverviewItem> overviewitems = null;
        /// <summary>
        /// Feature class names of the schema's plans and names of its plan areas, which the "plan"
        /// and "area" groups match against each item's feature class name.
        /// </summary>
        private string[] plans = null;
        private string[] planareas = null;
        private XEntities xpobjects = null;
        private ScObjs scobjects = null;
        /// <summary>
        /// Row indices selected before the current click, captured on mouse down and key up. Reset
        /// to null whenever the group changes, because the rows are rebuilt.
        /// </summary>
        private int[] selectednths = null;
        /// <summary>
        /// Name of the document that last triggered a refresh, so reactivating that same document
        /// does not start another read.
        /// </summary>
        private string lastDoc = null;

        public XOverviewControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Each node key is the Name that SelectGroup switches on. Image indices 0 and 1 are the
        /// closed and open folder images.
        /// </summary>
        public void InitializeContent(bool forSelection)
        {
            ForSelection = forSelection;
            overviewitems = new List<XOverviewItem>();
            lstObjects.OwnerDraw = ForSelection;
            treeItems.Nodes.Add("xp", "Alle XPlan-Objekte", 0, 1);
            treeItems.Nodes.Add("sc", $"Alle {braraVia.Properties.Version.Name}-Objekte", 0, 1);
            treeItems.Nodes.Add("geom", "Geometrie-Objekte", 0, 1);
            treeItems.Nodes.Add("plan", "Pläne", 0, 1);
            treeItems.Nodes.Add("area", "Bereiche", 0, 1);
            treeItems.Nodes.Add("text", "Textabschnitte", 0, 1);
            treeItems.Nodes.Add("begr", "Begründungen", 0, 1);
            treeItems.Nodes.Add("raster", "Rasterbilder", 0, 1);
        }

        /// <summary>
        /// The handler is attached to the application-wide DocumentManager, so StopAutomaticRefresh
        /// is needed to detach it. Both methods do nothing in selection mode.
        /// </summary>
        public void StartAutomaticRefresh()
        {
            if (!ForSelection) Application.DocumentManager.DocumentActivated += OnDocumentActivated;
        }

        public void StopAutomaticRefresh()
        {
            if (!ForSelection) Application.DocumentManager.DocumentActivated -= OnDocumentActivated;
        }

        private void OnDocumentActivated(object sender, DocumentCollectionEventArgs e)
        {
            // Only a non-null document whose name differs from the last one handled starts a
            // reread.
            if (e.Document != null && (string.IsNullOrEmpty(lastDoc) || lastDoc != e.Document.Name))
            {
                lastDoc = e.Document.Name;
                // A one-millisecond WinForms timer defers the reread to a later UI-thread message,
                // outside the activation event. It stops before reading, so it fires only once,
                // and is disposed afterwards.
                var t = new Timer() { Interval = 1 };
                t.Tick += (timerobj, args) =>
                {
                    (timerobj as Timer).Stop();
                    ReReadAsync();
                    (timerobj as Timer).Dispose();
                };
                t.Start();
            }
        }

        #region Methods

        /// <summary>
        /// A fresh worker is created on each call. The reread button stays disabled until
        /// ReReadCompleted enables it again.
        /// </summary>
        public void ReReadAsync()
        {
            var doWork = new BackgroundWorker
            { WorkerSupportsCancellation = false, WorkerReportsProgress = false };
            doWork.DoWork += ReReadStarted;
            doWork.RunWorkerCompleted += ReReadCompleted;
            doWork.RunWorkerAsync();
            txtContent.Text = "Bitte warten, während die XPlanGML-Informationen gesucht werden...";
            pbReRead.Enabled = false;
            ReadingStarted?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Runs on the worker thread; the current document stays locked for the whole read.
        /// </summary>
        private void ReReadStarted(object sender, DoWorkEventArgs e)
        {
            using (CurrentDoc.LockDocument())
            {
                ReRead();
            }
        }

        /// <summary>
        /// Runs back on the UI thread. On error the status text keeps its waiting message and the
        /// list is not refilled, but the button is still re-enabled and ReadingFinished still
        /// fires.
        /// </summary>
        private void ReReadCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error == null)
            {
                txtContent.Text = $"XPlanGML-Schema-Version {Schema.ReleaseString}";
                // Rebuilds the per-code subnodes of "sc", keyed by ScData.Comb, so the default
                // case in SelectGroup can match items by node name.
                treeItems.Nodes["sc"].Nodes.Clear();
                foreach (var item in scobjects.UsedCodes)
                    treeItems.Nodes["sc"].Nodes.Add(item.ScData.Comb, $"{item.ScData.Code} - {item.Name}", 0, 1);
                treeItems.ExpandAll();
                // Selecting a different node fires AfterSelect, which refills the list through
                // OnSelChanged. If "xp" is already selected no event fires, so SelectGroup is
                // called directly.
                if (treeItems.SelectedNode == null || treeItems.SelectedNode != treeItems.Nodes["xp"])
                    treeItems.SelectedNode = treeItems.Nodes["xp"];
                else SelectGroup(treeItems.Nodes["xp"]);
            }
            pbReRead.Enabled = true;
            ReadingFinished?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Every valid ScObj becomes one item, paired with the XEntity of the same ObjectId when
        /// one exists, and unpaired XEntities are appended afterwards. Example: ScObjs A and B with
        /// XEntities B and C give the items (null, A), (B, B) and (C, null).
        /// </summary>
        private void ReRead()
        {
            Schema = Settings.FromDrawing().Version;
            xpobjects = XEntities.Create(Schema);
            scobjects = ScObjs.FromDrawing().GetValidOnly();
            var items = new List<XOverviewItem>();
            plans = Schema.Plans.Select(p => p.FClassName).ToArray();
            planareas = Schema.Planareas.Select(p => p.Name).ToArray();
            // A copy from which paired entities are removed, so the second loop sees only entities
            // without an ScObj.
            var lstxpobjects = new List<XEntity>(xpobjects);
            foreach (var item in scobjects.ToArray())
            {
                var itemid = item.ObjectId;
                if (xpobjects.Any(x => x.ObjectId == itemid))
                {
                    var xpitem = lstxpobjects.First(u => u.ObjectId == itemid);
                    lstxpobjects.Remove(xpitem);
                    items.Add(new XOverviewItem(xpitem, item, ForSelection));
                }
                else items.Add(new XOverviewItem(null, item, ForSelection));
            }
            foreach (var xpitem in lstxpobjects)
                items.Add(new XOverviewItem(xpitem, null, ForSelection));
            // The list is assigned only at the end, so an exception thrown earlier leaves the
            // previous list in place.
            overviewitems = items;
        }

        /// <summary>
        /// Refreshes one drawing object. It reads the object's XPlanGML entity in a transaction on
        /// that object's database, replaces the item with the same Element or appends a new one,
        /// then refills the list for the current group.
        /// </summary>
        public void ReRead(ObjectId obj)
        {
            var scitem = new ScObj(obj);
            XEntity? xent = null;
            TransactionHelper.RunIn(obj.Database, (trans) =>
            {
                xent = XEntity.Read(trans, trans.GetObject(obj, OpenMode.ForRead) as Entity, Schema);
            });
            var newitem = new XOverviewItem(xent, scitem, ForSelection);
            // Replacing in place keeps the item's position, and only the first match is swapped.
            if (overviewitems.Any(o => o.Element == obj))
            {
                for (int i = 0; i < overviewitems.Count; i++) if (overviewitems[i].Element == obj)
                    {
                        overviewitems[i] = newitem;
                        break;
                    }
            }
            else
                overviewitems.Add(newitem);
            SelectGroup();
        }

        #endregion

        #region Group Selection

        /// <summary>
        /// Refills the list for the selected group node; does nothing when no node is selected.
        /// </summary>
        private void SelectGroup()
        {
            if (treeItems.SelectedNode != null) SelectGroup(treeItems.SelectedNode);
        }

        private void SelectGroup(TreeNode node)
        {
            if (node != null)
            {
                // Clearing the rows makes remembered row indices meaningless, so selectednths is
                // dropped as well.
                lstObjects.Items.Clear();
                selectednths = null;
                // The fixed keys filter by pairing or feature class. Any other key is a code node
                // under "sc" and matches items whose ScData.Comb equals the node name.
                switch (node.Name)
                {
                    case "xp":
                        lstObjects.Items.AddRange(overviewitems.Select(i => i.CreateItem()).ToArray());
                        break;
                    case "sc":
                        lstObjects.Items.AddRange(overviewitems.Where(i => i.ScObject != null).Select(i => i.CreateItem()).ToArray());
                        break;
                    case "geom":
                        lstObjects.Items.AddRange(overviewitems.Where(i => i.IsGeometry).Select(i => i.CreateItem()).ToArray());
                        break;
                    case "plan":
                        lstObjects.Items.AddRange(overviewitems.Where(i => i.XpObject != null && plans.Contains(i.XpObject.Value.FeatureClass.Name))
                            .Select(i => i.CreateItem()).ToArray());
                        break;
                    case "area":
                        lstObjects.Items.AddRange(overviewitems.Where(i => i.XpObject != null && planareas.Contains(i.XpObject.Value.FeatureClass.Name))
                            .Select(i => i.CreateItem()).ToArray());
                        break;
                    case "text":
                        // Matching is by name suffix, so every feature class ending in
                        // P_TextAbschnitt falls into this group.
                        lstObjects.Items.AddRange(overviewitems.Where(i => i.XpObject != null && i.XpObject.Value.FeatureClass.Name.EndsWith("P_TextAbschnitt"))
                            .Select(i => i.CreateItem()).ToArray());
                        break;
                    case "begr":
                        lstObjects.Items.AddRange(overviewitems.Where(i => i.XpObject != null && i.XpObject.Value.FeatureClass.Name.EndsWith("P_BegruendungAbschnitt"))
                            .Select(i => i.CreateItem()).ToArray());
                        break;
                    case "raster":
                        lstObjects.Items.AddRange(overviewitems.Where(i => i.XpObject != null && i.XpObject.Value.FeatureClass.IsRaster)
                            .Select(i => i.CreateItem()).ToArray());
                        break;
                    default:
                        lstObjects.Items.AddRange(overviewitems.Where(i => i.ScObject != null && ((ScObjData)i.ScObject).ScData.Comb == node.Name)
                            .Select(i => i.CreateItem()).ToArray());
                        break;
                }
            }
        }

        #endregion

        #region Event Handling

        /// <summary>
        /// Loading starts the first read, which needs InitializeContent to have run already.
        /// </summary>
        private void OnLoad(object sender, EventArgs e)
        {
            ReReadAsync();
        }

        private void OnSelChanged(object sender, TreeViewEventArgs e)
        {
            SelectGroup(e.Node);
        }

        /// <summary>
        /// With OwnerDraw on, headers and whole rows use default drawing; only one column is
        /// painted by hand in OnDrawSubItem.
        /// </summary>
        private void OnDrawColumnHeader(object sender, DrawListViewColumnHeaderEventArgs e)
        {
            e.DrawDefault = true;
        }

        private void OnDrawItem(object sender, DrawListViewItemEventArgs e)
        {
            e.DrawDefault = true;
        }

        private void OnDrawSubItem(object sender, DrawListViewSubItemEventArgs e)
        {
            // Sub-item index 4 is the XPlanGML class column. For items with XPlanGML data it fills
            // the selection highlight or the normal background, draws the checked (10) or
            // unchecked (9) image at the left edge, then draws the text shifted right by the image
            // width plus 2 pixels.
            var i = (XOverviewItem)e.Item.Tag;
            if (e.Item.SubItems.IndexOf(e.SubItem) == 4 && i.XpObject != null)
            {
                var selected = lstObjects.SelectedIndices.Contains(e.ItemIndex);
                if (selected)
                    e.Graphics.FillRectangle(
                        new SolidBrush(Color.FromKnownColor(KnownColor.Highlight)), e.Bounds);
                else
                    e.DrawBackground();
                var si = lstObjects.SmallImageList.ImageSize;
                var im = (Bitmap)lstObjects.SmallImageList.Images[i.Selected ? 10 : 9];
                Rectangle imgRect = new Rectangle(e.Bounds.Location, si);
                e.Graphics.DrawImage(im, imgRect);
                e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
                e.Graphics.DrawString(e.SubItem.Text, lstObjects.Font,
                    new SolidBrush(Color.FromKnownColor(selected ? KnownColor.HighlightText : KnownColor.WindowText)),
                    e.Bounds.X + si.Width + 2, e.Bounds.Y + 1);
            }
            else e.DrawDefault = true;
        }

        /// <summary>
        /// Delete and Ctrl+A are handled only when at least one row is selected, and then any key
        /// press is marked handled.
        /// </summary>
        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            if (lstObjects.SelectedIndices.Count > 0)
            {
                if (e.KeyCode == Keys.Delete)
                {
                    // Only selected rows with XPlanGML data are affected. After confirmation they
                    // are deleted in one transaction under a document lock.
                    var selxpitems = lstObjects.SelectedItems.Cast<ListViewItem>()
                        .Where(i => ((XOverviewItem)i.Tag).XpObject != null).ToArray();
                    if (selxpitems.Length > 0 && MsgBox.Ask(
                        $"Wollen Sie wirklich die XPlanGML-Daten von den gewählten Objekten löschen, {ScProduct.ScUserName}?",
                        "Sachdaten entfernen", false))
                    {
                        using (CurrentDoc.LockDocument())
                        {
                            using (var t = CurrentDb.TransactionManager.StartTransaction())
                            {
                                foreach (var item in selxpitems)
                                {
                                    var i = (XOverviewItem)item.Tag;
                                    i.XpObject.Value.Delete(t);
                                    // Rows that also carry a product object stay and only lose
                                    // their XPlanGML columns. XPlanGML-only rows are removed from
                                    // both the list and overviewitems.
                                    if (i.ScObject != null)
                                    {
                                        i.RemoveXPInfo();
                                        item.SubItems[4].Text = string.Empty;
                                        item.SubItems[5].Text = string.Empty;
                                    }
                                    else
                                    {
                                        lstObjects.Items.Remove(item);
                                        overviewitems.Remove(i);
                                    }
                                }
                                t.Commit();
                            }
                        }
                    }
                }
                else if (e.KeyCode == Keys.A && (e.Modifiers.HasFlag(Keys.ControlKey) || e.Modifiers.HasFlag(Keys.Control)))
                {
                    lstObjects.SelectedIndices.Clear();
                    lstObjects.SuspendLayout();
                    for (int i = 0; i < lstObjects.Items.Count; i++)
                    {
                        var item = lstObjects.Items[i];
                        var lo = (XOverviewItem)item.Tag;
                        if (lo.XpObject != null && lo.XpObject.Value.HasFeature) lstObjects.SelectedIndices.Add(i);
                    }
                    lstObjects.ResumeLayout(true);
                }
                e.Handled = true;
            }
        }

        private void OnReRead(object sender, EventArgs e)
        {
            ReReadAsync();
        }

        /// <summary>
        /// Acts only when exactly one row is selected and it has geometry. BeginInvoke runs the
        /// zoom after the click handling has returned.
        /// </summary>
        private void OnDblClicked(object sender, EventArgs e)
        {
            if (lstObjects.SelectedItems.Count == 1)
            {
                var item = lstObjects.SelectedItems[0];
                var xpitem = (XOverviewItem)item.Tag;
                if (xpitem.IsGeometry && !IsDisposed)
                    BeginInvoke((Action)(() => { View.ZoomToObj(xpitem.Element, 1.1, true); }));
            }
        }

        /// <summary>
        /// Worker handler that takes an ObjectId from the argument and zooms to it while that
        /// object's database is locked.
        /// </summary>
        private void SelectionStarted(object sender, DoWorkEventArgs e)
        {
            var obj = (ObjectId)e.Argument;
            using (Lock(obj.Database))
            {
                View.ZoomToObj(obj, 1.1, true);
            }
        }

        /// <summary>
        /// In selection mode, clicking the fifth column of an XPlanGML row toggles its check. If
        /// the row belonged to the selection captured before the click, every row of that selection
        /// gets the new state and the selection is restored, since the click itself narrowed it to
        /// one row. Otherwise only the clicked row changes and becomes the sole selection.
        /// </summary>
        private void OnClicked(object sender, EventArgs e)
        {
            if (ForSelection)
            {
                var p = lstObjects.PointToClient(MousePosition);
                ListViewHitTestInfo th = lstObjects.HitTest(p);
                if (th != null && th.Item != null && th.Item.Tag != null)
                {
                    var subi = th.Item.SubItems.IndexOf(th.SubItem);
                    var item = (XOverviewItem)th.Item.Tag;
                    if (subi == 4 && item.XpObject != null)
                    {
                        item.Selected = !item.Selected;
                        // If nothing was captured beforehand, the selection as it stands after the
                        // click is used instead.
                        if ((selectednths == null || selectednths.Length == 0) && lstObjects.SelectedIndices.Count > 0)
                            selectednths = lstObjects.SelectedIndices.Cast<int>().ToArray();
                        if (selectednths != null && selectednths.Length > 0)
                        {
                            lstObjects.SuspendLayout();
                            if (selectednths.Contains(th.Item.Index))
                            {
                                foreach (var i in selectednths)
                                {
                                    var selitem = lstObjects.Items[i];
                                    if (selitem.Tag != null)
                                    {
                                        var si = (XOverviewItem)selitem.Tag;
                                        if (si.XpObject != null && si.XpObject != null)
                                        {
                                            si.Selected = item.Selected;
                                        }
                                    }
                                }
                                lstObjects.SelectedIndices.Clear();
                                foreach (var i in selectednths)
                                    lstObjects.SelectedIndices.Add(i);
                            }
                            else
                            {
                                var selitem = th.Item;
                                if (selitem.Tag != null)
                                {
                                    var si = (XOverviewItem)selitem.Tag;
                                    if (si.XpObject != null && si.XpObject != null)
                                    {
                                        si.Selected = item.Selected;
                                    }
                                }
                                lstObjects.SelectedIndices.Clear();
                                lstObjects.SelectedIndices.Add(th.Item.Index);
                                selectednths = new int[] { th.Item.Index };
                            }
                            lstObjects.ResumeLayout(true);
                        }
                    }
                }
            }
        }

        private void OnKeyUp(object sender, KeyEventArgs e)
        {
            // Keeps selectednths current after keyboard selection changes, so a later check toggle
            // applies to those rows.
            selectednths = lstObjects.SelectedIndices.Cast<int>().ToArray();
        }

        private void OnMouseDown(object sender, MouseEventArgs e)
        {
            // Captures the selection before the click changes it; OnClicked uses this copy to
            // apply a toggle to every previously selected row.
            selectednths = lstObjects.SelectedIndices.Cast<int>().ToArray();
        }

        #endregion
    }
}
