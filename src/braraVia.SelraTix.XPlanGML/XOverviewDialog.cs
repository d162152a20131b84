/*
 * A form that hosts an XOverviewControl and can open in one of two modes. ShowOverview keeps one
 * modeless instance in a static field and rebuilds it once the previous one has been closed and
 * disposed. ShowForSelection opens a modal instance and, only on OK, hands back the control's
 * schema and items. The constructor's forSelection flag sets the buttons, the taskbar entry and
 * the event wiring. Load starts the control's automatic refresh and FormClosed stops it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using braraVia.AutoCAD;
using braraVia.Common.CommonMsg;
using braraVia.SelraTix;

namespace braraVia.SelraTix.XPlanGML
{
  public class XOverviewDialog : braraVia.Forms.StdModal
  {
    /// <summary>
    /// The one modeless instance shared by all ShowOverview calls; the FormClosed handler resets it
    /// to null so the next call builds a fresh form.
    /// </summary>
    private static XOverviewDialog XOverviewFlying;

    private XOverviewControl custOverview;

    public static void ShowOverview()
    {
      if (XOverviewFlying == null || XOverviewFlying.IsDisposed) 
      {
        XOverviewFlying = new XOverviewDialog(false);
        // This handler is added after the constructor's own FormClosed handler, so
        // StopAutomaticRefresh runs before the form is disposed and the field is cleared.
        XOverviewFlying.FormClosed += (sender, e) =>
        {
          XOverviewFlying.Dispose();
          XOverviewFlying = null;
        };
      }

      // An instance that is already visible is left as it is, so a repeated call does not reopen
      // or recreate it.
      if (!XOverviewFlying.Visible) XOverviewFlying.Show();
    }

    /// <summary>
    /// Both outputs stay null and the result is false unless the user confirms with OK. Schema and
    /// Items are read inside the using block, before the dialog is disposed.
    /// </summary>
    public static bool ShowForSelection(out SchemaVersion schema, out IEnumerable<XOverviewItem> values)
    {
      schema = null;
      values = null;
      using (var xOverviewDialog = new XOverviewDialog(true))
      {
        if (xOverviewDialog.ShowDialog() == DialogResult.OK)
        {
          schema = xOverviewDialog.Schema;
          values = xOverviewDialog.Items;
          return true;
        }
      }

      return false;
    }
    
    [ReadOnly(true)]
    [Browsable(false)]
    [EditorBrowsable(EditorBrowsableState.Never)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public SchemaVersion Schema => custOverview.Schema;
    
    [ReadOnly(true)]
    [Browsable(false)]
    [EditorBrowsable(EditorBrowsableState.Never)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public IEnumerable<XOverviewItem> Items => custOverview.Items;
    
    private System.ComponentModel.IContainer components = null;
    public XOverviewDialog()
    {
      InitializeComponent();
    }

    public XOverviewDialog(bool forSelection) : this()
    {
      // Selection mode shows the accept button, hides the taskbar entry and labels the cancel
      // button "Abbrechen"; overview mode labels it "Schließen".
      ShowInTaskbar = !forSelection;
      pbAccept.Visible = forSelection;
      pbCancel.Text = (forSelection) ? "Abbrechen" : "Schließen";
      if (forSelection)
        custOverview.ReadingFinished += CustOverview_ReadingFinished;
      else
      {
        // Only in overview mode does the cancel button close the form through this handler.
        pbCancel.Click += OnCloseForm;
      }

      // ReadingFinished is attached before this call, so any raise of the event after
      // InitializeContent reaches the title handler.
      custOverview.InitializeContent(forSelection);
      Load += OnLoadForm;
      FormClosed += OnCloseForm;
    }

    /// <summary>
    /// Attached only in selection mode; it sets the window title once the control reports that
    /// reading has finished.
    /// </summary>
    private void CustOverview_ReadingFinished(object sender, EventArgs e)
    {
      Text = "XPlanGML - Übersicht über XPlanGML-Objekte";
    }

    private void OnLoadForm(object sender, EventArgs e)
    {
      custOverview.StartAutomaticRefresh();
    }
    
    /// <summary>
    /// This overload handles FormClosed; the EventArgs overload below handles the button click and
    /// only closes the form.
    /// </summary>
    private void OnCloseForm(object sender, FormClosedEventArgs e)
    {
      custOverview.StopAutomaticRefresh();
    }

    private void OnCloseForm(object sender, EventArgs e)
    {
      Close();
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
      this.custOverview = new XPlanGML.XOverviewControl();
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
      this.custOverview.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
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
  }
}
