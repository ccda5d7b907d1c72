/*
 * Runs a folder queue on one task. An FswFileRegistrator appends each newly seen file name to a
 * synchronized queue, and the task hands the head entry to the handler until the handler takes it
 * out. When the queue is empty the task calls checkFiles, which scans the folder and, if the scan
 * returns false, waits about a second for a new file. Done cancels the task, waits for it and then
 * disposes the watcher.
 */
using System;
using System.Collections;
using System.Threading;
using System.Threading.Tasks;
using obveza.Logs;

namespace beltatra.Common.Tools
{
    public sealed class TFileQueue : AFileQueueRegistrator, IDisposable
    {
        private readonly Queue _syncFlq;

        private readonly fqEventHandler fqeh;
        private Task _performingTask;
        private readonly CancellationTokenSource _cancellationSource;
        private readonly FswFileRegistrator _filesRegistrator;
        /// <summary>
        /// One instance, reused for every handler call on the single task.
        /// </summary>
        private readonly TFileInfo _fi = new TFileInfo();
        public int Count { get { return _syncFlq.Count; } }


        public TFileQueue(fqEventHandler fqe)
        {
            fqeh = fqe;
            _syncFlq = Queue.Synchronized(new Queue());
            _filesRegistrator = new FswFileRegistrator((string filename) => { _syncFlq.Enqueue(filename); });
            _cancellationSource = new CancellationTokenSource();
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
            if (fqeh == null)
            {
                ErrorCode = E_EMPTY_DELEGAT;
                ErrorText = aErrorText[ErrorCode];
                return ErrorCode;
            }

            _performingTask = new Task(delegateCall);
            _performingTask.Start();

            return E_SUCCESS;
        }

        public void Dispose()
        {
            Done();
        }

        public override void Done()
        {
            using (_cancellationSource)
            {
                _cancellationSource.Cancel();
                _performingTask?.Wait();
            }

            // The watcher is disposed once the task has stopped, so checkFiles never meets a
            // disposed or null watcher.
            _filesRegistrator.Dispose();
        }

        private void delegateCall()
        {
            try
            {
                // A queued entry is offered again on each pass until the handler sets Dequeue, so
                // no scan runs while any entry is waiting.
                while (!_cancellationSource.IsCancellationRequested)
                {
                    bool f = delegateCallIteration();
                    if (f)
                        _filesRegistrator.checkFiles(_cancellationSource.Token);
                }
            }
            catch (Exception e)
            {
                // An exception from the scan or the queue ends the loop for good. Handler
                // exceptions are caught in performCreateEvent instead.
                ObvezaLog.PrintArgs(LogMsgTypes.Error, Thread.CurrentThread.Name,
                    Properties.Resource.beltatraCommLogFinishing, e.Message, e.InnerException != null ? e.InnerException.Message : "");
            }
        }

        private bool delegateCallIteration()
        {
            if (_syncFlq.Count > 0 && fqeh != null)
            {
                performCreateEvent();
                return false;
            }
            else
                return true;
        }

        private void performCreateEvent()
        {

            _fi.Init((string)_syncFlq.Peek(), Action.CREATE);
            // Cleared before each call so a file is deleted only when this call asks for it.
            _fi.Remove = false;

            try
            {
                fqeh(_fi);
            }
            catch (Exception e)
            {
                string msg = e.Message;
                if (e.InnerException != null) msg += e.InnerException.Message;
                ObvezaLog.PrintArgs(LogMsgTypes.Error, Thread.CurrentThread.Name,
                    Properties.Resource.beltatraCommLogEventHandlerError, msg);

                // A handler exception is logged and kept in ErrorCode, then the entry is dealt
                // with by the flags as they stand.
                ErrorCode = E_EXTERNAL;
                ErrorText = string.Format(aErrorText[ErrorCode], msg);
            }

            // Dequeues only if the head still carries the handled name, so a different head entry
            // is not dropped.
            if (_fi.Dequeue && _syncFlq.Count > 0 && (string)_syncFlq.Peek() == _fi.FullName)
                _syncFlq.Dequeue();
            if (_fi.Remove)
                deleteFile(_fi.FullName);
        }
    }
}
