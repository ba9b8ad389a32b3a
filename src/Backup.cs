/*
 * Chooses where moved mods go and moves files and folders there, falling back to copy and delete
 * for folders that must cross drives.
 */
using System;
using System.IO;

namespace GTAIVModRemover
{
    public static class Backup
    {
        public const string ManifestName = "_backup_manifest.txt";

        /// <summary>
        /// Tries the game folder's parent first, so D:\Games\G gives D:\Games\&lt;folderName&gt;,
        /// and proves the folder writable by creating and deleting a probe file. Any failure, or a
        /// game folder at a drive root with no parent, falls back to Documents.
        /// </summary>
        public static string BackupRoot(string gameDir, string folderName)
        {
            //first choice: next to the game folder
            try
            {
                var parent = Directory.GetParent(gameDir.TrimEnd('\\'));
                if (parent != null)
                {
                    string root = Path.Combine(parent.FullName, folderName);
                    Directory.CreateDirectory(root);
                    string probe = Path.Combine(root, ".write_test");
                    File.WriteAllText(probe, "x");
                    File.Delete(probe);
                    return root;
                }
            }
            catch { }
            //fallback: Documents
            string fallback = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), folderName);
            Directory.CreateDirectory(fallback);
            return fallback;
        }

        /// <summary>Tries a fast rename, falls back to copy+delete across volumes.</summary>
        public static void MovePath(string src, string dst, bool isDir)
        {
            // The destination's parent folder is created first, because the moves below need it to
            // exist.
            Directory.CreateDirectory(Path.GetDirectoryName(dst));
            // Volumes are compared by path root, for example C:\ against D:\.
            bool sameVolume = string.Equals(Path.GetPathRoot(src), Path.GetPathRoot(dst), StringComparison.OrdinalIgnoreCase);
            if (isDir)
            {
                if (sameVolume) { Directory.Move(src, dst); return; }
                // Across volumes the folder is copied first, then read-only flags are cleared so
                // the recursive delete can remove every file. If the copy throws, the source stays
                // in place.
                CopyDir(src, dst); ClearReadOnly(src); Directory.Delete(src, true);
            }
            else
            {
                var fi = new FileInfo(src);
                // The read-only flag is cleared before File.Move, which handles files on the same
                // or another volume.
                if ((fi.Attributes & FileAttributes.ReadOnly) != 0) fi.Attributes &= ~FileAttributes.ReadOnly;
                File.Move(src, dst);
            }
        }

        static void CopyDir(string src, string dst)
        {
            Directory.CreateDirectory(dst);
            // overwrite is false, so a file of the same name already at the destination makes
            // File.Copy throw.
            foreach (string f in Directory.GetFiles(src)) File.Copy(f, Path.Combine(dst, Path.GetFileName(f)), false);
            foreach (string d in Directory.GetDirectories(src)) CopyDir(d, Path.Combine(dst, Path.GetFileName(d)));
        }

        static void ClearReadOnly(string dir)
        {
            foreach (string f in Directory.GetFiles(dir, "*", SearchOption.AllDirectories))
            {
                var a = File.GetAttributes(f);
                if ((a & FileAttributes.ReadOnly) != 0) File.SetAttributes(f, a & ~FileAttributes.ReadOnly);
            }
        }
    }
}
