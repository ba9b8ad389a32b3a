/*
 * Holds fixed name lists for the stock game's top-level files and folders, the folders worth
 * scanning one level deeper, the extensions that never ship, and the names left unticked, plus a
 * lookup that labels a flagged item. Every set compares names case-insensitively, so "PC" matches
 * "pc". Describe takes a bare name and a folder flag and returns one label; it never checks
 * whether the item is stock.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace GTAIVModRemover
{
    // Knows what ships with the stock game, so we can spot what
    // a mod left behind.
    public static class StockList
    {
        /// <summary>
        /// Because the comparer ignores case, "movies" and "Movies" are one entry; the second Add
        /// returns false and is skipped without error.
        /// </summary>
        public static readonly HashSet<string> RootFolders =
            new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "common", "pc", "TLAD", "TBoGT",
            "audio", "movies", "Movies",
            "_CommonRedist", "CommonRedist", "Redistributables",
            "Installers", "DirectX", "vcredist", "Support",
            "Manuals", "ReadMe", "Docs"
        };

        /// <summary>
        /// Matched by whole file name, so a renamed copy of a stock file is not treated as stock.
        /// </summary>
        public static readonly HashSet<string> RootFiles =
            new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "GTAIV.exe", "PlayGTAIV.exe", "LaunchGTAIV.exe", "GTAIVLauncher.exe",
            "EFLC.exe", "LaunchEFLC.exe", "PlayEFLC.exe",
            "binkw32.dll", "paul.dll", "steam_api.dll", "steam_appid.txt",
            "installscript.vdf", "installscript_sdk.vdf",
            "index.bin", "title.rgl",
            "uninstall.exe", "uninstall.dat", "unins000.exe", "unins000.dat",
            "ReadMe.txt", "ReadMe.rtf", "ReadMe.htm", "EULA.txt", "EULA.rtf",
            "License.txt", "License.rtf", "desktop.ini",
            "gtaEncoder.exe", "metadata.dat", "MTLX.dll", "GTAIV.exe.config"
        };

        // Folders where a mod can sit a level down (common/data/levels, pc/level...).
        public static readonly string[] DeepScanFolders = { "common", "pc", "TLAD", "TBoGT" };

        // Files that can never be part of the stock game whatever folder they are in
        public static readonly HashSet<string> ForeignExtensions =
            new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            ".asi", ".log", ".bak", ".orig", ".backup", ".old", ".cs", ".vb",
            ".lua", ".ahk", ".py", ".7z", ".zip", ".rar"
        };

        // Shown for anything flagged.
        public static string Describe(string name, bool isDir)
        {
            // Lowercased once with the invariant culture, so every later check compares against
            // lowercase literals whatever the user's locale.
            string low = name.ToLowerInvariant();
            // Folders get an empty extension, so the extension checks below never apply to them;
            // "ScriptHookIV.dll" gives ".dll".
            string ext = isDir ? string.Empty : Path.GetExtension(low);

            if (isDir)
            {
                switch (low)
                {
                    case "scripts": return "Script mods folder (ScriptHook / .NET scripts)";
                    case "plugins": return "Plugins folder (FusionFix / ASI plugins)";
                    case "update": return "Update folder (FusionFix / file overloads)";
                    case "modloader": return "Mod loader folder";
                    case "enbseries": return "ENB folder";
                    case "reshade-shaders": return "ReShade folder";
                    case "mods": return "Mods folder";
                    case "backup": case "backups":
                        return "Mod tool backup folder";
                }
                // Any folder name missing from the switch falls through to this generic label.
                return "Folder not part of the stock game";
            }

            // Name checks run before extension checks and the first match wins, so "FusionFix.asi"
            // is labelled "FusionFix", not "ASI plugin".
            if (low.Contains("fusionfix")) return "FusionFix";
            if (low.Contains("zolikapatch")) return "ZolikaPatch";
            if (low.StartsWith("scripthook")) return "ScriptHook";
            if (low.Contains("xliveless") || low == "xlive.dll")
                return "XLiveLess / ASI loader";
            if (low == "dinput8.dll" || low == "dsound.dll" ||
                low == "winmm.dll" || low == "version.dll")
                return "ASI loader";
            if (low == "d3d9.dll") return "ENB / DXVK / ReShade graphics hook";
            if (low == "dxvk.conf") return "DXVK config";
            // "d3d9_enb.dll" needs its own test because it does not start with "enb".
            if (low.StartsWith("enb") || low == "d3d9_enb.dll") return "ENB file";
            if (low.StartsWith("reshade") || low == "dxgi.dll") return "ReShade file";
            // The same name appears in UntickedByDefault; this line only supplies its label.
            if (low == "commandline.txt")
                return "Launch options file (made by you, not the game). Unticked by default";

            // Reached only when no name rule matched; "mymod.ini" gives "Config file left by a
            // mod".
            if (ext == ".asi") return "ASI plugin";
            if (ext == ".ini") return "Config file left by a mod";
            if (ext == ".log") return "Log file left by a mod";
            if (ext == ".dll") return "DLL not shipped with the game";
            if (ext == ".exe") return "Program not shipped with the game";
            if (ext == ".txt") return "Text file not shipped with the game";
            return "File not part of the stock game";
        }

        // Unticked by default - never removed unless you tick it
        public static readonly HashSet<string> UntickedByDefault =
            new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "commandline.txt"
        };
    }
}
