using System.Windows.Forms;

namespace WindowsControlLibrary.Base
{
  /// <summary>
  /// Base of the dialogs: a button panel with OK and Abbrechen, and a tooltip. F2 or Ctrl+Enter press OK,
  /// Escape presses Abbrechen.
  /// </summary>
  public class FenvitoDialog : Form
  {
    protected System.Windows.Forms.Panel buttonPanel;
    protected System.Windows.Forms.Button buOK;
    protected System.Windows.Forms.Button buAbbrechen;
    protected System.Windows.Forms.ToolTip toolTip;

    public FenvitoDialog()
    {
      this.buttonPanel = new System.Windows.Forms.Panel();
      this.buOK = new System.Windows.Forms.Button();
      this.buAbbrechen = new System.Windows.Forms.Button();
      this.toolTip = new System.Windows.Forms.ToolTip();

      this.buOK.DialogResult = System.Windows.Forms.DialogResult.OK;
      this.buOK.Name = "buOK";
      this.buOK.TabIndex = 501;
      this.buOK.Text = "OK";

      this.buAbbrechen.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this.buAbbrechen.Name = "buAbbrechen";
      this.buAbbrechen.TabIndex = 502;
      this.buAbbrechen.Text = "Abbrechen";

      this.buttonPanel.Controls.Add(this.buOK);
      this.buttonPanel.Controls.Add(this.buAbbrechen);
      this.buttonPanel.Name = "buttonPanel";
      this.Controls.Add(this.buttonPanel);
      // The font that the derived dialogs' AutoScaleDimensions (7, 15) are measured in.
      this.Font = new System.Drawing.Font("Segoe UI", 9F);
      this.AcceptButton = this.buOK;
      this.CancelButton = this.buAbbrechen;
    }

    protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
    {
      if (keyData == Keys.F2 || keyData == (Keys.Control | Keys.Enter))
      {
        buOK.PerformClick();
        return true;
      }
      return base.ProcessCmdKey(ref msg, keyData);
    }
  }
}
