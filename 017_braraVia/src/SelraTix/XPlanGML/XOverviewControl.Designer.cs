namespace braraVia.SelraTix.XPlanGML
{
    partial class XOverviewControl
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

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

        private System.Windows.Forms.Button pbReRead;
        private System.Windows.Forms.SplitContainer splOverview;
        private System.Windows.Forms.TreeView treeItems;
        private System.Windows.Forms.ListView lstObjects;
        private System.Windows.Forms.ColumnHeader colScCode;
        private System.Windows.Forms.ColumnHeader colScName;
        private System.Windows.Forms.ColumnHeader colScProfile;
        private System.Windows.Forms.ColumnHeader colScText;
        private System.Windows.Forms.ColumnHeader colXPClass;
        private System.Windows.Forms.ColumnHeader colXPDescription;
        private System.Windows.Forms.ImageList imgList;
        private System.Windows.Forms.Label txtContent;
    }
}
