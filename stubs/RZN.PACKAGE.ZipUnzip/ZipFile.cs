// Stand-in for the RZN.PACKAGE.ZipUnzip library (not served by any package registry): the members
// obveza.Tools.Zip calls, handing on to System.IO.Compression.
using System.IO;
using System.IO.Compression;

namespace RZN.PACKAGE.ZipUnzip
{
    public class ZipFile
    {
        private ZipArchive _archive;

        public ZipFile(string fileName)
        {
            _archive = new ZipArchive(new FileStream(fileName, FileMode.CreateNew), ZipArchiveMode.Create);
        }

        public void AddFile(string fileName)
        {
            using (Stream target = _archive.CreateEntry(Path.GetFileName(fileName)).Open())
            using (FileStream source = File.OpenRead(fileName))
                source.CopyTo(target);
        }

        public void Close()
        {
            _archive.Dispose();
        }
    }
}
