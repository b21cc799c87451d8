// Stand-in for the Windows Script Host's WshShell COM class, compiled into DalnoVia off Windows
// only: CreateShortcut gives a shortcut whose Save() writes its values as text to FullName.
using System.IO;

namespace IWshRuntimeLibrary
{
    public class WshShell
    {
        public object CreateShortcut(string path)
        {
            return new TextShortcut(path);
        }

        private class TextShortcut : IWshShortcut
        {
            public TextShortcut(string path)
            {
                FullName = path;
            }

            public string FullName { get; private set; }
            public string Description { get; set; }
            public string IconLocation { get; set; }
            public string TargetPath { get; set; }
            public int WindowStyle { get; set; }
            public string WorkingDirectory { get; set; }

            public void Save()
            {
                Directory.CreateDirectory(Path.GetDirectoryName(FullName));
                File.WriteAllText(FullName, "TargetPath=" + TargetPath + "\nWorkingDirectory=" + WorkingDirectory
                    + "\nDescription=" + Description + "\nIconLocation=" + IconLocation + "\n");
            }
        }
    }
}
