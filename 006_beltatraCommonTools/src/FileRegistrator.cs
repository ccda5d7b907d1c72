/*
 * Tracks the files of one folder by polling. Each scan lists the folder, compares the list with
 * the previous scan's and passes every name not seen before to a delegate, oldest first. Start
 * checks that the folder exists, stores it and runs a first scan, which reports all files already
 * present. Later scans come from checkFiles. The two snapshot sets are swapped rather than
 * rebuilt, so only the latest two listings are kept.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using obveza.Logs;

namespace beltatra.Common.Tools
{
    public class FileRegistrator : AFileRegistrator
    {
        // -------------------------------------------------------------
        public delegate void RegisterFileDelegate(string filename);
        // -------------------------------------------------------------

        protected string _dir;
        protected string _pattern;

        private readonly RegisterFileDelegate _registerFileMethod;

        /// <summary>
        /// Held only around the first scan in setDir, so concurrent Start calls scan one at a time;
        /// checkFiles does not take it.
        /// </summary>
        private readonly object _startingLock = new object();
        private SortedSet<string> Files = new SortedSet<string>();
        private SortedSet<string> PreviousFiles = new SortedSet<string>();


        public FileRegistrator(RegisterFileDelegate registerFileMethod)
        {
            _registerFileMethod = registerFileMethod;
        }

        public override int Start(string dir)
        {
            if (setDir(dir) == E_SUCCESS)
                return E_SUCCESS;
            else
                return ErrorCode;
        }

        /// <summary>
        /// ErrorCode is E_SUCCESS before the first scan; findChangesWhileStarting sets E_EXTERNAL
        /// when that scan fails, and Start then reports it.
        /// </summary>
        private int setDir(string dir)
        {
            ErrorText = "";
            if (Directory.Exists(dir))
            {
                _dir = dir;
                ErrorCode = E_SUCCESS;
                lock (_startingLock)
                {
                    findChangesWhileStarting();
                }
            }
            else
            {
                ErrorCode = E_WRONG_DIR;
                ErrorText = string.Format(aErrorText[ErrorCode], dir);
            }

            return ErrorCode;
        }

        protected virtual void findChangesWhileStarting()
        {
            try
            {
                findNewFiles(CancellationToken.None);
                ErrorCode = E_SUCCESS;
                ErrorText = "";
            }
            catch (SystemException e)
            {
                ErrorCode = E_EXTERNAL;
                ErrorText = string.Format(aErrorText[ErrorCode], e.Message);
            }
        }

        public void checkFiles()
        {
            checkFiles(CancellationToken.None);
        }

        public virtual void checkFiles(CancellationToken cancellationToken)
        {
            findNewFiles(cancellationToken);
        }

        /// <summary>
        /// Returns false on a listing error, on cancellation or when the folder is empty. It
        /// returns true whenever the folder holds any file, new or not.
        /// </summary>
        protected bool findNewFiles(CancellationToken cancellationToken)
        {
            FileInfo[] files = null;

            try
            {
                DirectoryInfo di = new DirectoryInfo(_dir);
                files = di.GetFiles();
            }
            catch (Exception ex)
            {
                ObvezaLog.PrintArgs(LogMsgTypes.Error, Thread.CurrentThread.Name,
                    "FileRegistrator.GetFiles error - " + ex.Message);
                return false;
            }

            if (cancellationToken.IsCancellationRequested) return false;

            // The last listing becomes PreviousFiles and the older set is cleared for reuse. A
            // failed listing returns above before this, so the next scan still compares against
            // the last good one. Example: previous {a, b}, now {b, c} reports only c.
            var swap = PreviousFiles;
            PreviousFiles = Files;
            Files = swap;
            Files.Clear();

            if (files.Length > 0)
            {
                Array.Sort(files, CompareFileInfoByTime);
                foreach (var file in files)
                {
                    if (cancellationToken.IsCancellationRequested) return false;
                    Files.Add(file.FullName);
                    if(!PreviousFiles.Contains(file.FullName))
                        _registerFileMethod?.Invoke(file.FullName);
                }
            }
            return files.Length > 0;
        }

        /// <summary>
        /// Orders by creation time, then last write time, then name. For example, two files created
        /// together are ordered by which was written first.
        /// </summary>
        private int CompareFileInfoByTime(FileInfo file1, FileInfo file2)
        {
            int res = DateTime.Compare(file1.CreationTimeUtc, file2.CreationTimeUtc);
            if (res == 0) res = DateTime.Compare(file1.LastWriteTimeUtc, file2.LastWriteTimeUtc);
            if (res == 0) res = String.Compare(file1.Name, file2.Name);

            return res;
        }
    }
}
