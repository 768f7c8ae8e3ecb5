/*
 * Base for the install and uninstall actions: CreateCommand picks the subclass, each instance
 * builds its own GACHelper, and Execute reads its input from a parameter dictionary.
 */
namespace SyncGAC
{
    using System;
    using System.Collections.Generic;
    using Com.EltaNex.Windows;

    public abstract class Command
    {
        public enum Type
        {
            Install,
            Uninstall
        }

        public Command()
        {
            gacHelper = new GACHelper();
        }

        protected GACHelper gacHelper;

        public abstract void Execute(Dictionary<ParameterName, string> parameters);

        public static Command CreateCommand(Type commandType)
        {
            // Any value other than Install yields Uninstall.
            if (commandType == Type.Install)
                return new Install();
            else
                return new Uninstall();

        }
    }
}
