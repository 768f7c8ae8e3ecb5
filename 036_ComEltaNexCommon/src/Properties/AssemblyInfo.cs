using System.Runtime.CompilerServices;

// 043 (UILogic, built into the desktop program ZalreTix.exe) works on the core's classes themselves.
[assembly: InternalsVisibleTo("ZalreTix")]
