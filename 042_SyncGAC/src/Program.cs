/*
 * Command-line entry point: Main checks for exactly two arguments, Decode maps the first one to a
 * Command and files the second in a parameter dictionary, and the command then runs with that
 * dictionary. Bad input prints the usage text, and any exception ends the run with only its
 * message printed.
 */
namespace SyncGAC
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public enum ParameterName
    {
        AssemblyPath,
        AssemblyName
    }

    class Program
    {
        //-u assemblyname
        //-i path
        static void Main(string[] args)
        {

            try
            {
                Dictionary<ParameterName, string> arguments;
                Command command;
                // Any other count, including none, shows usage before Decode indexes into args.
                if(args.Length != 2)
                {
                    PrintUsages();
                    return;
                }

                command = Decode(args, out arguments);

                // Decode returns null for an unrecognised flag, for example "-x".
                if (command == null)
                {
                    PrintUsages();
                    return;
                }
                command.Execute(arguments);

            }
            catch(Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }


        private static Command Decode(string[] args, out Dictionary<ParameterName, string> arguments)
        {
            Command command = null;
            arguments = new Dictionary<ParameterName,string>();
                
            // Upper-casing makes "-u" and "-U" match the same branch.
            string commandArg = args[0].ToUpperInvariant();
            if (commandArg == "-U")
            {
                command = Command.CreateCommand(Command.Type.Uninstall);   
                arguments.Add(ParameterName.AssemblyName, args[1]);
            }

            else if (commandArg == "-I")
            {
                command = Command.CreateCommand(Command.Type.Install);
                // Both flags store the second argument under AssemblyName, the key each command
                // looks up.
                arguments.Add(ParameterName.AssemblyName, args[1]);
            }            
            return command;
        }

        private static void PrintUsages()
        {
            Console.WriteLine("MyGac DrareNor usages : ");
            Console.WriteLine("  -U <assemblyName> : Uninstall assembly from the gac");
            Console.WriteLine("  -I <assembly path> : Install assembly into the gac");
        }

    }
}
