/*
 * Serializes work on a shared file across threads and processes. Take enters a monitor kept per
 * path, so other threads wait, and on the outermost take it holds a one-byte range lock on the
 * file, so other processes wait. Each Take needs one Dispose on the same thread, and the last
 * Dispose closes the stream.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace obveza.Tools
{
    /// <summary>
    /// A lock file that one process at a time holds (a byte-range lock), for files that several
    /// processes read and change: the others wait. Taken again by the same thread it is only counted.
    /// </summary>
    public sealed class FileLock : IDisposable
    {
        /// <summary>
        /// One instance per full path, guarded by locking the dictionary itself; entries stay for
        /// the life of the process.
        /// </summary>
        private static readonly Dictionary<string, FileLock> _locks = new Dictionary<string, FileLock>();
        private readonly string _path;
        private FileStream _file;
        private int _depth;

        private FileLock(string path)
        {
            _path = path;
        }

        public static FileLock Take(string path)
        {
            // The full path makes "a.lck" and ".\a.lck" share one instance and one monitor.
            path = Path.GetFullPath(path);
            FileLock fileLock;
            lock (_locks)
                if (!_locks.TryGetValue(path, out fileLock))
                    _locks[path] = fileLock = new FileLock(path);
            Monitor.Enter(fileLock);
            try
            {
                if (fileLock._depth == 0)
                {
                    // Sharing flags let other processes open the file too; they are held off only
                    // by the byte range.
                    var file = new FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite | FileShare.Delete);
                    while (true)
                        try
                        {
                            file.Lock(0, 1);
                            break;
                        }
                        catch (IOException)
                        {
                            // Another process holds byte 0, so retry every 10 ms with no time
                            // limit.
                            Thread.Sleep(10);
                        }
                    fileLock._file = file;
                }
                fileLock._depth++;
                return fileLock;
            }
            catch (Exception)
            {
                Monitor.Exit(fileLock);
                throw;
            }
        }

        public void Dispose()
        {
            if (--_depth == 0)
            {
                _file.Dispose();
                _file = null;
            }
            Monitor.Exit(this);
        }
    }
}
