namespace braraVia.SelraTix.XPlanGML.Forms
{
    partial class ImportTableSelectDialog
    {
        /// <summary>
        /// Erforderliche Designervariable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Verwendete Ressourcen bereinigen.
        /// </summary>
        /// <param name="disposing">True, wenn verwaltete Ressourcen gelöscht werden sollen; andernfalls False.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Vom Windows Form-Designer generierter Code

        /// <summary>
        /// Erforderliche Methode für die Designerunterstützung.
        /// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
        /// </summary>
        private void InitializeComponent()
        {
            this.lstSchemes = new System.Windows.Forms.ListView();
            this.colName = new System.Windows.Forms.ColumnHeader();
            this.colDesc = new System.Windows.Forms.ColumnHeader();
            this.txtCaption = new System.Windows.Forms.Label();
            this.SuspendLayout();
            //
            // pbHelp
            //
            this.pbHelp.Location = new System.Drawing.Point(358, 179);
            //
            // pbCancel
            //
            this.pbCancel.Location = new System.Drawing.Point(264, 179);
            //
            // pbAccept
            //
            this.pbAccept.Location = new System.Drawing.Point(170, 179);
            //
            // lstSchemes
            //
            this.lstSchemes.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.lstSchemes.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.colName,
            this.colDesc});
            this.lstSchemes.FullRowSelect = true;
            this.lstSchemes.HideSelection = false;
            this.lstSchemes.Location = new System.Drawing.Point(14, 44);
            this.lstSchemes.MultiSelect = false;
            this.lstSchemes.Name = "lstSchemes";
            this.lstSchemes.ShowItemToolTips = true;
            this.lstSchemes.Size = new System.Drawing.Size(432, 129);
            this.lstSchemes.TabIndex = 3;
            this.lstSchemes.UseCompatibleStateImageBehavior = false;
            this.lstSchemes.View = System.Windows.Forms.View.Details;
            this.lstSchemes.SelectedIndexChanged += new System.EventHandler(this.OnSelectedSchemaChanged);
            this.lstSchemes.DoubleClick += new System.EventHandler(this.OnDoubleClicked);
            //
            // colName
            //
            this.colName.Text = "Name";
            this.colName.Width = 150;
            //
            // colDesc
            //
            this.colDesc.Text = "Beschreibung";
            this.colDesc.Width = 250;
            //
            // txtCaption
            //
            this.txtCaption.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.txtCaption.Location = new System.Drawing.Point(14, 9);
            this.txtCaption.Name = "txtCaption";
            this.txtCaption.Size = new System.Drawing.Size(432, 32);
            this.txtCaption.TabIndex = 4;
            this.txtCaption.Text = "Wählen Sie ein Konvertierungsschema für den Import aus";
            //
            // ImportTableSelectDialog
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 17F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(458, 215);
            this.Controls.Add(this.txtCaption);
            this.Controls.Add(this.lstSchemes);
            this.MinimumSize = new System.Drawing.Size(474, 253);
            this.Name = "ImportTableSelectDialog";
            this.Text = "XPlanGML-Import - Konvertierungsschema";
            this.Load += new System.EventHandler(this.OnLoad);
            this.Controls.SetChildIndex(this.pbHelp, 0);
            this.Controls.SetChildIndex(this.pbCancel, 0);
            this.Controls.SetChildIndex(this.pbAccept, 0);
            this.Controls.SetChildIndex(this.lstSchemes, 0);
            this.Controls.SetChildIndex(this.txtCaption, 0);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.ListView lstSchemes;
        private System.Windows.Forms.ColumnHeader colName;
        private System.Windows.Forms.ColumnHeader colDesc;
        private System.Windows.Forms.Label txtCaption;
    }
}
