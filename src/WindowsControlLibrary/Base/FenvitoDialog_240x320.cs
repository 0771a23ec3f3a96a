/*
 * Shows a fixed-size message dialog with a tall label and up to three buttons in the inherited
 * button panel. The constructor builds a three-button layout. Callers then pick a mode with a
 * DlgModus method, which sets each button's caption and DialogResult and calls a Set_N helper to
 * position the buttons and hide the unused ones. Button1 and Button2 expose the inherited OK and
 * cancel buttons.
 */
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Printing;
using System.Windows.Forms;

namespace WindowsControlLibrary.Base
{
  public class FenvitoDialog_240x320 : WindowsControlLibrary.Base.FenvitoDialog
  {
    private System.ComponentModel.IContainer components = null;
    public System.Windows.Forms.Label label1;
    /// <summary>
    /// Third button. Its DialogResult stays No from InitializeComponent, and it is shown only in
    /// the three-button layout.
    /// </summary>
    private System.Windows.Forms.Button buNein;

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region Windows Form Designer generated code

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      this.label1 = new System.Windows.Forms.Label();
      this.buNein = new System.Windows.Forms.Button();
      this.buttonPanel.SuspendLayout();
      this.SuspendLayout();

      this.buAbbrechen.Location = new System.Drawing.Point(79, 8);
      this.buAbbrechen.Size = new System.Drawing.Size(76, 23);
      this.toolTip.SetToolTip(this.buAbbrechen, "Escape");

      this.buOK.Location = new System.Drawing.Point(3, 8);
      this.buOK.Size = new System.Drawing.Size(76, 23);
      this.toolTip.SetToolTip(this.buOK, "F2 oder StrgEnter");

      this.buttonPanel.Controls.Add(this.buNein);
      this.buttonPanel.Location = new System.Drawing.Point(0, 252);
      this.buttonPanel.Size = new System.Drawing.Size(234, 40);
      this.buttonPanel.Controls.SetChildIndex(this.buOK, 0);
      this.buttonPanel.Controls.SetChildIndex(this.buAbbrechen, 0);
      this.buttonPanel.Controls.SetChildIndex(this.buNein, 0);

      this.label1.Location = new System.Drawing.Point(0, 8);
      this.label1.Name = "label1";
      this.label1.Size = new System.Drawing.Size(234, 240);
      this.label1.TabIndex = 1001;
      this.label1.Text = "label1";

      this.buNein.DialogResult = System.Windows.Forms.DialogResult.No;
      this.buNein.Location = new System.Drawing.Point(155, 8);
      this.buNein.Name = "buNein";
      this.buNein.Size = new System.Drawing.Size(76, 23);
      this.buNein.TabIndex = 503;
      this.buNein.Text = "Nein";
      this.buNein.UseVisualStyleBackColor = true;

      this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.ClientSize = new System.Drawing.Size(234, 292);
      this.Controls.Add(this.label1);
      this.Name = "FenvitoDialog_240x320";
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
      this.Text = "FenvitoDialog_200x320";
      this.Controls.SetChildIndex(this.buttonPanel, 0);
      this.Controls.SetChildIndex(this.label1, 0);
      this.buttonPanel.ResumeLayout(false);
      this.ResumeLayout(false);
    }

    #endregion

    public FenvitoDialog_240x320()
    {
      this.InitializeComponent();
    }

    public Button Button1 { get { return buOK; } }
    public Button Button2 { get { return buAbbrechen; } }

    /// <summary>
    /// Places the single 76-wide button at x=80, so its centre (118) sits near the middle of the
    /// 234-wide panel.
    /// </summary>
    private void Set_1_Button()
    {
      buOK.Location = new Point(80, 8);
      buAbbrechen.Enabled = false;
      buAbbrechen.Visible = false;
      buNein.Enabled = false;
      buNein.Visible = false;
    }

    private void Set_2_Buttons()
    {
      buOK.Location = new Point(33, 8);
      buAbbrechen.Location = new Point(126, 8);
      buAbbrechen.Enabled = true;
      buAbbrechen.Visible = true;
      buNein.Enabled = false;
      buNein.Visible = false;
    }

    private void Set_3_Buttons()
    {
      buOK.Location = new Point(3, 8);
      buNein.Location = new Point(79, 8);
      buAbbrechen.Location = new Point(155, 8);
      buAbbrechen.Enabled = true;
      buAbbrechen.Visible = true;
      buNein.Enabled = true;
      buNein.Visible = true;
    }

    public void DlgModus_OK()
    {
      buOK.Text = "OK";
      buOK.DialogResult = System.Windows.Forms.DialogResult.OK;
      buOK.Location = new Point(80, 8);
      Set_1_Button();
    }

    public void DlgModus_OKCancel()
    {
      buOK.Text = "OK";
      buOK.DialogResult = System.Windows.Forms.DialogResult.OK;
      buAbbrechen.Text = "Abbrechen";
      buAbbrechen.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      Set_2_Buttons();
    }

    /// <summary>
    /// Reuses the cancel button as the No button, so buNein stays hidden and the dialog returns Yes
    /// or No.
    /// </summary>
    public void DlgModus_YesNo()
    {
      buOK.Text = "Ja";
      buOK.DialogResult = System.Windows.Forms.DialogResult.Yes;
      buAbbrechen.Text = "Nein";
      buAbbrechen.DialogResult = System.Windows.Forms.DialogResult.No;
      Set_2_Buttons();
    }

    /// <summary>
    /// buNein supplies No while buAbbrechen keeps Cancel, so the buttons run Ja, Nein, Abbrechen
    /// from left to right.
    /// </summary>
    public void DlgModus_YesNoCancel()
    {
      buOK.Text = "Ja";
      buOK.DialogResult = System.Windows.Forms.DialogResult.Yes;
      buAbbrechen.Text = "Abbrechen";
      buAbbrechen.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      Set_3_Buttons();
    }
  }
}
