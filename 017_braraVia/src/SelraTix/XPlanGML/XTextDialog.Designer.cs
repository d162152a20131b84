namespace braraVia.SelraTix.XPlanGML
{
    partial class XTextDialog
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

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(XTextDialog));
            this.splContainer = new System.Windows.Forms.SplitContainer();
            this.lvTexts = new System.Windows.Forms.ListView();
            this.colKey = new System.Windows.Forms.ColumnHeader();
            this.colText = new System.Windows.Forms.ColumnHeader();
            this.datValues = new System.Windows.Forms.DataGridView();
            this.colName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colValue = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colDesc = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.edtText = new System.Windows.Forms.TextBox();
            this.txtKey = new System.Windows.Forms.Label();
            this.edtKey = new System.Windows.Forms.TextBox();
            this.txtLegalBase = new System.Windows.Forms.Label();
            this.edtLegalBase = new System.Windows.Forms.TextBox();
            this.txtLegalCharacter = new System.Windows.Forms.Label();
            this.cbbLegalCharacter = new System.Windows.Forms.ComboBox();
            this.pbAdd = new braraVia.Controls.SplitButton();
            this.ctxMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.mnuTxt = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuRef = new System.Windows.Forms.ToolStripMenuItem();
            this.pbDel = new System.Windows.Forms.Button();
            this.pbUp = new System.Windows.Forms.Button();
            this.pbDown = new System.Windows.Forms.Button();
            this.toolTip = new System.Windows.Forms.ToolTip(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.splContainer)).BeginInit();
            this.splContainer.Panel1.SuspendLayout();
            this.splContainer.Panel2.SuspendLayout();
            this.splContainer.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.datValues)).BeginInit();
            this.ctxMenu.SuspendLayout();
            this.SuspendLayout();
            // 
            // pbHelp
            // 
            this.pbHelp.Location = new System.Drawing.Point(629, 383);
            // 
            // pbCancel
            // 
            this.pbCancel.Location = new System.Drawing.Point(535, 383);
            // 
            // pbAccept
            // 
            this.pbAccept.Location = new System.Drawing.Point(441, 383);
            // 
            // splContainer
            // 
            this.splContainer.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.splContainer.Location = new System.Drawing.Point(12, 12);
            this.splContainer.Name = "splContainer";
            // 
            // splContainer.Panel1
            // 
            this.splContainer.Panel1.Controls.Add(this.lvTexts);
            // 
            // splContainer.Panel2
            // 
            this.splContainer.Panel2.Controls.Add(this.datValues);
            this.splContainer.Panel2.Controls.Add(this.edtText);
            this.splContainer.Panel2.Controls.Add(this.txtKey);
            this.splContainer.Panel2.Controls.Add(this.edtKey);
            this.splContainer.Panel2.Controls.Add(this.txtLegalBase);
            this.splContainer.Panel2.Controls.Add(this.edtLegalBase);
            this.splContainer.Panel2.Controls.Add(this.txtLegalCharacter);
            this.splContainer.Panel2.Controls.Add(this.cbbLegalCharacter);
            this.splContainer.Size = new System.Drawing.Size(705, 365);
            this.splContainer.SplitterDistance = 250;
            this.splContainer.TabIndex = 3;
            // 
            // lvTexts
            // 
            this.lvTexts.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.colKey,
            this.colText});
            this.lvTexts.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lvTexts.FullRowSelect = true;
            this.lvTexts.HideSelection = false;
            this.lvTexts.LabelWrap = false;
            this.lvTexts.Location = new System.Drawing.Point(0, 0);
            this.lvTexts.MultiSelect = false;
            this.lvTexts.Name = "lvTexts";
            this.lvTexts.Size = new System.Drawing.Size(250, 365);
            this.lvTexts.TabIndex = 0;
            this.lvTexts.UseCompatibleStateImageBehavior = false;
            this.lvTexts.View = System.Windows.Forms.View.Details;
            this.lvTexts.SelectedIndexChanged += new System.EventHandler(this.OnSelChanged);
            this.lvTexts.SizeChanged += new System.EventHandler(this.OnSizeChanged);
            this.lvTexts.DoubleClick += new System.EventHandler(this.OnDblClicked);
            this.lvTexts.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnKeyDown);
            // 
            // colKey
            // 
            this.colKey.Text = "Schlüssel";
            // 
            // colText
            // 
            this.colText.Text = "Text";
            this.colText.Width = 204;
            // 
            // datValues
            // 
            this.datValues.AllowUserToAddRows = false;
            this.datValues.AllowUserToDeleteRows = false;
            this.datValues.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.datValues.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.datValues.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.colName,
            this.colValue,
            this.colDesc});
            this.datValues.Location = new System.Drawing.Point(3, 98);
            this.datValues.MultiSelect = false;
            this.datValues.Name = "datValues";
            this.datValues.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.CellSelect;
            this.datValues.Size = new System.Drawing.Size(441, 264);
            this.datValues.TabIndex = 0;
            this.datValues.CellBeginEdit += new System.Windows.Forms.DataGridViewCellCancelEventHandler(this.OnBeginEdit);
            this.datValues.CellEndEdit += new System.Windows.Forms.DataGridViewCellEventHandler(this.OnEndEdit);
            this.datValues.ColumnWidthChanged += new System.Windows.Forms.DataGridViewColumnEventHandler(this.OnChangeColWidth);
            this.datValues.DataError += new System.Windows.Forms.DataGridViewDataErrorEventHandler(this.OnDataError);
            this.datValues.RowHeightChanged += new System.Windows.Forms.DataGridViewRowEventHandler(this.OnRowHeightChanged);
            // 
            // colName
            // 
            this.colName.Frozen = true;
            this.colName.HeaderText = "Eigenschaft";
            this.colName.Name = "colName";
            this.colName.Width = 130;
            // 
            // colValue
            // 
            this.colValue.Frozen = true;
            this.colValue.HeaderText = "Wert";
            this.colValue.Name = "colValue";
            this.colValue.Width = 130;
            // 
            // colDesc
            // 
            this.colDesc.Frozen = true;
            this.colDesc.HeaderText = "Beschreibung";
            this.colDesc.Name = "colDesc";
            this.colDesc.Width = 300;
            // 
            // edtText
            // 
            this.edtText.AcceptsReturn = true;
            this.edtText.AcceptsTab = true;
            this.edtText.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.edtText.HideSelection = false;
            this.edtText.Location = new System.Drawing.Point(3, 98);
            this.edtText.Multiline = true;
            this.edtText.Name = "edtText";
            this.edtText.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.edtText.Size = new System.Drawing.Size(441, 264);
            this.edtText.TabIndex = 0;
            this.edtText.TextChanged += new System.EventHandler(this.OnTextChanged);
            // 
            // txtKey
            // 
            this.txtKey.AutoSize = true;
            this.txtKey.Location = new System.Drawing.Point(9, 6);
            this.txtKey.Name = "txtKey";
            this.txtKey.Size = new System.Drawing.Size(57, 13);
            this.txtKey.TabIndex = 0;
            this.txtKey.Text = "Schlüssel:";
            // 
            // edtKey
            // 
            this.edtKey.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.edtKey.Location = new System.Drawing.Point(141, 3);
            this.edtKey.Name = "edtKey";
            this.edtKey.Size = new System.Drawing.Size(303, 22);
            this.edtKey.TabIndex = 3;
            this.edtKey.TextChanged += new System.EventHandler(this.OnKeyChanged);
            // 
            // txtLegalBase
            // 
            this.txtLegalBase.AutoSize = true;
            this.txtLegalBase.Location = new System.Drawing.Point(9, 34);
            this.txtLegalBase.Name = "txtLegalBase";
            this.txtLegalBase.Size = new System.Drawing.Size(98, 13);
            this.txtLegalBase.TabIndex = 1;
            this.txtLegalBase.Text = "Rechtsgrundlage:";
            // 
            // edtLegalBase
            // 
            this.edtLegalBase.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.edtLegalBase.Location = new System.Drawing.Point(141, 31);
            this.edtLegalBase.Name = "edtLegalBase";
            this.edtLegalBase.Size = new System.Drawing.Size(303, 22);
            this.edtLegalBase.TabIndex = 4;
            this.edtLegalBase.TextChanged += new System.EventHandler(this.OnLegalBaseChanged);
            // 
            // txtLegalCharacter
            // 
            this.txtLegalCharacter.AutoSize = true;
            this.txtLegalCharacter.Location = new System.Drawing.Point(9, 62);
            this.txtLegalCharacter.Name = "txtLegalCharacter";
            this.txtLegalCharacter.Size = new System.Drawing.Size(92, 13);
            this.txtLegalCharacter.TabIndex = 2;
            this.txtLegalCharacter.Text = "Rechtscharakter:";
            // 
            // cbbLegalCharacter
            // 
            this.cbbLegalCharacter.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.cbbLegalCharacter.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbbLegalCharacter.FormattingEnabled = true;
            this.cbbLegalCharacter.Location = new System.Drawing.Point(141, 59);
            this.cbbLegalCharacter.Name = "cbbLegalCharacter";
            this.cbbLegalCharacter.Size = new System.Drawing.Size(303, 21);
            this.cbbLegalCharacter.TabIndex = 5;
            this.cbbLegalCharacter.SelectedIndexChanged += new System.EventHandler(this.OnCharacterChanged);
            // 
            // pbAdd
            // 
            this.pbAdd.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.pbAdd.Location = new System.Drawing.Point(12, 384);
            this.pbAdd.Menu = this.ctxMenu;
            this.pbAdd.Name = "pbAdd";
            this.pbAdd.Size = new System.Drawing.Size(88, 23);
            this.pbAdd.TabIndex = 5;
            this.pbAdd.Text = "Neu...";
            this.toolTip.SetToolTip(this.pbAdd, "Neuer Texteintrag");
            this.pbAdd.UseVisualStyleBackColor = true;
            this.pbAdd.Click += new System.EventHandler(this.OnAdd);
            // 
            // ctxMenu
            // 
            this.ctxMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuTxt,
            this.mnuRef});
            this.ctxMenu.Name = "ctxMenu";
            this.ctxMenu.Size = new System.Drawing.Size(162, 48);
            // 
            // mnuTxt
            // 
            this.mnuTxt.Image = ((System.Drawing.Image)(resources.GetObject("mnuTxt.Image")));
            this.mnuTxt.Name = "mnuTxt";
            this.mnuTxt.Size = new System.Drawing.Size(161, 22);
            this.mnuTxt.Text = "Text";
            this.mnuTxt.Click += new System.EventHandler(this.OnAdd);
            // 
            // mnuRef
            // 
            this.mnuRef.Image = ((System.Drawing.Image)(resources.GetObject("mnuRef.Image")));
            this.mnuRef.Name = "mnuRef";
            this.mnuRef.Size = new System.Drawing.Size(161, 22);
            this.mnuRef.Text = "externe Referenz";
            this.mnuRef.Click += new System.EventHandler(this.OnAdd);
            // 
            // pbDel
            // 
            this.pbDel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.pbDel.Location = new System.Drawing.Point(106, 384);
            this.pbDel.Name = "pbDel";
            this.pbDel.Size = new System.Drawing.Size(88, 23);
            this.pbDel.TabIndex = 4;
            this.pbDel.Text = "Löschen";
            this.toolTip.SetToolTip(this.pbDel, "Texteintrag löschen");
            this.pbDel.UseVisualStyleBackColor = true;
            this.pbDel.Click += new System.EventHandler(this.OnDel);
            // 
            // pbUp
            // 
            this.pbUp.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.pbUp.FlatAppearance.BorderSize = 0;
            this.pbUp.FlatAppearance.MouseOverBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(229)))), ((int)(((byte)(241)))), ((int)(((byte)(251)))));
            this.pbUp.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.pbUp.Image = ((System.Drawing.Image)(resources.GetObject("pbUp.Image")));
            this.pbUp.Location = new System.Drawing.Point(200, 384);
            this.pbUp.Name = "pbUp";
            this.pbUp.Size = new System.Drawing.Size(23, 23);
            this.pbUp.TabIndex = 6;
            this.toolTip.SetToolTip(this.pbUp, "Nach oben");
            this.pbUp.UseVisualStyleBackColor = true;
            this.pbUp.Click += new System.EventHandler(this.OnUp);
            // 
            // pbDown
            // 
            this.pbDown.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.pbDown.FlatAppearance.BorderSize = 0;
            this.pbDown.FlatAppearance.MouseOverBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(229)))), ((int)(((byte)(241)))), ((int)(((byte)(251)))));
            this.pbDown.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.pbDown.Image = ((System.Drawing.Image)(resources.GetObject("pbDown.Image")));
            this.pbDown.Location = new System.Drawing.Point(226, 384);
            this.pbDown.Name = "pbDown";
            this.pbDown.Size = new System.Drawing.Size(23, 23);
            this.pbDown.TabIndex = 6;
            this.toolTip.SetToolTip(this.pbDown, "Nach unten");
            this.pbDown.UseVisualStyleBackColor = true;
            this.pbDown.Click += new System.EventHandler(this.OnDown);
            // 
            // XTextDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(729, 419);
            this.Controls.Add(this.pbDown);
            this.Controls.Add(this.pbUp);
            this.Controls.Add(this.pbAdd);
            this.Controls.Add(this.splContainer);
            this.Controls.Add(this.pbDel);
            this.MinimumSize = new System.Drawing.Size(600, 400);
            this.Name = "XTextDialog";
            this.Text = "XP_TextAbschnitt";
            this.Load += new System.EventHandler(this.OnLoad);
            this.Controls.SetChildIndex(this.pbDel, 0);
            this.Controls.SetChildIndex(this.splContainer, 0);
            this.Controls.SetChildIndex(this.pbAdd, 0);
            this.Controls.SetChildIndex(this.pbHelp, 0);
            this.Controls.SetChildIndex(this.pbCancel, 0);
            this.Controls.SetChildIndex(this.pbAccept, 0);
            this.Controls.SetChildIndex(this.pbUp, 0);
            this.Controls.SetChildIndex(this.pbDown, 0);
            this.splContainer.Panel1.ResumeLayout(false);
            this.splContainer.Panel2.ResumeLayout(false);
            this.splContainer.Panel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splContainer)).EndInit();
            this.splContainer.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.datValues)).EndInit();
            this.ctxMenu.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.SplitContainer splContainer;
        private System.Windows.Forms.ListView lvTexts;
        private System.Windows.Forms.ColumnHeader colKey;
        private System.Windows.Forms.ColumnHeader colText;
        private System.Windows.Forms.DataGridView datValues;
        private System.Windows.Forms.ComboBox cbbLegalCharacter;
        private System.Windows.Forms.TextBox edtKey;
        private System.Windows.Forms.TextBox edtLegalBase;
        private System.Windows.Forms.Label txtKey;
        private System.Windows.Forms.Label txtLegalBase;
        private System.Windows.Forms.Label txtLegalCharacter;
        private System.Windows.Forms.DataGridViewTextBoxColumn colName;
        private System.Windows.Forms.DataGridViewTextBoxColumn colValue;
        private System.Windows.Forms.DataGridViewTextBoxColumn colDesc;
        private braraVia.Controls.SplitButton pbAdd;
        private System.Windows.Forms.Button pbDel;
        private System.Windows.Forms.ContextMenuStrip ctxMenu;
        private System.Windows.Forms.ToolStripMenuItem mnuTxt;
        private System.Windows.Forms.ToolStripMenuItem mnuRef;
        private System.Windows.Forms.TextBox edtText;
        private System.Windows.Forms.Button pbUp;
        private System.Windows.Forms.Button pbDown;
        private System.Windows.Forms.ToolTip toolTip;
    }
}
