using System;
using System.IO;

namespace obveza.Tools
{
    /// <summary>
    /// The first-run marker that setup leaves in the install folder; it holds the chosen language.
    /// Setup names the install folder, beltatra.exe its Bin folder: both lead to the same file.
    /// </summary>
    public class NeedInstallFile
    {
        private const string FILE_NAME = "needinstall";
        private readonly string _fileName;

        public NeedInstallFile(string directory)
        {
            string dir = directory.TrimEnd('\\', '/');
            if (string.Equals(Path.GetFileName(dir), "Bin", StringComparison.OrdinalIgnoreCase))
                dir = Path.GetDirectoryName(dir);
            _fileName = Path.Combine(dir, FILE_NAME);
        }

        public bool Exists
        {
            get { return File.Exists(_fileName); }
        }

        public string ReadLanguage()
        {
            return Exists ? File.ReadAllText(_fileName).Trim() : string.Empty;
        }

        public void CreateFile(string cultureName)
        {
            File.WriteAllText(_fileName, cultureName ?? string.Empty);
        }

        public void DeleteNeedInstallFile()
        {
            if (Exists)
                File.Delete(_fileName);
        }
    }
}
