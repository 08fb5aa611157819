// Stand-in for the Windows service control manager, which this machine lacks: it replaces
// System.ServiceProcess.ServiceController off Windows, where Mono's own is not implemented.
// A service is a file named after it in the folder services beside MonitorService.exe; its text
// is its status, a ServiceControllerStatus name.
using System.IO;

namespace System.ServiceProcess
{
    public class ServiceController
    {
        private string _ServiceName;
        private ServiceControllerStatus _Status;

        public string MachineName { get; set; }

        public string ServiceName
        {
            get { return _ServiceName; }
            set
            {
                if (String.IsNullOrEmpty(value))
                {
                    throw new ArgumentException("Invalid value '' for parameter 'ServiceName'.");
                }
                _ServiceName = value;
            }
        }

        public ServiceControllerStatus Status
        {
            get { return _Status; }
        }

        private string StatusFile
        {
            get { return Path.Combine(Path.GetDirectoryName(typeof(ServiceController).Assembly.Location), "services", _ServiceName); }
        }

        public void Refresh()
        {
            if (!File.Exists(StatusFile))
            {
                throw new InvalidOperationException("Service " + _ServiceName + " was not found on computer '" + MachineName + "'.");
            }
            _Status = (ServiceControllerStatus)Enum.Parse(typeof(ServiceControllerStatus), File.ReadAllText(StatusFile).Trim());
        }

        public void Start()
        {
            File.WriteAllText(StatusFile, "Running");
        }
    }
}
