/*
 * Builds the list of probable mods in a game folder from the game's profile, the user's keep list,
 * the tool's own path and an optional Steam stock list. Scan makes three passes: top-level
 * entries, then the profile's known mod paths, then a recursive walk of selected folders. Every
 * pass adds through one helper that drops a relative path already added, so the earliest pass
 * wins. Whether an entry starts ticked depends on what is known: with a Steam list or a trusted
 * profile list, anything not stock is ticked; otherwise only names that look like mods are.
 * Results come back with folders first, then sorted by path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace GTAIVModRemover
{
    public static class Scanner
    {
        /// <param name="steam">The game's own file list from Steam, or null when the install has none (Epic, Rockstar Launcher, a cracked copy, Steam's cache cleared).</param>
        public static List<ModEntry> Scan(string gameDir, GameProfile game, HashSet<string> keepList, string selfPath, SteamFileList steam)
        {
            var result = new List<ModEntry>();
            var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            var di = new DirectoryInfo(gameDir);

            // Top-level folders judged stock are not listed but collected here, and they become
            // the deep-scan roots when a Steam list exists.
            var stockFolders = new List<string>();   //stock folders, searched in the deep scan
            string notOnList = "Not on the built-in list for " + game.Name + ". Could be a game file: check it before moving (unticked)";
            // seen is keyed on RelativePath, ignoring case.
            Action<ModEntry> add = e => { if (seen.Add(e.RelativePath)) result.Add(e); };

            //1) files and folders sitting directly in the game folder
            foreach (var d in di.GetDirectories())
            {
                // A folder is stock if the profile names it or Steam's folder set contains it.
                bool stockFolder = game.RootFolders.Contains(d.Name) || (steam != null && steam.HasDir(d.Name));
                if (stockFolder) { stockFolders.Add(d.Name); continue; }
                if (keepList.Contains(d.Name)) continue;
                // Folders whose names end in " Mod Backups" are never listed.
                if (d.Name.EndsWith(" Mod Backups", StringComparison.OrdinalIgnoreCase)) continue;
                bool looks = ModRules.LooksLikeMod(d.Name, true, game);
                // Folders not judged a mod are still listed, but unticked and with the notOnList
                // warning as their reason.
                bool isMod = game.TrustedStockList || steam != null || looks;
                add(new ModEntry { FullPath = d.FullName, RelativePath = d.Name, IsDirectory = true, Size = DirSize(d),
                    Reason = isMod ? ModRules.Describe(d.Name, true) : notOnList, DefaultChecked = isMod });
            }

            foreach (var f in di.GetFiles())
            {
                // Files are filtered in this order: profile root names and anywhere-stock names,
                // Steam's file list, name patterns (only without Steam or a trusted list), the
                // keep list, then the running executable itself.
                if (game.RootFiles.Contains(f.Name) || game.StockAnywhere.Contains(f.Name)) continue;     //stock root files
                if (steam != null && steam.HasFile(f.Name)) continue;
                if (steam == null && !game.TrustedStockList && Games.IsStockByPattern(f.Name)) continue;  //stock files matched by name pattern
                if (keepList.Contains(f.Name)) continue;
                if (selfPath != null && string.Equals(f.FullName, selfPath, StringComparison.OrdinalIgnoreCase)) continue;
                bool looks = ModRules.LooksLikeMod(f.Name, false, game);
                // Names in UntickedByDefault get the normal reason but start unticked.
                bool isMod = (game.TrustedStockList || steam != null || looks) && !ModRules.UntickedByDefault.Contains(f.Name);
                add(new ModEntry { FullPath = f.FullName, RelativePath = f.Name, IsDirectory = false, Size = f.Length,
                    Reason = game.TrustedStockList || steam != null || looks ? ModRules.Describe(f.Name, false) : notOnList, DefaultChecked = isMod });
            }

            //2) the game's own mod locations
            foreach (string relPath in game.ModPaths)
            {
                // ModPaths entries are relative paths that may be files or folders. Entries absent
                // on disk, on the keep list or in Steam's list are skipped.
                string full = Path.Combine(gameDir, relPath);
                bool isDir = Directory.Exists(full);
                if (!isDir && !File.Exists(full)) continue;
                if (keepList.Contains(relPath)) continue;
                if (steam != null && (isDir ? steam.HasDir(relPath) : steam.HasFile(relPath))) continue;
                add(new ModEntry { FullPath = full, RelativePath = relPath, IsDirectory = isDir, Size = isDir ? DirSize(new DirectoryInfo(full)) : new FileInfo(full).Length,
                    Reason = ModRules.Describe(Path.GetFileName(relPath), isDir) + " (inside game folder)" });
            }

            //3) deep scan: anything inside the folders mods use, that is not stock. With a Steam list the folders to look in are the ones that hold stock files.
            var deepFolders = steam != null ? (IEnumerable<string>)stockFolders : game.DeepScanFolders;
            // Length of the game path plus its separator. For C:\G\ the trimmed C:\G is 4
            // characters, so prefix is 5 and C:\G\a\b.dat becomes a\b.dat.
            int prefix = gameDir.TrimEnd('\\').Length + 1;
            foreach (string folder in deepFolders)
            {
                string path = Path.Combine(gameDir, folder);
                if (!Directory.Exists(path)) continue;
                foreach (var f in SafeEnumerateFiles(path))
                {
                    string rel = f.FullName.Substring(prefix);
                    // Files under a folder already listed are skipped, because moving that folder
                    // moves them too.
                    if (result.Any(e => e.IsDirectory && rel.StartsWith(e.RelativePath + "\\", StringComparison.OrdinalIgnoreCase))) continue;
                    // With a Steam list, stock files are dropped. With a trusted list, only
                    // ForeignExtensions types are kept. Otherwise a file's name must look like a
                    // mod.
                    if (steam != null) { if (steam.HasFile(rel)) continue; }
                    else if (game.TrustedStockList)
                    {
                        //only file types that no stock game file uses
                        if (!ModRules.ForeignExtensions.Contains(Path.GetExtension(f.Name))) continue;
                    }
                    else if (!ModRules.LooksLikeMod(f.Name, false, game)) continue;
                    if (game.StockAnywhere.Contains(f.Name)) continue;
                    if (keepList.Contains(rel)) continue;
                    add(new ModEntry { FullPath = f.FullName, RelativePath = rel, IsDirectory = false, Size = f.Length, Reason = steam != null
                        ? "Not in Steam's file list for " + game.Name + " (added by a mod)"
                        : ModRules.Describe(f.Name, false) + " (inside game folder)" });
                }
            }

            // Folders sort before files, then entries sort by relative path ignoring case.
            return result.OrderBy(e => e.IsDirectory ? 0 : 1).ThenBy(e => e.RelativePath, StringComparer.OrdinalIgnoreCase).ToList();
        }

        /// <summary>Walks a directory tree, skipping folders it cannot read and junction points.</summary>
        static IEnumerable<FileInfo> SafeEnumerateFiles(string dir)
        {
            // Walks depth-first with an explicit stack and yields lazily. A folder that throws
            // while being listed contributes nothing and its subfolders are not visited. Folders
            // with the ReparsePoint attribute are not entered, which keeps junction loops out of
            // the walk.
            var stack = new Stack<string>();
            stack.Push(dir);
            while (stack.Count > 0)
            {
                string cur = stack.Pop();
                FileInfo[] files = new FileInfo[0];
                DirectoryInfo[] dirs = new DirectoryInfo[0];
                try
                {
                    var d = new DirectoryInfo(cur);
                    files = d.GetFiles();
                    dirs = d.GetDirectories();
                }
                catch { }
                foreach (var f in files) yield return f;
                foreach (var d in dirs) if ((d.Attributes & FileAttributes.ReparsePoint) == 0) stack.Push(d.FullName);
            }
        }

        public static long DirSize(DirectoryInfo d)
        {
            long n = 0;
            // A file whose Length throws adds nothing, and an empty or unreadable tree gives 0.
            foreach (var f in SafeEnumerateFiles(d.FullName)) try { n += f.Length; } catch { }
            return n;
        }
    }
}
