using System.IO;
using System.Threading;

namespace obveza.Tools
{
    public static class FileOperations
    {
        /// <summary>
        /// Tries to open the file (for writing when exclusive) with the given sharing, up to tryCount
        /// times a tenth of a second apart. True when it could be opened, false when it is missing or locked.
        /// </summary>
        public static bool touchFile(string path, bool exclusive, FileShare share, int tryCount)
        {
            for (int i = 0; i < tryCount; i++)
            {
                if (!File.Exists(path))
                    return false;
                try
                {
                    using (new FileStream(path, FileMode.Open, exclusive ? FileAccess.ReadWrite : FileAccess.Read, share))
                        return true;
                }
                catch (IOException)
                {
                    Thread.Sleep(100);
                }
            }
            return false;
        }
    }
}
