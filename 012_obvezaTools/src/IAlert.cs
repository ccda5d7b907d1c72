namespace obveza.Tools
{
    /// <summary>Text sink where a check reports its progress (for example a settings dialog).</summary>
    public interface IAlert
    {
        void AddMessageText(string text);
    }
}
