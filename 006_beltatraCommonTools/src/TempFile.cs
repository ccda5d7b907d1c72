using System;
using System.IO;

namespace beltatra.Common.Tools
{
    /// <summary>
    /// Owns a temporary file path; Dispose deletes the file if it is there.
    /// </summary>
    public sealed class TempFile : IDisposable
    {
        private readonly string _path;

        public TempFile(string path)
        {
            _path = path;
        }

        public void Dispose()
        {
            if (File.Exists(_path))
                File.Delete(_path);
        }
    }
}
