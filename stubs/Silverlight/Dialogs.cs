// Stand-in for Silverlight 5's System.Windows.Controls.SaveFileDialog and OpenFileDialog (headless: the host answers with a
// path through FileDialogHost.Answer; null = cancelled).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace System.Windows.Controls
{
    /// <summary>Stand-in extra: the host's answer to the next file dialog.</summary>
    public static class FileDialogHost
    {
        /// <summary>Path for the next ShowDialog (taken by it; null = the user cancels). OpenFileDialog: several paths separated by '|'.</summary>
        public static string Answer { get; set; }
        internal static string Take() { var a = Answer; Answer = null; return a; }
    }

    public sealed class SaveFileDialog
    {
        string path;
        public string Filter { get; set; }
        public string DefaultExt { get; set; }
        public string DefaultFileName { get; set; }
        public string SafeFileName => path == null ? "" : Path.GetFileName(path);

        public bool? ShowDialog()
        {
            path = FileDialogHost.Take();
            if (path != null && Path.GetExtension(path) == "" && !string.IsNullOrEmpty(DefaultExt)) path += "." + DefaultExt.TrimStart('.');
            return path != null;
        }

        public Stream OpenFile() => new FileStream(path ?? throw new InvalidOperationException("No file was chosen."), FileMode.Create, FileAccess.ReadWrite);
    }

    public sealed class OpenFileDialog
    {
        List<FileInfo> files = new List<FileInfo>();
        public string Filter { get; set; }
        public bool Multiselect { get; set; }
        public FileInfo File => files.FirstOrDefault();
        public IEnumerable<FileInfo> Files => files;

        public bool? ShowDialog()
        {
            files = (FileDialogHost.Take() ?? "").Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries).Select(p => new FileInfo(p)).ToList();
            return files.Count > 0;
        }
    }
}
