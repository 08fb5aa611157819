/*
 * Runs as a Windows service that keeps one other service on this machine running. The constructor
 * defines an in-memory "WebServer" table and then fills it from app.config in the startup folder.
 * OnStart takes the watched service's name from the first row of that table and arms a one-shot
 * ten-second timer. Each timer callback starts the watched service if it is Stopped, then arms the
 * next timer. Errors are appended to daily log files.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Net;
using System.ServiceProcess;
using System.Threading;
using System.Windows.Forms;

namespace MonitorService
{
    public class Monitor : ServiceBase
    {

        private IContainer components = null;
        private System.ServiceProcess.ServiceController serviceController1;
        private string _ServiceName = "";
        private String ConfigPath = Application.StartupPath + "\\app.config";
        private System.Data.DataSet appConfig = null;


        public Monitor(string[] args)
        {   
            Control.CheckForIllegalCrossThreadCalls = true;
            InitializeComponent();
            //监控配置文件
            appConfig = AppConfig();
            // IgnoreSchema fills only the tables and columns that AppConfig already defined, so
            // AppConfig must run before this read.
            appConfig.ReadXml(ConfigPath, System.Data.XmlReadMode.IgnoreSchema);
        }

        /// <summary>
        /// Builds an empty DataSet with a single "WebServer" table whose columns set the shape and
        /// types used when the config XML is read.
        /// </summary>
        private System.Data.DataSet AppConfig()
        {
            { 
                System.Data.DataSet myDB = new System.Data.DataSet();
                System.Data.DataTable myDataTable = new System.Data.DataTable("WebServer");
                myDataTable.Columns.Add("Port", System.Type.GetType("System.Int32"));
                myDataTable.Columns.Add("VirtualPath", System.Type.GetType("System.String"));
                myDataTable.Columns.Add("Path", System.Type.GetType("System.String"));
                myDataTable.Columns.Add("ServiceName", System.Type.GetType("System.String"));
                myDB.Tables.Add(myDataTable);
                return myDB;
            }
        }

        protected override void OnStart(string[] args)
        {
            try
            {
                DataTable appDT = appConfig.Tables["WebServer"];
                // With no rows, _ServiceName stays empty.
                if (appDT != null && appDT.Rows.Count > 0)
                {
                    _ServiceName = appDT.Rows[0]["ServiceName"].ToString();
                }

                serviceController1.ServiceName = _ServiceName;
                serviceController1.MachineName = Dns.GetHostName();

                // A period of 0 makes the timer fire once after 10000 ms; timerCall re-arms it.
                // Keeping the timer in a field keeps it reachable.
                timer = new System.Threading.Timer(new TimerCallback(timerCall), this, 10000, 0);

            }
            catch (Exception ex)
            {
                WriteLog("starterror:" + ex.Message);
            }
        }
        protected override void OnStop()
        {
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #region 私有方法

        private void InitializeComponent()
        {
            this.serviceController1 = new ServiceController();
            this.ServiceName = "CaptureService";
        }

        private void WriteLog(string msg)
        {
            // Every exception is swallowed, so a failure to log never escapes into OnStart or the
            // timer callback.
            try
            {
                if (!Directory.Exists(Application.StartupPath + "\\MonitorServicelog\\"))
                {
                    Directory.CreateDirectory(Application.StartupPath + "\\MonitorServicelog\\");
                }

                // Appends to one file per day, such as MonitorServicelog\2024-05-01.Log.
                using (StreamWriter sw = new StreamWriter(Application.StartupPath + "\\MonitorServicelog\\" + DateTime.Now.ToString("yyyy-MM-dd") + ".Log", true))
                {
                    sw.Write(DateTime.Now.ToString() + "\r\n" + msg + "\r\n\r\n");
                }
            }
            catch
            {
            }
        }


        private System.Threading.Timer timer;
        private void timerCall(object obj)
        {


            try
            {
                // Refresh is needed because ServiceController otherwise returns a cached Status.
                serviceController1.Refresh();
                ServiceControllerStatus status = serviceController1.Status;
                // Only Stopped triggers a start; pending or paused states are left alone.
                if (status == ServiceControllerStatus.Stopped)
                {
                    serviceController1.Start(); 
                }
            }
            catch (Exception ex)
            {
                WriteLog(ex.ToString());
            }
            // The timer is re-armed after the check finishes, so callbacks never overlap and the
            // next check starts ten seconds after this one ends.
            timer = new System.Threading.Timer(new TimerCallback(timerCall), this, 10000, 0);
        }
        #endregion
    }
}
