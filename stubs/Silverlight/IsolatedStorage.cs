// Stand-in for Silverlight 5's System.IO.IsolatedStorage (IsolatedStorageFile, IsolatedStorageFileStream,
// IsolatedStorageException, IsolatedStorageSettings): a folder the host names; "\" and "/" are both separators.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;

namespace System.IO.IsolatedStorage
{
    public class IsolatedStorageException : Exception
    {
        public IsolatedStorageException(string message, Exception inner = null) : base(message, inner) { }
    }

    public sealed class IsolatedStorageFile : IDisposable
    {
        static string root;
        /// <summary>Stand-in extra: the store's folder (the host sets it; default under the temp directory).</summary>
        public static string StoreRoot { get => root ?? (root = Path.Combine(Path.GetTempPath(), "IxtaVelIsolatedStorage")); set => root = value; }

        readonly string dir;
        IsolatedStorageFile(string dir) { this.dir = dir; Directory.CreateDirectory(dir); }
        public static IsolatedStorageFile GetUserStoreForApplication() => new IsolatedStorageFile(Path.Combine(StoreRoot, "application"));
        /// <summary>
        /// Fixed to true here, unlike Silverlight, where it is false when the user has turned
        /// isolated storage off.
        /// </summary>
        public static bool IsEnabled => true;

        // A store path (either separator) on disk; rooted paths and ".." are refused.
        internal string Map(string path)
        {
            var parts = (path ?? throw new ArgumentNullException(nameof(path))).Split(new[] { '\\', '/' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Any(p => p == ".." || p.Contains(':'))) throw new IsolatedStorageException("Operation not permitted.");
            return Path.Combine(new[] { dir }.Concat(parts).ToArray());
        }

        public void CreateDirectory(string dir) => Directory.CreateDirectory(Map(dir));
        public bool DirectoryExists(string path) => Directory.Exists(Map(path));
        public bool FileExists(string path) => File.Exists(Map(path));
        public void CopyFile(string sourceFileName, string destinationFileName) => File.Copy(Map(sourceFileName), Map(destinationFileName));

        public void DeleteFile(string file)
        {
            try { if (!File.Exists(Map(file))) throw new IOException(); File.Delete(Map(file)); }
            catch (IOException ex) { throw new IsolatedStorageException("Unable to delete file.", ex); }
        }

        // Names (not paths) matching the pattern, which may start with a folder ("Logs\*.xml", "Logs/").
        public string[] GetFileNames(string searchPattern = "*") => Search(searchPattern, true);
        public string[] GetDirectoryNames(string searchPattern = "*") => Search(searchPattern, false);

        string[] Search(string pattern, bool files)
        {
            pattern = (pattern ?? "*").Replace('/', '\\');
            int cut = pattern.LastIndexOf('\\');
            string p = Map(pattern.Substring(0, cut + 1)), mask = pattern.Substring(cut + 1);
            if (mask.Length == 0) mask = "*";
            if (!Directory.Exists(p)) return new string[0];
            return (files ? Directory.GetFiles(p, mask) : Directory.GetDirectories(p, mask)).Select(Path.GetFileName).ToArray();
        }

        public IsolatedStorageFileStream CreateFile(string path) => new IsolatedStorageFileStream(path, FileMode.Create, FileAccess.ReadWrite, this);
        public IsolatedStorageFileStream OpenFile(string path, FileMode mode) => new IsolatedStorageFileStream(path, mode, mode == FileMode.Append ? FileAccess.Write : FileAccess.ReadWrite, this);
        public IsolatedStorageFileStream OpenFile(string path, FileMode mode, FileAccess access) => new IsolatedStorageFileStream(path, mode, access, this);
        /// <summary>
        /// Does nothing in this stub, so the store stays usable after Dispose.
        /// </summary>
        public void Dispose() { }
    }

    public class IsolatedStorageFileStream : FileStream
    {
        public IsolatedStorageFileStream(string path, FileMode mode, IsolatedStorageFile isf) : this(path, mode, mode == FileMode.Append ? FileAccess.Write : FileAccess.ReadWrite, isf) { }
        public IsolatedStorageFileStream(string path, FileMode mode, FileAccess access, IsolatedStorageFile isf) : base(Open(path, mode, access, isf), access)
        {
            if (mode == FileMode.Append) Seek(0, SeekOrigin.End);
        }

        static Microsoft.Win32.SafeHandles.SafeFileHandle Open(string path, FileMode mode, FileAccess access, IsolatedStorageFile isf)
        {
            try { return File.OpenHandle((isf ?? IsolatedStorageFile.GetUserStoreForApplication()).Map(path), mode == FileMode.Append ? FileMode.OpenOrCreate : mode, access); }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException) { throw new IsolatedStorageException("Operation not permitted on IsolatedStorageFileStream.", ex); }
        }
    }

    /// <summary>Settings saved in the store's "__LocalSettings" (DataContractSerializer; the value types' names on the first line).</summary>
    public sealed class IsolatedStorageSettings : Dictionary<string, object>
    {
        const string FileName = "__LocalSettings";
        static IsolatedStorageSettings app;
        public static IsolatedStorageSettings ApplicationSettings => app ?? (app = Load());

        static IsolatedStorageSettings Load()
        {
            var s = new IsolatedStorageSettings();
            try
            {
                using (var isf = IsolatedStorageFile.GetUserStoreForApplication())
                    if (isf.FileExists(FileName))
                    {
                        var all = File.ReadAllBytes(isf.Map(FileName));
                        int nl = Array.IndexOf(all, (byte)'\n');
                        var types = Text.Encoding.UTF8.GetString(all, 0, nl).Split('\t').Select(t => Type.GetType(t)).Where(t => t != null);
                        var d = (Dictionary<string, object>)new DataContractSerializer(typeof(Dictionary<string, object>), types).ReadObject(new MemoryStream(all, nl + 1, all.Length - nl - 1));
                        foreach (var kv in d) s[kv.Key] = kv.Value;
                    }
            }
            catch (Exception ex) when (ex is IOException || ex is SerializationException || ex is ArgumentException) { s.Clear(); }
            return s;
        }

        public bool Contains(string key) => ContainsKey(key);

        public void Save()
        {
            var types = Values.Where(v => v != null).Select(v => v.GetType()).Distinct().ToList();
            using (var isf = IsolatedStorageFile.GetUserStoreForApplication())
            using (var f = isf.OpenFile(FileName, FileMode.Create, FileAccess.Write))
            {
                var head = Text.Encoding.UTF8.GetBytes(string.Join("\t", types.Select(t => t.AssemblyQualifiedName)) + "\n");
                f.Write(head, 0, head.Length);
                new DataContractSerializer(typeof(Dictionary<string, object>), types).WriteObject(f, new Dictionary<string, object>(this));
            }
        }
    }
}
