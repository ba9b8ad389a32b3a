/*
 * Holds the built-in per-game profiles and the tests that recognise a game folder and judge which
 * names count as stock. Games.All is built once by Build, which fills each profile with detection
 * files, stock folder and file sets and store details. Build then merges the shared installer
 * names into every profile except gtaiv and eflc. Detect walks All in list order and returns the
 * first profile whose Matches accepts the folder, so the order of the list.Add calls settles ties.
 * MakeGeneric builds a fallback profile when nothing matches, and IsStockByPattern and
 * SteamWarning supply the name test and the restore warning for whichever profile is in use.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace GTAIVModRemover
{
    // -----------------------------------------------------------------------------------------
    // Per-game knowledge base. Strategy (same for every supported game):
    //   1. Keep only files that are SHIPPED with the game:
    //        a) everything under the game's own data folders (rpf/pak/img/... archives, stock
    //           DLCs, movies).
    //        b) the stock files listed for that game, for names everywhere else.
    //   2. Everything else is classed as a "probable mod" and the user gets a checklist before
    //      anything is touched, so a legit patch we didn't know about just gets missed rather
    //      than removed without asking.
    // -----------------------------------------------------------------------------------------
    public class GameProfile
    {
        /// <summary>
        /// BackupFolder is only a folder name: the built-in profiles give it as a literal, while
        /// MakeGeneric derives it from the picked folder's name.
        /// </summary>
        public string Id, Name, BackupFolder;
        /// <summary>
        /// Matches needs at least one entry to exist, tested as a path relative to the game folder,
        /// so an entry may reach into subfolders, as the umake profiles do with
        /// Gameface\Binaries\Win64\&lt;exe&gt;; an empty array means the profile can never match.
        /// </summary>
        public string[] DetectFiles = new string[0];   // a file proving this game's folder (detection + rough ID)
        /// <summary>
        /// Every entry must exist as a directory; an empty array requires nothing, because All over
        /// an empty array is true.
        /// </summary>
        public string[] RequireDirs = new string[0];   // folders that must exist too
        /// <summary>
        /// If any entry exists the profile is rejected, so eflc never claims a folder that also
        /// holds GTAIV.exe; an empty array rejects nothing.
        /// </summary>
        public string[] ExcludeFiles = new string[0];  // a file that means "not this game, even if exe names match"
        /// <summary>
        /// Created per instance with a case-insensitive comparer, but Build hands some profiles the
        /// same set object, so a union into that set reaches every profile sharing it.
        /// </summary>
        public HashSet<string> RootFolders = Set();    // folders at the game root that are all stock data
        public HashSet<string> RootFiles = Set();      // loose files at the game root that are shipped stock
        public string[] DeepScanFolders = new string[0]; // folders to search recursively for shipped archives
        public string[] ModPaths = new string[0];      // paths (relative) that prove a given mod is installed
        public HashSet<string> StockAnywhere = Set();  // names stock anywhere in the tree (Miles audio etc.)
        /// <summary>
        /// Matches returns false at once for a Generic profile, so Detect can never pick one; such
        /// profiles come only from MakeGeneric.
        /// </summary>
        public bool Generic = false;                   // run-anything profile for unrecognised folders
        public bool TrustedStockList = false;          // exact stock file list is known for this game
        /// <summary>
        /// Stays 0 for gta1, gta2 and manhunt2, which set no appid.
        /// </summary>
        public int SteamAppId = 0;                     // Steam appid of the base game (0 = not on Steam)
        /// <summary>
        /// When this is false, SteamWarning returns this profile's SteamWarning text before looking
        /// at the install path at all.
        /// </summary>
        public bool OnSteamStore = true;               // was this game ever sold on Steam? (Steam can restore it)
        public string SteamWarning;                    // text shown before touching the files
        /// <summary>
        /// Only the gtaiv profile sets this in Build.
        /// </summary>
        public string VerifyNote;                      // what happened after verifying

        /// <summary>
        /// Compares with OrdinalIgnoreCase, so "Movies" and "movies" both find the same entry, and
        /// listing both spellings in one call leaves a single entry; with no items it returns an
        /// empty set.
        /// </summary>
        public static HashSet<string> Set(params string[] items)
        {
            return new HashSet<string>(items, StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Checks run so that cheap rejections come first: a Generic profile, a null or empty path
        /// or a missing folder returns false before any file is probed. Then at least one
        /// DetectFiles entry must exist, every RequireDirs entry must exist, and no ExcludeFiles
        /// entry may exist. For example, a folder with GTA5.exe and GTA5_Enhanced.exe passes the
        /// detect test for gtav but is turned away by its exclusion.
        /// </summary>
        public bool Matches(string dir)
        {
            if (Generic || string.IsNullOrEmpty(dir) || !Directory.Exists(dir)) return false;
            if (!DetectFiles.Any(f => File.Exists(Path.Combine(dir, f)))) return false;
            if (!RequireDirs.All(d => Directory.Exists(Path.Combine(dir, d)))) return false;
            if (ExcludeFiles.Any(f => File.Exists(Path.Combine(dir, f)))) return false;
            return true;
        }
    }

    public static class Games
    {
        /// <summary>
        /// Composite format string with one {0} slot for the game name, filled through
        /// string.Format by the gta3, gtavc and gtasa profiles.
        /// </summary>
        const string DelistedClassic =
            "The original {0} was removed from sale on Steam (and the Rockstar Store) in late 2021, when the " +
            "Definitive Edition came out. If it isn't already in your Steam library, Steam can't verify or " +
            "re-download it, so files moved out can only come back from this tool's backup. Keep the backup folder " +
            "until you're sure the game runs.";

        // files found just about everywhere in this family of games
        static readonly HashSet<string> CommonRootFolders = GameProfile.Set(
            "_CommonRedist", "CommonRedist", "Redistributables", "Redist", "Installers",
            "DirectX", "vcredist", "Support", "Manuals", "Manual", "ReadMe", "Docs",
            "BattlEye", "EasyAntiCheat", "Engine", "Movies", "movies", "audio");
        /// <summary>
        /// Loose root files merged into every profile except gtaiv and eflc at the end of Build;
        /// they are added only to RootFiles and never to DetectFiles, so they have no effect on
        /// detection.
        /// </summary>
        static readonly HashSet<string> CommonRootFiles = GameProfile.Set(
            "steam_api.dll", "steam_api64.dll", "steam_appid.txt", "installscript.vdf",
            "installscript_sdk.vdf", "index.bin", "title.rgl", "desktop.ini", "uninstall.exe",
            "uninstall.dat", "unins000.exe", "unins000.dat", "ReadMe.txt", "ReadMe.rtf",
            "ReadMe.htm", "ReadMe.html", "EULA.txt", "EULA.rtf", "License.txt", "License.rtf",
            "binkw32.dll", "bink2w64.dll", "PlayRockstarGame.exe");

        // Miles sound system files
        static readonly string[] MilesFiles = { "mp3dec.asi", "mssa3d.m3d", "mssa3d2.m3d", "mssds3d.m3d", "mssds3dh.m3d",
            "mssds3ds.m3d", "mssdx7.m3d", "mssdx7sh.m3d", "mssdx7sl.m3d", "mssdx7sn.m3d", "msseax.m3d",
            "msseax2.m3d", "msseax3.m3d", "mssfast.m3d", "mssrsx.m3d", "msssoft.m3d", "reverb3.flt",
            "mssv12.asi", "mssv24.asi", "mssv29.asi", "mssmp3.asi", "mssogg.asi" };

        // ---------------- built-in profiles ----------------
        public static readonly List<GameProfile> All = Build();

        /// <summary>
        /// The order of the list.Add calls is the order in which Detect tries the profiles. Each
        /// profile gets its own sets except where a local set is reused: g4Dirs and g4Files serve
        /// gtaiv and eflc, and saRootFolders serves gta3, gtavc and gtasa. Editing one of those
        /// locals therefore changes every profile that uses it.
        /// </summary>
        static List<GameProfile> Build()
        {
            var list = new List<GameProfile>();

            // ---------- GTA IV ----------
            var g4Dirs = GameProfile.Set("common", "pc", "TLAD", "TBoGT", "audio", "movies", "Movies",
                "_CommonRedist", "CommonRedist", "Redistributables", "Installers", "DirectX", "vcredist",
                "Support", "Manuals", "ReadMe", "Docs");
            // The same set instance becomes eflc's RootFiles, so a name added here counts as stock
            // for both profiles.
            var g4Files = GameProfile.Set(
                "GTAIV.exe", "PlayGTAIV.exe", "LaunchGTAIV.exe", "GTAIVLauncher.exe",
                "EFLC.exe", "LaunchEFLC.exe", "PlayEFLC.exe",
                "binkw32.dll", "paul.dll", "steam_api.dll", "steam_appid.txt",
                "installscript.vdf", "installscript_sdk.vdf", "index.bin", "title.rgl",
                "uninstall.exe", "uninstall.dat", "unins000.exe", "unins000.dat",
                "ReadMe.txt", "ReadMe.rtf", "ReadMe.htm", "EULA.txt", "EULA.rtf", "License.txt",
                "License.rtf", "desktop.ini", "gtaEncoder.exe", "metadata.dat", "MTLX.dll", "GTAIV.exe.config");
            // Placed before eflc, so a folder holding GTAIV.exe together with pc and common stops
            // here; eflc's ExcludeFiles turns such a folder away as well. This profile receives
            // none of the common names at the end of Build.
            list.Add(new GameProfile
            {
                Id = "gtaiv",
                Name = "GTA IV / Complete Edition",
                BackupFolder = "GTAIV Mod Backups",
                DetectFiles = new[] { "GTAIV.exe" },
                RequireDirs = new[] { "pc", "common" },
                RootFolders = g4Dirs,
                RootFiles = g4Files,
                DeepScanFolders = new[] { "common", "pc", "TLAD", "TBoGT" },
                TrustedStockList = true,
                SteamAppId = 12210,
                VerifyNote = "Note: if you downgraded the game to 1.0.8 / 1.0.7, Steam will update it back " +
                             "to the latest Complete Edition."
            });

            // ---------- standalone EFLC ----------
            // EFLC still has a Steam AppID (12220) even though it's off the store now.
            list.Add(new GameProfile
            {
                Id = "eflc",
                Name = "GTA: Episodes from Liberty City (standalone)",
                BackupFolder = "EFLC Mod Backups",
                DetectFiles = new[] { "EFLC.exe" },
                RequireDirs = new[] { "pc", "common" },
                ExcludeFiles = new[] { "GTAIV.exe" },
                RootFolders = g4Dirs,
                RootFiles = g4Files,
                DeepScanFolders = new[] { "common", "pc", "TLAD", "TBoGT" },
                TrustedStockList = true,
                SteamAppId = 12220,
                OnSteamStore = false,
                SteamWarning = "The standalone Episodes from Liberty City was removed from sale on Steam in " +
                               "2020 (it is now part of GTA IV: The Complete Edition). If this copy isn't in " +
                               "your Steam library, Steam can't verify or re-download it. Keep the backup " +
                               "folder until you're sure the game runs."
            });

            // ---------- Definitive Editions (Unreal .pak layout) ----------
            Func<string, string, string, int, GameProfile> umake = (id, name, exe, app) => new GameProfile
            {
                Id = id, Name = name, BackupFolder = id.ToUpperInvariant() + " Mod Backups",
                DetectFiles = new[] { @"Gameface\Binaries\Win64\" + exe },
                RootFolders = GameProfile.Set("Gameface", "Engine"),
                RootFiles = GameProfile.Set(exe),
                DeepScanFolders = new[] { "Gameface", "Engine" },
                ModPaths = new[] { @"Gameface\Content\Paks\~mods", @"Gameface\Binaries\Win64\scripts",
                    @"Gameface\Binaries\Win64\plugins", @"Gameface\Binaries\Win64\dinput8.dll",
                    @"Gameface\Binaries\Win64\dsound.dll", @"Gameface\Binaries\Win64\xinput1_3.dll",
                    @"Gameface\Binaries\Win64\dxgi.dll", @"Gameface\Binaries\Win64\d3d11.dll",
                    @"Gameface\Binaries\Win64\d3d12.dll" },
                SteamAppId = app
            };
            // Each call makes an independent profile. For "gta3de" the backup folder becomes
            // "GTA3DE Mod Backups", detection looks for Gameface\Binaries\Win64\LibertyCity.exe,
            // and RootFiles starts with just that executable. No RequireDirs or ExcludeFiles are
            // set, and OnSteamStore keeps its default of true.
            list.Add(umake("gta3de", "GTA III - Definitive Edition", "LibertyCity.exe", 1546970));
            list.Add(umake("gtavcde", "GTA Vice City - Definitive Edition", "ViceCity.exe", 1546990));
            list.Add(umake("gtasade", "GTA San Andreas - Definitive Edition", "SanAndreas.exe", 1547000));

            // ---------- GTA III / Vice City / San Andreas (Miles sound) ----------
            var saRootFolders = GameProfile.Set("anim", "audio", "data", "models", "movies", "mp3",
                "mss", "skins", "txd", "text", "ReadMe", "Movies", "Audio", "Icons");

            // With no RequireDirs, gta3.exe alone at the root is enough to pick this profile.
            // Because saRootFolders is the same object for gta3, gtavc and gtasa, the loop at the
            // end of Build unions the common folders into it three times, and every pass after the
            // first changes nothing.
            list.Add(new GameProfile
            {
                Id = "gta3",
                Name = "GTA III (original)",
                BackupFolder = "GTA3 Mod Backups",
                DetectFiles = new[] { "gta3.exe" },
                RootFolders = saRootFolders,
                RootFiles = GameProfile.Set("gta3.exe", "gta3.ico", "eax.dll", "eaxman.dll", "ogg.dll",
                    "vorbis.dll", "vorbisfile.dll", "gta3.dat", "set.dat"),
                DeepScanFolders = new[] { "data", "models", "anim", "audio", "txd", "text" },
                StockAnywhere = GameProfile.Set(MilesFiles),
                SteamAppId = 12100,
                OnSteamStore = false,
                SteamWarning = string.Format(DelistedClassic, "GTA III")
            });

            // Any of the three executable names identifies this profile, but only together with a
            // data folder; without data the folder falls through to the later profiles.
            list.Add(new GameProfile
            {
                Id = "gtavc",
                Name = "GTA Vice City (original)",
                BackupFolder = "GTAVC Mod Backups",
                DetectFiles = new[] { "gta-vc.exe", "gta_vc.exe", "testapp.exe" },
                RequireDirs = new[] { "data" },
                RootFolders = saRootFolders,
                RootFiles = GameProfile.Set("gta-vc.exe", "gta_vc.exe", "testapp.exe", "gta-vc.ico", "eax.dll",
                    "eaxman.dll", "ogg.dll", "vorbis.dll", "vorbisfile.dll"),
                DeepScanFolders = new[] { "data", "models", "anim", "audio", "txd", "text" },
                StockAnywhere = GameProfile.Set(MilesFiles),
                SteamAppId = 12110,
                OnSteamStore = false,
                SteamWarning = string.Format(DelistedClassic, "GTA Vice City")
            });

            // Both the hyphen and the underscore spellings of the executable are accepted for
            // detection and counted as stock.
            list.Add(new GameProfile
            {
                Id = "gtasa",
                Name = "GTA San Andreas (original)",
                BackupFolder = "GTASA Mod Backups",
                DetectFiles = new[] { "gta_sa.exe", "gta-sa.exe" },
                RootFolders = saRootFolders,
                RootFiles = GameProfile.Set("gta_sa.exe", "gta-sa.exe", "eax.dll", "ogg.dll", "vorbis.dll",
                    "vorbisFile.dll", "vorbisHooked.dll", "stream.ini", "gta_sa.ico",
                    "Rockstar Games Social Club.lnk"),
                DeepScanFolders = new[] { "data", "models", "anim", "audio", "text" },
                StockAnywhere = GameProfile.Set(MilesFiles),
                SteamAppId = 12120,
                OnSteamStore = false,
                SteamWarning = string.Format(DelistedClassic, "GTA San Andreas")
            });

            // ---------- GTA V Enhanced ----------
            list.Add(new GameProfile
            {
                Id = "gtav-enhanced",
                Name = "GTA V Enhanced",
                BackupFolder = "GTAV Enhanced Mod Backups",
                DetectFiles = new[] { "GTA5_Enhanced.exe" },
                RootFolders = GameProfile.Set("update", "x64", "BattlEye"),
                RootFiles = GameProfile.Set("GTA5_Enhanced.exe", "PlayGTAV.exe", "GTAVLauncher.exe",
                    "GTAVLanguageSelect.exe", "version.txt", "common.rpf"),
                DeepScanFolders = new[] { "update", "x64" },
                SteamAppId = 3240220
            });

            // ---------- GTA V Legacy ----------
            list.Add(new GameProfile
            {
                Id = "gtav",
                Name = "GTA V Legacy",
                BackupFolder = "GTAV Mod Backups",
                DetectFiles = new[] { "GTA5.exe", "PlayGTAV.exe" },
                ExcludeFiles = new[] { "GTA5_Enhanced.exe" },
                RootFolders = GameProfile.Set("update", "x64", "BattlEye"),
                RootFiles = GameProfile.Set("GTA5.exe", "PlayGTAV.exe", "GTAVLauncher.exe",
                    "GTAVLanguageSelect.exe", "version.txt", "NvPmApi.Core.win64.dll"),
                DeepScanFolders = new[] { "update", "x64" },
                SteamAppId = 271590
            });

            // ---------- Red Dead Redemption 2 ----------
            list.Add(new GameProfile
            {
                Id = "rdr2",
                Name = "Red Dead Redemption 2",
                BackupFolder = "RDR2 Mod Backups",
                DetectFiles = new[] { "RDR2.exe" },
                RootFolders = GameProfile.Set("x64", "update", "BattlEye", "Redistributables"),
                RootFiles = GameProfile.Set("RDR2.exe", "PlayRDR2.exe", "Launcher.exe", "anim_0.rpf",
                    "NvLowLatencyVk.dll", "dlss.rpf", "shaders_x64.rpf"),
                DeepScanFolders = new[] { "x64", "update" },
                SteamAppId = 1174180
            });

            // ---------- Red Dead Redemption (original) ----------
            list.Add(new GameProfile
            {
                Id = "rdr",
                Name = "Red Dead Redemption",
                BackupFolder = "RDR Mod Backups",
                DetectFiles = new[] { "RDR.exe" },
                RootFolders = GameProfile.Set("game", "Redistributables"),
                RootFiles = GameProfile.Set("RDR.exe", "PlayRDR.exe"),
                DeepScanFolders = new[] { "game" },
                SteamAppId = 2668510
            });

            // ---------- Max Payne 3 ----------
            list.Add(new GameProfile
            {
                Id = "mp3",
                Name = "Max Payne 3",
                BackupFolder = "MaxPayne3 Mod Backups",
                DetectFiles = new[] { "MaxPayne3.exe", "PlayMaxPayne3.exe" },
                RootFolders = GameProfile.Set("assets", "audio", "dlc", "pc", "update", "Redistributables"),
                RootFiles = GameProfile.Set("MaxPayne3.exe", "PlayMaxPayne3.exe", "MaxPayne3Launcher.exe",
                    "bink2w32.dll", "bink2w64.dll", "socialclub.dll"),
                DeepScanFolders = new[] { "assets", "pc", "update", "dlc" },
                SteamAppId = 204100
            });

            // ---------- Max Payne / Max Payne 2 ----------
            list.Add(new GameProfile
            {
                Id = "mp2",
                Name = "Max Payne 2",
                BackupFolder = "MaxPayne2 Mod Backups",
                DetectFiles = new[] { "MaxPayne2.exe" },
                RootFiles = GameProfile.Set("MaxPayne2.exe", "e2mfc.dll", "rlmfc.dll", "X_Video.dll",
                    "X_Video_D3D.dll", "binkw32.dll", "ijl15.dll", "mfc71.dll", "msvcr71.dll", "msvcp71.dll"),
                SteamAppId = 12150
            });
            // No RootFolders or DeepScanFolders are set, so after Build this profile's RootFolders
            // hold only the common installer folders.
            list.Add(new GameProfile
            {
                Id = "mp1",
                Name = "Max Payne",
                BackupFolder = "MaxPayne Mod Backups",
                DetectFiles = new[] { "MaxPayne.exe" },
                RootFiles = GameProfile.Set("MaxPayne.exe", "e2mfc.dll", "rlmfc.dll", "X_Video.dll",
                    "X_Video_D3D.dll", "binkw32.dll", "ijl15.dll"),
                SteamAppId = 12140
            });

            // ---------- Bully : Scholarship Edition (Miles sound) ----------
            list.Add(new GameProfile
            {
                Id = "bully",
                Name = "Bully: Scholarship Edition",
                BackupFolder = "Bully Mod Backups",
                DetectFiles = new[] { "Bully.exe" },
                RootFolders = GameProfile.Set("Audio", "DAT", "Objects", "Scripts", "Stream", "Textures",
                    "Cuts", "Shaders", "Act", "Peds", "World", "Nis", "_CommonRedist"),
                RootFiles = GameProfile.Set("Bully.exe", "binkw32.dll", "mss32.dll", "eax.dll"),
                StockAnywhere = GameProfile.Set(MilesFiles),
                SteamAppId = 12200
            });

            // ---------- L.A. Noire ----------
            list.Add(new GameProfile
            {
                Id = "lanoire",
                Name = "L.A. Noire",
                BackupFolder = "LANoire Mod Backups",
                DetectFiles = new[] { "LANoire.exe" },
                RootFolders = GameProfile.Set("final", "x64", "dlc", "Redistributables"),
                RootFiles = GameProfile.Set("LANoire.exe", "LANLauncher.exe", "LANoire_X64.exe"),
                DeepScanFolders = new[] { "final" },
                SteamAppId = 110800
            });

            // ---------- Manhunt / Manhunt 2 ----------
            list.Add(new GameProfile
            {
                Id = "manhunt",
                Name = "Manhunt",
                BackupFolder = "Manhunt Mod Backups",
                DetectFiles = new[] { "manhunt.exe" },
                RootFolders = GameProfile.Set("audio", "data", "levels", "global", "movies", "pictures"),
                RootFiles = GameProfile.Set("manhunt.exe"),
                StockAnywhere = GameProfile.Set(MilesFiles),
                SteamAppId = 12130
            });
            // Manhunt 2 was never on Steam and has no known Steam AppID: OnSteamStore = false makes the
            // scan warn the user that only the tool's own backup (or a disc copy) can bring the files back.
            list.Add(new GameProfile
            {
                Id = "manhunt2",
                Name = "Manhunt 2",
                BackupFolder = "Manhunt2 Mod Backups",
                DetectFiles = new[] { "Manhunt2.exe" },
                RootFolders = GameProfile.Set("audio", "data", "levels", "global", "movies"),
                RootFiles = GameProfile.Set("Manhunt2.exe"),
                OnSteamStore = false,
                SteamWarning = "Manhunt 2 has never been sold on Steam, so Steam can't verify or re-download it. " +
                               "Files moved out can only come back from this tool's backup (or your disc). " +
                               "Keep the backup folder until you're sure the game runs."
            });

            // ---------- Midnight Club II ----------
            list.Add(new GameProfile
            {
                Id = "mc2",
                Name = "Midnight Club II",
                BackupFolder = "MidnightClub2 Mod Backups",
                DetectFiles = new[] { "mc2.exe" },
                RootFiles = GameProfile.Set("mc2.exe"),
                StockAnywhere = GameProfile.Set(MilesFiles),
                SteamAppId = 12160,
                OnSteamStore = false,
                SteamWarning = "Midnight Club II is no longer sold on Steam. If it isn't already in your Steam " +
                               "library, Steam can't verify or re-download it. Keep the backup folder until " +
                               "you're sure the game runs."
            });

            // ---------- GTA 2 / GTA 1 (loose-file games) ----------
            list.Add(new GameProfile
            {
                Id = "gta2",
                Name = "GTA 2",
                BackupFolder = "GTA2 Mod Backups",
                DetectFiles = new[] { "gta2.exe" },
                RootFolders = GameProfile.Set("data", "player", "manual", "test"),
                RootFiles = GameProfile.Set("gta2.exe", "gta2 manager.exe", "dmavideo.dll", "d3ddll.dll",
                    "dmavideo.dll", "Mss32.dll"),
                StockAnywhere = GameProfile.Set(MilesFiles),
                OnSteamStore = false,
                SteamWarning = "GTA 2 isn't sold on Steam (it was a free 'Rockstar Classics' download), so " +
                               "Steam can't verify or re-download it. Keep the backup folder until you're " +
                               "sure the game runs."
            });
            // Neither RootFiles nor SteamAppId is set, so the only stock root files are the common
            // ones added below, and SteamAppId stays 0.
            list.Add(new GameProfile
            {
                Id = "gta1",
                Name = "Grand Theft Auto (1997) / London",
                BackupFolder = "GTA1 Mod Backups",
                DetectFiles = new[] { "Grand Theft Auto.exe", "gtawin.exe", "gta.exe" },
                RootFolders = GameProfile.Set("gtadata", "data"),
                OnSteamStore = false,
                SteamWarning = "The original Grand Theft Auto isn't sold on Steam (it was a free 'Rockstar " +
                               "Classics' download), so Steam can't verify or re-download it. Keep the backup " +
                               "folder until you're sure the game runs."
            });

            // add the generic installer/packaging folders and files to every profile
            foreach (var p in list)
            {
                // For gtaiv and eflc the Where predicate is false for every folder, so the union
                // adds nothing, and every other profile gets all the common folders. Skipping
                // these two leaves the shared g4Dirs and g4Files sets exactly as listed.
                p.RootFolders.UnionWith(CommonRootFolders.Where(f => p.Id != "gtaiv" && p.Id != "eflc"));
                if (p.Id != "gtaiv" && p.Id != "eflc") p.RootFiles.UnionWith(CommonRootFiles);
            }
            return list;
        }

        /// <summary>
        /// Returns the first profile in All that matches, or null when none does. A folder holding
        /// both GTA5_Enhanced.exe and GTA5.exe reaches gtav-enhanced first and is returned there;
        /// gtav would reject it anyway through its ExcludeFiles.
        /// </summary>
        public static GameProfile Detect(string dir)
        {
            foreach (var p in All) if (p.Matches(dir)) return p;
            return null;
        }

        /// <summary>Run-anything profile for an unrecognised folder picked on purpose.</summary>
        public static GameProfile MakeGeneric(string dir)
        {
            // TrimEnd strips trailing backslashes, so "C:\Games\Foo\" yields "Foo" rather than an
            // empty name; dir must not be null, since TrimEnd is called on it directly.
            string folder = Path.GetFileName(dir.TrimEnd('\\'));
            // An empty result, for example from an empty dir, falls back to "Game", which gives
            // the backup folder "Game Mod Backups".
            if (string.IsNullOrEmpty(folder)) folder = "Game";
            // The Id lowercases the folder name and turns each run of characters outside a-z and
            // 0-9 into a single underscore, so "My Game 2!" becomes "generic_my_game_2_"; Name and
            // BackupFolder keep the original spelling.
            var p = new GameProfile
            {
                Id = "generic_" + Regex.Replace(folder.ToLowerInvariant(), @"[^a-z0-9]+", "_"),
                Name = "Unrecognised game (" + folder + ")",
                BackupFolder = folder + " Mod Backups",
                Generic = true
            };
            // A generic profile counts only the common folder and file names as stock at the root.
            p.RootFolders.UnionWith(CommonRootFolders);
            p.RootFiles.UnionWith(CommonRootFiles);
            return p;
        }

        /// <summary>
        /// The ^ and $ anchors wrap a single alternation, so the whole name has to fit one branch,
        /// and case is ignored. For example, "x64a.rpf" fits the archive-extension branch,
        /// "vcruntime140_1.dll" fits vcruntime\d+(_\d)?, and "gta5_be.exe" fits .*_be\.exe, while
        /// "scripthookv.dll" fits none of them.
        /// </summary>
        static readonly Regex StockPattern = new Regex(
            @"^(.*\.(rpf|img|dir|pak|bik|bk2|big|wad|xpak|xm|sbr|ltx)|" +
            @"oo2core.*\.dll|amd_.*\.dll|ffx_.*\.dll|nvngx.*\.dll|sl\..*\.dll|gfsdk.*\.dll|" +
            @"d3dcompiler_\d+\.dll|d3dcsx_\d+\.dll|eossdk.*\.dll|libxess.*\.dll|" +
            @"nvlowlatency.*\.dll|gpuperfapi.*\.dll|nvpmapi.*\.dll|mss32\.dll|mss64\.dll|" +
            @"msvcp\d+\.dll|msvcr\d+\.dll|vcruntime\d+(_\d)?\.dll|concrt\d+\.dll|.*_be\.exe)$",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);

        /// <summary>True for names that are stock in these games regardless of where they sit.</summary>
        public static bool IsStockByPattern(string name)
        {
            return StockPattern.IsMatch(name);
        }

        /// <summary>True if the folder lies inside a Steam library (steamapps\common).</summary>
        public static bool IsSteamInstall(string dir)
        {
            // The match needs a backslash on both sides, so "D:\Lib\steamapps\common\Game"
            // matches. A path that ends at "\steamapps\common" with nothing after it does not
            // match, and neither does one written with forward slashes. A null path returns false,
            // and case is ignored.
            return dir != null && dir.IndexOf(@"\steamapps\common\", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>Warning text (or null) about what Steam can/cannot restore for this game+folder.</summary>
        public static string SteamWarning(GameProfile p, string dir, SteamFileList steam)
        {
            // The rules are tried in order and the first that applies wins: generic profiles, then
            // profiles flagged as off the store, then installs outside a Steam library. The steam
            // argument is consulted only here, where a non-null list suppresses the warning for a
            // generic profile.
            if (p.Generic)
            {
                return steam != null ? null :
                    "This game wasn't recognised and no Steam file list was found for it. Only well-known " +
                    "mod files are ticked; check everything else yourself. If it isn't a Steam game, Steam " +
                    "can't restore files for it, so keep the backup.";
            }
            // The profile's fixed text comes back whatever the path, so an off-store game that
            // sits inside a Steam library still gets its warning.
            if (!p.OnSteamStore)
            {
                return p.SteamWarning;
            }
            // Reached only by store-listed profiles, for which the warning depends solely on the
            // folder path.
            if (!IsSteamInstall(dir))
            {
                return "This copy of " + p.Name + " isn't a Steam install (Rockstar Launcher, Epic, disc or " +
                       "another store). Steam can't verify or re-download it: use that launcher's own " +
                       "'Verify' option, or keep the backup folder until you're sure the game runs.";
            }
            // Null means no warning: a store-listed game inside steamapps\common.
            return null;
        }
    }
}
