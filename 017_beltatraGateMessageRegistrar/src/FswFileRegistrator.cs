/*
 * Watches a directory for new files so that the idle wait between scans can end early. A create
 * event only sets a volatile flag. checkFiles runs the base scan first and returns at once if that
 * finds anything; otherwise it waits up to about a second for a create event or for cancellation.
 * An error event switches the watcher off, and the next checkFiles call that finds it off replaces
 * it with a new watcher on the same directory.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using obveza.Logs;
using beltatra.Common.Tools;

namespace beltatra.Gate.MessageRegistrar
{
    public sealed class FswFileRegistrator : FileRegistrator, IDisposable
    {
        private FileSystemWatcher _fileSystemWatcher;
        /// <summary>
        /// Set on the watcher's event thread and read by the polling loop on the worker thread,
        /// hence volatile.
        /// </summary>
        private volatile bool _newFileCreated;

        public FswFileRegistrator(RegisterFileDelegate registerFile) : base(registerFile)
        {
            // No Path is known yet, so events stay off until findChangesWhileStarting assigns
            // _dir.
            _fileSystemWatcher = new FileSystemWatcher {EnableRaisingEvents = false};
            _fileSystemWatcher.Created += onCreate;
            _fileSystemWatcher.Error += onError;
        }

        /// <summary>
        /// Nulling the field makes a later checkFiles skip the reinit branch.
        /// </summary>
        public void Dispose()
        {
            _fileSystemWatcher.EnableRaisingEvents = false;
            _fileSystemWatcher.Dispose();
            _fileSystemWatcher = null;
        }

        /// <summary>
        /// The watcher is enabled before the base startup scan, so files created while that scan
        /// runs still set the flag.
        /// </summary>
        protected override void findChangesWhileStarting()
        {
            // настраиваем наблюдение
            _fileSystemWatcher.Path = _dir;

            // начинаем наблюдение
            _fileSystemWatcher.EnableRaisingEvents = true;

            // считываем сообщения, которые присутствовали в папке до загрузки
            base.findChangesWhileStarting();
        }

        public override void checkFiles(CancellationToken cancellationToken)
        {
            // если есть файлы в очереди обработки, то обрабатываем их в первую очередь
            if (findNewFiles(cancellationToken))
                return;

            // The flag is cleared only after the scan found nothing, so a create event from here
            // on cuts the wait below short.
            _newFileCreated = false;

            // проверка инициализации FileSystemWatcher
            if (_fileSystemWatcher != null && _fileSystemWatcher.EnableRaisingEvents == false)
            {
                reinitFileSystemWatcher();
            }
            // 100 steps of 10 ms each give a wait of roughly one second at most.
            waitForCreateOrTerminate(100, cancellationToken);
        }

        private void waitForCreateOrTerminate(int pauseLength, CancellationToken cancellationToken)
        {
            for (var k = 0; k < pauseLength; k++)
            {
                if (cancellationToken.IsCancellationRequested || _newFileCreated)
                    break;
                Task.Delay(10).Wait();
            }
        }

        private void reinitFileSystemWatcher()
        {
            try
            {

                // for safe stopping previous FileSystemWatcher
                _fileSystemWatcher.EnableRaisingEvents = true;
                _fileSystemWatcher.EnableRaisingEvents = false;
                _fileSystemWatcher.Dispose();

                _fileSystemWatcher = new FileSystemWatcher();
                _fileSystemWatcher.Path = _dir;
                _fileSystemWatcher.Created += onCreate;
                _fileSystemWatcher.Error += onError;

                _fileSystemWatcher.EnableRaisingEvents = true;

                ObvezaLog.PrintArgs(LogMsgTypes.EXTRA, Thread.CurrentThread.Name, "Filesystem watcher was reinited");
            }
            catch (Exception e)
            {
                // The watcher is left disabled so the next checkFiles call tries the reinit again.
                _fileSystemWatcher.EnableRaisingEvents = false;
                ObvezaLog.PrintArgs(LogMsgTypes.EXTRA, Thread.CurrentThread.Name, "Filesystem watcher initialization error in " + 
                    nameof(FswFileRegistrator) + " - " + e);
            }
        }
        private void onCreate(object source, FileSystemEventArgs e)
        {
            _newFileCreated = true;
        }
        
        private void onError(object source, ErrorEventArgs e)
        {
            ObvezaLog.PrintArgs(LogMsgTypes.WARNING, Thread.CurrentThread.Name, "Filesystem watcher error in " + 
                nameof(FswFileRegistrator) + " - " + e.GetException());

            // Disabling the watcher is the signal that checkFiles uses to rebuild it.
            _fileSystemWatcher.EnableRaisingEvents = false;
        }
    }

}
