/*
 * Adds a FileSystemWatcher to the polling registrator so an idle scan can wait for a new file
 * instead of pausing for a fixed time. The watcher only sets a flag on Created events; the scan
 * itself still finds and reports the files. A watcher error switches its events off. The next idle
 * checkFiles sees that and builds a new watcher for the same folder.
 */
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using obveza.Logs;

namespace beltatra.Common.Tools
{
    public sealed class FswFileRegistrator : FileRegistrator,System.IDisposable
    {
        private FileSystemWatcher _fsw;
        /// <summary>
        /// Written by the watcher's event thread and read by the waiting loop, hence volatile.
        /// </summary>
        private volatile bool _newFileCreated;

        public FswFileRegistrator(RegisterFileDelegate registerFileMethod)
                : base(registerFileMethod)
        {
            // инициализация элементов FileSystemWatcher
            _fsw = new FileSystemWatcher();
            _fsw.EnableRaisingEvents = false;

            _fsw.Created += new FileSystemEventHandler(onCreate);
            _fsw.Error += new ErrorEventHandler(onError);
        }

        public void Dispose()
        {
            _fsw.EnableRaisingEvents = false;
            _fsw.Dispose();
            _fsw = null;
        }


        /// <summary>
        /// Events are switched on before the first scan, so a file created during it still cuts
        /// short the next wait.
        /// </summary>
        protected override void findChangesWhileStarting()
        {
            _fsw.Path = _dir;
            _fsw.EnableRaisingEvents = true;
            base.findChangesWhileStarting();
        }

        /// <summary>
        /// Waits only when the scan returns false, so a folder holding any file makes this return
        /// at once.
        /// </summary>
        public override void checkFiles(CancellationToken cancellationToken)
        {
            if (!findNewFiles(cancellationToken))
            {
                // Cleared before waiting so that only Created events after this scan end the wait
                // early. The wait is up to 100 steps of 10 ms, about one second.
                _newFileCreated = false;

                //
                //  А еще проверяем, работает ли FileSystemWatcher, и если нет - поймем в этом
                //              временном интервале и reinitFileSystemWatcher
                //
                if (_fsw != null && !_fsw.EnableRaisingEvents)
                    reinitFileSystemWatcher();

                waitForCreateOrTerminate(100, cancellationToken);
            }
        }

        private void waitForCreateOrTerminate(int pauseLength, CancellationToken cancellationToken)
        {
            for (int i = 0; i < pauseLength; i++)
            {
                if (cancellationToken.IsCancellationRequested || _newFileCreated) break;
                Task.Delay(10).Wait();
            }
        }

        private void reinitFileSystemWatcher()
        {
            try
            {
                // If any step throws, the catch leaves events off on whichever watcher _fsw holds,
                // so the next idle check tries again.
                _fsw.EnableRaisingEvents = true;
                _fsw.EnableRaisingEvents = false;
                _fsw.Dispose();
                _fsw = new FileSystemWatcher();
                _fsw.Path = _dir;

                _fsw.Created += new FileSystemEventHandler(onCreate);
                _fsw.Error += new ErrorEventHandler(onError);
                _fsw.EnableRaisingEvents = true;

                ObvezaLog.PrintArgs(LogMsgTypes.Info, Thread.CurrentThread.Name,
                    "Filesystem watcher was reinited");
            }
            catch (System.Exception e)
            {
                _fsw.EnableRaisingEvents = false;
                ObvezaLog.PrintArgs(LogMsgTypes.Info, Thread.CurrentThread.Name,
                    "Filesystem watcher initialization error in FswFileRegistrator - " + e);
            }
        }

        private void onCreate(object source, FileSystemEventArgs e)
        {
            _newFileCreated = true;
        }

        private void onError(object source, ErrorEventArgs e)
        {
            ObvezaLog.PrintArgs(LogMsgTypes.Alert, Thread.CurrentThread.Name,
                "Filesystem watcher error in FswFileRegistrator - " + e.GetException());
            _fsw.EnableRaisingEvents = false;
        }
    }
}
