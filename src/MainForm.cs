/*
 * The main window: the music strip docked at the top, the chosen game and its folder, the scan
 * result as a checklist, and buttons for choosing the game, rescanning, keeping entries and moving
 * the ticked ones to the backup. UseFolder, Rescan, MoveOut and Keep do the jobs; the click
 * handlers around them ask and report with message boxes. Also hosts the folder browse used by
 * GamePicker.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace GTAIVModRemover
{
    public class MainForm : Form
    {
        private readonly MiniPlayer music;
        private readonly Label gameLabel;
        private readonly Label infoLabel;
        private readonly ListView list;

        private GameProfile game;
        private string gameDir;
        private SteamFileList steam;

        public GameProfile Game { get { return game; } }
        public string GameDir { get { return gameDir; } }

        public MainForm()
        {
            Text = "GTAIV Mod Remover";
            Font = new Font("Segoe UI", 9F);
            ClientSize = new Size(900, 560);
            StartPosition = FormStartPosition.CenterScreen;

            FlowLayoutPanel top = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 40, Padding = new Padding(6) };
            Button choose = new Button { Text = "Choose game...", Width = 120, Height = 28 };
            choose.Click += delegate { PickGame(); };
            Button browse = new Button { Text = "Browse...", Width = 90, Height = 28 };
            browse.Click += delegate { string d = BrowseForFolder(this, gameDir); if (d != null) UseFolder(d); };
            Button rescan = new Button { Text = "Rescan", Width = 90, Height = 28 };
            rescan.Click += delegate { if (gameDir != null) Rescan(); };
            top.Controls.AddRange(new Control[] { choose, browse, rescan });

            gameLabel = new Label { Dock = DockStyle.Top, Height = 24, Padding = new Padding(8, 4, 8, 0), Text = "No game chosen." };
            gameLabel.Font = new Font(Font, FontStyle.Bold);
            infoLabel = new Label { Dock = DockStyle.Top, Height = 64, Padding = new Padding(8, 4, 8, 0) };

            list = new ListView { Dock = DockStyle.Fill, View = View.Details, CheckBoxes = true, FullRowSelect = true };
            list.Columns.Add("Path", 330);
            list.Columns.Add("Size", 80, HorizontalAlignment.Right);
            list.Columns.Add("Type", 60);
            list.Columns.Add("Reason", 380);

            FlowLayoutPanel bottom = new FlowLayoutPanel
            {
                Dock = DockStyle.Bottom,
                Height = 44,
                Padding = new Padding(6),
                FlowDirection = FlowDirection.RightToLeft
            };
            Button move = new Button { Text = "Move ticked to backup", Width = 170, Height = 30 };
            move.Font = new Font(Font, FontStyle.Bold);
            move.Click += delegate { MoveTicked(); };
            Button keep = new Button { Text = "Keep selected", Width = 120, Height = 30 };
            keep.Click += delegate { if (game != null) Report("Couldn't save the keep list: ", () => Keep(list.SelectedItems.Cast<ListViewItem>().Select(i => (ModEntry)i.Tag))); };
            Button keepFolder = new Button { Text = "Open keep lists", Width = 120, Height = 30 };
            keepFolder.Click += delegate { Report("Couldn't open the keep lists' folder: ", Settings.OpenFolder); };
            bottom.Controls.AddRange(new Control[] { move, keep, keepFolder });

            music = new MiniPlayer();
            // The Fill list goes first and the strip last, so the strip docks above everything
            // else.
            Controls.Add(list);
            Controls.Add(infoLabel);
            Controls.Add(gameLabel);
            Controls.Add(top);
            Controls.Add(bottom);
            Controls.Add(music);

            Shown += delegate { ChooseOnStart(); };
        }

        private void ChooseOnStart()
        {
            string saved = Settings.LoadGamePath();
            if (!string.IsNullOrEmpty(saved) && Directory.Exists(saved)) { UseFolder(saved); return; }
            List<FoundGame> found = GameLocator.FindAll();
            if (found.Count == 1) UseFolder(found[0].Dir);
            else PickGame();
        }

        private void PickGame()
        {
            using (GamePicker p = new GamePicker(Font, "Pick the game to clean from the list, or click 'Choose Folder...' to browse to its install folder."))
            {
                if (p.ShowDialog(this) == DialogResult.OK) UseFolder(p.SelectedDir);
            }
        }

        /// <summary>Identifies the folder's game, remembers the folder and scans it.</summary>
        public void UseFolder(string dir)
        {
            gameDir = dir;
            game = Games.Detect(dir) ?? Games.MakeGeneric(dir);
            Settings.SaveGamePath(dir);
            gameLabel.Text = game.Name + "    " + dir;
            Rescan();
        }

        /// <summary>Scans the game folder and shows the result; returns what it found.</summary>
        public List<ModEntry> Rescan()
        {
            Cursor = Cursors.WaitCursor;
            steam = SteamFileList.TryLoad(gameDir, game);
            List<ModEntry> entries = Scanner.Scan(gameDir, game, Settings.LoadKeepList(game.Id), Application.ExecutablePath, steam);
            Cursor = Cursors.Default;

            list.BeginUpdate();
            list.Items.Clear();
            foreach (ModEntry e in entries)
            {
                ListViewItem it = new ListViewItem(new[] { e.RelativePath, Readable(e.Size), e.IsDirectory ? "Folder" : "File", e.Reason });
                it.Tag = e;
                it.Checked = e.DefaultChecked;
                list.Items.Add(it);
            }
            list.EndUpdate();

            string info = "Judged against " + (steam != null ? steam.Source : "the built-in list for " + game.Name) + ". " +
                (entries.Count == 0 ? "Nothing found: no mod files or folders in this game folder." : entries.Count + " item(s) found.");
            string warn = Games.SteamWarning(game, gameDir, steam);
            infoLabel.Text = warn == null ? info : info + "\n" + warn;
            infoLabel.ForeColor = warn == null ? SystemColors.ControlText : Color.DarkRed;
            return entries;
        }

        /// <summary>
        /// Moves the entries into a new folder for this run under the backup root, each at its
        /// RelativePath, and writes the manifest there, a line each: where the entry now sits in
        /// the run folder, a tab, and where it came from. Entries that fail go into failed with
        /// the error; the rest go on. Returns the run folder.
        /// </summary>
        public string MoveOut(List<ModEntry> entries, List<string> failed)
        {
            string run = Path.Combine(Backup.BackupRoot(gameDir, game.BackupFolder), DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss"));
            Directory.CreateDirectory(run);
            List<string> manifest = new List<string>();
            foreach (ModEntry e in entries)
            {
                string dst = Path.Combine(run, e.RelativePath);
                try
                {
                    Backup.MovePath(e.FullPath, dst, e.IsDirectory);
                    manifest.Add(e.RelativePath + "\t" + e.FullPath);
                }
                catch (Exception ex) { failed.Add(e.RelativePath + ": " + ex.Message); }
            }
            File.WriteAllLines(Path.Combine(run, Backup.ManifestName), manifest.ToArray());
            return run;
        }

        /// <summary>Adds the entries to the game's keep list and scans again without them.</summary>
        public List<ModEntry> Keep(IEnumerable<ModEntry> entries)
        {
            HashSet<string> keep = Settings.LoadKeepList(game.Id);
            foreach (ModEntry e in entries) keep.Add(e.RelativePath);
            Settings.SaveKeepList(game.Id, keep);
            return Rescan();
        }

        private void MoveTicked()
        {
            if (game == null) return;
            List<ModEntry> ticked = list.CheckedItems.Cast<ListViewItem>().Select(i => (ModEntry)i.Tag).ToList();
            if (ticked.Count == 0)
            {
                MessageBox.Show(this, "Nothing is ticked, so nothing was moved.", Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            string warn = Games.SteamWarning(game, gameDir, steam);
            if (MessageBox.Show(this, "Move " + ticked.Count + " ticked item(s) out of the game folder into a backup folder?" +
                (warn == null ? string.Empty : "\n\n" + warn), Text, MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes) return;

            List<string> failed = new List<string>();
            string run = MoveOut(ticked, failed);
            Rescan();
            MessageBox.Show(this, "Moved " + (ticked.Count - failed.Count) + " item(s) to:\n" + run +
                (failed.Count == 0 ? string.Empty : "\n\nThese could not be moved:\n" + string.Join("\n", failed)),
                Text, MessageBoxButtons.OK, failed.Count == 0 ? MessageBoxIcon.Information : MessageBoxIcon.Warning);

            if (game.SteamAppId != 0 && Games.IsSteamInstall(gameDir) &&
                MessageBox.Show(this, "Verify the game's files in Steam now, so Steam restores any stock file a mod replaced?" +
                    (game.VerifyNote == null ? string.Empty : "\n\n" + game.VerifyNote), Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                Report("Couldn't open Steam: ", () => Process.Start("steam://validate/" + game.SteamAppId));
        }

        /// <summary>Runs a job that may fail, and tells its error in a warning.</summary>
        void Report(string what, Action job)
        {
            try { job(); }
            catch (Exception ex) { MessageBox.Show(this, what + ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning); }
        }

        /// <summary>Size in B, KB, MB or GB.</summary>
        static string Readable(long n)
        {
            if (n < 1024) return n + " B";
            if (n < 1024 * 1024) return (n / 1024.0).ToString("0.#") + " KB";
            if (n < 1024L * 1024 * 1024) return (n / (1024.0 * 1024)).ToString("0.#") + " MB";
            return (n / (1024.0 * 1024 * 1024)).ToString("0.##") + " GB";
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
