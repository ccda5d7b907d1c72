namespace beltatra.Common.UI
{
    /// <summary>
    /// What the application is doing now; error boxes without a caption of their own show it.
    /// </summary>
    public static class ApplicationState
    {
        public static string Name { get; set; }
    }
}
