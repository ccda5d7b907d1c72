namespace obveza.Print
{
    public static class PrintConfig
    {
        /// <summary>
        /// Set at start on a 64-bit system, where the print dialog must be the extended one.
        /// </summary>
        public static bool Isx64 { get; set; }
    }
}
