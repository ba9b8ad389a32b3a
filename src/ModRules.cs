/*
 * Classifies a single file or folder name as a likely add-on and gives it a short label.
 * LooksLikeMod and Describe both lowercase the name and test their rules in a fixed order,
 * stopping at the first hit, so earlier rules hide later ones. Describe does not consult
 * LooksLikeMod or the sets above it, so a flagged name may still end up with one of the generic
 * fallback labels. ModEntry carries one flagged item with its paths, size, reason and default tick
 * state.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace GTAIVModRemover
{
    public static class ModRules
    {
        /// <summary>
        /// Directory names flagged by LooksLikeMod; the comparer ignores case, so "MenyooStuff" is
        /// found as well.
        /// </summary>
        static readonly HashSet<string> ModDirs = GameProfile.Set(
            "scripts", "plugins", "modloader", "cleo", "enbseries", "reshade-shaders", "reshade-presets",
            "mods", "~mods", "lml", "menyooStuff", "backup", "backups", "SilentPatch", "asi", "asiloader",
            "ScriptHookVDotNet", "trainerv", "openiv");

        /// <summary>
        /// Exact file names flagged as mods, checked only after the profile's StockAnywhere set has
        /// had its say.
        /// </summary>
        static readonly HashSet<string> ModFiles = GameProfile.Set(
            "dinput8.dll", "dsound.dll", "winmm.dll", "version.dll", "xlive.dll", "d3d8.dll", "d3d9.dll", "d3d10.dll", "d3d11.dll",
            "d3d12.dll", "dxgi.dll", "ddraw.dll", "xinput1_3.dll", "xinput1_4.dll", "xinput9_1_0.dll",
            "msacm32.dll", "wininet.dll", "winhttp.dll", "dxvk.conf", "d3d9_enb.dll", "enblocal.ini",
            "enbseries.ini", "commandline.txt", "trainerv.ini", "trainerv.asi", "openiv.asi", "vfs.asi",
            "nativetrainer.asi", "menyoo.asi", "vorbisHooked_orig.dll", "ultimateasiloader.txt");

        /// <summary>
        /// Entries carry a leading dot because Path.GetExtension returns one, so "mod.asi" gives
        /// ".asi".
        /// </summary>
        public static readonly HashSet<string> ForeignExtensions = GameProfile.Set(
            ".asi", ".log", ".bak", ".orig", ".backup", ".old", ".cs", ".vb", ".lua", ".ahk", ".py",
            ".7z", ".zip", ".rar", ".cleo", ".cs4", ".fxt");

        public static readonly HashSet<string> UntickedByDefault = GameProfile.Set("commandline.txt");

        /// <summary>
        /// For directories only ModDirs or the words "mod backup" count, so a backup folder such as
        /// "GTAIV Mod Backups" is flagged. For files, StockAnywhere is tested first: with a profile
        /// that holds the Miles files, "mssv12.asi" returns false even though .asi is a foreign
        /// extension. After that come exact names, then prefixes and substrings, and the extension
        /// last; "scripthookv.dll" is caught by its prefix, and "readme.txt" falls through to
        /// false.
        /// </summary>
        public static bool LooksLikeMod(string name, bool isDir, GameProfile p)
        {
            string low = name.ToLowerInvariant();
            if (isDir) return ModDirs.Contains(low) || low.Contains("mod backup");
            if (p.StockAnywhere.Contains(low)) return false; // stock everywhere in THIS game (e.g. Miles files)
            if (ModFiles.Contains(low)) return true;
            if (low.StartsWith("scripthook") || low.StartsWith("enb") || low.StartsWith("reshade") ||
                low.Contains("fusionfix") || low.Contains("zolikapatch") || low.Contains("silentpatch") ||
                low.Contains("widescreenfix") || low.Contains("xliveless") || low.StartsWith("cleo"))
                return true;
            return ForeignExtensions.Contains(Path.GetExtension(low));
        }

        /// <summary>
        /// The label comes from the first rule that fits. Directories switch on the lowercased
        /// name, which is why the case is spelled "menyoostuff". For files, specific tool names
        /// come before generic ones: "scripthookvdotnet.dll" stops at the .NET branch before the
        /// plain scripthook one. "dxgi.dll" gets the ReShade label because it is not in the
        /// graphics-hook list that comes first.
        /// </summary>
        public static string Describe(string name, bool isDir)
        {
            string low = name.ToLowerInvariant();
            string ext = isDir ? string.Empty : Path.GetExtension(low);
            if (isDir)
            {
                switch (low)
                {
                    case "scripts": return "Script mods folder (ScriptHook / .NET / ASI scripts)";
                    case "plugins": return "Plugins folder (FusionFix / ASI plugins)";
                    case "update": return "Update folder (FusionFix / file overloads)";
                    case "modloader": return "Mod Loader folder";
                    case "cleo": return "CLEO scripts folder";
                    case "enbseries": return "ENB folder";
                    case "reshade-shaders": case "reshade-presets": return "ReShade folder";
                    case "mods": return "Mods folder (OpenIV / mod overloads)";
                    case "~mods": return "Unreal Engine .pak mods folder";
                    case "lml": return "Lenny's Mod Loader folder";
                    case "menyoostuff": return "Menyoo trainer folder";
                    case "backup": case "backups": return "Mod tool backup folder";
                    default: return "Folder not part of the stock game";
                }
            }
            if (low.Contains("fusionfix")) return "FusionFix";
            if (low.Contains("zolikapatch")) return "ZolikaPatch";
            if (low.Contains("silentpatch")) return "SilentPatch";
            if (low.Contains("widescreenfix")) return "Widescreen fix";
            if (low.StartsWith("scripthookvdotnet")) return "ScriptHookV .NET";
            if (low.StartsWith("scripthookrdr2")) return "ScriptHook RDR2";
            if (low.StartsWith("scripthook")) return "ScriptHook";
            // The length check keeps a bare ".cs" name out, while "car.cs", six characters long,
            // is labelled CLEO.
            if (low.StartsWith("cleo") || (ext == ".cs" && low.Length > 3)) return "CLEO";
            if (low == "openiv.asi") return "OpenIV mods-folder loader";
            if (low == "vfs.asi") return "Lenny's Mod Loader";
            if (low.Contains("xliveless") || low == "xlive.dll") return "XLiveLess / ASI loader";
            if (low == "dinput8.dll" || low == "dsound.dll" || low == "winmm.dll" || low == "version.dll" ||
                low == "xinput1_3.dll" || low == "winhttp.dll" || low == "wininet.dll" || low == "msacm32.dll")
                return "ASI loader";
            if (low == "d3d9.dll" || low == "d3d8.dll" || low == "d3d11.dll" || low == "d3d12.dll" ||
                low == "ddraw.dll")
                return "ENB / DXVK / ReShade / wrapper graphics hook";
            if (low == "dxvk.conf") return "DXVK config";
            if (low.StartsWith("enb") || low == "d3d9_enb.dll") return "ENB file";
            if (low.StartsWith("reshade") || low == "dxgi.dll") return "ReShade file";
            if (low == "commandline.txt") return "Launch options file (made by you, not the game). Unticked by default";
            // Only names that matched none of the rules above reach these extension fallbacks.
            if (ext == ".asi") return "ASI plugin";
            if (ext == ".ini") return "Config file left by a mod";
            if (ext == ".log") return "Log file left by a mod";
            if (ext == ".dll") return "DLL not shipped with the game";
            if (ext == ".exe") return "Program not shipped with the game";
            if (ext == ".txt") return "Text file not shipped with the game";
            return "File not part of the stock game";
        }
    }

    /// <summary>
    /// Holds one flagged path ready for listing; DefaultChecked starts true unless the creator sets
    /// it otherwise.
    /// </summary>
    public class ModEntry
    {
        public string FullPath;
        public string RelativePath;
        public bool IsDirectory;
        public long Size;
        public string Reason;
        public bool DefaultChecked = true;
    }
}
