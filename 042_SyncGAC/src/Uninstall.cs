/*
 * Uninstalls the assembly named by the AssemblyName parameter through the inherited GACHelper.
 */
namespace SyncGAC
{
    using System;
    using System.Collections.Generic;

    public class Uninstall : Command
    {
        public override void Execute(Dictionary<ParameterName, string> parameters)
        {
            if (parameters.ContainsKey(ParameterName.AssemblyName))
            {
                gacHelper.UnInstallAssembly(parameters[ParameterName.AssemblyName]);
                // Printed only when the call above returns; an exception skips this and reaches
                // the handler in Main.
                Console.WriteLine("Assembly successfully uninstalled");
            }
        }
    }
}
