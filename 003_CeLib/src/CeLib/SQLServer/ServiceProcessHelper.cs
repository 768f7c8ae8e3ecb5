using System;
using System.Threading;
using System.ServiceProcess;
namespace CeLib.SQLServer
{
    /// <summary>
    /// Service operation
    /// </summary>
    public static class ServiceProcessHelper
    {
        /// <summary>
        /// Get service controller from service name
        /// </summary>
        /// <param name="name">Name of service</param>
        /// <returns>Service controller</returns>
        public static ServiceController GetService(string name)
        {
            // Returns null when no installed service has exactly this name. The comparison is
            // ordinal and case-sensitive.
            ServiceController controller = null;
            foreach (var service in ServiceController.GetServices())
            {
                if (service.ServiceName == name)
                {
                    controller = service;
                    break;
                }
            }
            return controller;
        }
        /// <summary>
        /// Start service
        /// </summary>
        /// <param name="service">Service controller</param>
        /// <param name="action">Action</param>
        /// <param name="retry">retry value</param>
        /// <returns>True if service is running, false otherwise</returns>
        public static bool ExecuteAction(ServiceController service, ServiceAction action, int retry)
        {
            if (service != null)
            {
                // A service that is already running returns true without any call to Start.
                while ((service.Status != ServiceControllerStatus.Running) && (retry > 0))
                {
                    service.Start();
                    Thread.Sleep(2000);
                    // A timeout throws System.ServiceProcess.TimeoutException instead of
                    // returning, so one slow start ends the retries through an exception.
                    service.WaitForStatus(ServiceControllerStatus.Running, new System.TimeSpan(0, 0, 15));
                    Thread.Sleep(2000);
                    // Status is cached by ServiceController, so it holds the value last read by
                    // WaitForStatus and not a fresh query.
                    if (service.Status == ServiceControllerStatus.Running)
                        break;
                    retry--;
                }
                // Zero or a negative retry with a service that is not running gives false. A start
                // that succeeds on the last try breaks before the decrement, so it still returns
                // true.
                if (retry <= 0) return false;
                return true;
            }
            return false;
        }
    }
}
