/*
 * The main window: the music strip docked at the top, with the game's jobs below it. Also hosts
 * the folder browse used by GamePicker.
 */
using System.Drawing;
using System.Windows.Forms;

namespace GTAIVModRemover
{
    public class MainForm : Form
    {
        private readonly MiniPlayer music;

        public MainForm()
        {
            Text = "GTAIV Mod Remover";
            Font = new Font("Segoe UI", 9F);
            ClientSize = new Size(900, 560);
            StartPosition = FormStartPosition.CenterScreen;

            music = new MiniPlayer();
            // Added last, so the strip docks above everything else.
            Controls.Add(music);
        }

        /// <summary>Lets the user pick a folder; null when cancelled.</summary>
        public static string BrowseForFolder(IWin32Window owner, string initial)
        {
            using (FolderBrowserDialog dlg = new FolderBrowserDialog())
            {
                dlg.Description = "Choose the game's install folder";
                if (!string.IsNullOrEmpty(initial)) dlg.SelectedPath = initial;
                return dlg.ShowDialog(owner) == DialogResult.OK ? dlg.SelectedPath : null;
            }
        }
    }
}
