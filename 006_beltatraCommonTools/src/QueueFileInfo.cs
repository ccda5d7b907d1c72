namespace beltatra.Common.Tools
{
    /// <summary>
    /// Called once for each queued file; the handler sets the flags on fi to decide what happens to
    /// the file.
    /// </summary>
    public delegate void fqEventHandler(QueueFileInfo fi);

    /// <summary>
    /// One queued file. The handler sets Dequeue to take the entry out of the queue and Remove to
    /// delete the file as well.
    /// </summary>
    public class QueueFileInfo
    {
        public string FullName { get; private set; }
        public bool Dequeue { get; set; }
        public bool Remove { get; set; }

        public void Init(string fullName)
        {
            FullName = fullName;
        }

        public virtual void Init(obveza.Transport.SourceItem sourceItem)
        {
            Init((sourceItem.Object as System.IO.FileInfo)?.FullName ?? sourceItem.Filename);
        }
    }

    public class ListedFileInfo : QueueFileInfo
    {
        /// <summary>True for the last entry of a queue pass.</summary>
        public bool IsLastFile { get; }

        public ListedFileInfo(string fullName, bool isLastFile)
        {
            Init(fullName);
            IsLastFile = isLastFile;
        }
    }

}
