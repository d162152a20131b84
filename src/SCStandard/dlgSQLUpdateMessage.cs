/*
 * Shows two lines of text telling the user that an update is running; SetText can replace either
 * line while the window is open.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace SCStandard
{
    /// <summary>
    /// Meldungsdialog der gezeigt werden soll wenn gerade aktualisiert wird.
    /// </summary>
    public class dlgSQLUpdateMessage : Form
    {
        private Label label1;
        private Label label2;

        /// <summary>
        /// Stays null here; Dispose only checks it.
        /// </summary>
        private IContainer components = null;

        /// <summary>
        /// Konstruktor der Klasse
        /// Die Komponente initialieren
        /// </summary>
        public dlgSQLUpdateMessage()
        {
            InitializeComponent();
        }

        private void label2_Click(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Änderung der angezeigten Informationshinweise vornehmen
        /// </summary>
        /// <param name="line1">Beschriftung der ersten Zeile</param>
        /// <param name="line2">Beschriftung der zweiten Zeile</param>
        public void SetText(string line1, string line2)
        {
            // An empty argument keeps the current text, so SetText("", "x") changes only the
            // second line, and each label keeps its designer text until it is replaced.
            if (line1.Length > 0)
            {
                label1.Text = line1;
            }

            if (line2.Length > 0)
            {
                label2.Text = line2;
            }
        }

        /// <summary>
        /// Verwendete Ressourcen bereinigen.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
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
            ComponentResourceManager resources = new ComponentResourceManager(typeof(dlgSQLUpdateMessage));
            this.label1 = new Label();
            this.label2 = new Label();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new Point(12, 21);
            this.label1.Name = "label1";
            this.label1.Size = new Size(225, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Ich aktualisiere die SelraTix-Datenbanken....";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new Point(12, 44);
            this.label2.Name = "label2";
            this.label2.Size = new Size(363, 13);
            this.label2.TabIndex = 1;
            this.label2.Text = "Dies kann mehrere Minuten dauern - bitte haben Sie einen Moment Geduld.";
            this.label2.Click += new EventHandler(this.label2_Click);
            // 
            // dlgSQLUpdateMessage
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(408, 82);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Icon = (Icon)resources.GetObject("$this.Icon");
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "dlgSQLUpdateMessage";
            this.Text = "Datenbankaktualisierung";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
