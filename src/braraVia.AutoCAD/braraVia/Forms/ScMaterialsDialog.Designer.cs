namespace braraVia.Forms
{
	public partial class ScMaterialsDialog
	{
		private MaterialListBox MaterialList;

		private System.Windows.Forms.Button pbAdd;

		private System.ComponentModel.IContainer components = null;

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			MaterialList = new braraVia.Forms.MaterialListBox();
			pbAdd = new System.Windows.Forms.Button();
			SuspendLayout();
			pbHelp.Location = new System.Drawing.Point(416, 238);
			pbCancel.Location = new System.Drawing.Point(322, 238);
			pbAccept.Location = new System.Drawing.Point(228, 238);
			MaterialList.Anchor = System.Windows.Forms.AnchorStyles.Right | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Top;
			MaterialList.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
			MaterialList.IntegralHeight = false;
			MaterialList.ItemHeight = 50;
			MaterialList.Location = new System.Drawing.Point(12, 12);
			MaterialList.Name = "MaterialList";
			MaterialList.ScrollAlwaysVisible = true;
			MaterialList.Size = new System.Drawing.Size(492, 220);
			MaterialList.TabIndex = 3;
			MaterialList.DoubleClick += new System.EventHandler(OnDblClicked);
			pbAdd.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
			pbAdd.Location = new System.Drawing.Point(12, 238);
			pbAdd.Name = "pbAdd";
			pbAdd.Size = new System.Drawing.Size(119, 24);
			pbAdd.TabIndex = 4;
			pbAdd.Text = "Hinzufügen";
			pbAdd.UseVisualStyleBackColor = true;
			pbAdd.Click += new System.EventHandler(OnAddImage);
			base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
			base.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			base.ClientSize = new System.Drawing.Size(516, 274);
			base.Controls.Add(pbAdd);
			base.Controls.Add(MaterialList);
			base.Name = "ScMaterialsDialog";
			Text = "Material wählen";
			base.Load += new System.EventHandler(OnInitialize);
			base.Controls.SetChildIndex(pbHelp, 0);
			base.Controls.SetChildIndex(pbCancel, 0);
			base.Controls.SetChildIndex(pbAccept, 0);
			base.Controls.SetChildIndex(MaterialList, 0);
			base.Controls.SetChildIndex(pbAdd, 0);
			ResumeLayout(false);
		}
	}
}
