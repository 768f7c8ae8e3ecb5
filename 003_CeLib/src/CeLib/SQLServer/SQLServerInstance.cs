using System;
using System.ServiceProcess;

namespace CeLib.SQLServer
{
    /// <summary>
    /// One installed SQL Server instance: its name, its service and its version.
    /// </summary>
    public class SQLServerInstance
    {
        public SQLServerInstance(string name, ServiceController service, Version version)
        {
            Name = name;
            Service = service;
            Version = version;
        }

        public string Name { get; private set; }

        public ServiceController Service { get; private set; }

        public Version Version { get; private set; }
    }
}
