/*
 * Lets the user pick two entries from the list of existing profiles, an old one and a new one, and
 * hands them back through OldProfile and NewProfile together with DialogResult OK or Cancel. The
 * constructor builds the controls, fills both drop-down lists with the same profile names,
 * preselects the values stored under OVCHECK and then evaluates the Start button. Every selection
 * change stores the chosen profile in its field and writes it straight back to the user settings,
 * so the last pick is remembered even when the dialog is cancelled. Start stays disabled while
 * both lists show the same profile.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace SCStandard
{
    /// <summary>
    /// Dialog zur Eingabe eines alten Profils und neuen Profils für den veränderungsnachweis
    /// </summary>
    public class dlgObjectProfileNews : Form
    {
        /// <summary>
        /// Set only by the selection-change handlers or the public setters; neither dialog button
        /// touches them.
        /// </summary>
        private string m_OldProfile;
        private string m_NewProfile;

        private Label labelOld;
        private Label labelNew;
        private Button buttonStart;
        private Button buttonClose;
        private ComboBox comboBoxOld;
        private ComboBox comboBoxNew;

        /// <summary>
        /// altes Profil für Massnahmenschlüssel GWDBexport
        /// </summary>
        public string OldProfile
        {
            get => m_OldProfile;
            set => m_OldProfile = value;
        }

        /// <summary>
        /// neues Profil für Massnahmenschlüssel GWDBexport
        /// </summary>
        public string NewProfile
        {
            get => m_NewProfile;
            set => m_NewProfile = value;
        }

        private IContainer components = null;

        /// <summary>
        /// Constructor der Klasse
        /// </summary>
        public dlgObjectProfileNews()
        {
            InitializeComponent();

            // Must follow InitializeComponent because it uses the combo boxes; preselecting items
            // here already runs the SelectedIndexChanged handlers.
            FillProfileCombos();                                                     // Profile in Kombo Boxen laden

            // Evaluated again once both lists are settled, because a handler that ran while the
            // other list was still empty compared against an empty text.
            CheckStartButton();                                                      // Profilinhalte prüfen und Start Button setzen
        }

        /// <summary>
        /// Evaluiert das Häckchen an der Startbutton Aktivität
        /// </summary>
        private void CheckStartButton()
        {
            // Compares the visible texts: old "A" with new "A" disables Start, old "A" with new
            // "B" enables it.
            buttonStart.Enabled = comboBoxOld.Text != comboBoxNew.Text;             // Falscheingabe verhindern
        }

        /// <summary>
        /// füllt die Combo Boxen mit den verfügbaren Profilen aus dem Userprofile
        /// </summary>
        private void FillProfileCombos()
        {
            string[] ProfList = SCStd.GetExistingProfiles();                         // Bestehende Profile in temporäre Liste laden 
            foreach (string Profile in ProfList)
            {
                comboBoxNew.Items.Add(Profile);         // Neues Profil in lokale dialoginterne Kombobox laden
                comboBoxOld.Items.Add(Profile);         // Altes Profil in lokale dialoginterne Kombobox laden
            }

            // Vorbelegung der Auswahlfelder mit gespeicherten Werten gewählten Werten bzw. Standards

            comboBoxNew.Text = SCStd.GetUserSettingAsString("OVCHECK", "NEWPROFILE");
            comboBoxOld.Text = SCStd.GetUserSettingAsString("OVCHECK", "OLDPROFILE");

            // An empty text means no stored name was shown in the list; selecting the first
            // profile then raises the handler, which fills the field and stores that profile as
            // the setting.
            if (comboBoxOld.Text.Length == 0)
                comboBoxOld.SelectedIndex = 0;

            if (comboBoxNew.Text.Length == 0)
                comboBoxNew.SelectedIndex = 0;

        }

        /// <summary>
        /// Cancel an den Aufrufer zurückgeben
        /// </summary>
        private void buttonClose_Click(object sender, EventArgs e)
        {
            // Only sets the result; OldProfile and NewProfile keep the selections made so far.
            DialogResult = System.Windows.Forms.DialogResult.Cancel;
            Close();
        }

        /// <summary>
        /// Start feld eintragen wird darüber abgefeagt
        /// </summary>
        private void buttonStart_Click(object sender, EventArgs e)
        {
            DialogResult = System.Windows.Forms.DialogResult.OK;
            Close();
        }

        /// <summary>
        /// setzt die Startvoraussetzungen in Abhängigkeit der gewählten Dtenbasis
        /// </summary>
        private void comboBoxOld_SelectedIndexChanged(object sender, EventArgs e)
        {
            CheckStartButton();
            // Field and setting are updated on every change, before the user presses Start or
            // Cancel.
            m_OldProfile = comboBoxOld.Text;
            SCStd.SetUserSetting("OVCHECK", "OLDPROFILE", comboBoxOld.Text);
        }

        /// <summary>
        /// setzt die Startvoraussetzungen in Abhängigkeit der gewählten Dtenbasis
        /// </summary>
        private void comboBoxNew_SelectedIndexChanged(object sender, EventArgs e)
        {
            CheckStartButton();
            m_NewProfile = comboBoxNew.Text;
            SCStd.SetUserSetting("OVCHECK", "NEWPROFILE", comboBoxNew.Text);
        }

        /// <summary>
        /// Verwendete Ressourcen bereinigen.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // The child controls are disposed by the base Form through its Controls collection;
            // components only covers container-based components.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Aufbau der Steuerelemente des Dialogs
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(dlgObjectProfileNews));
            this.labelOld = new Label();
            this.labelNew = new Label();
            this.buttonStart = new Button();
            this.buttonClose = new Button();
            this.comboBoxOld = new ComboBox();
            this.comboBoxNew = new ComboBox();
            this.SuspendLayout();
            // 
            // labelOld
            // 
            this.labelOld.AutoSize = true;
            this.labelOld.Location = new Point(12, 23);
            this.labelOld.Name = "labelOld";
            this.labelOld.Size = new Size(82, 13);
            this.labelOld.TabIndex = 0;
            this.labelOld.Text = "Altes Profil (Ziel)";
            // 
            // labelNew
            // 
            this.labelNew.AutoSize = true;
            this.labelNew.Location = new Point(12, 55);
            this.labelNew.Name = "labelNew";
            this.labelNew.Size = new Size(103, 13);
            this.labelNew.TabIndex = 1;
            this.labelNew.Text = "Neues Profil (Quelle)";
            // 
            // buttonStart
            // 
            this.buttonStart.Location = new Point(332, 105);
            this.buttonStart.Name = "buttonStart";
            this.buttonStart.Size = new Size(75, 23);
            this.buttonStart.TabIndex = 9;
            this.buttonStart.Text = "Start";
            this.buttonStart.UseVisualStyleBackColor = true;
            this.buttonStart.Click += new EventHandler(this.buttonStart_Click);
            // 
            // buttonClose
            // 
            this.buttonClose.Location = new Point(425, 105);
            this.buttonClose.Name = "buttonClose";
            this.buttonClose.Size = new Size(75, 23);
            this.buttonClose.TabIndex = 8;
            this.buttonClose.Text = "Abbrechen";
            this.buttonClose.UseVisualStyleBackColor = true;
            this.buttonClose.Click += new EventHandler(this.buttonClose_Click);
            // 
            // comboBoxOld
            // 
            this.comboBoxOld.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.comboBoxOld.DropDownStyle = ComboBoxStyle.DropDownList;
            this.comboBoxOld.FormattingEnabled = true;
            this.comboBoxOld.Location = new Point(137, 20);
            this.comboBoxOld.Name = "comboBoxOld";
            this.comboBoxOld.Size = new Size(363, 21);
            this.comboBoxOld.TabIndex = 10;
            this.comboBoxOld.SelectedIndexChanged += new EventHandler(this.comboBoxOld_SelectedIndexChanged);
            // 
            // comboBoxNew
            // 
            this.comboBoxNew.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.comboBoxNew.DropDownStyle = ComboBoxStyle.DropDownList;
            this.comboBoxNew.FormattingEnabled = true;
            this.comboBoxNew.Location = new Point(137, 52);
            this.comboBoxNew.Name = "comboBoxNew";
            this.comboBoxNew.Size = new Size(363, 21);
            this.comboBoxNew.TabIndex = 11;
            this.comboBoxNew.SelectedIndexChanged += new EventHandler(this.comboBoxNew_SelectedIndexChanged);
            // 
            // dlgObjectProfileNews
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(512, 140);
            this.Controls.Add(this.comboBoxNew);
            this.Controls.Add(this.comboBoxOld);
            this.Controls.Add(this.buttonStart);
            this.Controls.Add(this.buttonClose);
            this.Controls.Add(this.labelNew);
            this.Controls.Add(this.labelOld);
            this.Icon = (Icon)resources.GetObject("$this.Icon");
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "dlgObjectProfileNews";
            this.Text = "Objektprofile vergleichen";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
