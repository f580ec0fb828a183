/*
 * Checks that the local service named in ConfToolGlobals can be started and stopped. It first asks
 * ServiceControl for the service's status and fails at once on Error or Absent; otherwise it
 * starts the service, waits up to 5 seconds for Running, then stops it and waits up to 20 seconds
 * for Stopped. Any exception becomes a failure carrying the exception's message.
 */
using System;
using VideoOS.Analytics.Config;
using ZalnoLor.Configuration;
using System.ServiceProcess;

namespace ZalnoLor.Configuration
{
    class TestStartStopService : ConnectionTest
    {
        public override string TestDescription
        {
            get { return Properties.Resources.TestStartStopService; }
        }

        public TestStartStopService(DataStorage.ConnectionInfo connectionInfo, TestDirector testDirector) : base(connectionInfo, testDirector)
        {
            testDirector.RegisterTestCase(this);
        }

        protected override TestStatus DoExecuteTest(TestStatus resultFromPrevious)
        {
            TestStatus result = TestStatus.Succeeded;
            
            // check the service's status before starting servicesystem test
            // if the service is not installed, no sense to start servicesystem test
            ServiceStatus stat = ServiceControl.GetServiceStatus(ConfToolGlobals.ServiceName, 5);
            if ((stat == ServiceStatus.Error) || (stat == ServiceStatus.Absent))
            {
                _errorDescription = Properties.Resources.TestStartStopServiceFailed;
                return TestStatus.Failed;
            }
            
            try
            {
                // Without braces, the using statement covers the whole if block that follows.
                using (ServiceController service = new ServiceController(ConfToolGlobals.ServiceName))
                if (service != null)
                {
                    // Start throws if the service is already running, which ends in the catch as a
                    // failure.
                    service.Start();
                    // WaitForStatus throws a TimeoutException when the time runs out, so a timeout
                    // reaches the catch rather than the status check below.
                    service.WaitForStatus(ServiceControllerStatus.Running, new TimeSpan(0, 0, 5));

                    if (service.Status != ServiceControllerStatus.Running)
                    {
                        _errorDescription = Properties.Resources.TestStartStopServiceFailed;
                        result = TestStatus.Failed;
                    }
                    else
                    {
                        // Stopping only after a confirmed Running state leaves the service stopped
                        // when the test passes.
                        service.Stop();
                        service.WaitForStatus(ServiceControllerStatus.Stopped, new TimeSpan(0, 0, 20));

                        if (service.Status != ServiceControllerStatus.Stopped)
                        {
                            _errorDescription = Properties.Resources.TestStartStopServiceFailed;
                            result = TestStatus.Failed;
                        }
                    }

                    // Skipped when an exception is thrown above; the using block closes the
                    // controller then.
                    service.Close();
                }
            }
            catch (Exception e)
            {
                // Service controller messages name the local machine as computer '.', so that
                // phrase is replaced with the localized text for the local computer.
                _errorDescription = e.Message.Replace("computer '.'", Properties.Resources.LocalComputer);
                result = TestStatus.Failed;
            }

            return result;
        }        
    }
}
