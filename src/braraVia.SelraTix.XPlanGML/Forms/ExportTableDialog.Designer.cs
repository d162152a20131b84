namespace braraVia.SelraTix.XPlanGML.Forms
{
    using System;
    using System.ComponentModel;
    using System.Windows.Forms;

    public partial class ExportTableDialog
    {
        private IContainer components = null;

        private System.Windows.Forms.SplitContainer splForm;
        private System.Windows.Forms.GroupBox frmSc;
        private System.Windows.Forms.ListView lstCodes;
        private System.Windows.Forms.ColumnHeader colScCode;
        private System.Windows.Forms.ColumnHeader colScName;
        private System.Windows.Forms.ColumnHeader colXPName;
        private System.Windows.Forms.ColumnHeader colXPId;
        private System.Windows.Forms.ColumnHeader colXPDesc;
        private System.Windows.Forms.Label txtSc;
        private braraVia.Controls.ObjectProfilesCombobox cbbProfiles;
        private System.Windows.Forms.GroupBox frmXPlan;
        private System.Windows.Forms.SplitContainer splXPlan;
        private System.Windows.Forms.SplitContainer splXPlanObj;
        private System.Windows.Forms.Label txtXPlanPlanart;
        private System.Windows.Forms.ListBox lstPlans;
        private System.Windows.Forms.ListBox lstObjects;
        private System.Windows.Forms.Label txtXPlanObjects;
        private System.Windows.Forms.SplitContainer splXPlanCase;
        private System.Windows.Forms.ListView lstCases;
        private System.Windows.Forms.ColumnHeader colCaseId;
        private System.Windows.Forms.ColumnHeader colCaseObj;
        private System.Windows.Forms.ColumnHeader colCaseName;
        private System.Windows.Forms.Label txtXPlanCase;
        private System.Windows.Forms.ListView lstAtts;
        private System.Windows.Forms.ColumnHeader colAttName;
        private System.Windows.Forms.ColumnHeader colAttValue;
        private System.Windows.Forms.ColumnHeader colAttDesc;
        private System.Windows.Forms.Label txtAtt;
        private ImageList lstImg;
        private Button pbCopyToProfile;
        private Button pbCopyFromImport;
        private ToolTip tpTip;
        private Label txtVersion;
        private Button pbExport;
        private Button pbImport;
        private ProgressBar progressBar;
        private Button pbCancelImport;

        /// <summary>
        /// Ressourcen nach Beendigung der Verwendung bereinigen.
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
        /// Der Inhalt der Methode darf mit dem Code-Editor nicht geändert werden.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ExportTableDialog));
            this.splForm = new System.Windows.Forms.SplitContainer();
            this.frmSc = new System.Windows.Forms.GroupBox();
            this.pbCopyToProfile = new System.Windows.Forms.Button();
            this.pbCopyFromImport = new System.Windows.Forms.Button();
            this.lstCodes = new System.Windows.Forms.ListView();
            this.colScCode = new System.Windows.Forms.ColumnHeader();
            this.colScName = new System.Windows.Forms.ColumnHeader();
            this.colXPName = new System.Windows.Forms.ColumnHeader();
            this.colXPId = new System.Windows.Forms.ColumnHeader();
            this.colXPDesc = new System.Windows.Forms.ColumnHeader();
            this.lstImg = new System.Windows.Forms.ImageList(this.components);
            this.txtSc = new System.Windows.Forms.Label();
            this.cbbProfiles = new braraVia.Controls.ObjectProfilesCombobox();
            this.frmXPlan = new System.Windows.Forms.GroupBox();
            this.txtVersion = new System.Windows.Forms.Label();
            this.splXPlan = new System.Windows.Forms.SplitContainer();
            this.splXPlanObj = new System.Windows.Forms.SplitContainer();
            this.lstPlans = new System.Windows.Forms.ListBox();
            this.txtXPlanPlanart = new System.Windows.Forms.Label();
            this.lstObjects = new System.Windows.Forms.ListBox();
            this.txtXPlanObjects = new System.Windows.Forms.Label();
            this.splXPlanCase = new System.Windows.Forms.SplitContainer();
            this.lstCases = new System.Windows.Forms.ListView();
            this.colCaseId = new System.Windows.Forms.ColumnHeader();
            this.colCaseObj = new System.Windows.Forms.ColumnHeader();
            this.colCaseName = new System.Windows.Forms.ColumnHeader();
            this.txtXPlanCase = new System.Windows.Forms.Label();
            this.lstAtts = new System.Windows.Forms.ListView();
            this.colAttName = new System.Windows.Forms.ColumnHeader();
            this.colAttValue = new System.Windows.Forms.ColumnHeader();
            this.colAttDesc = new System.Windows.Forms.ColumnHeader();
            this.txtAtt = new System.Windows.Forms.Label();
            this.tpTip = new System.Windows.Forms.ToolTip(this.components);
            this.pbExport = new System.Windows.Forms.Button();
            this.pbImport = new System.Windows.Forms.Button();
            this.pbCancelImport = new System.Windows.Forms.Button();
            this.progressBar = new System.Windows.Forms.ProgressBar();
            ((System.ComponentModel.ISupportInitialize)(this.splForm)).BeginInit();
            this.splForm.Panel1.SuspendLayout();
            this.splForm.Panel2.SuspendLayout();
            this.splForm.SuspendLayout();
            this.frmSc.SuspendLayout();
            this.frmXPlan.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splXPlan)).BeginInit();
            this.splXPlan.Panel1.SuspendLayout();
            this.splXPlan.Panel2.SuspendLayout();
            this.splXPlan.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splXPlanObj)).BeginInit();
            this.splXPlanObj.Panel1.SuspendLayout();
            this.splXPlanObj.Panel2.SuspendLayout();
            this.splXPlanObj.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splXPlanCase)).BeginInit();
            this.splXPlanCase.Panel1.SuspendLayout();
            this.splXPlanCase.Panel2.SuspendLayout();
            this.splXPlanCase.SuspendLayout();
            this.SuspendLayout();
            // 
            // pbHelp
            // 
            this.pbHelp.Location = new System.Drawing.Point(912, 547);
            // 
            // pbCancel
            // 
            this.pbCancel.Location = new System.Drawing.Point(818, 547);
            this.pbCancel.Text = "Schließen";
            // 
            // pbAccept
            // 
            this.pbAccept.Location = new System.Drawing.Point(724, 547);
            this.pbAccept.Visible = false;
            // 
            // splForm
            // 
            this.splForm.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.splForm.Location = new System.Drawing.Point(0, 0);
            this.splForm.Name = "splForm";
            // 
            // splForm.Panel1
            // 
            this.splForm.Panel1.Controls.Add(this.frmSc);
            this.splForm.Panel1MinSize = 250;
            // 
            // splForm.Panel2
            // 
            this.splForm.Panel2.Controls.Add(this.frmXPlan);
            this.splForm.Panel2MinSize = 250;
            this.splForm.Size = new System.Drawing.Size(1013, 540);
            this.splForm.SplitterDistance = 399;
            this.splForm.TabIndex = 3;
            // 
            // frmSc
            // 
            this.frmSc.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.frmSc.Controls.Add(this.pbCopyToProfile);
            this.frmSc.Controls.Add(this.pbCopyFromImport);
            this.frmSc.Controls.Add(this.lstCodes);
            this.frmSc.Controls.Add(this.txtSc);
            this.frmSc.Controls.Add(this.cbbProfiles);
            this.frmSc.Location = new System.Drawing.Point(8, 8);
            this.frmSc.Name = "frmSc";
            this.frmSc.Size = new System.Drawing.Size(384, 529);
            this.frmSc.TabIndex = 0;
            this.frmSc.TabStop = false;
            this.frmSc.Text = "SelraTix-Objekte";
            // 
            // pbCopyToProfile
            // 
            this.pbCopyToProfile.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.pbCopyToProfile.FlatAppearance.BorderSize = 0;
            this.pbCopyToProfile.FlatAppearance.MouseDownBackColor = System.Drawing.SystemColors.GradientActiveCaption;
            this.pbCopyToProfile.FlatAppearance.MouseOverBackColor = System.Drawing.SystemColors.GradientInactiveCaption;
            this.pbCopyToProfile.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.pbCopyToProfile.Image = ((System.Drawing.Image)(resources.GetObject("pbCopyToProfile.Image")));
            this.pbCopyToProfile.Location = new System.Drawing.Point(329, 21);
            this.pbCopyToProfile.Name = "pbCopyToProfile";
            this.pbCopyToProfile.Size = new System.Drawing.Size(23, 23);
            this.pbCopyToProfile.TabIndex = 3;
            this.tpTip.SetToolTip(this.pbCopyToProfile, "Verwenden Sie eine Kopie des ausgewählten Objektprofils,\r\nkönnen Sie die Zuordnun" +
                    "gen des ausgewählten Objektprofils\r\nauf das kopierte Objektprofil anwenden.");
            this.pbCopyToProfile.UseVisualStyleBackColor = true;
            this.pbCopyToProfile.Click += new System.EventHandler(this.OnCopyToObjectProfileClicked);
            // 
            // pbCopyFromImport
            // 
            this.pbCopyFromImport.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.pbCopyFromImport.FlatAppearance.BorderSize = 0;
            this.pbCopyFromImport.FlatAppearance.MouseDownBackColor = System.Drawing.SystemColors.GradientActiveCaption;
            this.pbCopyFromImport.FlatAppearance.MouseOverBackColor = System.Drawing.SystemColors.GradientInactiveCaption;
            this.pbCopyFromImport.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.pbCopyFromImport.Image = ((System.Drawing.Image)(resources.GetObject("pbCopyFromImport.Image")));
            this.pbCopyFromImport.Location = new System.Drawing.Point(355, 21);
            this.pbCopyFromImport.Name = "pbCopyFromImport";
            this.pbCopyFromImport.Size = new System.Drawing.Size(23, 23);
            this.pbCopyFromImport.TabIndex = 4;
            this.tpTip.SetToolTip(this.pbCopyFromImport, "Für die markierte Planart und das ausgewählte Objektprofil\r\nwerden alle Definitio" +
                    "nen aus der Importtabelle kopiert.");
            this.pbCopyFromImport.UseVisualStyleBackColor = true;
            this.pbCopyFromImport.Click += new System.EventHandler(this.OnCopyFromImportTableClicked);
            // 
            // lstCodes
            // 
            this.lstCodes.AllowDrop = true;
            this.lstCodes.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lstCodes.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.colScCode,
            this.colScName,
            this.colXPName,
            this.colXPId,
            this.colXPDesc});
            this.lstCodes.FullRowSelect = true;
            this.lstCodes.HideSelection = false;
            this.lstCodes.LabelWrap = false;
            this.lstCodes.Location = new System.Drawing.Point(6, 74);
            this.lstCodes.Name = "lstCodes";
            this.lstCodes.ShowGroups = false;
            this.lstCodes.ShowItemToolTips = true;
            this.lstCodes.Size = new System.Drawing.Size(372, 449);
            this.lstCodes.SmallImageList = this.lstImg;
            this.lstCodes.TabIndex = 2;
            this.lstCodes.UseCompatibleStateImageBehavior = false;
            this.lstCodes.View = System.Windows.Forms.View.Details;
            this.lstCodes.DragDrop += new System.Windows.Forms.DragEventHandler(this.OnCodesDragDrop);
            this.lstCodes.DragOver += new System.Windows.Forms.DragEventHandler(this.OnCodesDragOver);
            this.lstCodes.DoubleClick += new System.EventHandler(this.OnCodesDblClick);
            this.lstCodes.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnCodesKeyDown);
            // 
            // colScCode
            // 
            this.colScCode.Text = "Code";
            // 
            // colScName
            // 
            this.colScName.Text = "Beschreibung";
            this.colScName.Width = 106;
            // 
            // colXPName
            // 
            this.colXPName.Text = "Fachobjekt";
            this.colXPName.Width = 121;
            // 
            // colXPId
            // 
            this.colXPId.Text = "Id XPlan-Objekt";
            this.colXPId.Width = 0;
            // 
            // colXPDesc
            // 
            this.colXPDesc.Text = "XPlan-Objekt";
            this.colXPDesc.Width = 134;
            // 
            // lstImg
            // 
            this.lstImg.ColorDepth = System.Windows.Forms.ColorDepth.Depth8Bit;
            this.lstImg.ImageSize = new System.Drawing.Size(16, 16);
            this.lstImg.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // txtSc
            // 
            this.txtSc.AutoSize = true;
            this.txtSc.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtSc.Location = new System.Drawing.Point(4, 53);
            this.txtSc.Name = "txtSc";
            this.txtSc.Size = new System.Drawing.Size(328, 19);
            this.txtSc.TabIndex = 1;
            this.txtSc.Text = "Liste der Planzeichen in dem gewählten Objektprofil:";
            // 
            // cbbProfiles
            // 
            this.cbbProfiles.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.cbbProfiles.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            this.cbbProfiles.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbbProfiles.FormattingEnabled = true;
            this.cbbProfiles.Items.AddRange(new object[] {
            "Liste der Objektprofile",
            "Liste der Objektprofile",
            "Liste der Objektprofile",
            "Liste der Objektprofile",
            "Liste der Objektprofile",
            "Liste der Objektprofile",
            "Liste der Objektprofile",
            "Liste der Objektprofile",
            "Liste der Objektprofile",
            "Liste der Objektprofile",
            "Liste der Objektprofile",
            "Liste der Objektprofile",
            "Liste der Objektprofile",
            "Liste der Objektprofile",
            "Liste der Objektprofile",
            "Liste der Objektprofile",
            "Liste der Objektprofile",
            "Liste der Objektprofile",
            "Liste der Objektprofile",
            "Liste der Objektprofile",
            "Liste der Objektprofile"});
            this.cbbProfiles.Location = new System.Drawing.Point(6, 21);
            this.cbbProfiles.Name = "cbbProfiles";
            this.cbbProfiles.Size = new System.Drawing.Size(317, 26);
            this.cbbProfiles.TabIndex = 0;
            this.cbbProfiles.SelectedIndexChanged += new System.EventHandler(this.OnProfileSelected);
            // 
            // frmXPlan
            // 
            this.frmXPlan.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.frmXPlan.Controls.Add(this.txtVersion);
            this.frmXPlan.Controls.Add(this.splXPlan);
            this.frmXPlan.Location = new System.Drawing.Point(3, 8);
            this.frmXPlan.Name = "frmXPlan";
            this.frmXPlan.Size = new System.Drawing.Size(594, 529);
            this.frmXPlan.TabIndex = 0;
            this.frmXPlan.TabStop = false;
            this.frmXPlan.Text = "Schema XPlanGML";
            // 
            // txtVersion
            // 
            this.txtVersion.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.txtVersion.Location = new System.Drawing.Point(459, 1);
            this.txtVersion.Name = "txtVersion";
            this.txtVersion.Size = new System.Drawing.Size(130, 14);
            this.txtVersion.TabIndex = 1;
            this.txtVersion.Text = "XPlanGML-Version 4.00";
            this.txtVersion.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // splXPlan
            // 
            this.splXPlan.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splXPlan.Location = new System.Drawing.Point(3, 21);
            this.splXPlan.Name = "splXPlan";
            this.splXPlan.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splXPlan.Panel1
            // 
            this.splXPlan.Panel1.Controls.Add(this.splXPlanObj);
            // 
            // splXPlan.Panel2
            // 
            this.splXPlan.Panel2.Controls.Add(this.splXPlanCase);
            this.splXPlan.Size = new System.Drawing.Size(588, 505);
            this.splXPlan.SplitterDistance = 150;
            this.splXPlan.TabIndex = 0;
            // 
            // splXPlanObj
            // 
            this.splXPlanObj.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splXPlanObj.Location = new System.Drawing.Point(0, 0);
            this.splXPlanObj.Name = "splXPlanObj";
            // 
            // splXPlanObj.Panel1
            // 
            this.splXPlanObj.Panel1.Controls.Add(this.lstPlans);
            this.splXPlanObj.Panel1.Controls.Add(this.txtXPlanPlanart);
            this.splXPlanObj.Panel1MinSize = 100;
            // 
            // splXPlanObj.Panel2
            // 
            this.splXPlanObj.Panel2.Controls.Add(this.lstObjects);
            this.splXPlanObj.Panel2.Controls.Add(this.txtXPlanObjects);
            this.splXPlanObj.Panel2MinSize = 100;
            this.splXPlanObj.Size = new System.Drawing.Size(588, 150);
            this.splXPlanObj.SplitterDistance = 194;
            this.splXPlanObj.TabIndex = 0;
            // 
            // lstPlans
            // 
            this.lstPlans.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lstPlans.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            this.lstPlans.FormattingEnabled = true;
            this.lstPlans.IntegralHeight = false;
            this.lstPlans.ItemHeight = 16;
            this.lstPlans.Location = new System.Drawing.Point(3, 19);
            this.lstPlans.Name = "lstPlans";
            this.lstPlans.ScrollAlwaysVisible = true;
            this.lstPlans.Size = new System.Drawing.Size(188, 128);
            this.lstPlans.Sorted = true;
            this.lstPlans.TabIndex = 0;
            this.lstPlans.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.OnDrawPlan);
            this.lstPlans.SelectedIndexChanged += new System.EventHandler(this.OnPlanSelected);
            // 
            // txtXPlanPlanart
            // 
            this.txtXPlanPlanart.AutoSize = true;
            this.txtXPlanPlanart.Location = new System.Drawing.Point(3, 3);
            this.txtXPlanPlanart.Name = "txtXPlanPlanart";
            this.txtXPlanPlanart.Size = new System.Drawing.Size(67, 19);
            this.txtXPlanPlanart.TabIndex = 1;
            this.txtXPlanPlanart.Text = "Planarten";
            // 
            // lstObjects
            // 
            this.lstObjects.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lstObjects.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            this.lstObjects.FormattingEnabled = true;
            this.lstObjects.IntegralHeight = false;
            this.lstObjects.ItemHeight = 16;
            this.lstObjects.Location = new System.Drawing.Point(3, 19);
            this.lstObjects.Name = "lstObjects";
            this.lstObjects.ScrollAlwaysVisible = true;
            this.lstObjects.Size = new System.Drawing.Size(387, 128);
            this.lstObjects.TabIndex = 1;
            this.lstObjects.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.OnDrawObject);
            this.lstObjects.SelectedIndexChanged += new System.EventHandler(this.OnObjectSelected);
            // 
            // txtXPlanObjects
            // 
            this.txtXPlanObjects.AutoSize = true;
            this.txtXPlanObjects.Location = new System.Drawing.Point(3, 3);
            this.txtXPlanObjects.Name = "txtXPlanObjects";
            this.txtXPlanObjects.Size = new System.Drawing.Size(152, 19);
            this.txtXPlanObjects.TabIndex = 0;
            this.txtXPlanObjects.Text = "XPlanGML-Fachobjekte";
            // 
            // splXPlanCase
            // 
            this.splXPlanCase.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splXPlanCase.Location = new System.Drawing.Point(0, 0);
            this.splXPlanCase.Name = "splXPlanCase";
            this.splXPlanCase.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splXPlanCase.Panel1
            // 
            this.splXPlanCase.Panel1.Controls.Add(this.lstCases);
            this.splXPlanCase.Panel1.Controls.Add(this.txtXPlanCase);
            this.splXPlanCase.Panel1MinSize = 100;
            // 
            // splXPlanCase.Panel2
            // 
            this.splXPlanCase.Panel2.Controls.Add(this.lstAtts);
            this.splXPlanCase.Panel2.Controls.Add(this.txtAtt);
            this.splXPlanCase.Panel2MinSize = 100;
            this.splXPlanCase.Size = new System.Drawing.Size(588, 351);
            this.splXPlanCase.SplitterDistance = 246;
            this.splXPlanCase.TabIndex = 0;
            // 
            // lstCases
            // 
            this.lstCases.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lstCases.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.colCaseId,
            this.colCaseObj,
            this.colCaseName});
            this.lstCases.FullRowSelect = true;
            this.lstCases.HideSelection = false;
            this.lstCases.LabelWrap = false;
            this.lstCases.Location = new System.Drawing.Point(3, 19);
            this.lstCases.MultiSelect = false;
            this.lstCases.Name = "lstCases";
            this.lstCases.ShowGroups = false;
            this.lstCases.ShowItemToolTips = true;
            this.lstCases.Size = new System.Drawing.Size(585, 224);
            this.lstCases.SmallImageList = this.lstImg;
            this.lstCases.TabIndex = 3;
            this.lstCases.UseCompatibleStateImageBehavior = false;
            this.lstCases.View = System.Windows.Forms.View.Details;
            this.lstCases.ItemDrag += new System.Windows.Forms.ItemDragEventHandler(this.OnObjectDragBegin);
            this.lstCases.SelectedIndexChanged += new System.EventHandler(this.OnCaseSelected);
            this.lstCases.DoubleClick += new System.EventHandler(this.OnCaseDblClicked);
            // 
            // colCaseId
            // 
            this.colCaseId.Text = "Id";
            this.colCaseId.Width = 80;
            // 
            // colCaseObj
            // 
            this.colCaseObj.Text = "Fachobjekt";
            this.colCaseObj.Width = 240;
            // 
            // colCaseName
            // 
            this.colCaseName.Text = "Beschreibung";
            this.colCaseName.Width = 240;
            // 
            // txtXPlanCase
            // 
            this.txtXPlanCase.AutoSize = true;
            this.txtXPlanCase.Location = new System.Drawing.Point(3, 3);
            this.txtXPlanCase.Name = "txtXPlanCase";
            this.txtXPlanCase.Size = new System.Drawing.Size(307, 19);
            this.txtXPlanCase.TabIndex = 2;
            this.txtXPlanCase.Text = "Liste der XPlan-Objekte in dem gewählten XPlan:";
            // 
            // lstAtts
            // 
            this.lstAtts.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lstAtts.BackColor = System.Drawing.SystemColors.ButtonFace;
            this.lstAtts.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.colAttName,
            this.colAttValue,
            this.colAttDesc});
            this.lstAtts.FullRowSelect = true;
            this.lstAtts.HideSelection = false;
            this.lstAtts.LabelWrap = false;
            this.lstAtts.Location = new System.Drawing.Point(2, 19);
            this.lstAtts.MultiSelect = false;
            this.lstAtts.Name = "lstAtts";
            this.lstAtts.ShowGroups = false;
            this.lstAtts.ShowItemToolTips = true;
            this.lstAtts.Size = new System.Drawing.Size(585, 79);
            this.lstAtts.SmallImageList = this.lstImg;
            this.lstAtts.TabIndex = 4;
            this.lstAtts.UseCompatibleStateImageBehavior = false;
            this.lstAtts.View = System.Windows.Forms.View.Details;
            // 
            // colAttName
            // 
            this.colAttName.Text = "Attribut";
            this.colAttName.Width = 150;
            // 
            // colAttValue
            // 
            this.colAttValue.Text = "Wert";
            this.colAttValue.Width = 199;
            // 
            // colAttDesc
            // 
            this.colAttDesc.Text = "Beschreibung";
            this.colAttDesc.Width = 209;
            // 
            // txtAtt
            // 
            this.txtAtt.AutoSize = true;
            this.txtAtt.Location = new System.Drawing.Point(3, 3);
            this.txtAtt.Name = "txtAtt";
            this.txtAtt.Size = new System.Drawing.Size(340, 19);
            this.txtAtt.TabIndex = 3;
            this.txtAtt.Text = "Liste der Attributwerte für das gewählte XPlan-Objekt:";
            // 
            // pbExport
            // 
            this.pbExport.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.pbExport.Location = new System.Drawing.Point(8, 548);
            this.pbExport.Name = "pbExport";
            this.pbExport.Size = new System.Drawing.Size(75, 23);
            this.pbExport.TabIndex = 4;
            this.pbExport.Text = "Exportieren";
            this.tpTip.SetToolTip(this.pbExport, "Exportiert die Zuordnungen in eine Austauschdatei.");
            this.pbExport.UseVisualStyleBackColor = true;
            this.pbExport.Click += new System.EventHandler(this.OnExportCases);
            // 
            // pbImport
            // 
            this.pbImport.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.pbImport.Location = new System.Drawing.Point(89, 548);
            this.pbImport.Name = "pbImport";
            this.pbImport.Size = new System.Drawing.Size(75, 23);
            this.pbImport.TabIndex = 5;
            this.pbImport.Text = "Importieren";
            this.tpTip.SetToolTip(this.pbImport, "Importiert die Zuordnungen aus einer Austauschdatei.");
            this.pbImport.UseVisualStyleBackColor = true;
            this.pbImport.Click += new System.EventHandler(this.OnImportCases);
            // 
            // pbCancelImport
            // 
            this.pbCancelImport.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.pbCancelImport.Location = new System.Drawing.Point(409, 548);
            this.pbCancelImport.Name = "pbCancelImport";
            this.pbCancelImport.Size = new System.Drawing.Size(75, 23);
            this.pbCancelImport.TabIndex = 7;
            this.pbCancelImport.Text = "Abbrechen";
            this.tpTip.SetToolTip(this.pbCancelImport, "Bricht den Importvorgang ab");
            this.pbCancelImport.UseVisualStyleBackColor = true;
            this.pbCancelImport.Click += new System.EventHandler(this.OnImportCasesCancel);
            // 
            // progressBar
            // 
            this.progressBar.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.progressBar.Location = new System.Drawing.Point(170, 552);
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new System.Drawing.Size(233, 14);
            this.progressBar.TabIndex = 6;
            // 
            // ExportTableDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 17F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1012, 583);
            this.Controls.Add(this.pbCancelImport);
            this.Controls.Add(this.progressBar);
            this.Controls.Add(this.pbImport);
            this.Controls.Add(this.pbExport);
            this.Controls.Add(this.splForm);
            this.Help = "d_34_XPLANUNG_EXPORT_TABLE";
            this.MinimumSize = new System.Drawing.Size(500, 400);
            this.Name = "ExportTableDialog";
            this.Text = "XPlanGML-Export - Konvertierungsschema für den Export";
            this.Load += new System.EventHandler(this.OnLoad);
            this.Controls.SetChildIndex(this.pbHelp, 0);
            this.Controls.SetChildIndex(this.pbCancel, 0);
            this.Controls.SetChildIndex(this.pbAccept, 0);
            this.Controls.SetChildIndex(this.splForm, 0);
            this.Controls.SetChildIndex(this.pbExport, 0);
            this.Controls.SetChildIndex(this.pbImport, 0);
            this.Controls.SetChildIndex(this.progressBar, 0);
            this.Controls.SetChildIndex(this.pbCancelImport, 0);
            this.splForm.Panel1.ResumeLayout(false);
            this.splForm.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splForm)).EndInit();
            this.splForm.ResumeLayout(false);
            this.frmSc.ResumeLayout(false);
            this.frmSc.PerformLayout();
            this.frmXPlan.ResumeLayout(false);
            this.splXPlan.Panel1.ResumeLayout(false);
            this.splXPlan.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splXPlan)).EndInit();
            this.splXPlan.ResumeLayout(false);
            this.splXPlanObj.Panel1.ResumeLayout(false);
            this.splXPlanObj.Panel1.PerformLayout();
            this.splXPlanObj.Panel2.ResumeLayout(false);
            this.splXPlanObj.Panel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splXPlanObj)).EndInit();
            this.splXPlanObj.ResumeLayout(false);
            this.splXPlanCase.Panel1.ResumeLayout(false);
            this.splXPlanCase.Panel1.PerformLayout();
            this.splXPlanCase.Panel2.ResumeLayout(false);
            this.splXPlanCase.Panel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splXPlanCase)).EndInit();
            this.splXPlanCase.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion
    }
}
