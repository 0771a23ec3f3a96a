using WindowsControlLibrary.Base;

namespace WindowsControlLibrary
{
  /// <summary>
  /// Asks whether to update: Ja/Nein where the update is required, Ja/Nein/Abbrechen where it is only
  /// recommended. The caption tells a downgrade from an update.
  /// </summary>
  public class InfoDialog : FenvitoDialog_240x320
  {
    public InfoDialog(string Text, bool Required, bool Downgrade)
    {
      this.label1.Text = Text;
      this.Text = Downgrade ? "FENVITO Rückstufung" : "FENVITO Aktualisierung";
      if (Required)
        DlgModus_YesNo();
      else
        DlgModus_YesNoCancel();
    }
  }
}
