/*
 * Builds the set of stock files for a Steam install of a game, so the scanner can treat anything
 * outside it as added. SteamFileList.Load works out the Steam library and install folder from the
 * game path and reads the matching appmanifest .acf files to get the installed depot and manifest
 * ids. It then finds each depot's manifest in a depotcache folder and hands the bytes to
 * ManifestReader. ManifestReader walks the protobuf wire format by hand and returns path and
 * folder pairs, which Load turns into game-relative Files and Dirs sets. Any failure along the way
 * ends with TryLoad returning null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.Win32;

namespace GTAIVModRemover
{
    /// <summary>
    /// Steam lists the files it installs for a game: every depot's manifest is a list of {file name, folder flag} pairs. A file on disk that is not on that list was put there by something else.
    /// </summary>
    public class SteamFileList
    {
        public string Source;                  //what we read it from, for the report
        public int AppId;
        /// <summary>
        /// Both sets compare case-insensitively, so a stock file found on disk as X64A.RPF still
        /// matches a lower-case manifest entry.
        /// </summary>
        public HashSet<string> Files = new HashSet<string>(StringComparer.OrdinalIgnoreCase);   //game-relative, eg x64a.rpf\levels\gta4\...
        /// <summary>
        /// Holds entries flagged as folders in a manifest plus every parent folder of any stock
        /// entry, so a folder holding any stock file counts as stock.
        /// </summary>
        public HashSet<string> Dirs = new HashSet<string>(StringComparer.OrdinalIgnoreCase);    //folders that exist because of stock files, eg x64a.rpf

        public bool HasFile(string rel) { return Files.Contains(rel); }
        public bool HasDir(string rel) { return Dirs.Contains(rel); }

        /// <summary>Null when there is no Steam data for this install (Epic, Rockstar Launcher, a cracked copy, or Steam/depotcache has been cleared since install).</summary>
        public static SteamFileList TryLoad(string gameDir, GameProfile game)
        {
            // Trailing backslashes are trimmed so the path split in Load sees no empty last
            // segment. Any exception, such as an unreadable manifest or bad protobuf, becomes
            // null, the same answer as having no Steam data.
            try { return Load(gameDir.TrimEnd('\\'), game); } catch { return null; }
        }

        static SteamFileList Load(string gameDir, GameProfile game)
        {
            int i = gameDir.IndexOf(@"\steamapps\common\", StringComparison.OrdinalIgnoreCase);
            // Only paths inside a Steam library's steamapps\common folder qualify.
            if (i < 0) return null;
            // For D:\Lib\steamapps\common\Game\Sub this gives steamRoot D:\Lib, installDir Game
            // and sub Sub\, the prefix later stripped from manifest paths. When the game path is
            // the install folder itself, sub is empty.
            string steamRoot = gameDir.Substring(0, i);
            string rest = gameDir.Substring(i + @"\steamapps\common\".Length);
            int slash = rest.IndexOf('\\');
            string installDir = slash < 0 ? rest : rest.Substring(0, slash);
            string sub = slash < 0 ? string.Empty : rest.Substring(slash + 1) + "\\";    //reached via an sdkbase symlink

            //which depots belong to this game, and at which manifest id
            var depots = new List<KeyValuePair<string, string>>();   //depot id, manifest id
            int appId = 0;
            // Every app manifest in the library is read, and only those whose installdir equals
            // the install folder name are used; depots from every match are collected.
            foreach (string acf in Directory.GetFiles(Path.Combine(steamRoot, "steamapps"), "appmanifest_*.acf"))
            {
                string text = File.ReadAllText(acf);
                if (Vdf(text, "installdir") == null || !string.Equals(Vdf(text, "installdir"), installDir, StringComparison.OrdinalIgnoreCase)) continue;
                int.TryParse(Vdf(text, "appid") ?? string.Empty, out appId);
                int start = text.IndexOf("\"InstalledDepots\"", StringComparison.OrdinalIgnoreCase);
                if (start < 0) continue;
                List<string> toks = Tokens(text.Substring(start));
                string key = null;
                int depth = 0;
                // Index 0 is the InstalledDepots key itself. Tokens at depth 1 are depot ids, and
                // at depth 2 the token after manifest is that depot's manifest id. The loop stops
                // when a closing brace brings depth back to zero.
                for (int k = 1; k < toks.Count; k++)
                {
                    string t = toks[k];
                    if (t == "{") { depth++; continue; }
                    if (t == "}") { if (--depth <= 0) break; continue; }
                    if (depth == 1) { key = t; continue; }   //depot id
                    if (depth == 2 && string.Equals(t, "manifest", StringComparison.OrdinalIgnoreCase) && k + 1 < toks.Count)
                        depots.Add(new KeyValuePair<string, string>(key, toks[++k]));
                }
            }
            // With no installed depots there is nothing to compare the folder against.
            if (depots.Count == 0) return null;

            //where the manifests sit: the library's depotcache, then the Steam client's own
            var cacheDirs = new List<string> { Path.Combine(steamRoot, "depotcache") };
            // The Steam client's own path comes from the current user's registry and is stored
            // with forward slashes, hence the Replace. A missing key or failed read leaves only
            // the library cache.
            try
            {
                using (RegistryKey k = Registry.CurrentUser.OpenSubKey(@"Software\Valve\Steam"))
                {
                    string other = k == null ? null : k.GetValue("SteamPath") as string;
                    if (other != null) cacheDirs.Add(Path.Combine(other.Replace('/', '\\'), "depotcache"));
                }
            }
            catch { }

            var list = new SteamFileList();
            int used = 0;
            foreach (var d in depots)
            {
                foreach (string cache in cacheDirs)
                {
                    // Manifests are named <depot id>_<manifest id>.manifest. The first cache
                    // folder holding one is used, and the break after reading stops the search for
                    // that depot.
                    string man = Path.Combine(cache, d.Key + "_" + d.Value + ".manifest");
                    if (!File.Exists(man)) continue;
                    var files = ManifestReader.ReadFileNames(File.ReadAllBytes(man));
                    if (files == null) break;    //file names are encrypted
                    foreach (var f in files)
                    {
                        // Manifest paths use / and may start with one; they become backslash paths
                        // relative to the depot root.
                        string rel = f.Key.Replace('/', '\\').TrimStart('\\');
                        // When the game folder is a subfolder of the install, only entries under
                        // sub are kept, and they are made relative to the game folder.
                        if (sub.Length > 0)
                        {
                            if (!rel.StartsWith(sub, StringComparison.OrdinalIgnoreCase)) continue;
                            rel = rel.Substring(sub.Length);
                        }
                        if (rel.Length == 0) continue;
                        if (f.Value) list.Dirs.Add(rel); else list.Files.Add(rel);
                        // Adds every parent folder. For a\b\c.dat, s finds the backslash at 3
                        // giving a\b, then the one at 1 giving a, then LastIndexOf returns -1 and
                        // the loop ends.
                        for (int s = rel.LastIndexOf('\\'); s > 0; s = rel.LastIndexOf('\\', s - 1))
                            list.Dirs.Add(rel.Substring(0, s));
                    }
                    // Counts the depots whose manifest was actually read. A depot whose manifest is
                    // missing or encrypted is not counted, and then the list is incomplete.
                    used++;
                    break;
                }
            }
            if (used < depots.Count || list.Files.Count == 0) return null;
            // A non-generic profile needs at least one of its DetectFiles among the stock files.
            if (!game.Generic && !game.DetectFiles.Any(f => list.Files.Contains(f))) return null;   //the depots are for something else

            // appId holds the value from the last matching .acf that was read.
            list.AppId = appId;
            list.Source = "Steam's file list (" + list.Files.Count + " stock files)";
            return list;
        }

        /// <summary>The token that follows key in a VDF file.</summary>
        static string Vdf(string text, string key)
        {
            // Searches the whole token stream rather than one section. It returns the token after
            // the first case-insensitive match of key, or null when key is absent or is the last
            // token.
            List<string> toks = Tokens(text);
            for (int i = 0; i + 1 < toks.Count; i++)
                if (string.Equals(toks[i], key, StringComparison.OrdinalIgnoreCase)) return toks[i + 1];
            return null;
        }

        /// <summary>
        /// Splits VDF text into brace tokens and quoted strings and drops everything else,
        /// including whitespace. Inside quotes a backslash makes the next character literal, so a
        /// value written as C:\\Games yields C:\Games. An unclosed quote runs to the end of the
        /// text.
        /// </summary>
        static List<string> Tokens(string text)
        {
            var list = new List<string>();
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (c == '{' || c == '}') { list.Add(c.ToString()); continue; }
                if (c != '"') continue;
                var sb = new StringBuilder();
                for (i++; i < text.Length && text[i] != '"'; i++)
                {
                    if (text[i] == '\\' && i + 1 < text.Length) { i++; sb.Append(text[i]); }
                    else sb.Append(text[i]);
                }
                list.Add(sb.ToString());
            }
            return list;
        }
    }

    /// <summary>
    /// A Steam depot manifest: a list of every file the game installed, stored as protobuf. We need only the file names and which entries are folders, so this is a small protobuf reader, no schema or library.
    /// </summary>
    public static class ManifestReader
    {
        /// <summary>
        /// Each block begins with one of these 32-bit values followed by a 32-bit length.
        /// </summary>
        const uint PayloadMagic = 0x71F617D0;
        const uint MetadataMagic = 0x1F4812BE;

        /// <summary>One entry per file or folder: game-relative path (/ separators, no leading slash) and whether it is a folder. Null when the manifest is encrypted.</summary>
        public static List<KeyValuePair<string, bool>> ReadFileNames(byte[] data)
        {
            // Expected layout: payload magic, payload length and payload bytes, then optionally
            // metadata magic, metadata length and metadata bytes. The integers are read in the
            // machine's byte order.
            if (data.Length < 8 || BitConverter.ToUInt32(data, 0) != PayloadMagic) return null;
            int payloadLen = BitConverter.ToInt32(data, 4);
            if (payloadLen <= 0 || 8 + payloadLen > data.Length) return null;

            //fail safe: if the metadata says encrypted, admit nothing
            int m = 8 + payloadLen;
            // If any metadata field 4 holds a non-zero varint, the names are treated as encrypted
            // and null is returned. A missing or malformed metadata header skips this check.
            if (m + 8 <= data.Length && BitConverter.ToUInt32(data, m) == MetadataMagic)
            {
                int mLen = BitConverter.ToInt32(data, m + 4);
                if (mLen > 0 && m + 8 + mLen <= data.Length)
                    foreach (var f in Fields(data, m + 8, m + 8 + mLen))
                        if (f.Num == 4 && f.Varint != 0) return null;
            }

            var result = new List<KeyValuePair<string, bool>>();
            // Each top-level field 1 that is length-delimited is one file entry. Inside it, field
            // 1 holds the UTF-8 name and field 3 the flag bits. Entries without a name are
            // dropped.
            foreach (var f in Fields(data, 8, 8 + payloadLen))
            {
                if (f.Num != 1 || f.Start < 0) continue;
                string name = null;
                ulong flags = 0;
                foreach (var c in Fields(data, f.Start, f.End))
                {
                    if (c.Num == 1 && c.Start >= 0) name = Encoding.UTF8.GetString(data, c.Start, c.End - c.Start);
                    else if (c.Num == 3) flags = c.Varint;   //64 = directory
                }
                if (!string.IsNullOrEmpty(name)) result.Add(new KeyValuePair<string, bool>(name, (flags & 64) != 0));
            }
            return result;
        }

        /// <summary>
        /// Num is the field number and Varint is set for wire type 0. Start and End bound the bytes
        /// of a length-delimited field and stay -1 for other types, which is what the Start &lt; 0
        /// checks test.
        /// </summary>
        struct Field { public int Num; public ulong Varint; public int Start, End; }

        /// <summary>
        /// Reads the fields between pos and end without descending into them; callers call again on
        /// a field's Start..End to read a nested message. Fixed 64- and 32-bit values are skipped.
        /// Wire types 3, 4, 6 and 7, and lengths past end, throw, and TryLoad turns that into null.
        /// </summary>
        static List<Field> Fields(byte[] d, int pos, int end)
        {
            var list = new List<Field>();
            while (pos < end)
            {
                ulong tag = ReadVarint(d, ref pos);
                // For example, tag 0x0A gives field 1 with wire type 2.
                int num = (int)(tag >> 3), wire = (int)(tag & 7);
                var f = new Field { Num = num, Start = -1, End = -1 };
                if (wire == 0) f.Varint = ReadVarint(d, ref pos);
                else if (wire == 1) pos += 8;
                else if (wire == 5) pos += 4;
                else if (wire == 2)
                {
                    int len = (int)ReadVarint(d, ref pos);
                    if (len < 0 || pos + len > end) throw new InvalidDataException("bad manifest");
                    f.Start = pos; f.End = pos + len; pos += len;
                }
                else throw new InvalidDataException("bad manifest");
                list.Add(f);
            }
            return list;
        }

        /// <summary>
        /// Base-128 varint with the low group first: each byte gives 7 bits, and a set high bit
        /// means more bytes follow. Bytes AC 02 give 0x2C + (2 &lt;&lt; 7) = 300. Running past the
        /// array or past ten bytes throws.
        /// </summary>
        static ulong ReadVarint(byte[] d, ref int pos)
        {
            ulong v = 0; int shift = 0;
            for (; ; )
            {
                if (pos >= d.Length || shift > 63) throw new InvalidDataException("bad varint");
                byte b = d[pos++];
                v |= (ulong)(b & 0x7F) << shift;
                if ((b & 0x80) == 0) break;
                shift += 7;
            }
            return v;
        }
    }
}
