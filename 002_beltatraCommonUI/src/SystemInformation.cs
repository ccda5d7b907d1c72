/*
 * Writes a support report of the machine and the process as labelled lines to a caller's
 * StreamWriter, one abstract method per section. The caller chooses the sections and their order
 * by which methods it calls. The Windows variant reads the runtime, the environment and the
 * current process, and neither class closes the writer.
 */
using System;
using System.Diagnostics;
using System.IO;
using obveza.Tools;

namespace beltatra.Common.UI
{
    /// <summary>
    /// Writes a description of the computer and the process, section by section, for a support
    /// report.
    /// </summary>
    public abstract class ASystemInformation
    {
        protected readonly StreamWriter Writer;

        protected ASystemInformation(StreamWriter writer)
        {
            Writer = writer;
        }

        public abstract void GetCommonInfo();
        public abstract void GetFrameworkInfo();
        public abstract void GetSystemInfo();
        public abstract void GetWoW64();
        public abstract void GetMemoryStatus();
        public abstract void GetProcessInfo();
    }

    /// <summary>
    /// The values come from the runtime and the operating system (under Mono from /proc).
    /// </summary>
    public class WindowsSystemInformation : ASystemInformation
    {
        public WindowsSystemInformation(StreamWriter writer) : base(writer)
        {
        }

        public override void GetCommonInfo()
        {
            // The date uses a fixed day-first pattern.
            Writer.WriteLine("Date: {0:dd.MM.yyyy HH:mm:ss}; user: {1}\\{2}", DateTime.Now, Environment.UserDomainName, Environment.UserName);
            Writer.WriteLine(ComputerInformation.GetPCInfoForLog());
        }

        public override void GetFrameworkInfo()
        {
            // Mono.Runtime exists only under Mono. Its private static GetDisplayName is called
            // through reflection to add the Mono version.
            Type mono = Type.GetType("Mono.Runtime");
            Writer.WriteLine("CLR: {0}{1}", Environment.Version,
                mono == null ? "" : "; Mono " + mono.GetMethod("GetDisplayName", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).Invoke(null, null));
        }

        public override void GetSystemInfo()
        {
            // PROCESSOR_ARCHITECTURE is used when it is set; without it only the system's bitness
            // is written.
            Writer.WriteLine("OS: {0}; processors: {1}; architecture: {2}", Environment.OSVersion, Environment.ProcessorCount,
                Environment.GetEnvironmentVariable("PROCESSOR_ARCHITECTURE") ?? (Environment.Is64BitOperatingSystem ? "64-bit" : "32-bit"));
        }

        public override void GetWoW64()
        {
            // True for a 32-bit process on a 64-bit system.
            Writer.WriteLine("WoW64: {0}", Environment.Is64BitOperatingSystem && !Environment.Is64BitProcess);
        }

        public override void GetMemoryStatus()
        {
            Writer.WriteLine(ComputerInformation.GetRamInfoForLog());
        }

        public override void GetProcessInfo()
        {
            // The Process object is disposed after the line. The working set is shifted from bytes
            // to KB: 2097152 becomes 2048.
            using (Process p = Process.GetCurrentProcess())
                Writer.WriteLine("Process: {0} ({1}); started {2:dd.MM.yyyy HH:mm:ss}; working set {3} KB; threads {4}",
                    p.ProcessName, p.Id, p.StartTime, p.WorkingSet64 >> 10, p.Threads.Count);
        }
    }
}
