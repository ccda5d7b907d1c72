/*
 * Runs a folder queue on two tasks. One polls a FileRegistrator, whose delegate appends each newly
 * seen file name to a concurrent queue; a long-running one passes the queued names to the handler
 * in order. Start first runs the registrator's initial scan, which queues files already present,
 * then checks the handler and starts both tasks. The handler answers through Dequeue and Remove:
 * kept entries move to the queue's end, removed ones may also have their file deleted. Done
 * cancels both loops and waits for them.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using obveza.Logs;

namespace beltatra.Common.Tools
{

    public class IntervalCheckingFileQueue : AFileQueueRegistrator
    {
        private const int UPDATE_ITERATION_LENGTH = 100;//мс

        private readonly fqEventHandler _eventHandler;
        private Task _watchingTask;
        private Task _performingTask;
        private readonly CancellationTokenSource _cancellationSource;
        private readonly string _ownerName;
        private readonly FileRegistrator _filesRegistrator;
        private readonly ConcurrentQueue<string> _filesToProcess = new ConcurrentQueue<string>();

        /// <summary>
        /// Count of 100 ms steps between passes. The performing task waits the full count, the
        /// watching task about a quarter of it.
        /// </summary>
        private int _updateIterations = 10;  // по умолчанию проверяем между изменениями раз в секунду

        public IntervalCheckingFileQueue(string ownerName, fqEventHandler eventHandler)
        {
            _ownerName = ownerName;
            _eventHandler = eventHandler;
            _cancellationSource = new CancellationTokenSource();
            _filesRegistrator = new FileRegistrator((string filename) => { _filesToProcess.Enqueue(filename); });
        }

        public void SetUpdateInterval(int value)
        {
            // Converts seconds to 100 ms steps: 5 gives 50. Zero, a negative value or a product
            // that overflows to negative gives 1.
            _updateIterations = value * 1000 / UPDATE_ITERATION_LENGTH;
            if (_updateIterations <= 0) _updateIterations = 1;
        }

        public override int Start(string dir)
        {
            if (_filesRegistrator.Start(dir) == E_SUCCESS)
            {
                return start();
            }
            else
            {
                ErrorCode = _filesRegistrator.ErrorCode;
                ErrorText = _filesRegistrator.ErrorText;
                return ErrorCode;
            }
        }
        private int start()
        {
            if (_eventHandler == null)
            {
                ErrorCode = E_EMPTY_DELEGAT;
                ErrorText = aErrorText[ErrorCode];
                return ErrorCode;
            }

            _watchingTask = new Task(watchingFilesTask);
            _watchingTask.Start();

            _performingTask = new Task(performingQueueTask, TaskCreationOptions.LongRunning);
            _performingTask.Start();

            return E_SUCCESS;
        }

        public override void Done()
        {
            using (_cancellationSource)
            {
                _cancellationSource.Cancel();
                _watchingTask?.Wait();
                _performingTask?.Wait();
            }
        }

        private void watchingFilesTask()
        {
            while (!_cancellationSource.IsCancellationRequested)
            {
                _filesRegistrator.checkFiles(_cancellationSource.Token);

                // Waits _updateIterations / 4 + 1 steps: the default 10 gives 3 steps, 300 ms; 50
                // gives 13 steps, 1.3 s.
                for (int i = 0; i < _updateIterations / 4 + 1 && !_cancellationSource.IsCancellationRequested; i++)
                {
                    Task.Delay(UPDATE_ITERATION_LENGTH).Wait();
                }
            }
        }
        private void performingQueueTask()
        {
            // Also names the log thread; the task has a thread of its own (LongRunning), since a
            // pool thread keeps the name an earlier queue gave it and refuses a second one.
            Thread.CurrentThread.Name = _ownerName;

            while (!_cancellationSource.IsCancellationRequested)
            {
                bool nextIartion;
                try
                {
                    nextIartion = performQueue();
                }
                catch (Exception e)
                {
                    ObvezaLog.Print(LogMsgTypes.Error, _ownerName, e.Message + ", " + e.StackTrace);
                    nextIartion = true;
                }

                // No pause when performQueue returns false. That happens when every entry was
                // taken out yet new names arrived meanwhile, so those are handled at once.
                if (nextIartion)
                {
                    for (int i = 0; i < _updateIterations && !_cancellationSource.IsCancellationRequested; i++)
                    {
                        Task.Delay(UPDATE_ITERATION_LENGTH).Wait();
                    }
                }
            }
        }

        private bool performQueue()
        {
            // Only the entries present now are visited, one handler call each. Names added during
            // the pass wait for the next one.
            int currentCount = _filesToProcess.Count;
            if (currentCount == 0)
                return true;


            int foo = 0;
            bool f = false;
            int j = 0;
            while (!f)
            {
                // Marks the last visit: with 3 entries, j runs 0 to 2 and the third call sees
                // IsLastFile true. Cancellation also ends the pass and flags the current entry as
                // last.
                f = j == currentCount - 1 || _cancellationSource.IsCancellationRequested;

                if (!_filesToProcess.TryPeek(out string fullFileName))
                    fullFileName = string.Empty;

                var fi = new ListedFileInfo(fullFileName, f);
                _eventHandler(fi);

                // если сообщение специально не выкинули в конец очереди (чтобы проверить - обработается ли), то оставляем его
                if (!fi.Dequeue)
                {
                    // A kept entry is re-appended before the head is removed below, so it moves to
                    // the end. The head is removed on every visit, and its file is deleted only
                    // when the handler set both Dequeue and Remove.
                    foo++;
                    _filesToProcess.Enqueue(fullFileName);
                    ObvezaLog.Print(LogMsgTypes.Warning, _ownerName, "The file " + fullFileName + " has added to the queue end.");
                }

                // пытаемся удалить изображение самого файла, в случае успеха - удаляем самый файл
                if (_filesToProcess.TryDequeue(out string fullFileName2) && fi.Dequeue && fi.Remove)
                {
                    if (fullFileName != fullFileName2) ObvezaLog.Print(LogMsgTypes.Alert, _ownerName,
                            "The dequeued file name (" + fullFileName2 +
                            ") not complained with performed file name (" + fullFileName + ").");
                    deleteFile(fullFileName);
                }
                j++;
            }

            // True when something was kept or the queue is empty, which makes the caller pause
            // before the next pass.
            return foo > 0 || _filesToProcess.Count == 0;
        }
    }

    public abstract class AFileQueueRegistrator : AFileRegistrator
    {
        public abstract void Done();
        /// <summary>
        /// Tries up to five deletes one second apart, so a locked file can block the calling thread
        /// for about five seconds. After the last failure the final exception is logged.
        /// </summary>
        protected void deleteFile(string strFileName)
        {
            Exception ex = null;
            for (int i = 0; i < 5; i++)
            {
                try
                {
                    System.IO.File.Delete(strFileName);
                    return;
                }
                catch (Exception e)
                {
                    ex = e;
                }

                System.Threading.Thread.Sleep(1000);
            }
            ObvezaLog.PrintArgs(LogMsgTypes.Error, Thread.CurrentThread.Name,
                Properties.Resource.beltatraCommLogDeleteFileFromQueue, ex?.ToString() ?? "---");
        }

    }
}
