/*
 * Checks two things about music choices saved through Settings before a MainForm is built. Choices
 * whose file exists come back in the form's docked MiniPlayer, and a saved file that no longer
 * exists is dropped.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace GTAIVModRemover.Tests
{
    public class MusicStripTests
    {
        /// <summary>
        /// Single fails the test unless the form holds exactly one strip. Part takes the first
        /// child control of the given type.
        /// </summary>
        static MiniPlayer Strip(MainForm f) { return f.Controls.OfType<MiniPlayer>().Single(); }
        static T Part<T>(MiniPlayer p) where T : Control { return p.Controls.OfType<T>().First(); }

        [Fact]
        public void SavedChoicesComeBackInANewWindow()
        {
            string wav = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".wav");
            // The 44 zero bytes only make the file exist. The test checks the label, checkbox,
            // slider and last button, not playback.
            File.WriteAllBytes(wav, new byte[44]);
            Settings.SaveMusic(wav, false, false, 35);
            using (var f = new MainForm())
            {
                MiniPlayer p = Strip(f);
                Assert.Equal(DockStyle.Top, p.Dock);
                Assert.Contains(Path.GetFileName(wav), Part<Label>(p).Text);
                Assert.False(Part<CheckBox>(p).Checked);
                Assert.Equal(35, Part<TrackBar>(p).Value);
                Assert.True(p.Controls.OfType<Button>().Last().Enabled);
            }
        }

        [Fact]
        public void VanishedWavClearsThePick()
        {
            // The path is saved, but no file is ever written there.
            string wav = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".wav");
            Settings.SaveMusic(wav, false, true, 60);
            using (var f = new MainForm())
            {
                MiniPlayer p = Strip(f);
                Assert.Contains("No music", Part<Label>(p).Text);
                Assert.False(p.Controls.OfType<Button>().Last().Enabled);
            }
        }
    }
}
