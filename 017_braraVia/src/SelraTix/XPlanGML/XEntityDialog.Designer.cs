#region Usings

using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

#endregion Usings

namespace braraVia.SelraTix.XPlanGML
{
    /// <summary>
    /// Dialog zum Auswählen eines Objekts
    /// </summary>
    partial class XEntityDialog
    {
        private GroupBox grpItems;
        private TreeView trvObjects;

        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Initializes the controls of the form.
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
    }
}
