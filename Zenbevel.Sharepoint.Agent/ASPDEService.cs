/*
 * Windows service that runs the agent host on a background thread. OnStart returns at once, and
 * the thread then sets the working directory to the executable's folder, opens the host through
 * ASPDEHost.Run, and finally runs the support executable through a scheduled task with "register".
 * OnStop runs the same task with "unregister" before stopping the host. AddLog writes each
 * progress message both to the trace source and to the Application event log, creating the event
 * source when it is missing and discarding any event-log error.
 */
using System;
using System.Diagnostics;
using System.ServiceProcess;
using System.IO;
using System.ServiceModel;
using Zenbevel.Wcf;
using Zenbevel.Sharepoint.Wcf;
using Zenbevel.Trace;
using Microsoft.Win32.TaskScheduler;
using System.ServiceModel.Channels;
using System.Threading;


namespace Zenbevel.Sharepoint.Agent
{
    public class ASPDEService : ServiceBase
    {
        #region Private fields

        private static TraceSource TraceSource = new TraceSource("Zenbevel.Sharepoint.Agent.ASPDEService");
        private StreamWriter file = null;

        #endregion Private fields

      
        #region Ctors

        public ASPDEService()
        {

            InitializeComponent();
        }
#endregion Ctors

        /// <summary>
        /// Registers a task named RegisterZenbevelSharePointAgent that runs
        /// Zenbevel.ArspAdSupport.exe from this assembly's folder under the SYSTEM service account,
        /// then starts it at once, passing args as its single argument. OnStart calls it with
        /// "register" after the host opens, and OnStop calls it with "unregister" before the host
        /// closes.
        /// </summary>
        private static void ADManageSCP(String args)
        {
            
            using (new ActivityScopeTracer(TraceSource, "Registering ASPDE service in Active Directory."))
            {
                using (TaskService taskService = new TaskService())
                {
                    String exeDirectory = new FileInfo(System.Reflection.Assembly.GetExecutingAssembly().Location).DirectoryName;
                    Task task = taskService.AddTask("RegisterZenbevelSharePointAgent", new RegistrationTrigger(),
                        // Path.Combine gives the Windows path there and a path Mono can start here.
                        new ExecAction(Path.Combine(exeDirectory, "Zenbevel.ArspAdSupport.exe"), args),
                       "SYSTEM", null, TaskLogonType.ServiceAccount);
                    task.Run(new string[] {args});
                    
                }
            }
        }
        
        #region ServiceBase implementation

        protected override void OnStart(string[] args)
        {
            // The work runs on its own thread so OnStart returns immediately instead of holding up
            // the service start, which means the service is reported as started even if hosting
            // fails afterwards.
            Thread t = new Thread(delegate()
            {
                try
                {
                    using (new ActivityScopeTracer(TraceSource, "Starting ASPDE service."))
                    {
                        AddLog("Start hosting...");

                        SetServiceWorkingDirectory();
                        AddLog("Start hosting...");

                        ASPDEHost.Run(args);
                        AddLog("Hosting was started.");
                    }

                    // Registration runs only after ASPDEHost.Run succeeds; if Run throws, the
                    // catch below ends the process and no register task is started.
                    ADManageSCP("register");
                }
                catch (Exception ex)
                {
                    
                    // Inner error happens: trace it and close serice process with a failure code,
                    // so the failed start is seen and service recovery can act
                    TraceSource.TraceEvent(TraceEventType.Critical, 0, ex.ToString());
                    System.Environment.Exit(1);

                }
            });

            t.Start();
        }

        private void SetServiceWorkingDirectory()
        {
            AddLog("Setup current working directory...");

            // By default Environment.CurrentDirectory is "C:\Windows\System32".
            // Set it as exe location, which can also be used for environment strings substitution.
            string serviceDirectory = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
            // The comparison ignores case, as Windows paths do, so the directory is reassigned
            // only when it really differs.
            if (string.Compare(Environment.CurrentDirectory, serviceDirectory, StringComparison.OrdinalIgnoreCase) != 0)
                Environment.CurrentDirectory = serviceDirectory;

            AddLog("Current working directory: " + Environment.CurrentDirectory);
        }

        /// <summary>
        /// Unregistration runs first, while the host is still open. ASPDEHost.Stop then closes or
        /// aborts the host, or does nothing if the OnStart thread never created one.
        /// </summary>
        protected override void OnStop()
        {
            ADManageSCP("unregister");

            
            using (new ActivityScopeTracer(TraceSource, "Stop ASPDE service."))
            {
                AddLog("Stoping hosting...");

                ASPDEHost.Stop();
                AddLog("Hosting was stopped.");
            }
        }

        #endregion ServiceBase implementation

        private void eventLog_EntryWritten(object sender, EntryWrittenEventArgs e)
        {
        }

        /// <summary>
        /// Every message goes to the trace source first, so it is kept even when the event-log
        /// write fails and the empty catch discards that error. The event source is created only
        /// when SourceExists reports it missing.
        /// </summary>
        public void AddLog(string log)
        {
            TraceSource.TraceEvent(TraceEventType.Information, 0, log);
            try
            {
                if (!EventLog.SourceExists("ASPDEService"))
                {
                    EventLog.CreateEventSource("ASPDEService",
                        "Application");
                    
                }

                eventLog.Source = "ASPDEService";

                eventLog.WriteEntry(log);
            }
            catch
            {

            }
        }

        /// <summary>
        /// Disposes the component container only when one exists, then lets the base class release
        /// the service's own resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Sets the ServiceName that the service is known by and points eventLog at the Application
        /// log; the event source is set later, in AddLog, before each write.
        /// </summary>
        private void InitializeComponent()
        {
            this.eventLog = new System.Diagnostics.EventLog();
            // 
            // ASPDE
            // 
            this.ServiceName = "ASPDEService";

            ((System.ComponentModel.ISupportInitialize)(this.eventLog)).BeginInit();
            this.eventLog.Log = "Application";
            ((System.ComponentModel.ISupportInitialize)(this.eventLog)).EndInit();
            this.eventLog.EntryWritten += new System.Diagnostics.EntryWrittenEventHandler(eventLog_EntryWritten);
        }

        private System.ComponentModel.IContainer components;
        private System.Diagnostics.EventLog eventLog;
    }
}
