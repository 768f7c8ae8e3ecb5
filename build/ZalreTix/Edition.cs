// The edition this ZalreTix.exe is: the code's time bomb is always the Private edition's
// (TimeBombManager.TimeBomb is a TimeBombPrivate). The Explorer extension (020) and the updater read it.
[assembly: System.Reflection.AssemblyConfiguration("Private")]
