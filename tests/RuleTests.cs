/*
 * Exercises the rule code without the window: detection, generic, profile and Steam-backed scans,
 * the Steam warning and moves to backup. The Steam tests build a library on disk from hand-made
 * manifest bytes and an app manifest, then pass its game folder path to SteamFileList.TryLoad.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace GTAIVModRemover.Tests
{
    public class RuleTests
    {
        /// <summary>
        /// Single fails the test when no profile, or more than one, has the id.
        /// </summary>
        static GameProfile Profile(string id) { return Games.All.Single(p => p.Id == id); }

        /// <summary>
        /// Passes an empty keep list and flattens each entry to "path|ticked|reason", so one
        /// assertion checks order, ticks and reasons together.
        /// </summary>
        static string[] Scan(string dir, GameProfile game, SteamFileList steam, string selfPath = null)
        {
            return Scanner.Scan(dir, game, new HashSet<string>(), selfPath, steam)
                .Select(e => e.RelativePath + "|" + e.DefaultChecked + "|" + e.Reason).ToArray();
        }

        [Fact]
        public void DetectTriesProfilesInOrderAndHonoursExclusions()
        {
            // With both exes and the pc and common folders, the result is gtaiv, not eflc. Without
            // pc, the same exe leaves the folder unrecognised.
            Assert.Equal("gtaiv", Games.Detect(TestFolders.Make("GTAIV.exe", "EFLC.exe", @"pc\", @"common\")).Id);
            Assert.Equal("eflc", Games.Detect(TestFolders.Make("EFLC.exe", @"pc\", @"common\")).Id);
            Assert.Null(Games.Detect(TestFolders.Make("GTAIV.exe", @"common\")));
            // GTA5.exe alone gives gtav, and with GTA5_Enhanced.exe beside it gives gtav-enhanced.
            // An exe several folders down is still found.
            Assert.Equal("gtav-enhanced", Games.Detect(TestFolders.Make("GTA5.exe", "GTA5_Enhanced.exe")).Id);
            Assert.Equal("gtav", Games.Detect(TestFolders.Make("GTA5.exe")).Id);
            Assert.Equal("gta3de", Games.Detect(TestFolders.Make(@"Gameface\Binaries\Win64\LibertyCity.exe")).Id);
        }

        [Fact]
        public void ScanOfAnUnknownGameTicksOnlyModNamesAndSkipsItselfAndStock()
        {
            // Tool.exe is passed as the scanner's own path and left out. data.rpf and Old Mod
            // Backups are expected to be absent. Stuff and notes.dat come back unticked with the
            // cautious reason, and dinput8.dll comes back ticked.
            string dir = TestFolders.Make("Tool.exe", "dinput8.dll", "notes.dat", "data.rpf", @"Stuff\", @"Old Mod Backups\");
            GameProfile game = Games.MakeGeneric(dir);
            string notOnList = "Not on the built-in list for " + game.Name + ". Could be a game file: check it before moving (unticked)";
            Assert.Equal(new[] { "Stuff|False|" + notOnList, "dinput8.dll|True|ASI loader", "notes.dat|False|" + notOnList },
                Scan(dir, game, null, Path.Combine(dir, "Tool.exe")));
        }

        [Fact]
        public void ScanFindsTheProfilesModPathsAndDeepScansByName()
        {
            string win64 = @"Gameface\Binaries\Win64\";
            // The profile's scripts folder under Win64 and the deeper helper.asi are ticked, while
            // readme.txt and the exe are not listed. The expected paths are written with
            // backslashes, so the test assumes Windows separators.
            string dir = TestFolders.Make(win64 + "LibertyCity.exe", win64 + @"scripts\", win64 + "helper.asi", win64 + "readme.txt");
            Assert.Equal(new[] { win64 + "scripts|True|Script mods folder (ScriptHook / .NET / ASI scripts) (inside game folder)",
                Path.Combine("Gameface", "Binaries", "Win64", "helper.asi") + "|True|ASI plugin (inside game folder)" },
                Scan(dir, Profile("gta3de"), null));
        }

        [Fact]
        public void ScanAgainstSteamsListSkipsStockAndSearchesStockFolders()
        {
            // bonus is a stock folder, so the scan looks inside it and reports only m.dat.
            // extra.bin counts as stock from the list alone, and added.txt is flagged as an
            // unshipped text file.
            string dir = TestFolders.Make("GTAIV.exe", "extra.bin", "added.txt", @"bonus\s.dat", @"bonus\m.dat");
            var steam = new SteamFileList();
            steam.Files.UnionWith(new[] { "GTAIV.exe", "extra.bin", Path.Combine("bonus", "s.dat") });
            steam.Dirs.Add("bonus");
            GameProfile game = Profile("gtaiv");
            Assert.Equal(new[] { "added.txt|True|Text file not shipped with the game",
                Path.Combine("bonus", "m.dat") + "|True|Not in Steam's file list for " + game.Name + " (added by a mod)" }, Scan(dir, game, steam));
        }

        [Fact]
        public void SteamWarningDependsOnProfileAndFolder()
        {
            string lib = @"D:\Lib\steamapps\common\GTA IV";
            GameProfile generic = Games.MakeGeneric(@"C:\Games\Foo");
            // A generic profile warns only when no Steam list was loaded, and eflc returns its
            // profile's own warning. gtaiv warns outside a steamapps\common path and stays silent
            // inside one.
            Assert.StartsWith("This game wasn't recognised", Games.SteamWarning(generic, lib, null));
            Assert.Null(Games.SteamWarning(generic, lib, new SteamFileList()));
            Assert.Equal(Profile("eflc").SteamWarning, Games.SteamWarning(Profile("eflc"), lib, null));
            Assert.Contains("isn't a Steam install", Games.SteamWarning(Profile("gtaiv"), @"C:\Games\GTA IV", null));
            Assert.Null(Games.SteamWarning(Profile("gtaiv"), lib, null));
        }

        static byte[] Field(int tag, byte[] body)
        {
            // Writes a tag byte, a one-byte length, then the body. The length is cast to a byte,
            // so a body must stay under 256 bytes.
            return new[] { (byte)tag, (byte)body.Length }.Concat(body).ToArray();
        }

        /// <summary>A depot manifest: the payload block with one entry per name, then a metadata block.</summary>
        static byte[] Manifest(bool encrypted, params string[] names)
        {
            // Each name becomes a field holding a name field, with any trailing slash trimmed.
            // After it come 0x18 and a flag byte that is 64 for a name ending in a slash and 0
            // otherwise.
            byte[] payload = names.SelectMany(n => Field(0x0A, Field(0x0A, Encoding.UTF8.GetBytes(n.TrimEnd('/')))
                .Concat(new byte[] { 0x18, (byte)(n.EndsWith("/") ? 64 : 0) }).ToArray())).ToArray();
            byte[] meta = { 0x20, (byte)(encrypted ? 1 : 0) };
            // Builds two blocks, each a four-byte constant and a four-byte length in front of its
            // bytes. The metadata block carries the encrypted flag as 1 or 0.
            return BitConverter.GetBytes(0x71F617D0u).Concat(BitConverter.GetBytes(payload.Length)).Concat(payload)
                .Concat(BitConverter.GetBytes(0x1F4812BEu)).Concat(BitConverter.GetBytes(meta.Length)).Concat(meta).ToArray();
        }

        /// <summary>A library whose app manifest lists one depot per manifest given; a null one is missing from the depotcache.</summary>
        static string SteamLibrary(params byte[][] manifests)
        {
            string root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(Path.Combine(root, "steamapps"));
            Directory.CreateDirectory(Path.Combine(root, "depotcache"));
            string depots = string.Empty;
            for (int d = 0; d < manifests.Length; d++)
            {
                // Depots are numbered from 12211 up, all with manifest 555, so the first writes
                // depotcache\12211_555.manifest. A null entry is still listed here but gets no
                // file.
                depots += "\t\t\"" + (12211 + d) + "\"\n\t\t{\n\t\t\t\"manifest\"\t\t\"555\"\n\t\t}\n";
                if (manifests[d] != null) File.WriteAllBytes(Path.Combine(root, "depotcache", (12211 + d) + "_555.manifest"), manifests[d]);
            }
            // The app manifest names app 12210 with install folder Game. The returned game folder
            // is never created on disk.
            File.WriteAllText(Path.Combine(root, "steamapps", "appmanifest_12210.acf"), "\"AppState\"\n{\n\t\"appid\"\t\t\"12210\"\n" +
                "\t\"installdir\"\t\t\"Game\"\n\t\"InstalledDepots\"\n\t{\n" + depots + "\t}\n}\n");
            return root + @"\steamapps\common\Game";
        }

        [Fact]
        public void SteamFileListReadsTheLibrarysManifests()
        {
            string dir = SteamLibrary(Manifest(false, "GTAIV.exe", "pc/", "pc/x.rpf"));
            // A trailing separator on the folder is accepted. Names given with forward slashes
            // come back with backslashes, folders go into Dirs, and Source counts only the two
            // files.
            SteamFileList steam = SteamFileList.TryLoad(dir + @"\", Profile("gtaiv"));
            Assert.Equal(12210, steam.AppId);
            Assert.Equal(new[] { "GTAIV.exe", @"pc\x.rpf" }, steam.Files.OrderBy(f => f));
            Assert.Equal(new[] { "pc" }, steam.Dirs);
            Assert.Equal("Steam's file list (2 stock files)", steam.Source);

            // TryLoad returns null in four cases: the gtav profile on this library, encrypted
            // names, a folder outside any library, and a second depot that is missing or
            // encrypted.
            Assert.Null(SteamFileList.TryLoad(dir, Profile("gtav")));
            Assert.Null(SteamFileList.TryLoad(SteamLibrary(Manifest(true, "GTAIV.exe")), Profile("gtaiv")));
            Assert.Null(SteamFileList.TryLoad(TestFolders.Make("GTAIV.exe"), Profile("gtaiv")));
            // a second depot whose manifest is missing or has encrypted names leaves the list incomplete
            Assert.Null(SteamFileList.TryLoad(SteamLibrary(Manifest(false, "GTAIV.exe"), null), Profile("gtaiv")));
            Assert.Null(SteamFileList.TryLoad(SteamLibrary(Manifest(false, "GTAIV.exe"), Manifest(true, "pc/german.rpf")), Profile("gtaiv")));
        }

        [Fact]
        public void MovePathMovesAFileAndAFolderIntoNewFolders()
        {
            // to resolves to a folder named Out beside Game. Neither x nor y exists beforehand, so
            // MovePath has to create them.
            string dir = TestFolders.Make("a.asi", @"mods\b\c.txt"), to = Path.Combine(dir, "..", "Out");
            Backup.MovePath(Path.Combine(dir, "a.asi"), Path.Combine(to, "x", "a.asi"), false);
            Backup.MovePath(Path.Combine(dir, "mods"), Path.Combine(to, "y", "mods"), true);
            Assert.True(File.Exists(Path.Combine(to, "x", "a.asi")));
            Assert.True(File.Exists(Path.Combine(to, "y", "mods", "b", "c.txt")));
            Assert.Empty(Directory.GetFileSystemEntries(dir));
        }
    }
}
