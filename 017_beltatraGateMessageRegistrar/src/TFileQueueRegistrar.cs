/*
 * Passes registered file names, one at a time, from a watcher-backed registrar to a handler
 * supplied by the caller, all on a single background task. FswFileRegistrator enqueues names into
 * a synchronized queue. The worker peeks at the head and hands it to the handler through one
 * reused TFileInfo. It dequeues the name only if the handler sets Dequeue, and deletes the file
 * only if the handler sets Remove. When the queue is empty the worker calls checkFiles, which
 * scans or waits. Done cancels the worker, waits for it to end, and then disposes the watcher.
 */
using System;
using System.Collections;
using System.Threading;
using System.Threading.Tasks;
using obveza.Logs;
using obveza.Transport;
using beltatra.Gate.MessageRegistrar;
using beltatra.Gate.Properties;
using beltatra.Common.Tools;

namespace beltatra.Gate.MessageRegistrar
{
    public sealed class TFileQueue : AFileQueueRegistrator, IDisposable
    {
        private readonly Queue _filenamesQueue;
        private readonly Action<QueueFileInfo> _messageHandlingContextRegistrar;
        
        private Task _performingTask;
        private readonly CancellationTokenSource _cancellationSource;

        private readonly FswFileRegistrator _filesSystemRegistrar;

        // Количество поставленных в очередь
        public int Count => _filenamesQueue.Count;

        /// <summary>
        /// Конструктор.
        /// </summary>
        /// <param name="messageHandlingContextRegistrar">Делегат, реализующий обработку события</param>
        public TFileQueue(Action<QueueFileInfo> messageHandlingContextRegistrar)
        {
            _messageHandlingContextRegistrar = messageHandlingContextRegistrar;
            // Queue.Synchronized guards the queue because names are enqueued through the registrar
            // delegate while Count may be read from other threads.
            _filenamesQueue = Queue.Synchronized(new Queue());

            // Настраиваем наблюдение за новыми файлами => одновременно идет чтение файлов, которые уже находятся в папке.
            _filesSystemRegistrar =
                new FswFileRegistrator(filename => { _filenamesQueue.Enqueue(filename); });

            _cancellationSource = new CancellationTokenSource();
        }

        // Запуск получения сообщений. В случае ошибки возвращается ненулевое значение.
        public override RegistrarStatus Start(string folderPath)
        {
            // The watcher-backed registrar starts first; if it fails, its error code and text are
            // copied and no worker task is created.
            if (_filesSystemRegistrar.Start(folderPath) != RegistrarStatus.E_SUCCESS){
                ErrorCode = _filesSystemRegistrar.ErrorCode;
                ErrorText = _filesSystemRegistrar.ErrorText;
                return ErrorCode;
            }
            return start();
        }

        private RegistrarStatus start()
        {
            if (_messageHandlingContextRegistrar == null)
            {
                ErrorCode = RegistrarStatus.E_EMPTY_DELEGAT;
                ErrorText = aErrorText[ErrorCode];
                return ErrorCode;
            }
            // Only one worker task is started, so handler calls never overlap.
            _performingTask = Task.Run(delegateCall);
            return RegistrarStatus.E_SUCCESS;
        }

        // Посылка события на закрытие. Возврат управления без ожидания завершения.
        public void Dispose()
        {
            Done();
        }

        public override void Done()
        {
            using (_cancellationSource)
            {
                _cancellationSource?.Cancel();
                // Waiting is safe because delegateCall catches its own exceptions, so the task
                // ends normally.
                _performingTask?.Wait();
            }
            // The watcher is disposed once the worker has stopped, so checkFiles never meets a
            // disposed or null watcher.
            _filesSystemRegistrar.Dispose();
        }



        private void delegateCall()
        {
            try
            {
                // When delegateCallIteration returns true (queue empty), checkFiles scans or
                // waits; after handling an item it returns false, so the loop goes straight back
                // to the queue.
                while (!_cancellationSource.IsCancellationRequested)
                    if (delegateCallIteration())
                        _filesSystemRegistrar.checkFiles(_cancellationSource.Token);
            }
            catch (Exception e)
            {
                // Exceptions raised outside the handler, for example from checkFiles, end the
                // loop; they are logged and the worker stops.
                ObvezaLog.PrintArgs(LogMsgTypes.ERROR, Thread.CurrentThread.Name, Resource.beltatraCommLogFinishing,
                    e.Message, e.InnerException != null ? e.InnerException.Message : "");
            }

        }

        private bool delegateCallIteration()
        {
            if (_filenamesQueue.Count > 0 && _messageHandlingContextRegistrar != null)
            {
                performCreateEvent();
                return false;
            }
            return true;
        }
        /// <summary>
        /// One instance is reinitialised for every item, so its state is valid only during a single
        /// handler call.
        /// </summary>
        private readonly TFileInfo _fi = new TFileInfo();
        private void performCreateEvent()
        {
            _fi.Init(_filenamesQueue.Peek().ToString());
            // Deletion happens only when the handler explicitly sets Remove.
            _fi.Remove = false;
            try
            {
                _messageHandlingContextRegistrar(_fi);
            }
            catch (Exception e)
            {
                // A handler failure is logged and stored as E_EXTERNAL, but the item is still
                // dequeued or deleted exactly as the flags say.
                var errorText = e.Message;
                if (e.InnerException != null)
                    errorText += e.InnerException.Message;

                ObvezaLog.PrintArgs(LogMsgTypes.ERROR, Thread.CurrentThread.Name, Resource.beltatraCommLogEventHandlerError, errorText);
                ErrorCode = RegistrarStatus.E_EXTERNAL;
                ErrorText = string.Format(aErrorText[ErrorCode], errorText);
            }
            // The head must still equal FullName, so only the handled name is removed. For
            // example, with "a.xml" at the head and Dequeue false, "a.xml" is offered again on the
            // next loop pass, with no one-second wait in between.
            if (_fi.Dequeue && _filenamesQueue.Count > 0 && _filenamesQueue.Peek().ToString() == _fi.FullName)
                _filenamesQueue.Dequeue();
            if(_fi.Remove)
                deleteFile(_fi.FullName);
        }
    }

    public class TFileQueueRegistrarFactory : IMessageRegistrarFactory
    {
        public IMessageRegistrar Create(string gateName, IMessageReceiver messageReceiver,
            Action<QueueFileInfo> registerMessage)
        {
            // Only the handler is used; gateName and messageReceiver are not passed on.
            return new TFileQueue(registerMessage);
        }
    }
}
