using System;
using System.Diagnostics;
using System.IO;

namespace obveza.Tools
{
    /// <summary>
    /// Keeps one running instance per name: the instance writes its process id into a lock file in the
    /// temporary folder, and a second instance is refused while that process runs.
    /// </summary>
    public class SingleApplicationRegistrator
    {
        private string _lockFile;

        public void TryToRegister(string applicationName)
        {
            string lockFile = Path.Combine(Path.GetTempPath(), applicationName + "." + Environment.UserName + ".lock");
            if (File.Exists(lockFile) && IsRunning(File.ReadAllText(lockFile)))
                throw new ObvezaApplicationException(string.Format(Properties.Resources.ApplicationAlreadyRunning, applicationName));
            File.WriteAllText(lockFile, Process.GetCurrentProcess().Id.ToString());
            _lockFile = lockFile;
        }

        public void Unregister()
        {
            if (_lockFile != null && File.Exists(_lockFile))
                File.Delete(_lockFile);
            _lockFile = null;
        }

        private static bool IsRunning(string processId)
        {
            int id;
            if (!int.TryParse(processId, out id))
                return false;
            try
            {
                return !Process.GetProcessById(id).HasExited;
            }
            catch (ArgumentException)
            {
                return false;
            }
        }
    }
}
