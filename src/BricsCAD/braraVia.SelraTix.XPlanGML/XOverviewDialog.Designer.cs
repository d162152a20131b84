namespace braraVia.SelraTix.XPlanGML
{
    partial class XOverviewDialog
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
            this.custOverview = new braraVia.SelraTix.XPlanGML.XOverviewControl();
            this.SuspendLayout();
            // 
            // pbHelp
            // 
            this.pbHelp.Location = new System.Drawing.Point(684, 325);
            // 
            // pbCancel
            // 
            this.pbCancel.Location = new System.Drawing.Point(590, 325);
            // 
            // pbAccept
            // 
            this.pbAccept.Location = new System.Drawing.Point(496, 325);
            // 
            // custOverview
            // 
            this.custOverview.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom
                                       | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.custOverview.Location = new System.Drawing.Point(12, 12);
            this.custOverview.Name = "custOverview";
            this.custOverview.Size = new System.Drawing.Size(760, 337);
            this.custOverview.TabIndex = 3;
            this.custOverview.TabStop = false;
            // 
            // XOverviewDialog
            // 
            this.Help = "d_34_XPLANUNG_EXPORT_OBJECTS";
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(784, 361);
            this.Controls.Add(this.custOverview);
            this.Name = "XOverviewDialog";
            this.Controls.SetChildIndex(this.custOverview, 0);
            this.Controls.SetChildIndex(this.pbHelp, 0);
            this.Controls.SetChildIndex(this.pbCancel, 0);
            this.Controls.SetChildIndex(this.pbAccept, 0);
            this.ResumeLayout(false);
        }

        #endregion

        private XOverviewControl custOverview;
    }
}
