/*
 * Modal dialog that lists game installs found by GameLocator.FindAll and returns the chosen folder
 * in SelectedDir with DialogResult.OK. The folder comes either from a list entry or from a manual
 * folder browse. Cancel or Esc closes it with DialogResult.Cancel and leaves SelectedDir null.
 */
using System.Drawing;
using System.Windows.Forms;

namespace GTAIVModRemover
{
    // Shown when the auto-detect finds more than one Rockstar game install.
    public class GamePicker : Form
    {
        /// <summary>
        /// Set only just before DialogResult becomes OK, so callers should read it only on that
        /// result.
        /// </summary>
        public string SelectedDir;

        private readonly ListBox lb;
        private readonly System.Collections.Generic.List<FoundGame> games;

        public GamePicker(Font font, string intro)
        {
            Text = "Choose a Rockstar game";
            Font = font;
            ClientSize = new Size(640, 360);
            StartPosition = FormStartPosition.CenterParent;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MinimizeBox = false;
            MaximizeBox = false;

            Label introLabel = new Label { Dock = DockStyle.Top, Height = 44, Padding = new Padding(8, 6, 8, 0), Text = intro };
            lb = new ListBox { Dock = DockStyle.Fill, IntegralHeight = false };
            // The search runs synchronously inside the constructor, so the wait cursor covers the
            // time before the dialog appears.
            Cursor = Cursors.WaitCursor;
            games = GameLocator.FindAll();
            Cursor = Cursors.Default;
            foreach (FoundGame g in games) lb.Items.Add(g);
            // This placeholder is a plain string, so UseSelected's FoundGame cast yields null and
            // ignores it. The Use button is disabled for this case as well.
            if (games.Count == 0) lb.Items.Add("(No Rockstar games found automatically. Click 'Choose Folder...' to pick one.)");
            else lb.SelectedIndex = 0;
            lb.DoubleClick += delegate { UseSelected(); };

            FlowLayoutPanel bar = new FlowLayoutPanel
            {
                Dock = DockStyle.Bottom,
                Height = 44,
                Padding = new Padding(6),
                FlowDirection = FlowDirection.RightToLeft
            };
            Button cancel = new Button { Text = "Cancel", Width = 90, Height = 30, DialogResult = DialogResult.Cancel };
            Button browse = new Button { Text = "Choose Folder...", Width = 130, Height = 30 };
            browse.Click += delegate
            {
                string d = MainForm.BrowseForFolder(this, null);
                if (d != null)
                {
                    SelectedDir = d;
                    // Setting DialogResult on a modal form closes it, so a browsed folder is
                    // returned immediately.
                    DialogResult = DialogResult.OK;
                }
            };
            Button use = new Button { Text = "Use selected", Width = 110, Height = 30, Enabled = games.Count > 0 };
            use.Font = new Font(font, FontStyle.Bold);
            use.Click += delegate { UseSelected(); };
            bar.Controls.AddRange(new Control[] { cancel, browse, use });

            // The Fill list is added first, so the docked label and button bar take their space
            // before it fills the rest.
            Controls.Add(lb);
            Controls.Add(introLabel);
            Controls.Add(bar);
            CancelButton = cancel;
        }

        private void UseSelected()
        {
            FoundGame g = lb.SelectedItem as FoundGame;
            // Guards against the placeholder entry or no selection, such as a double-click on
            // empty space.
            if (g == null) return;
            SelectedDir = g.Dir;
            DialogResult = DialogResult.OK;
        }
    }
}
