using System;
using System.IO;
using System.IO.Compression;

namespace obveza.Tools
{
    /// <summary>
    /// Archive of the journal: a new zip file whose entries may sit in folders.
    /// </summary>
    public sealed class UarmZip : IDisposable
    {
        private ZipArchive _zip;

        public UarmZip(string zipFileName)
        {
            _zip = new ZipArchive(new FileStream(zipFileName, FileMode.Create), ZipArchiveMode.Create);
        }

        /// <summary>
        /// Adds a file under folder ("" or "/yyyyMMdd"), as nameInZip or, when that is empty, under its own name.
        /// </summary>
        public void WriteFile(string fileName, string nameInZip, string folder)
        {
            string name = string.IsNullOrEmpty(nameInZip) ? Path.GetFileName(fileName) : nameInZip;
            string entryName = (folder.Trim('/', '\\') + "/" + name).TrimStart('/');
            ZipArchiveEntry entry = _zip.CreateEntry(entryName);
            using (Stream target = entry.Open())
            using (FileStream source = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                source.CopyTo(target);
        }

        public void Dispose()
        {
            _zip?.Dispose();
            _zip = null;
        }
    }
}
