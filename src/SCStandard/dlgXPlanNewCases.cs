/*
 * Asks for two database files, an original one and a newer one, and hands them back through
 * OldFile and NewFile when the user presses Start. Each path can be typed, dropped from the file
 * manager onto its text box, or picked with a file dialog limited to XPlanGML*.db files. The two
 * paths confirmed with Start are stored under XPLAN_UPDATE and prefilled on the next opening,
 * while the browse buttons keep their own last picks under XPLANCHECK only to choose the file
 * dialog's start folder. Cancel leaves the XPLAN_UPDATE values unchanged.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using System.IO;
using HPControls;

namespace SCStandard
{
    /// <summary>
    /// Dialog zur Eingabe von vorhandener alten Datenbasis mit den Theman und vorhandenen Pruefergebnissen
    /// und der Datenbasis auf dem neuesten Stand.
    /// </summary>
    public class dlgXPlanNewCases : Form
    {
        /// <summary>
        /// Filled from the stored settings in the constructor and from the text boxes on Start;
        /// after Cancel they still hold the prefilled values, or null when nothing was prefilled.
        /// </summary>
        private string oldFile;
        private string newFile;

        private Label label1;
        private Label label2;
        private HPTextbox hpTextboxOldFile;
        private HPTextbox hpTextboxNewFile;
        private Button buttonSearchOldFile;
        private Button buttonSearchNewFile;
        private Button buttonClose;
        private Button buttonStart;

        /// <summary>
        /// Umbenannte OldFile für die Übergabe an die Umgebung
        /// </summary>
        public string OldFile
        {
            get => oldFile;
            set => oldFile = value;
        }

        /// <summary>
        /// Umbenannte Newfile für die Datenübergabe an die Umgebung.
        /// </summary>
        public string NewFile
        {
            get => newFile;
            set => newFile = value;
        }

        private IContainer components = null;

        /// <summary>
        /// Konstruktor der Klasse
        /// </summary>
        public dlgXPlanNewCases()
        {
            InitializeComponent();

            string olddb = SCStd.GetUserSettingAsString("XPLAN_UPDATE", "OLDFILE");              // alte Datenbank
            string newdb = SCStd.GetUserSettingAsString("XPLAN_UPDATE", "NEWFILE");              // neue Datenbank

            // Both stored paths are restored only when the stored original file still exists; the
            // new path is taken as stored without its own check. Otherwise both boxes start empty
            // and both fields stay null.
            if (File.Exists(olddb))
            {
                oldFile = olddb;
                hpTextboxOldFile.Text = olddb;
                NewFile = newdb;
                hpTextboxNewFile.Text = newdb;
            }
        }

        /// <summary>
        /// Cancel an den Aufrufer zurückgeben
        /// </summary>
        private void buttonClose_Click(object sender, EventArgs e)
        {
            DialogResult = System.Windows.Forms.DialogResult.Cancel;
            Close();
        }

        /// <summary>
        /// Start feld eintragen und Abfrage für Prüfung wird darüber abgefeagt
        /// </summary>
        private void buttonStart_Click(object sender, EventArgs e)
        {
            // The text box contents are taken as typed, without an existence check, and saved so
            // the next opening prefills them.
            DialogResult = System.Windows.Forms.DialogResult.OK;
            oldFile = hpTextboxOldFile.Text;
            newFile = hpTextboxNewFile.Text;
            // OldFile und NewFile werden zur allgemeinen Nutzung gespeichert
            SCStd.SetUserSetting("XPLAN_UPDATE", "OLDFILE", oldFile);
            SCStd.SetUserSetting("XPLAN_UPDATE", "NEWFILE", newFile);
            Close();
        }

        /// <summary>
        /// Drag Drop Event behandeln
        /// </summary>
        private void hpTextboxOldFile_DragDrop(object sender, DragEventArgs e)
        {
            // Only the first dropped name is used, and only if File.Exists accepts it, so a
            // dropped folder or a missing path leaves the box unchanged.
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                string[] names = (string[])e.Data.GetData(DataFormats.FileDrop); // Dateinamen in Stringarray
                if (File.Exists(names[0]))                                      // wenn Datei dann nehmen als OldFile bei erster Datei reicht das. 
                {
                    hpTextboxOldFile.Text = names[0];
                }
            }
        }

        /// <summary>
        /// Drag Enter Event behandeln
        /// </summary>
        private void hpTextboxOldFile_DragEnter(object sender, DragEventArgs e)
        {
            // The Copy effect signals that files may be dropped here; with None the DragDrop
            // handler is not raised, so other data such as plain text is refused.
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                e.Effect = DragDropEffects.Copy;
            }
            else
                e.Effect = DragDropEffects.None;
        }

        /// <summary>
        /// Drag Enter Event behandeln
        /// </summary>
        private void hpTextboxNewFile_DragEnter(object sender, DragEventArgs e)
        {
            // Same rule as for the original-file box: only file drops are accepted.
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                e.Effect = DragDropEffects.Copy;
            }
            else
                e.Effect = DragDropEffects.None;
        }

        /// <summary>
        /// Drag Drop Event behandeln
        /// </summary>
        private void hpTextboxNewFile_DragDrop(object sender, DragEventArgs e)
        {
            // Mirrors the original-file drop: first name only, and only an existing file.
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                string[] names = (string[])e.Data.GetData(DataFormats.FileDrop); // Dateinamen in Stringarray
                if (File.Exists(names[0]))                                      // wenn Datei dann nehmen als NewFile bei erster Datei reicht das. 
                {
                    hpTextboxNewFile.Text = names[0];
                }
            }
        }

        /// <summary>
        /// Datei für die originale XP Datenbasis wählen
        /// </summary>
        private void buttonSearchOldFile_Click(object sender, EventArgs e)
        {
            // The last browsed path under XPLANCHECK only sets the dialog's start folder; the
            // chosen file goes into the text box and is stored under XPLAN_UPDATE only when Start
            // is pressed.
            string oldfile = ChooseXPlanDB("Original XPlan-DB wählen", SCStd.GetUserSettingAsString("XPLANCHECK", "OriginalFileName"));
            // ChooseXPlanDB returns an empty string on cancel, so the length test keeps the
            // previous text and setting.
            if (oldfile.Length > 0 && File.Exists(oldfile))
            {
                SCStd.SetUserSetting("XPLANCHECK", "OriginalFileName", oldfile);
                hpTextboxOldFile.Text = oldfile;
            }
        }

        /// <summary>
        /// Zeigt den Dialog offen um eine XPlanGML-Datenbank zu wählen.
        /// </summary>
        /// <param name="DialogTitle">Titel des Auswahldialogs</param>
        /// <param name="OldFile">zuletzt gewählte Datei für das Startverzeichnis</param>
        /// <returns>gewählter Dateiname oder Leerstring bei Abbruch</returns>
        private string ChooseXPlanDB(string DialogTitle, string OldFile)
        {
            OpenFileDialog ofd = new OpenFileDialog();

            //Just the settings for the poor
            ofd.Multiselect = false;
            ofd.Title = DialogTitle;
            ofd.CheckFileExists = true;
            // Only files whose names start with XPlanGML and end in .db are listed, e.g.
            // XPlanGML_plan.db.
            ofd.Filter = "XPlanGML-Datenbank|XPlanGML*.db";
            ofd.FilterIndex = 0;
            // The start folder follows the last pick only while that file still exists;
            // Path.GetFullPath turns a relative stored name into an absolute one before the folder
            // is taken.
            if (OldFile.Length > 0 && File.Exists(OldFile))
                ofd.InitialDirectory = Path.GetDirectoryName(Path.GetFullPath(OldFile));
            // CheckFileExists lets the dialog itself reject names of missing files, so on OK the
            // returned path named an existing file when it was chosen.
            if (ofd.ShowDialog() == DialogResult.OK) return ofd.FileName;              //Popup the window and get the contents
            else return "";
        }

        /// <summary>
        /// Datei für die neue XP Datenbasis wählen
        /// </summary>
        private void buttonSearchNewFile_Click(object sender, EventArgs e)
        {
            // Same flow as for the original file, with its own setting key NewFileName.
            string newfile = ChooseXPlanDB("Neue XPlan-DB wählen", SCStd.GetUserSettingAsString("XPLANCHECK", "NewFileName"));
            if (newfile.Length > 0 && File.Exists(newfile))
            {
                SCStd.SetUserSetting("XPLANCHECK", "NewFileName", newfile);
                hpTextboxNewFile.Text = newfile;
            }
        }

        /// <summary>
        /// Verwendete Ressourcen bereinigen.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // The child controls are disposed by the base Form; components only covers
            // container-based components.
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
            ComponentResourceManager resources = new ComponentResourceManager(typeof(dlgXPlanNewCases));
            this.label1 = new Label();
            this.label2 = new Label();
            this.hpTextboxOldFile = new HPTextbox();
            this.hpTextboxNewFile = new HPTextbox();
            this.buttonSearchOldFile = new Button();
            this.buttonSearchNewFile = new Button();
            this.buttonClose = new Button();
            this.buttonStart = new Button();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new Point(18, 28);
            this.label1.Margin = new Padding(4, 0, 4, 0);
            this.label1.Name = "label1";
            this.label1.Size = new Size(146, 20);
            this.label1.TabIndex = 0;
            this.label1.Text = "Original-Datenbank";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new Point(18, 88);
            this.label2.Margin = new Padding(4, 0, 4, 0);
            this.label2.Name = "label2";
            this.label2.Size = new Size(130, 20);
            this.label2.TabIndex = 1;
            this.label2.Text = "Neue Datenbank";
            // 
            // hpTextboxOldFile
            // 
            this.hpTextboxOldFile.AllowDrop = true;
            this.hpTextboxOldFile.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.hpTextboxOldFile.DecimalPointAsComma = false;
            this.hpTextboxOldFile.InValidChars = "";
            this.hpTextboxOldFile.IsNumeric = false;
            this.hpTextboxOldFile.Location = new Point(189, 23);
            this.hpTextboxOldFile.Margin = new Padding(4, 5, 4, 5);
            this.hpTextboxOldFile.Name = "hpTextboxOldFile";
            this.hpTextboxOldFile.Size = new Size(452, 26);
            this.hpTextboxOldFile.TabIndex = 2;
            this.hpTextboxOldFile.ValidChars = "";
            this.hpTextboxOldFile.DragDrop += new DragEventHandler(this.hpTextboxOldFile_DragDrop);
            this.hpTextboxOldFile.DragEnter += new DragEventHandler(this.hpTextboxOldFile_DragEnter);
            // 
            // hpTextboxNewFile
            // 
            this.hpTextboxNewFile.AllowDrop = true;
            this.hpTextboxNewFile.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.hpTextboxNewFile.DecimalPointAsComma = false;
            this.hpTextboxNewFile.InValidChars = "";
            this.hpTextboxNewFile.IsNumeric = false;
            this.hpTextboxNewFile.Location = new Point(189, 83);
            this.hpTextboxNewFile.Margin = new Padding(4, 5, 4, 5);
            this.hpTextboxNewFile.Name = "hpTextboxNewFile";
            this.hpTextboxNewFile.Size = new Size(452, 26);
            this.hpTextboxNewFile.TabIndex = 3;
            this.hpTextboxNewFile.ValidChars = "";
            this.hpTextboxNewFile.DragDrop += new DragEventHandler(this.hpTextboxNewFile_DragDrop);
            this.hpTextboxNewFile.DragEnter += new DragEventHandler(this.hpTextboxNewFile_DragEnter);
            // 
            // buttonSearchOldFile
            // 
            this.buttonSearchOldFile.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.buttonSearchOldFile.Image = (Image)resources.GetObject("buttonSearchOldFile.Image");
            this.buttonSearchOldFile.Location = new Point(652, 20);
            this.buttonSearchOldFile.Margin = new Padding(4, 5, 4, 5);
            this.buttonSearchOldFile.Name = "buttonSearchOldFile";
            this.buttonSearchOldFile.Size = new Size(48, 35);
            this.buttonSearchOldFile.TabIndex = 4;
            this.buttonSearchOldFile.UseVisualStyleBackColor = true;
            this.buttonSearchOldFile.Click += new EventHandler(this.buttonSearchOldFile_Click);
            // 
            // buttonSearchNewFile
            // 
            this.buttonSearchNewFile.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.buttonSearchNewFile.Image = (Image)resources.GetObject("buttonSearchNewFile.Image");
            this.buttonSearchNewFile.Location = new Point(652, 80);
            this.buttonSearchNewFile.Margin = new Padding(4, 5, 4, 5);
            this.buttonSearchNewFile.Name = "buttonSearchNewFile";
            this.buttonSearchNewFile.Size = new Size(48, 35);
            this.buttonSearchNewFile.TabIndex = 5;
            this.buttonSearchNewFile.UseVisualStyleBackColor = true;
            this.buttonSearchNewFile.Click += new EventHandler(this.buttonSearchNewFile_Click);
            // 
            // buttonClose
            // 
            this.buttonClose.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.buttonClose.Location = new Point(588, 146);
            this.buttonClose.Margin = new Padding(4, 5, 4, 5);
            this.buttonClose.Name = "buttonClose";
            this.buttonClose.Size = new Size(112, 35);
            this.buttonClose.TabIndex = 6;
            this.buttonClose.Text = "Abbrechen";
            this.buttonClose.UseVisualStyleBackColor = true;
            this.buttonClose.Click += new EventHandler(this.buttonClose_Click);
            // 
            // buttonStart
            // 
            this.buttonStart.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.buttonStart.Location = new Point(448, 146);
            this.buttonStart.Margin = new Padding(4, 5, 4, 5);
            this.buttonStart.Name = "buttonStart";
            this.buttonStart.Size = new Size(112, 35);
            this.buttonStart.TabIndex = 7;
            this.buttonStart.Text = "Start";
            this.buttonStart.UseVisualStyleBackColor = true;
            this.buttonStart.Click += new EventHandler(this.buttonStart_Click);
            // 
            // dlgXPlanNewCases
            // 
            this.AutoScaleDimensions = new SizeF(9F, 20F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(718, 200);
            this.Controls.Add(this.buttonStart);
            this.Controls.Add(this.buttonClose);
            this.Controls.Add(this.buttonSearchNewFile);
            this.Controls.Add(this.buttonSearchOldFile);
            this.Controls.Add(this.hpTextboxNewFile);
            this.Controls.Add(this.hpTextboxOldFile);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Icon = (Icon)resources.GetObject("$this.Icon");
            this.Margin = new Padding(4, 5, 4, 5);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "dlgXPlanNewCases";
            this.Text = "SQL Neue XPlan-Konvertierungsfälle";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
