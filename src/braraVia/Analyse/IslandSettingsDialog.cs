/*
 * A modal dialog that edits an IslandSettings instance in place. Each event handler writes its
 * change straight into the settings object as it happens, not when the dialog is accepted. Init
 * fills the controls from the settings on load and whenever Settings is assigned. The offset box
 * and debug checkbox are enabled only for the UsingOffset method. Numbers are parsed and shown
 * with the invariant culture, so the decimal separator is a point.
 */
using Autodesk.AutoCAD.DatabaseServices;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using braraVia.SelraTix;
using braraVia.Resources;
using braraVia.Forms;
using System.Globalization;

namespace braraVia.Analyse
{
	public class IslandSettingsDialog : AcStdModal
    {
        #region Variables

        private IslandSettings _Settings; 
        
        public IslandSettings Settings	
        {
	        get => _Settings;
	        // Assigning null falls back to the shared Default instance; Init then refreshes every
	        // control.
	        set { _Settings = value ?? IslandSettings.Default; Init(); }
        }

        #endregion

        #region Lifetime

        public IslandSettingsDialog()
        {
            _Settings = IslandSettings.Default;
            InitializeComponent();
        }

        /// <summary>
        /// This constructor writes the field directly, bypassing the Settings setter, so neither
        /// the null fallback nor Init runs here; OnLoad fills the controls later.
        /// </summary>
        public IslandSettingsDialog(IslandSettings oSettings) : this()
        {
            _Settings = oSettings;
        }

        #endregion

        #region EventHandler

        private void OnLoad(object sender, EventArgs e)
        {
            Init();
        }

        private void OnSelChanged(object sender, EventArgs e)
        {
            // The combo box items are the enum values themselves, so SelectedItem casts straight
            // back.
            _Settings.Method = (IslandSettingsType)cbbMethod.SelectedItem;
            edtNumber.Enabled = _Settings.Method == IslandSettingsType.UsingOffset;
            chbDrawOffset.Enabled = _Settings.Method == IslandSettingsType.UsingOffset;
        }

        private void OnCheckStateChanged(object sender, EventArgs e)
        {
            _Settings.CreateOffsetPlinesForDebug = chbDrawOffset.Checked;
        }

        /// <summary>
        /// Both text boxes share this handler, and the sender's name picks the target: edtNumber
        /// sets Offset, the other box sets AngleForSegmentation. For example, "0.05" parses to
        /// 0.05. A parse failure shows an error marker and disables the accept button.
        /// </summary>
        private void OnValidated(object sender, EventArgs e)
        {
            TextBox tb = (TextBox)sender;
            double dVal = 0.0;
            if (double.TryParse(tb.Text, NumberStyles.Number, CultureInfo.InvariantCulture, out dVal))
            {
	            errProv.SetError(tb, string.Empty);
				if (tb.Name == "edtNumber")
		            _Settings.Offset = dVal;
	            else
		            _Settings.AngleForSegmentation = dVal;
				pbAccept.Enabled = true;
            }
            else
            {
                errProv.SetError(tb, "Kann Text nicht in Zahl konvertieren!");
				pbAccept.Enabled = false;
            }
        }

        private void OnEditChanged(object sender, EventArgs e)
        {
            // Validate checks the focused control and raises its Validated event, so values are
            // applied on each keystroke.
            this.Validate();
        }

        private void OnClosing(object sender, FormClosingEventArgs e)
        {
            double dVal = 0.0;
            // Closing with OK is blocked only when both text boxes fail to parse; one parseable
            // box is enough to close.
            e.Cancel = DialogResult == DialogResult.OK
                && !double.TryParse(edtNumber.Text, NumberStyles.Number, CultureInfo.InvariantCulture, out dVal)
                && !double.TryParse(edtArcSeg.Text, NumberStyles.Number, CultureInfo.InvariantCulture, out dVal);
        }
        #endregion

        #region Utility

        private void Init()
        {
            // Clearing first prevents repeated Init calls from duplicating the method entries.
            // Setting SelectedItem and Text below raises the change handlers, which write the same
            // values back.
            cbbMethod.Items.Clear();
            foreach (IslandSettingsType value in Enum.GetValues(typeof(IslandSettingsType)))
                cbbMethod.Items.Add(value);

            cbbMethod.SelectedItem = _Settings.Method;
            edtNumber.Text = _Settings.Offset.ToString(CultureInfo.InvariantCulture);
            edtArcSeg.Text = _Settings.AngleForSegmentation.ToString(CultureInfo.InvariantCulture);
            chbDrawOffset.Checked = _Settings.CreateOffsetPlinesForDebug;
            edtNumber.Enabled = _Settings.Method == IslandSettingsType.UsingOffset;
            chbDrawOffset.Enabled = _Settings.Method == IslandSettingsType.UsingOffset;
        }
        
        #endregion

        #region Windows Form generated code

        private GroupBox grpSettings;
        private CheckBox chbDrawOffset;
        private TextBox edtNumber;
        private Label txtOffset;
        private ComboBox cbbMethod;
        private Label txtMethod;
        private ErrorProvider errProv;
        private TextBox edtArcSeg;
        private Label label1;

        /// <summary>
        /// Owns the error provider, which Dispose releases together with this container.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if( disposing )
            {
                if ( components != null )
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        /// <summary>
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
	        this.components = new System.ComponentModel.Container();
	        this.grpSettings = new System.Windows.Forms.GroupBox();
	        this.chbDrawOffset = new System.Windows.Forms.CheckBox();
	        this.edtNumber = new System.Windows.Forms.TextBox();
	        this.txtOffset = new System.Windows.Forms.Label();
	        this.cbbMethod = new System.Windows.Forms.ComboBox();
	        this.txtMethod = new System.Windows.Forms.Label();
	        this.errProv = new System.Windows.Forms.ErrorProvider(this.components);
	        this.label1 = new System.Windows.Forms.Label();
	        this.edtArcSeg = new System.Windows.Forms.TextBox();
	        this.grpSettings.SuspendLayout();
	        ((System.ComponentModel.ISupportInitialize)(this.errProv)).BeginInit();
	        this.SuspendLayout();
	        // 
	        // pbHelp
	        // 
	        this.pbHelp.Location = new System.Drawing.Point(202, 190);
	        // 
	        // pbCancel
	        // 
	        this.pbCancel.Location = new System.Drawing.Point(108, 190);
	        // 
	        // pbAccept
	        // 
	        this.pbAccept.Location = new System.Drawing.Point(14, 190);
	        // 
	        // grpSettings
	        // 
	        this.grpSettings.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
	                        | System.Windows.Forms.AnchorStyles.Left) 
	                        | System.Windows.Forms.AnchorStyles.Right)));
	        this.grpSettings.Controls.Add(this.edtArcSeg);
	        this.grpSettings.Controls.Add(this.label1);
	        this.grpSettings.Controls.Add(this.chbDrawOffset);
	        this.grpSettings.Controls.Add(this.edtNumber);
	        this.grpSettings.Controls.Add(this.txtOffset);
	        this.grpSettings.Controls.Add(this.cbbMethod);
	        this.grpSettings.Controls.Add(this.txtMethod);
	        this.grpSettings.Location = new System.Drawing.Point(14, 12);
	        this.grpSettings.Name = "grpSettings";
	        this.grpSettings.Size = new System.Drawing.Size(276, 172);
	        this.grpSettings.TabIndex = 3;
	        this.grpSettings.TabStop = false;
	        this.grpSettings.Text = "Einstellungen";
	        // 
	        // chbDrawOffset
	        // 
	        this.chbDrawOffset.AutoSize = true;
	        this.chbDrawOffset.Location = new System.Drawing.Point(9, 110);
	        this.chbDrawOffset.Name = "chbDrawOffset";
	        this.chbDrawOffset.Size = new System.Drawing.Size(181, 17);
	        this.chbDrawOffset.TabIndex = 4;
	        this.chbDrawOffset.Text = "Polylinien für Versatz erstellen";
	        this.chbDrawOffset.UseVisualStyleBackColor = true;
	        this.chbDrawOffset.CheckedChanged += new System.EventHandler(this.OnCheckStateChanged);
	        // 
	        // edtNumber
	        // 
	        this.edtNumber.Location = new System.Drawing.Point(163, 75);
	        this.edtNumber.Name = "edtNumber";
	        this.edtNumber.Size = new System.Drawing.Size(85, 22);
	        this.edtNumber.TabIndex = 3;
	        this.edtNumber.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
	        this.edtNumber.TextChanged += new System.EventHandler(this.OnEditChanged);
	        this.edtNumber.Validated += new System.EventHandler(this.OnValidated);
	        // 
	        // txtOffset
	        // 
	        this.txtOffset.AutoSize = true;
	        this.txtOffset.Location = new System.Drawing.Point(6, 78);
	        this.txtOffset.Name = "txtOffset";
	        this.txtOffset.Size = new System.Drawing.Size(113, 13);
	        this.txtOffset.TabIndex = 2;
	        this.txtOffset.Text = "Abstand nach außen";
	        // 
	        // cbbMethod
	        // 
	        this.cbbMethod.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
	        this.cbbMethod.FormattingEnabled = true;
	        this.cbbMethod.Location = new System.Drawing.Point(9, 45);
	        this.cbbMethod.Name = "cbbMethod";
	        this.cbbMethod.Size = new System.Drawing.Size(261, 21);
	        this.cbbMethod.TabIndex = 1;
	        this.cbbMethod.SelectedIndexChanged += new System.EventHandler(this.OnSelChanged);
	        // 
	        // txtMethod
	        // 
	        this.txtMethod.AutoSize = true;
	        this.txtMethod.Location = new System.Drawing.Point(6, 29);
	        this.txtMethod.Name = "txtMethod";
	        this.txtMethod.Size = new System.Drawing.Size(54, 13);
	        this.txtMethod.TabIndex = 0;
	        this.txtMethod.Text = "Methode";
	        // 
	        // errProv
	        // 
	        this.errProv.ContainerControl = this;
	        // 
	        // label1
	        // 
	        this.label1.AutoSize = true;
	        this.label1.Location = new System.Drawing.Point(6, 146);
	        this.label1.Name = "label1";
	        this.label1.Size = new System.Drawing.Size(151, 13);
	        this.label1.TabIndex = 5;
	        this.label1.Text = "Winkel für Bogenauflösung";
	        // 
	        // edtArcSeg
	        // 
	        this.edtArcSeg.Location = new System.Drawing.Point(163, 143);
	        this.edtArcSeg.Name = "edtArcSeg";
	        this.edtArcSeg.Size = new System.Drawing.Size(85, 22);
	        this.edtArcSeg.TabIndex = 6;
	        this.edtArcSeg.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
	        this.edtArcSeg.TextChanged += new System.EventHandler(this.OnEditChanged);
	        this.edtArcSeg.Validated += new System.EventHandler(this.OnValidated);
	        // 
	        // IslandSettingsDialog
	        // 
	        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
	        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
	        this.ClientSize = new System.Drawing.Size(302, 226);
	        this.Controls.Add(this.grpSettings);
	        this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
	        this.Name = "IslandSettingsDialog";
	        this.Text = "Parameter zur Inselberechnung";
	        this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.OnClosing);
	        this.Load += new System.EventHandler(this.OnLoad);
	        this.Controls.SetChildIndex(this.pbHelp, 0);
	        this.Controls.SetChildIndex(this.pbCancel, 0);
	        this.Controls.SetChildIndex(this.pbAccept, 0);
	        this.Controls.SetChildIndex(this.grpSettings, 0);
	        this.grpSettings.ResumeLayout(false);
	        this.grpSettings.PerformLayout();
	        ((System.ComponentModel.ISupportInitialize)(this.errProv)).EndInit();
	        this.ResumeLayout(false);

        }
        #endregion
    }
}
