/*
 * Starts the Windows service named by the first argument if it is stopped, waits up to 60 seconds
 * for it to run, and returns the outcome as the exit code.
 */
using System;
using System.Linq;
using System.ServiceProcess;

namespace Ellenia.Core.Diagnostic
{
    class Program
    {
        static int Main(string[] args)
        {
            // Exit code 1 means no service name was given.
            if (args.Length == 0) return 1;

            return RepairDatabaseConnection(args[0]);
        }

        private static int RepairDatabaseConnection(string instanceName)
        {
            try
            {
                var services = ServiceController.GetServices();

                var service = services.FirstOrDefault(x => x.ServiceName.Equals(instanceName, StringComparison.OrdinalIgnoreCase));

                if (service == null)
                {
                    return 2;
                }

                if (service.Status == ServiceControllerStatus.Stopped)
                    service.Start();

                // A service that is not stopped, such as a paused one, is only waited on; a
                // timeout throws, so it yields 4 rather than 3.
                service.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(60));

                service.Refresh();

                return service.Status == ServiceControllerStatus.Running ? 0 : 3;
            }
            catch (Exception)
            {
                return 4;
            }
        }
    }
}
