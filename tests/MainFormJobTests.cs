/*
 * Drives MainForm's public jobs directly, without showing the window, on throwaway folders from
 * TestFolders. Each test builds a form and calls UseFolder, which detects the game, saves the path
 * and scans. It then checks Rescan, MoveOut or Keep through their return values, the ListView rows
 * and what Settings reads back, so the saved path and keep list carry from one call to the next.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace GTAIVModRemover.Tests
{
    public class MainFormJobTests
    {
        /// <summary>
        /// Each file holds the one byte "x". The scan should leave GTAIV.exe, pc\audio.rpf and
        /// common\data.img as stock and report only scripts, dinput8.dll and pc\sub\x.asi.
        /// </summary>
        static string ModdedGtaiv()
        {
            return TestFolders.Make("GTAIV.exe", @"pc\audio.rpf", @"pc\sub\x.asi", @"common\data.img",
                "dinput8.dll", @"scripts\trainer.asi");
        }

        [Fact]
        public void ChoosingAFolderIdentifiesAndRemembersIt()
        {
            string known = ModdedGtaiv(), other = TestFolders.Make("Other.exe");
            using (var f = new MainForm())
            {
                f.UseFolder(known);
                Assert.Equal("gtaiv", f.Game.Id);
                Assert.Equal(known, Settings.LoadGamePath());

                // An exe no profile knows falls back to Games.MakeGeneric, and the newer folder
                // overwrites the saved path.
                f.UseFolder(other);
                Assert.True(f.Game.Generic);
                Assert.Equal("Game Mod Backups", f.Game.BackupFolder);
                Assert.Equal(other, Settings.LoadGamePath());
            }
        }

        [Fact]
        public void ScanListsModsAndLeavesStockFiles()
        {
            using (var f = new MainForm())
            {
                f.UseFolder(ModdedGtaiv());
                List<ModEntry> found = f.Rescan();
                Assert.Equal(new[] { "scripts", "dinput8.dll", Path.Combine("pc", "sub", "x.asi") }, found.Select(e => e.RelativePath));
                Assert.True(found.All(e => e.DefaultChecked));
                // The columns run Path, Size, Type, Reason. Row 0 is the scripts folder. Row 1 is
                // dinput8.dll, whose single byte Readable shows as "1 B" because sizes under 1024
                // stay in bytes.
                ListView rows = f.Controls.OfType<ListView>().Single();
                Assert.Equal(3, rows.CheckedItems.Count);
                Assert.Equal("Folder", rows.Items[0].SubItems[2].Text);
                Assert.Equal("1 B", rows.Items[1].SubItems[1].Text);
            }
        }

        [Fact]
        public void MoveOutTakesEntriesToARunFolderWithAManifest()
        {
            string dir = ModdedGtaiv();
            using (var f = new MainForm())
            {
                f.UseFolder(dir);
                List<ModEntry> found = f.Rescan();
                var failed = new List<string>();
                // This entry's file was never made, so its move throws. MoveOut records it as
                // "gone.asi: " plus the message, and the other three still move.
                found.Add(new ModEntry { FullPath = Path.Combine(dir, "gone.asi"), RelativePath = "gone.asi" });
                string run = f.MoveOut(found, failed);

                // The run folder, named by the time to the second, sits in a backup root beside
                // the game folder, not inside it. That is why the last Rescan finds nothing.
                Assert.Equal(Path.Combine(Path.GetDirectoryName(dir), "GTAIV Mod Backups"), Path.GetDirectoryName(run));
                Assert.Single(failed);
                Assert.StartsWith("gone.asi", failed[0]);
                string[] manifest = File.ReadAllLines(Path.Combine(run, Backup.ManifestName));
                Assert.Equal(3, manifest.Length);
                foreach (ModEntry e in found.Take(3))
                {
                    Assert.False(File.Exists(e.FullPath) || Directory.Exists(e.FullPath));
                    Assert.True(File.Exists(Path.Combine(run, e.RelativePath)) || Directory.Exists(Path.Combine(run, e.RelativePath)));
                    Assert.Contains(e.RelativePath + "\t" + e.FullPath, manifest);
                }
                // scripts moves as one folder, so its contents arrive under the same relative
                // path.
                Assert.True(File.Exists(Path.Combine(run, "scripts", "trainer.asi")));
                Assert.Empty(f.Rescan());
            }
        }

        [Fact]
        public void KeptEntryLeavesLaterScans()
        {
            using (var f = new MainForm())
            {
                f.UseFolder(ModdedGtaiv());
                // Keep saves dinput8.dll to the gtaiv keep list and returns the fresh scan. The
                // later Rescan and the Settings read show that the choice persists.
                List<ModEntry> after = f.Keep(f.Rescan().Where(e => e.RelativePath == "dinput8.dll"));
                Assert.DoesNotContain(after, e => e.RelativePath == "dinput8.dll");
                Assert.Equal(2, f.Rescan().Count);
                Assert.Contains("dinput8.dll", Settings.LoadKeepList("gtaiv"));
            }
        }
    }
}
