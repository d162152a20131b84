namespace braraVia.AutoCADMap.Transform
{
    partial class ScAffinTransDialog
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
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
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.grpInput = new System.Windows.Forms.GroupBox();
            this.txtSource = new System.Windows.Forms.Label();
            this.edtSource = new System.Windows.Forms.TextBox();
            this.pbSource = new System.Windows.Forms.Button();
            this.txtTarget = new System.Windows.Forms.Label();
            this.edtTarget = new System.Windows.Forms.TextBox();
            this.pbTarget = new System.Windows.Forms.Button();
            this.error = new System.Windows.Forms.ErrorProvider(this.components);
            this.progress = new System.Windows.Forms.ProgressBar();
            this.grpInput.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.error)).BeginInit();
            this.SuspendLayout();
            // 
            // pbHelp
            // 
            this.pbHelp.Location = new System.Drawing.Point(436, 110);
            // 
            // pbCancel
            // 
            this.pbCancel.Location = new System.Drawing.Point(342, 110);
            // 
            // pbAccept
            // 
            this.pbAccept.Location = new System.Drawing.Point(248, 110);
            // 
            // grpInput
            // 
            this.grpInput.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.grpInput.Controls.Add(this.txtSource);
            this.grpInput.Controls.Add(this.edtSource);
            this.grpInput.Controls.Add(this.pbSource);
            this.grpInput.Controls.Add(this.txtTarget);
            this.grpInput.Controls.Add(this.edtTarget);
            this.grpInput.Controls.Add(this.pbTarget);
            this.grpInput.Location = new System.Drawing.Point(12, 12);
            this.grpInput.Name = "grpInput";
            this.grpInput.Size = new System.Drawing.Size(512, 92);
            this.grpInput.TabIndex = 3;
            this.grpInput.TabStop = false;
            this.grpInput.Text = "Koordinatendateien";
            // 
            // txtSource
            // 
            this.txtSource.AutoSize = true;
            this.txtSource.Location = new System.Drawing.Point(6, 27);
            this.txtSource.Name = "txtSource";
            this.txtSource.Size = new System.Drawing.Size(68, 13);
            this.txtSource.TabIndex = 0;
            this.txtSource.Text = "Quellsystem";
            // 
            // edtSource
            // 
            this.edtSource.Location = new System.Drawing.Point(81, 24);
            this.edtSource.Name = "edtSource";
            this.edtSource.ReadOnly = true;
            this.edtSource.Size = new System.Drawing.Size(366, 22);
            this.edtSource.TabIndex = 2;
            this.edtSource.DoubleClick += new System.EventHandler(this.OnSelectSource);
            // 
            // pbSource
            // 
            this.pbSource.Location = new System.Drawing.Point(476, 21);
            this.pbSource.Name = "pbSource";
            this.pbSource.Size = new System.Drawing.Size(24, 24);
            this.pbSource.TabIndex = 4;
            this.pbSource.Text = "...";
            this.pbSource.UseVisualStyleBackColor = true;
            this.pbSource.Click += new System.EventHandler(this.OnSelectSource);
            // 
            // txtTarget
            // 
            this.txtTarget.AutoSize = true;
            this.txtTarget.Location = new System.Drawing.Point(6, 57);
            this.txtTarget.Name = "txtTarget";
            this.txtTarget.Size = new System.Drawing.Size(59, 13);
            this.txtTarget.TabIndex = 1;
            this.txtTarget.Text = "Zielsystem";
            // 
            // edtTarget
            // 
            this.edtTarget.Location = new System.Drawing.Point(81, 54);
            this.edtTarget.Name = "edtTarget";
            this.edtTarget.ReadOnly = true;
            this.edtTarget.Size = new System.Drawing.Size(366, 22);
            this.edtTarget.TabIndex = 3;
            this.edtTarget.DoubleClick += new System.EventHandler(this.OnSelectTarget);
            // 
            // pbTarget
            // 
            this.pbTarget.Location = new System.Drawing.Point(476, 51);
            this.pbTarget.Name = "pbTarget";
            this.pbTarget.Size = new System.Drawing.Size(24, 24);
            this.pbTarget.TabIndex = 5;
            this.pbTarget.Text = "...";
            this.pbTarget.UseVisualStyleBackColor = true;
            this.pbTarget.Click += new System.EventHandler(this.OnSelectTarget);
            // 
            // error
            // 
            this.error.ContainerControl = this;
            // 
            // progress
            // 
            this.progress.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.progress.Location = new System.Drawing.Point(12, 137);
            this.progress.Name = "progress";
            this.progress.Size = new System.Drawing.Size(512, 6);
            this.progress.TabIndex = 4;
            // 
            // ScAffinTransDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(536, 146);
            this.Controls.Add(this.progress);
            this.Controls.Add(this.grpInput);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Help = "c_SC_AFFIN";
            this.MaximumSize = new System.Drawing.Size(552, 185);
            this.MinimumSize = new System.Drawing.Size(552, 185);
            this.Name = "ScAffinTransDialog";
            this.Text = "Affine Transformation";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.OnFormClosing);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.OnFormClosed);
            this.Load += new System.EventHandler(this.OnLoad);
            this.Controls.SetChildIndex(this.pbHelp, 0);
            this.Controls.SetChildIndex(this.pbCancel, 0);
            this.Controls.SetChildIndex(this.pbAccept, 0);
            this.Controls.SetChildIndex(this.grpInput, 0);
            this.Controls.SetChildIndex(this.progress, 0);
            this.grpInput.ResumeLayout(false);
            this.grpInput.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.error)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.GroupBox grpInput;
        private System.Windows.Forms.Label txtSource;
        private System.Windows.Forms.TextBox edtSource;
        private System.Windows.Forms.Button pbSource;
        private System.Windows.Forms.Label txtTarget;
        private System.Windows.Forms.TextBox edtTarget;
        private System.Windows.Forms.Button pbTarget;
        private System.Windows.Forms.ErrorProvider error;
        private System.Windows.Forms.ProgressBar progress;
    }
}
