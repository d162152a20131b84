/*
 * Shows a modal tree picker over a set of XEntity values, with one parent node per feature class
 * name, sorted by that name. Selecting or hovering an entity node zooms the drawing view to it and
 * raises Selected or Highlighted. The accept button is enabled only while an entity node is
 * selected. SelectModal creates, shows and disposes the dialog, and returns the chosen entity or
 * null.
 */
using braraVia.AutoCAD;
using Exception = System.Exception;
using Node = System.Windows.Forms.TreeNode;


namespace braraVia.SelraTix.XPlanGML;
public class XEntityDialog : Forms.StdModal
{
    // needed to show modal
    public static XEntity? SelectModal(IEnumerable<XEntity> items)
    {
        // Stays null when the dialog ends with any result other than OK.
        XEntity? retval = null;
        using (var dia = new XEntityDialog())
        {
            // Items must be set before ShowDialog, because the Load handler enumerates it.
            dia.Items = items;
            // OnAccept and OnDblClicked set OK only while an entity is selected, so the Value
            // access has a selection behind it.
            if (dia.ShowDialog() == DialogResult.OK)
                retval = dia.SelectedEntity!.Value;
        }
        return retval;
    }
    // get/set list of items
    public IEnumerable<XEntity> Items { get; set; }
    // selected item
    public XEntity? SelectedEntity { get; private set; }
    // event that is fired if an object is selected
    public event EventHandler<XEntityEventArgs>? Selected;
    // event that is fired if the mouse hovers over an object
    public event EventHandler<XEntityEventArgs>? Highlighted;
    private System.ComponentModel.IContainer components = null;

    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    #region Windows-Designer

    // <summary>
    // Erforderliche Methode für die Designerunterstützung
    // Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
    // </summary>
    private void InitializeComponent()
    {
        this.grpItems = new System.Windows.Forms.GroupBox();
        this.trvObjects = new System.Windows.Forms.TreeView();
        this.grpItems.SuspendLayout();
        this.SuspendLayout();
        this.pbHelp.Location = new System.Drawing.Point(447, 317);
        this.pbCancel.Location = new System.Drawing.Point(353, 317);
        this.pbAccept.Location = new System.Drawing.Point(259, 317);
        this.grpItems.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
        this.grpItems.Controls.Add(this.trvObjects);
        this.grpItems.Location = new System.Drawing.Point(12, 12);
        this.grpItems.Name = "grpItems";
        this.grpItems.Size = new System.Drawing.Size(523, 299);
        this.grpItems.TabIndex = 3;
        this.grpItems.TabStop = false;
        this.grpItems.Text = "Liste der Objekte";
        this.trvObjects.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
        this.trvObjects.FullRowSelect = true;
        this.trvObjects.HideSelection = false;
        this.trvObjects.HotTracking = true;
        this.trvObjects.Location = new System.Drawing.Point(6, 21);
        this.trvObjects.Name = "trvObjects";
        this.trvObjects.Size = new System.Drawing.Size(511, 272);
        this.trvObjects.TabIndex = 0;
        this.trvObjects.NodeMouseHover += new System.Windows.Forms.TreeNodeMouseHoverEventHandler(this.OnMouseHover);
        this.trvObjects.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.OnSelectEntity);
        this.trvObjects.DoubleClick += new System.EventHandler(this.OnDblClicked);
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.ClientSize = new System.Drawing.Size(547, 353);
        this.Controls.Add(this.grpItems);
        this.Name = "XEntityDialog";
        this.Text = "Objekt auswählen";
        this.Load += new System.EventHandler(this.OnFormLoad);
        this.Controls.SetChildIndex(this.pbHelp, 0);
        this.Controls.SetChildIndex(this.pbCancel, 0);
        this.Controls.SetChildIndex(this.pbAccept, 0);
        this.Controls.SetChildIndex(this.grpItems, 0);
        this.grpItems.ResumeLayout(false);
        this.ResumeLayout(false);

    }

    private System.Windows.Forms.GroupBox grpItems;
    private System.Windows.Forms.TreeView trvObjects;

    #endregion

    public XEntityDialog()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Event-Handler to init windows elements
    /// </summary>
    void OnFormLoad(object sender, EventArgs e)
    {
        // The tree is rebuilt from scratch each time the form loads.
        this.trvObjects.Nodes.Clear();
        if (this.Items.Count() > 0)
        {
            // Makes one group per distinct feature class name; for example, items of classes B, A,
            // B give groups A (one item) and B (two items) after sorting.
            var groups = new List<IGrouping<string, XEntity>>(this.Items.GroupBy(v => v.FeatureClass.Name));
            if (groups.Count > 0)
            {
                groups.Sort((o1, o2) =>
                {
                    return o1.Key.CompareTo(o2.Key);
                });
                foreach (var grp in groups)
                {
                    var nodes = new List<Node>();
                    foreach (var it in grp)
                    {
                        // The node text is the entity Id when it has one, otherwise its drawing
                        // handle in hex; for example, handle 255 shows as "FF".
                        var n = new Node(it.HasId ? it.Id : it.ObjectId.Handle.Value.ToString("X"));
                        // The selection and hover handlers read the entity back from Tag; group
                        // nodes get no Tag.
                        n.Tag = it;
                        nodes.Add(n);
                    }
                    var grp_node = new Node(grp.Key, nodes.ToArray());
                    this.trvObjects.Nodes.Add(grp_node);
                }
            }
            // Only the first group in sorted order starts expanded.
            this.trvObjects.Nodes[0].Expand();
        }
        // Nothing is selected at load, so accept starts disabled.
        this.pbAccept.Enabled = this.SelectedEntity != null;
        // The accept and cancel click handlers are attached only if Highlighted has a subscriber
        // when the form loads.
        if (this.Highlighted != null)
        { 
            this.pbAccept.Click += OnAccept;
            this.pbCancel.Click += OnCancel;
        }
    }

    void OnAccept(object? sender, EventArgs e)
    {
        if (this.SelectedEntity != null)
        {
            this.DialogResult = DialogResult.OK;
            this.Close();
        }
    }
    void OnCancel(object? sender, EventArgs e)
    {
        // Clears the selection so that SelectedEntity reads null after cancel.
        this.SelectedEntity = null;
        this.DialogResult = DialogResult.Cancel;
        this.Close();
    }

    /// <summary>
    /// Occures if node is selected in list 
    /// fires Selected event
    /// </summary>
    void OnSelectEntity(object sender, TreeViewEventArgs e)
    {
        // Group nodes carry no XEntity, so selecting one clears the selection.
        if (e.Node is Node node && node.Tag is XEntity ent)
        {
            this.SelectedEntity = ent;
            // Zooms with factor 1.1; the third argument is true only when nothing listens to
            // Highlighted.
            braraVia.AutoCAD.View.ZoomToObj(this.SelectedEntity!.Value.ObjectId, 1.1, this.Highlighted == null);
        }
        else
            this.SelectedEntity = null;

        // Selected is raised only for entity nodes, never with an empty selection.
        if (this.SelectedEntity.HasValue)
            this.Selected?.Invoke(this, new XEntityEventArgs(this.SelectedEntity!.Value));
        this.pbAccept.Enabled = this.SelectedEntity!.HasValue;
    }
    void OnDblClicked(object sender, EventArgs e)
    {
        // Double-clicking a group node leaves the dialog open.
        if (this.SelectedEntity != null)
        {
            this.DialogResult = DialogResult.OK;
            this.Close();
        }
    }

    void OnMouseHover(object sender, TreeNodeMouseHoverEventArgs e)
    {
        if (e.Node is Node node && node.Tag is XEntity ent)
        {
            // Zooms the same way as selection but leaves SelectedEntity unchanged.
            braraVia.AutoCAD.View.ZoomToObj(ent.ObjectId, 1.1, this.Highlighted == null);
            this.Highlighted?.Invoke(this, new XEntityEventArgs(ent));
        }
    }

}

/// <summary>
/// EventArgs used by XEntityDialog
/// </summary>
public class XEntityEventArgs : EventArgs
{
    public XEntity Entity { get; private set; }
    public XEntityEventArgs(XEntity entity) : base()
    {
        this.Entity = entity;
    }
}
