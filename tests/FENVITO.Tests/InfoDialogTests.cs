using System.Diagnostics;
using System.Windows.Forms;
using WindowsControlLibrary;
using Xunit;

namespace FENVITO.Tests
{
    public class InfoDialogTests
    {
        /// <summary>
        /// Presses a key in the first visible window whose caption matches, once it shows (xdotool); with
        /// wait false only where one shows now (exit code 1 where none does).
        /// </summary>
        internal static Process PressKey(string caption, string key, bool wait = true)
        {
            return Process.Start(new ProcessStartInfo("xdotool", "search " + (wait ? "--sync " : "") + "--onlyvisible --name \""
                + caption + "\" sleep 1 key --window %1 " + key) { UseShellExecute = false });
        }

        [Theory]
        [InlineData(true, "F2", DialogResult.Yes)]
        [InlineData(true, "Escape", DialogResult.No)]
        [InlineData(false, "ctrl+Return", DialogResult.Yes)]
        [InlineData(false, "Escape", DialogResult.Cancel)]
        public void Keys_AnswerTheDialog(bool required, string key, DialogResult expected)
        {
            using (InfoDialog dialog = new InfoDialog("Aktualisieren?", required, false))
            using (Timer timeout = new Timer { Interval = 30000 })
            {
                timeout.Tick += (s, e) => dialog.DialogResult = DialogResult.Abort;
                timeout.Start();
                Process xdotool = PressKey("^FENVITO Aktualisierung$", key);
                Assert.Equal(expected, dialog.ShowDialog());
                xdotool.WaitForExit();
            }
            // Takes the closed dialog off the screen, where later tests look for windows of the same caption.
            Application.DoEvents();
        }
    }
}
