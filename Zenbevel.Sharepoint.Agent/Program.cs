/*
 * Entry point that hands an ASPDEService to Windows through ServiceBase.Run, which blocks until
 * the service stops. Any exception escaping it is traced as Critical and then rethrown, so the
 * process still ends with it unhandled.
 */
using System;
using System.ServiceProcess;
using Zenbevel.Trace;
using System.Diagnostics;


namespace Zenbevel.Sharepoint.Agent
{
    static class Program
    {
        #region Private fields

        private static TraceSource TraceSource = new TraceSource("Zenbevel.Sharepoint.Agent.Main");

        #endregion Private fields

        #region Main Program

        static void Main()
        {
            using (new ActivityScopeTracer(TraceSource, "Start windows service..."))
            {
                try
                {

                    ServiceBase.Run(new ASPDEService());
                }
                catch (Exception ex)
                {
                    TraceSource.TraceData(TraceEventType.Critical, 0, ex.ToString());
                    throw;
                }
            }
        }

        #endregion Main Program
    }

}
