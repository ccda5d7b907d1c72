namespace beltatra.Common.Tools
{
    /// <summary>
    /// Called once for each queued file; the handler sets the flags on fi to decide what happens to
    /// the file.
    /// </summary>
    public delegate void fqEventHandler(QueueFileInfo fi);

}
