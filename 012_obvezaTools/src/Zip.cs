/*
 * Creates a zip archive at a given path, replacing any existing file there, then adds files one at
 * a time until Close or Dispose releases it.
 */
using RZN.PACKAGE.ZipUnzip;
using System;
using System.IO;

namespace obveza.Tools
{
    public sealed class Zip : IDisposable
    {
        private ZipFile _zip;

        public Zip(string name)
        {
            CheckExistFile(name);
            _zip = new ZipFile(name);
        }

        private void CheckExistFile(string name)
        {
            if (File.Exists(name))
            {
                File.Delete(name);
            }
        }

        /// <summary>
        /// Only valid before Close, which sets _zip to null.
        /// </summary>
        public void AddFile(string fileForSave)
        {
            _zip.AddFile(fileForSave);
        }

        public void Close()
        {
            _zip?.Close();
            // Clearing the field makes later Close or Dispose calls do nothing.
            _zip = null;
        }

        public void Dispose()
        {
            Close();
        }
    }
}
