/*
 * The entry point hands one Monitor, built from the command-line arguments, to the Windows service
 * control manager.
 */
using System.ServiceProcess;

namespace MonitorService
{
    static class Program
    {
        /// <summary>
        /// 应用程序的主入口点。
        /// </summary>
        static void Main(string[] args)
        {
            ServiceBase[] ServicesToRun;
            ServicesToRun = new ServiceBase[] 
			{ 
				new Monitor(args) 
			};
            ServiceBase.Run(ServicesToRun);
        }
    }
}
