// Stand-in for the Windows Script Host COM interop (IWshRuntimeLibrary): no Windows shell here, so a
// shortcut is saved as a small text file ("name=value" lines) at the shortcut's path.
using System.IO;

namespace IWshRuntimeLibrary
{
    public interface IWshShortcut
    {
        string FullName { get; }
        string TargetPath { get; set; }
        string Arguments { get; set; }
        string WorkingDirectory { get; set; }
        string Description { get; set; }
        string IconLocation { get; set; }
        void Save();
    }

    public class WshShellClass
    {
        public object CreateShortcut(string pathLink)
        {
            return new WshShortcut(pathLink);
        }
    }

    class WshShortcut : IWshShortcut
    {
        readonly string fullName;

        public WshShortcut(string pathLink)
        {
            fullName = pathLink;
        }

        public string FullName { get { return fullName; } }
        public string TargetPath { get; set; }
        public string Arguments { get; set; }
        public string WorkingDirectory { get; set; }
        public string Description { get; set; }
        public string IconLocation { get; set; }

        public void Save()
        {
            File.WriteAllLines(fullName, new[] {
                "TargetPath=" + TargetPath, "Arguments=" + Arguments, "WorkingDirectory=" + WorkingDirectory,
                "Description=" + Description, "IconLocation=" + IconLocation });
        }
    }
}
