/*
 * Shows a one-line WAV player strip, restores its file, loop and volume choices from Settings, and
 * writes them back after every change. The constructor restores state and may queue an auto-start.
 * Play and Stop are the only places that change the playing flag, and each ends by refreshing the
 * label and calling Save. Volume is set on the process's wave output through winmm rather than
 * through SoundPlayer. A file that disappears clears the current pick and disables the play
 * button.
 */
using System;
using System.Drawing;
using System.IO;
using System.Media;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace GTAIVModRemover
{
    // A small music player docked at the top of the window.
    // Built on the .NET SoundPlayer, so only .wav files are supported.
    public class MiniPlayer : Panel
    {
        private readonly Button playBtn;
        private readonly Button pickBtn;
        private readonly Label nameLabel;
        private readonly CheckBox loopBox;
        private readonly TrackBar vol;
        private readonly SoundPlayer player = new SoundPlayer();

        /// <summary>
        /// Doubles as the enable switch for the play button and is what Save persists as the chosen
        /// file.
        /// </summary>
        private string wavPath;     // null = nothing picked
        private bool playing;

        [DllImport("winmm.dll", EntryPoint = "waveOutSetVolume")]
        private static extern int waveOutSetVolume(IntPtr h, uint vol);

        public MiniPlayer()
        {
            Dock = DockStyle.Top;
            Height = 30;
            Padding = new Padding(6, 3, 6, 3);
            BackColor = Color.FromArgb(32, 32, 36);
            ForeColor = Color.Gainsboro;

            playBtn = new Button { Text = "▶", Width = 30, Dock = DockStyle.Left,
                FlatStyle = FlatStyle.Flat, ForeColor = Color.White };
            playBtn.FlatAppearance.BorderSize = 0;
            // The same button starts and stops, depending on the playing flag.
            playBtn.Click += delegate { if (playing) Stop(); else Play(true); };
            ToolTip tip = new ToolTip();
            tip.SetToolTip(playBtn, "Play / stop music");

            pickBtn = new Button { Text = "WAV...", Width = 56, Dock = DockStyle.Right,
                FlatStyle = FlatStyle.Flat, ForeColor = Color.White };
            pickBtn.FlatAppearance.BorderColor = Color.DimGray;
            pickBtn.Click += delegate { Pick(); };
            tip.SetToolTip(pickBtn, "Choose your own .wav file");

            vol = new TrackBar { Minimum = 0, Maximum = 100, TickStyle = TickStyle.None,
                Width = 90, Dock = DockStyle.Right, AutoSize = false, Height = 24 };
            // Every slider movement both applies the volume at once and persists it.
            vol.ValueChanged += delegate { ApplyVolume(); Save(); };
            tip.SetToolTip(vol, "Music volume");

            loopBox = new CheckBox { Text = "Loop", Width = 52, Dock = DockStyle.Right, ForeColor = Color.Gainsboro };
            // Toggling loop while playing restarts the file from the beginning in the new mode,
            // since SoundPlayer cannot switch modes mid-play.
            loopBox.CheckedChanged += delegate { if (playing) Play(true); Save(); };

            nameLabel = new Label { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleLeft,
                AutoEllipsis = true, Padding = new Padding(4, 0, 0, 0) };

            // Add in reverse visual order (Dock fill goes last, fills the rest)
            Controls.Add(nameLabel);
            Controls.Add(loopBox);
            Controls.Add(vol);
            Controls.Add(pickBtn);
            Controls.Add(playBtn);

            // Restore the last pick, or fall back to music.wav sitting next to the exe.
            string[] saved = Settings.LoadMusic();
            wavPath = saved[0];
            if (string.IsNullOrEmpty(wavPath) || !File.Exists(wavPath))
            {
                string def = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "music.wav");
                wavPath = File.Exists(def) ? def : null;
            }
            loopBox.Checked = saved[2] != "0";
            int v;
            // A missing or unparsable volume falls back to 60, and stored values are clamped to
            // 0-100, so 150 becomes 100.
            vol.Value = int.TryParse(saved[3], out v) ? Math.Max(0, Math.Min(100, v)) : 60;
            UpdateLabel();

            // Auto-start once the window exists — only if they'd left it playing last time.
            if (wavPath != null && saved[1] != "0")
                HandleCreated += delegate { BeginInvoke(new System.Action(() => Play(false))); };
        }

        private void UpdateLabel()
        {
            nameLabel.Text = (wavPath == null)
                ? "♪ No music. Click WAV... to pick a .wav (or put music.wav next to the tool)"
                : "♪ " + Path.GetFileName(wavPath);
            playBtn.Text = playing ? "■" : "▶";
            playBtn.Enabled = wavPath != null;
        }

        private void Play(bool showErrors)
        {
            // A vanished file clears the pick, which disables the play button via UpdateLabel, and
            // stops the sound still looping from the loaded file.
            if (wavPath == null || !File.Exists(wavPath))
            {
                wavPath = null; Stop();
                return;
            }
            try
            {
                // Stopping first keeps the old sound from overlapping the reload.
                player.Stop();
                player.SoundLocation = wavPath;
                player.Load();              // loads synchronously, so a bad file throws here
                ApplyVolume();
                if (loopBox.Checked) player.PlayLooping();
                else player.Play();
                playing = true;
            }
            catch (Exception ex)
            {
                playing = false;
                if (showErrors)
                    MessageBox.Show(FindForm(),
                        "Couldn't play this file:\n" + wavPath + "\n\n" + ex.Message +
                        "\n\nOnly standard PCM .wav files work. Re-export it as 16-bit PCM WAV (e.g. in Audacity) and try again.",
                        "Music", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            // Runs on success and failure alike, so the button glyph and the saved playing flag
            // match the outcome.
            UpdateLabel();
            Save();
        }

        public void Stop()
        {
            try { player.Stop(); } catch { }
            playing = false;
            UpdateLabel();
            Save();
        }

        private void Pick()
        {
            using (OpenFileDialog dlg = new OpenFileDialog())
            {
                dlg.Title = "Choose a .wav file";
                dlg.Filter = "WAV audio (*.wav)|*.wav";
                // Opens the dialog in the current file's folder. A path GetDirectoryName rejects
                // just leaves the dialog's default folder.
                if (wavPath != null)
                {
                    try { dlg.InitialDirectory = Path.GetDirectoryName(wavPath); }
                    catch { }
                }
                // Cancelling keeps the previous pick and playback untouched.
                if (dlg.ShowDialog(FindForm()) != DialogResult.OK) return;
                wavPath = dlg.FileName;
                Play(true);
            }
        }

        private void ApplyVolume()
        {
            // 0-65535 per channel, left and right
            uint v = (uint)(vol.Value * 65535 / 100);
            try { waveOutSetVolume(IntPtr.Zero, (v << 16) | v); } catch { }
        }

        private void Save()
        {
            Settings.SaveMusic(wavPath, playing, loopBox.Checked, vol.Value);
        }

        protected override void Dispose(bool disposing)
        {
            // Stops playback so the sound does not keep going after the panel is gone.
            if (disposing) { try { player.Stop(); player.Dispose(); } catch { } }
            base.Dispose(disposing);
        }
    }
}
