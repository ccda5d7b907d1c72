using System;

namespace beltatra.Stg
{
    public class NotifyEventArgs : EventArgs
    {
        /// <summary>
        /// The changed record, or null when a batch of changes or the whole storage changed.
        /// </summary>
        public string RecordId { get; }

        public NotifyEventArgs(string recordId)
        {
            RecordId = recordId;
        }
    }

    /// <summary>
    /// Change notifications of a storage. Between BeginUpdate and the matching EndUpdate they are
    /// held back, and EndUpdate raises one OnChanged if anything changed meanwhile.
    /// </summary>
    public class StorageEvents
    {
        private readonly object _lock = new object();
        private int _updateLevel;
        private bool _changed;

        public event notifyEventHandler OnChanged;
        public event insertEventHandler OnInserted;

        public void BeginUpdate()
        {
            lock (_lock) _updateLevel++;
        }

        public void EndUpdate()
        {
            lock (_lock)
            {
                if (_updateLevel == 0 || --_updateLevel > 0 || !_changed) return;
                _changed = false;
            }
            RaiseChanged(new NotifyEventArgs(null));
        }

        public void AddUpdateEvent(string recordId)
        {
            if (!HoldBack()) RaiseChanged(new NotifyEventArgs(recordId));
        }

        public void AddInsertEvent()
        {
            if (!HoldBack()) RaiseInserted();
        }

        private bool HoldBack()
        {
            lock (_lock)
            {
                if (_updateLevel > 0) _changed = true;
                return _updateLevel > 0;
            }
        }

        protected virtual void RaiseChanged(NotifyEventArgs eventArgs)
        {
            OnChanged?.Invoke(this, eventArgs);
        }

        protected virtual void RaiseInserted()
        {
            OnInserted?.Invoke();
        }
    }
}
