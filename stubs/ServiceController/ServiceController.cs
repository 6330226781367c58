// Stand-in for System.ServiceProcess.ServiceController on machines without Windows services (Mono's
// throws NotImplementedException). Only the members ProcessServices calls. Each service is a file,
// named after the service, in the folder that the environment variable SERVICES_STATE_DIR names; the
// file holds the service's status (Running, Stopped, Paused, ...).
using System.IO;

namespace System.ServiceProcess
{
    public enum ServiceControllerStatus
    {
        Stopped = 1,
        StartPending = 2,
        StopPending = 3,
        Running = 4,
        ContinuePending = 5,
        PausePending = 6,
        Paused = 7
    }

    public class ServiceController
    {
        private readonly string serviceName;

        public ServiceController(string name)
        {
            serviceName = name;
        }

        private string StateFile => Path.Combine(Environment.GetEnvironmentVariable("SERVICES_STATE_DIR") ?? ".", serviceName);

        /// <summary>An unknown service throws InvalidOperationException, as the real one does.</summary>
        public ServiceControllerStatus Status
        {
            get
            {
                if (!File.Exists(StateFile))
                    throw new InvalidOperationException("Service " + serviceName + " was not found on computer '.'.");
                return (ServiceControllerStatus)Enum.Parse(typeof(ServiceControllerStatus), File.ReadAllText(StateFile).Trim());
            }
        }

        public void Start()
        {
            if (Status != ServiceControllerStatus.Stopped)
                throw new InvalidOperationException("Cannot start service " + serviceName + " on computer '.'.");
            File.WriteAllText(StateFile, ServiceControllerStatus.Running.ToString());
        }

        public void Stop()
        {
            if (Status == ServiceControllerStatus.Stopped)
                throw new InvalidOperationException("Cannot stop " + serviceName + " service on computer '.'.");
            File.WriteAllText(StateFile, ServiceControllerStatus.Stopped.ToString());
        }
    }
}
