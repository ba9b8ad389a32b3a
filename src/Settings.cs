/*
 * Stores per-user settings as plain text files in a folder under Local AppData: the game path, one
 * keep list per game id, and four lines of music settings. The load methods catch every error and
 * return null, an empty set or defaults. SaveKeepList and OpenFolder let exceptions reach the
 * caller, while the other saves swallow them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace GTAIVModRemover
{
    public static class Settings
    {
        static string Dir { get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "GTAIV_Mod_Remove_Tool"); } }
        static string PathFile { get { return Path.Combine(Dir, "gamepath.txt"); } }
        /// <summary>
        /// The gtaiv id keeps the plain keeplist.txt name; any other id, say x, uses
        /// keeplist_x.txt.
        /// </summary>
        static string KeepFile(string gameId) { return Path.Combine(Dir, gameId == "gtaiv" ? "keeplist.txt" : "keeplist_" + gameId + ".txt"); }

        public static string LoadGamePath() { try { return File.Exists(PathFile) ? File.ReadAllText(PathFile).Trim() : null; } catch { return null; } }
        public static void SaveGamePath(string p) { try { Directory.CreateDirectory(Dir); File.WriteAllText(PathFile, p); } catch { } }

        public static HashSet<string> LoadKeepList(string gameId)
        {
            var set = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            // Blank lines are skipped and entries are trimmed; duplicates collapse in the
            // case-insensitive set.
            try { string f = KeepFile(gameId); if (File.Exists(f)) foreach (string l in File.ReadAllLines(f)) if (l.Trim().Length > 0) set.Add(l.Trim()); } catch { }
            return set;
        }
        /// <summary>
        /// The list is written sorted, one entry per line.
        /// </summary>
        public static void SaveKeepList(string gameId, HashSet<string> s) { Directory.CreateDirectory(Dir); File.WriteAllLines(KeepFile(gameId), s.OrderBy(x => x).ToArray()); }

        //background music
        static string MusicFile { get { return Path.Combine(Dir, "music.txt"); } }
        public static string[] LoadMusic()
        {
            // Lines in order are music path, on flag, loop flag and volume; the defaults are no
            // path, on, loop and 60. Missing lines keep their defaults, lines past the fourth are
            // ignored, and values are returned unparsed.
            var r = new string[] { string.Empty, "1", "1", "60" };
            try { if (File.Exists(MusicFile)) { string[] l = File.ReadAllLines(MusicFile); for (int i = 0; i < l.Length && i < 4; i++) r[i] = l[i]; } } catch { }
            return r;
        }
        public static void SaveMusic(string path, bool on, bool loop, int vol)
        {
            try { Directory.CreateDirectory(Dir); File.WriteAllLines(MusicFile, new string[] { path ?? string.Empty, on ? "1" : "0", loop ? "1" : "0", vol.ToString() }); } catch { }
        }

        public static void OpenFolder()
        {
            Directory.CreateDirectory(Dir);
            System.Diagnostics.Process.Start("explorer.exe", "\"" + Dir + "\"");
        }
    }
}
