/*
 * Builds one-line descriptions of the machine, its memory and its fixed drives. Memory comes from
 * /proc/meminfo on Unix and from GlobalMemoryStatusEx through P/Invoke elsewhere, and all sizes
 * are shifted right by 20 to give whole megabytes.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace obveza.Tools
{
    /// <summary>
    /// Lines about the computer for the journal at start-up.
    /// </summary>
    public static class ComputerInformation
    {
        [StructLayout(LayoutKind.Sequential)]
        private struct MemoryStatusEx
        {
            /// <summary>
            /// Sequential layout and this field order match the MEMORYSTATUSEX structure the
            /// Windows call fills in.
            /// </summary>
            public uint dwLength, dwMemoryLoad;
            public ulong ullTotalPhys, ullAvailPhys, ullTotalPageFile, ullAvailPageFile, ullTotalVirtual, ullAvailVirtual, ullAvailExtendedVirtual;
        }

        [DllImport("kernel32.dll")]
        private static extern bool GlobalMemoryStatusEx(ref MemoryStatusEx status);

        public static string GetPCInfoForLog()
        {
            return string.Format("PC: {0}, OS: {1}{2}, processors: {3}, CLR: {4}", Environment.MachineName, Environment.OSVersion,
                Environment.Is64BitOperatingSystem ? " (64-bit)" : "", Environment.ProcessorCount, Environment.Version);
        }

        public static string GetRamInfoForLog()
        {
            ulong total = 0, free = 0;
            if (Environment.OSVersion.Platform == PlatformID.Unix)
            {
                foreach (string line in File.ReadAllLines("/proc/meminfo"))
                {
                    string[] parts = line.Split(new[] { ':', ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    // /proc/meminfo gives kB: "MemTotal: 16384000 kB" splits into "MemTotal",
                    // "16384000" and "kB", so total is 16777216000 bytes, shown as 16000 MB.
                    if (parts[0] == "MemTotal") total = ulong.Parse(parts[1]) * 1024;
                    if (parts[0] == "MemAvailable") free = ulong.Parse(parts[1]) * 1024;
                }
            }
            else
            {
                // The call needs dwLength set to the structure's size; if it fails, both values
                // stay 0.
                MemoryStatusEx status = new MemoryStatusEx { dwLength = (uint)Marshal.SizeOf(typeof(MemoryStatusEx)) };
                if (GlobalMemoryStatusEx(ref status))
                {
                    total = status.ullTotalPhys;
                    free = status.ullAvailPhys;
                }
            }
            return string.Format("RAM: {0} MB, free: {1} MB", total >> 20, free >> 20);
        }

        public static string GetHDDInfoForLog()
        {
            // Only fixed drives that are ready are listed, since the sizes of a drive that is not
            // ready cannot be read.
            return "HDD: " + string.Join("; ", DriveInfo.GetDrives().Where(d => d.DriveType == DriveType.Fixed && d.IsReady)
                .Select(d => string.Format("{0} {1} MB, free: {2} MB", d.Name, d.TotalSize >> 20, d.AvailableFreeSpace >> 20)));
        }
    }
}
