/*
 * Entry point that builds the integration service and runs it in one of two ways. Under
 * ServiceBase.Run it runs as a Windows service; in an interactive session it runs as a console
 * program that calls the start and stop wrappers itself. TLS 1.2 is added before any agent thread
 * starts. Exceptions that CanHandle accepts are logged and written to the service's event log,
 * then rethrown. In every case the service is disposed and the logger flushed.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.ServiceProcess;
using Soltalin.Integration.Agent.CrossCutting.IoC;
using Soltalin.Integration.Agent.CrossCutting.IoC.Common;

namespace Soltalin.Integration.Agent.Client
{
    static class Program
    {
        private const string CALLER = "Soltalin.Integration.Agent.Client";

        static ILogger Logger = new Logger();
        static bool _waitServiceThreadsExecution = true;

        static void Main(string[] args)
        {
            IntegrationAgentService srv = null;

            try
            {
                srv = new IntegrationAgentService(Logger);

                // Adds TLS 1.2 to the protocols already enabled for the whole process instead of
                // replacing them.
                if (!ServicePointManager.SecurityProtocol.HasFlag(SecurityProtocolType.Tls12))
                {
                    ServicePointManager.SecurityProtocol = ServicePointManager.SecurityProtocol | SecurityProtocolType.Tls12;
                }


                if (Environment.UserInteractive)
                {
                    Console.Title = "Contoso Integration Agent Service - Client";
                    Logger.Debug(CALLER, "Service will run on User Interactive Mode.");

                    srv.OnStartInteractive(args);
                    Logger.Debug(CALLER, "Service is Running.");

                    // Agent threads are background threads and do not keep the process alive, so
                    // this loop holds the main thread while they work.
                    while (_waitServiceThreadsExecution)
                    {
                        System.Threading.Thread.Sleep(100);
                    }

                    srv.OnStopInteractive();

                    System.Threading.Thread.Sleep(100);
                    Logger.Debug(CALLER, "Service has been fully stopped and disposed.");
                }
                else
                {
                    Logger.Debug(CALLER, "Service is starting...");
                    ServiceBase.Run(srv);
                    Logger.Debug(CALLER, "Service has left the ServiceBase.Run() stage.");
                }
            }
            catch (Exception ex)
            {
                if (!ex.CanHandle()) { throw; }

                Logger.Error(CALLER, ex);

                if (srv != null) { srv.EventLog.WriteEntry(ex.ToString(), EventLogEntryType.Error); }

                throw;
            }
            finally
            {
                if (srv != null) { srv.Dispose(); }
                Logger.Flush();
            }
        }
    }
}
