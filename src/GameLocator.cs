/*
 * Collects candidate folders from three places: Rockstar registry entries, Steam library common
 * folders, and the Rockstar and Epic folders under Program Files. It then asks Games.Detect which
 * game profile, if any, each folder holds. Candidates are normalized with GetFullPath and
 * deduplicated ignoring case before detection, so a folder reached by two routes is reported once.
 * Each source has its own catch, so a failure in one keeps the results from the others.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Win32;

namespace GTAIVModRemover
{
    public class FoundGame
    {
        public GameProfile Game;
        public string Dir;
        /// <summary>
        /// Text shown when the entry is displayed as a string: game name, spaces, then the folder.
        /// </summary>
        public override string ToString() { return Game.Name + "    " + Dir; }
    }

    /// <summary>
    /// Finds installed Rockstar games through the Rockstar registry keys, the Steam library folders and the default install folders.
    /// </summary>
    public static class GameLocator
    {
        public static List<FoundGame> FindAll()
        {
            var candidates = new List<string>();

            //1) Rockstar Games registry keys
            string[] regRoots = { @"SOFTWARE\WOW6432Node\Rockstar Games", @"SOFTWARE\Rockstar Games" };
            // Both the 32-bit registry view path and the plain path are read. Under each, every
            // subkey is checked for four install-path value names, and each value found is added
            // with its quotes trimmed, along with its direct subfolders.
            foreach (string root in regRoots)
            {
                try
                {
                    using (RegistryKey rs = Registry.LocalMachine.OpenSubKey(root))
                    {
                        if (rs == null) continue;
                        foreach (string sub in rs.GetSubKeyNames())
                        {
                            using (RegistryKey k = rs.OpenSubKey(sub))
                            {
                                if (k == null) continue;
                                foreach (string val in new[] { "InstallFolder", "InstallLocation", "InstallDir", "Path" })
                                {
                                    string v = k.GetValue(val) as string;
                                    if (!string.IsNullOrEmpty(v)) { candidates.Add(v.Trim('"')); AddChildren(candidates, v.Trim('"')); }
                                }
                            }
                        }
                    }
                }
                catch { }
            }

            //2) Steam library folders
            try
            {
                using (RegistryKey k = Registry.CurrentUser.OpenSubKey(@"Software\Valve\Steam"))
                {
                    string steam = k == null ? null : k.GetValue("SteamPath") as string;
                    if (steam != null)
                    {
                        // SteamPath is stored with forward slashes. libraryfolders.vdf is read
                        // line by line: a line like "path" "D:\\Lib" splits on quotes into five
                        // parts with the path at index 3, and its doubled backslashes are halved.
                        List<string> roots = new List<string> { steam.Replace('/', '\\') };
                        string vdf = Path.Combine(steam, @"steamapps\libraryfolders.vdf");
                        if (File.Exists(vdf))
                            foreach (string line in File.ReadAllLines(vdf))
                            {
                                string t = line.Trim();
                                if (t.StartsWith("\"path\"", StringComparison.OrdinalIgnoreCase))
                                {
                                    string[] parts = t.Split('"');
                                    if (parts.Length >= 4) roots.Add(parts[3].Replace("\\\\", "\\"));
                                }
                            }
                        // Depth 2 adds each folder under steamapps\common and the subfolders one
                        // level below it.
                        foreach (string r in roots) AddChildren(candidates, Path.Combine(r, @"steamapps\common"), 2);
                    }
                }
            }
            catch { }

            //3) default install folders
            foreach (string pf in new[] { Environment.GetEnvironmentVariable("ProgramFiles"), Environment.GetEnvironmentVariable("ProgramFiles(x86)") })
            {
                if (string.IsNullOrEmpty(pf)) continue;
                // Rockstar Games is searched two levels deep and Epic Games one level.
                AddChildren(candidates, Path.Combine(pf, "Rockstar Games"), 2);
                AddChildren(candidates, Path.Combine(pf, "Epic Games"), 1);
            }

            var results = new List<FoundGame>();
            var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (string c in candidates)
            {
                string dir;
                // Paths that GetFullPath rejects are skipped. Trailing backslashes are removed so
                // C:\G\ and C:\G dedupe as one.
                try { dir = Path.GetFullPath(c).TrimEnd('\\'); } catch { continue; }
                if (!seen.Add(dir)) continue;
                GameProfile g = Games.Detect(dir);
                if (g != null) results.Add(new FoundGame { Game = g, Dir = dir });
            }
            // Results are sorted by game name.
            return results.OrderBy(f => f.Game.Name).ToList();
        }

        /// <summary>
        /// Adds the subfolders of dir, and when depth is above 1, their subfolders down that many
        /// levels. A folder that does not exist adds nothing, and an error partway through keeps
        /// what was already added.
        /// </summary>
        static void AddChildren(List<string> list, string dir, int depth = 1)
        {
            try
            {
                if (!Directory.Exists(dir)) return;
                foreach (string d in Directory.GetDirectories(dir))
                {
                    list.Add(d);
                    if (depth > 1) AddChildren(list, d, depth - 1);
                }
            }
            catch { }
        }
    }
}
