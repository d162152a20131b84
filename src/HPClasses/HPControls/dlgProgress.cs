/*
 * Progress dialog for a BackgroundWorker that the caller assigns to oWorker and drives through the
 * public progbar and the _cInfo text. The cancel button starts disabled until EnablePBCancel(true)
 * is called. Clicking it asks a busy worker to cancel, and because the button's DialogResult is
 * Cancel it also closes the dialog when it is shown modally.
 */
using System;
using System.Windows.Forms;

namespace HPControls
{
    public class dlgProgress : Form
    {
        public System.ComponentModel.BackgroundWorker oWorker;
        private System.Windows.Forms.Label ftInfo;
        public System.Windows.Forms.ProgressBar progbar;
        private System.Windows.Forms.Button pbCancel;
        private System.Windows.Forms.ToolTip toolTip1;
        private System.ComponentModel.IContainer components = null;

        public string _cInfo
        {
            get { return ftInfo.Text; }
            set { ftInfo.Text = value; }
        }

        public string _cCaption
        {
            get { return Text; }
            set { Text = value; }
        }

        public dlgProgress()
        {
            InitializeComponent();
            pbCancel.Enabled = false;
        }

        public void EnablePBCancel(bool lEnable)
        {
            pbCancel.Enabled = lEnable;
        }

        private void pbCancel_Click(object sender, EventArgs e)
        {
            if (oWorker.IsBusy)
            {
                oWorker.CancelAsync();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(dlgProgress));
            this.ftInfo = new System.Windows.Forms.Label();
            this.progbar = new System.Windows.Forms.ProgressBar();
            this.pbCancel = new System.Windows.Forms.Button();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.SuspendLayout();
            // 
            // ftInfo
            // 
            this.ftInfo.AutoSize = true;
            this.ftInfo.Location = new System.Drawing.Point(13, 13);
            this.ftInfo.Name = "ftInfo";
            this.ftInfo.Size = new System.Drawing.Size(35, 13);
            this.ftInfo.TabIndex = 0;
            this.ftInfo.Text = "label1";
            // 
            // progbar
            // 
            this.progbar.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.progbar.Location = new System.Drawing.Point(16, 42);
            this.progbar.Name = "progbar";
            this.progbar.Size = new System.Drawing.Size(346, 23);
            this.progbar.TabIndex = 1;
            // 
            // pbCancel
            // 
            this.pbCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.pbCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.pbCancel.Location = new System.Drawing.Point(272, 85);
            this.pbCancel.Name = "pbCancel";
            this.pbCancel.Size = new System.Drawing.Size(90, 25);
            this.pbCancel.TabIndex = 4;
            this.pbCancel.Text = "&Abbrechen";
            this.toolTip1.SetToolTip(this.pbCancel, "Vorgang abbrechen");
            this.pbCancel.UseVisualStyleBackColor = true;
            this.pbCancel.Click += new System.EventHandler(this.pbCancel_Click);
            // 
            // dlgProgress
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(374, 122);
            this.Controls.Add(this.pbCancel);
            this.Controls.Add(this.progbar);
            this.Controls.Add(this.ftInfo);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "dlgProgress";
            this.Text = "dlgProgress";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
