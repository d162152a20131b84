/*
 * Modal WinForms dialog that shows XEntity items in a tree grouped by feature class name, zooms
 * the AutoCAD view to an entry when it is hovered or selected, and returns the chosen entry.
 * SelectModal sets Items, shows the dialog and reads SelectedEntity after an OK result. OnFormLoad
 * builds the tree from Items, and OnSelectEntity keeps SelectedEntity and the Accept button in
 * step. Callers can follow selection and hover through the Selected and Highlighted events.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows.Forms;
using braraVia.Forms;
using braraVia.AutoCAD;

namespace braraVia.SelraTix.XPlanGML
{
    /// <summary>
    /// Auswahl eines Elements
    /// </summary>
	public class XEntityDialog : StdModal
	{
		private GroupBox grpItems;
		private TreeView trvObjects;

		/// <summary>
		/// !Event wird ausgelöst, wenn ein Objekt ausgewählt wurde!
		/// </summary>
		public event EventHandler<XEntityEventArgs> Selected;

		/// <summary>
		/// !Event wird ausgelöst, wenn ein Objekt über der Liste steht!
		/// </summary>
		public event EventHandler<XEntityEventArgs> Highlighted;

		/// <summary>
		/// Liste der Elemente
		/// </summary>
		public IEnumerable<XEntity> Items { get; set; }

		/// <summary>
		/// Ausgewählter Eintrag
		/// </summary>
		public XEntity? SelectedEntity { get; private set; }

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		public XEntityDialog()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		private void OnFormLoad(object sender, EventArgs e)
		{
			trvObjects.Nodes.Clear();
			// Items must be set before the form loads; Count() enumerates the sequence here and
			// GroupBy enumerates it again below.
			if (Items.Count() > 0)
			{
				List<IGrouping<string, XEntity>> grps = new List<IGrouping<string, XEntity>>(Items.GroupBy(v => v.FeatureClass.Name));
				if (grps.Count > 0)
				{
					// Groups are ordered by feature class name using culture-sensitive string
					// comparison.
					grps.Sort(delegate (IGrouping<string, XEntity> o1, IGrouping<string, XEntity> o2)
					{
						return o1.Key.CompareTo(o2.Key);
					});

					foreach (IGrouping<string, XEntity> grp in grps)
					{
						List<TreeNode> childs = new List<TreeNode>();
						foreach (XEntity v in grp)
						{
							// An entity without an Id is labelled with its handle in hexadecimal,
							// so handle 255 gives "FF".
							TreeNode child = new TreeNode(v.HasId ? v.Id : v.ObjectId.Handle.Value.ToString("X"));
							// The selection and hover handlers read the entity back from this tag;
							// group nodes have no tag.
							child.Tag = v;
							childs.Add(child);
						}
						TreeNode parent = new TreeNode(grp.Key, childs.ToArray());
						trvObjects.Nodes.Add(parent);
					}
				}
				// Expands the first group after sorting; this runs only when Items is non-empty,
				// so at least one node exists.
				trvObjects.Nodes[0].Expand();
			}

			// SelectedEntity is still null on first load, so Accept stays disabled until a leaf is
			// selected.
			pbAccept.Enabled = SelectedEntity.HasValue;
			// Accept and Cancel get these click handlers only when Highlighted has subscribers at
			// load time.
			if (Highlighted != null)
			{
				pbAccept.Click += OnAccept;
				pbCancel.Click += OnCancel;
			}
		}

		private void OnAccept(object sender, EventArgs e)
		{
			if (SelectedEntity.HasValue)
			{
				DialogResult = DialogResult.OK;
				Close();
			}
		}

		private void OnCancel(object sender, EventArgs e)
		{
			// Clearing the selection keeps a cancelled dialog from reporting an entity.
			SelectedEntity = null;
			DialogResult = DialogResult.Cancel;
			Close();
		}

		private void OnSelectEntity(object sender, TreeViewEventArgs e)
		{
			// Selecting a group node sets SelectedEntity to null and disables Accept.
			if (e.Node != null && e.Node.Tag != null)
			{
				SelectedEntity = (XEntity)e.Node.Tag;
				// Zooms with factor 1.1; the third argument is true only when Highlighted has no
				// subscribers.
				braraVia.AutoCAD.View.ZoomToObj(SelectedEntity.Value.ObjectId, 1.1, Highlighted == null);
			}
			else
				SelectedEntity = null;

			if (SelectedEntity.HasValue)
				Selected?.Invoke(this, new XEntityEventArgs(SelectedEntity.Value));
			pbAccept.Enabled = SelectedEntity.HasValue;
		}

		private void OnDblClicked(object sender, EventArgs e)
		{
			if (SelectedEntity.HasValue)
			{
				DialogResult = DialogResult.OK;
				Close();
			}
		}

		private void OnMouseHover(object sender, TreeNodeMouseHoverEventArgs e)
		{
			if (e.Node != null && e.Node.Tag != null)
			{
				// Hovering a leaf zooms to it but leaves SelectedEntity unchanged.
				braraVia.AutoCAD.View.ZoomToObj(((XEntity)e.Node.Tag).ObjectId, 1.1, Highlighted == null);
				Highlighted?.Invoke(this, new XEntityEventArgs((XEntity)e.Node.Tag));
			}
		}

		/// <summary>
		/// Auswahl eines Flächenschlusses
		/// </summary>
		/// <param name="items">Liste der Flächenschluss Objekten</param>
		/// <returns>Die ausgewählte oder null</returns>
		public static XEntity? SelectModal(IEnumerable<XEntity> items)
		{
			Nullable<XEntity> rt = null;
			using (XEntityDialog dlg = new XEntityDialog())
			{
				dlg.Items = items;
				// OnAccept and OnDblClicked set OK only after checking that SelectedEntity has a
				// value.
				if (dlg.ShowDialog() == DialogResult.OK)
					rt = dlg.SelectedEntity.Value;
			}
			return rt;
		}

		#region Vom Windows Form-Designer generierter Code

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.grpItems = new System.Windows.Forms.GroupBox();
			this.trvObjects = new System.Windows.Forms.TreeView();
			this.grpItems.SuspendLayout();
			this.SuspendLayout();
			// 
			// pbHelp
			// 
			this.pbHelp.Location = new System.Drawing.Point(447, 317);
			// 
			// pbCancel
			// 
			this.pbCancel.Location = new System.Drawing.Point(353, 317);
			// 
			// pbAccept
			// 
			this.pbAccept.Location = new System.Drawing.Point(259, 317);
			// 
			// grpItems
			// 
			this.grpItems.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.grpItems.Controls.Add(this.trvObjects);
			this.grpItems.Location = new System.Drawing.Point(12, 12);
			this.grpItems.Name = "grpItems";
			this.grpItems.Size = new System.Drawing.Size(523, 299);
			this.grpItems.TabIndex = 3;
			this.grpItems.TabStop = false;
			this.grpItems.Text = "Liste der Objekte";
			// 
			// trvObjects
			// 
			this.trvObjects.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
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
			// 
			// XEntityDialog
			// 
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

		#endregion
	}

    /// <summary>
    /// Event-Argument für die XEntity
    /// </summary>
    public class XEntityEventArgs : EventArgs
    {
        /// <summary>
        /// Das XEntity
        /// </summary>
        public XEntity Entity { get; private set; }

        /// <summary>
        /// Konstructor
        /// </summary>
        /// <param name="entity">XEntity</param>
        public XEntityEventArgs(XEntity entity) => Entity = entity;
    }
}
