using System.Diagnostics;

namespace SEInterfaces
{
    /// <summary>
    /// Starts the desktop program, as the explorer's start view asks.
    /// </summary>
    public static class Starter
    {
        public static void StartEDoSync(string path, string[] args)
        {
            Process.Start(path, string.Join(" ", args).Trim());
        }
    }
}
