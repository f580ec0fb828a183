/*
 * Reads a Windows service's state through ServiceController and maps it to Running, Stopped,
 * Pending, Absent or Error, polling once a second while the service is between states.
 */
using System;
using System.ServiceProcess;
using System.Threading;

namespace VideoOS.Analytics.Config
{
    public enum ServiceStatus
    {
        Running,
        Stopped,
        Pending,
        Absent,
        Error
    }

    public static class ServiceControl
    {
        /// <summary>
        /// Waits up to the given seconds for a pending service to settle; Absent when the service
        /// is not installed, Error when its state can't be read.
        /// </summary>
        public static ServiceStatus GetServiceStatus(string serviceName, int seconds)
        {
            try
            {
                using (ServiceController service = new ServiceController(serviceName))
                {
                    // Reads seconds + 1 times in all. With seconds = 3 it reads at about 0, 1, 2
                    // and 3 seconds and then returns Pending. A value of zero or less means a
                    // single read.
                    for (int i = 0; ; ++i)
                    {
                        service.Refresh();
                        switch (service.Status)
                        {
                            // Only Running and Stopped end the wait; paused and pending states
                            // count as unsettled.
                            case ServiceControllerStatus.Running:
                                return ServiceStatus.Running;
                            case ServiceControllerStatus.Stopped:
                                return ServiceStatus.Stopped;
                        }
                        if (i >= seconds)
                        {
                            return ServiceStatus.Pending;
                        }
                        Thread.Sleep(1000);
                    }
                }
            }
            catch (InvalidOperationException)
            {
                // ServiceController raises InvalidOperationException for a service that isn't
                // installed, and that is reported as Absent; any other exception becomes Error.
                return ServiceStatus.Absent;
            }
            catch (Exception)
            {
                return ServiceStatus.Error;
            }
        }
    }
}
