/*
 * Hosts the client integration agents as a Windows service. The constructor builds one
 * IntegrationAgent for each module that ServiceConfig does not disable, and stores them in _agents
 * under a fixed name. Each agent wraps an app service created by reflection with its own queue
 * service, HTTP client and endpoint settings. OnStart gives each agent a background thread and a
 * polling interval, then starts the threads on staggered delays. OnStop clears each agent's
 * KeepLooping flag and waits for or aborts its thread, finding the agent by the thread's name,
 * which works because the same string serves as dictionary key, thread name and agent Name.
 * Dispose aborts threads that are neither stopped nor unstarted and then disposes the agents.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ServiceProcess;
using System.Threading;
using System.Configuration;
using Soltalin.Integration.Agent.CrossCutting.IoC;
using Soltalin.Integration.Agent.CrossCutting.IoC.Common;
using Soltalin.Integration.Agent.Domain.ValueObjects;
using Soltalin.Integration.Agent.Application.AppServices.Client.Agent;
using Soltalin.Integration.Agent.Application.AppServices.Client.Agent.Monitor;
using Soltalin.Integration.Agent.Client.Agents;
using Soltalin.Integration.Agent.Application.Interfaces.Client;
using Soltalin.Integration.Agent.Domain.Interfaces.Repository.Common;
using Soltalin.Integration.Agent.Domain.Interfaces.Repository.Integracao.Client;
using Soltalin.Integration.Agent.Domain.Interfaces.Services.Common;
using Soltalin.Integration.Agent.Domain.Interfaces.Services.Integracao.Client;
using Soltalin.Integration.Agent.Domain.Services.Common;
using Soltalin.Integration.Agent.Domain.Services.Integracao.Client;
using Soltalin.Integration.Agent.Infra.DataClient.Repositories;
using Soltalin.Integration.Agent.Infra.Network;

namespace Soltalin.Integration.Agent.Client
{
    [DesignerCategory("Code")]
    public class IntegrationAgentService : ServiceBase
    {
        #region Constants and Fields

        private const string CLASS_NAME = "IntegrationAgentService";

        /// <summary>
        /// Agents keyed by name; filled once in the constructor and read by OnStart and OnStop.
        /// </summary>
        private Dictionary<string, AgentBase> _agents;
        /// <summary>
        /// Threads keyed by the same names as _agents; null until the first OnStart and null again
        /// after ReleaseWorkerThreads.
        /// </summary>
        private Dictionary<string, Thread> _workerThreads;
        private ILogger Logger;
        /// <summary>
        /// Container created in InitializeComponent and disposed in Dispose.
        /// </summary>
        private IContainer components;

        #endregion

        #region Constructors and Destructors

        public IntegrationAgentService(ILogger Logger)
        {
            this.Logger = Logger;

            // InitializeComponent sets ServiceName to CLASS_NAME, so the assignment just after it
            // is the value that holds.
            this.InitializeComponent();
            this.ServiceName = "Contoso Integration Agent Service";
            this.AutoLog = true;
            this.CanShutdown = true;
            this.CanStop = true;

            _agents = new Dictionary<string, AgentBase>();


            // Each module has its own disable flag; a disabled module gets no agent and therefore
            // no thread in OnStart.
            if (!ServiceConfig.IsDisabledModules)
            {
                var sagent = "ModulesAgent";
                // Only the modules agent receives an extra constructor argument, which Create
                // appends after the three standard ones.
                var cadastroService = new CadastroService(new CadastroRepository(), new EmpresaLicenciadaRepository(Logger));
                _agents.Add(sagent, Create<ModulesAppService>(sagent, ServiceConfig.WaitForNewInSeconds, CreateConfigModules, cadastroService));
            }
            if (!ServiceConfig.IsDisabledSender)
            {
                var sagent = "SenderAgent";
                _agents.Add(sagent, Create<SenderAppService>(sagent, ServiceConfig.WaitForNewInSeconds, CreateConfigSender));
            }
            if (!ServiceConfig.IsDisabledMonitor)
            {
                var sagent = "StatusMonitorAgent";
                // Monitor agents take their interval from WaitForMonitorInSeconds rather than
                // WaitForNewInSeconds.
                _agents.Add(sagent, Create<MonitorAppService>(sagent, ServiceConfig.WaitForMonitorInSeconds, CreateConfigMonitor));
            }
            if (!ServiceConfig.IsDisabledPurge)
            {
                var sagent = "PurgeAgent";
                _agents.Add(sagent, Create<PurgeAppService>(sagent, ServiceConfig.WaitForPurgeClientInSeconds, CreateConfigPurge));
            }
            // One flag controls both eSocial agents, the sender and the status monitor.
            if (!ServiceConfig.IsDisabledESocial)
            {
                var sagent = "SenderAgentESocial";
                _agents.Add(sagent, Create<SenderESocialAppService>(sagent, ServiceConfig.WaitForNewInSeconds, CreateConfigSenderESocial));
                var sagent2 = "StatusMonitorAgentESocial";
                _agents.Add(sagent2, Create<MonitorESocialAppService>(sagent2, ServiceConfig.WaitForMonitorInSeconds, CreateConfigMonitorESocial));
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Builds the app service for one module and wraps it in an IntegrationAgent. The config
        /// factory is invoked here, once per agent. The name is copied to both the app service and
        /// the agent so that both report the same name. The interval is in seconds and is converted
        /// to milliseconds in OnStart.
        /// </summary>
        private IntegrationAgent Create<TService>(string name, int interval, Func<ConfigHttp> createconfig, params object[] services)
          where TService : IClientAppService
        {
            var svc = Create<TService>(createconfig(), name, services);
            svc.Name = name;

            return new IntegrationAgent(svc, Logger) { Name = name, Interval = interval };
        }

        /// <summary>
        /// The eSocial configs also carry client id, scope, secret and the identity token endpoint;
        /// the other configs set only endpoint, path and service name.
        /// </summary>
        private ConfigHttp CreateConfigSenderESocial()
        {
            return new ConfigHttp
            {
                ServerEndPoint = ServiceConfig.ServerEndPointESocial,
                ServerPath = ServiceConfig.ServerPathESocial,
                ServiceName = "envio",
                ClientId = ServiceConfig.ClientIdESocial,
                IdentityTokenEndPoint = ServiceConfig.IdentityTokenEndPoint,
                Scope = ServiceConfig.ScopeESocial,
                Secret = ServiceConfig.SecretESocial
            };
        }
        private ConfigHttp CreateConfigSender()
        {
            return new ConfigHttp
            {
                ServerEndPoint = ServiceConfig.ServerEndPoint,
                ServerPath = ServiceConfig.ServerPath,
                ServiceName = "envio",
            };
        }

        private ConfigHttp CreateConfigModules()
        {
            return new ConfigHttp
            {
                ServerEndPoint = ServiceConfig.ServerEndPoint,
                ServerPath = ServiceConfig.Modules,
                ServiceName = "modulos",
            };
        }
        private ConfigHttp CreateConfigMonitor()
        {
            return new ConfigHttp
            {
                ServerEndPoint = ServiceConfig.ServerEndPoint,
                ServerPath = ServiceConfig.MonitorStatus,
                ServiceName = "monitoramento",
            };
        }

        private ConfigHttp CreateConfigMonitorESocial()
        {
            return new ConfigHttp
            {
                ServerEndPoint = ServiceConfig.ServerEndPointMonitorESocial,
                ServerPath = ServiceConfig.ServerPathMonitorESocial,
                ServiceName = "monitoramento",
                ClientId = ServiceConfig.ClientIdESocial,
                IdentityTokenEndPoint = ServiceConfig.IdentityTokenEndPoint,
                Scope = ServiceConfig.ScopeESocial,
                Secret = ServiceConfig.SecretESocial
            };
        }
        /// <summary>
        /// Purge receives an empty ConfigHttp so that the null check in Create passes; its HTTP
        /// client has no endpoint set.
        /// </summary>
        private ConfigHttp CreateConfigPurge()
        {
            return new ConfigHttp();
        }

        /// <summary>
        /// Assembles constructor arguments in a fixed order: the queue service, the HTTP client
        /// service, the logger, then any extras. Activator.CreateInstance then picks a public
        /// TService constructor that matches them, and throws MissingMethodException if none does,
        /// which happens while the service itself is still being constructed. Every call creates
        /// new repositories and services, so agents share none of them except the logger.
        /// </summary>
        private TService Create<TService>(ConfigHttp configHttp, string name, params object[] optional)
          where TService : IClientAppService
        {
            if (configHttp == null) { throw new ArgumentNullException("configHttp"); }

            IConfiguracoesCodigosRepository configuracoesCodigosRepository = new ConfiguracoesCodigosRepository();
            FilaIntegracaoRepository repository = new FilaIntegracaoRepository();
            IConfigPurgeRepository configPurgeRepository = new ConfigPurgeRepository();
            IFilaIntegracaoService filaIntegracaoService = new FilaIntegracaoService(repository, configuracoesCodigosRepository, configPurgeRepository, Logger);
            
            // The repository receives this agent's config and name, so each HTTP client works
            // against its own endpoint.
            IHttpClientService httpClientService = new HttpClientService(new HttpClientRepository(Logger) { Config = configHttp, Name = name });

            var services = new List<object> { filaIntegracaoService, httpClientService, Logger };

            if (optional != null && optional.Length > 0) { services.AddRange(optional); }

            return (TService)Activator.CreateInstance(typeof(TService), services.ToArray());
        }

        /// <summary>
        /// Lets Program run the protected OnStart and OnStop from a console process.
        /// </summary>
        public void OnStartInteractive(string[] args)
        {
            this.OnStart(args);
        }

        public void OnStopInteractive()
        {
            this.OnStop();
        }

        protected override void OnStart(string[] args)
        {
            int pollingInterval;
            // A missing or non-numeric PollingInterval setting makes TryParse return false, and
            // the interval falls back to 4000 ms.
            if (!int.TryParse(ConfigurationManager.AppSettings["PollingInterval"], out pollingInterval))
            {
                pollingInterval = 4000;
            }

            Logger.Debug(CLASS_NAME, "Criando Threads...");
            // Aborts any threads left over from an earlier start before new ones are created.
            this.ReleaseWorkerThreads();

            _workerThreads = new Dictionary<string, Thread>();

            // kp is a fresh variable on each pass, so each thread's lambda captures its own agent.
            foreach (var kp in _agents)
            {
                // The thread first waits the delay OnStart hands to Start, in 100 ms slices so that
                // a stop ends the wait, and then runs the agent's loop.
                var thread = new Thread(atraso =>
                {
                    for (int elapsed = 0; elapsed < (int)atraso && kp.Value.KeepLooping; elapsed += 100) Thread.Sleep(100);
                    kp.Value.MainLoop();
                }) { IsBackground = true, Name = kp.Value.Name };
                // Set before the thread starts, because the delay loop ends as soon as this flag
                // is false.
                kp.Value.KeepLooping = true;

                // Interval 0 means the shared setting is used, for example 4000 ms; otherwise
                // seconds become milliseconds, so Interval 30 gives 30000.
                kp.Value.PollingInterval = kp.Value.Interval == 0 ? pollingInterval : (kp.Value.Interval * 1000);

                _workerThreads.Add(kp.Key, thread);
            }

            var isfirstAgent = true;
            // Delay in milliseconds handed to each thread; the first thread enumerated gets 0.
            var espera = 0;

            Logger.Debug(CLASS_NAME, "Iniciando Threads...");
            foreach (var kp in _workerThreads)
            {
                if (!isfirstAgent)
                {
                    // Agents begin 10 seconds apart, so with six agents the last one begins about
                    // 50 seconds after the first; each thread waits its own turn, so OnStart does
                    // not block for that time.
                    espera += 10000;
                }
                else
                {
                    isfirstAgent = false;
                }

                Logger.Debug(CLASS_NAME, string.Format("{0} iniciada.", kp.Value.Name));
                // Start(espera) passes the delay to the lambda as its atraso object.
                kp.Value.Start(espera);
            }

            Logger.Debug(CLASS_NAME, string.Format("{0} worker threads iniciadas.", _workerThreads.Count));
        }

        protected override void OnStop()
        {
            Logger.Debug(CLASS_NAME, @"STOP sinalizado, aguardando as worker thread terminarem...");

            // Threads are handled one after another and each join can wait up to 5 s, so stopping
            // can take about 5 s for every agent that does not finish.
            foreach (var kp in _workerThreads)
            {
                // Verifica se a work thread veio nula
                if (kp.Value == null)
                {
                    Logger.Error(CLASS_NAME, "Workerthread nula.");
                }
                else
                {
                    // Verifica o estado da work thread
                    var t = kp.Value;
                    // A thread without a name cannot be matched to an agent, so it is aborted
                    // directly.
                    switch (t.Name)
                    {
                        case null:
                            Logger.Error(CLASS_NAME, "Workerthread desconhecida: Sinalizando ABORT.");
                            t.Abort();
                            break;
                        default:
                            {
                                // Background threads report Background combined with other flags,
                                // so a sleeping thread shows up as Background | WaitSleepJoin,
                                // which needs its own case; any combination not listed falls to
                                // the default branch and is aborted.
                                switch (t.ThreadState)
                                {
                                    case ThreadState.Running:
                                    case ThreadState.Background:
                                    case ThreadState.WaitSleepJoin:
                                    case ThreadState.Background | ThreadState.WaitSleepJoin:
                                        {
                                            // Thread names equal the _agents keys by construction,
                                            // so this lookup finds the agent the thread runs.
                                            var agent = this._agents[t.Name];
                                            if (agent != null)
                                            {
                                                // Encerra o loop
                                                agent.KeepLooping = false;

                                                // Gives the thread up to 5 s to leave its loop
                                                // before aborting it.
                                                if (!t.Join(5000))
                                                {
                                                    Logger.Debug(CLASS_NAME, t.Name + " Timeout para finalizar atingido: Sinalizando ABORT...");
                                                    t.Abort();
                                                    Logger.Debug(CLASS_NAME, t.Name + " worker thread abortada.");
                                                }
                                                else
                                                {
                                                    Logger.Debug(CLASS_NAME, t.Name + " worker thread finalizou normalmente.");
                                                }
                                            }
                                            else
                                            {
                                                Logger.Error(CLASS_NAME, t.Name + " Agent em estado desconhecido: Sinalizando ABORT.");
                                                t.Abort();
                                            }
                                        }
                                        break;
                                    default:
                                        Logger.Error(CLASS_NAME, t.Name + " thread em um estado inesperado: " + t.ThreadState + ": Sinalizando ABORT.");
                                        t.Abort();
                                        break;
                                }

                            }
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Aborts every thread that is neither Stopped nor Unstarted and then drops the dictionary;
        /// returns at once when no threads have been created yet.
        /// </summary>
        private void ReleaseWorkerThreads()
        {
            if (_workerThreads == null) { return; }

            foreach (var kp in _workerThreads)
            {
                if (kp.Value != null)
                {
                    switch (kp.Value.ThreadState)
                    {
                        case ThreadState.Stopped:
                        case ThreadState.Unstarted:
                            break;
                        default:
                            kp.Value.Abort();
                            break;
                    }
                }
            }

            _workerThreads.Clear();
            // Setting the field to null lets the check at the top end a second call early.
            _workerThreads = null;
        }

        /// <summary>
        /// Disposes each agent and drops the dictionary; a second call returns at once because
        /// _agents is then null.
        /// </summary>
        private void ReleaseAgents()
        {
            if (_agents == null) { return; }

            foreach (var kp in _agents)
            {
                if (kp.Value != null) { kp.Value.Dispose(); }
            }

            _agents.Clear();
            _agents = null;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null) { components.Dispose(); }

                // Threads are aborted before the agents they run are disposed.
                ReleaseWorkerThreads();
                ReleaseAgents();
            }

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new Container();
            this.ServiceName = CLASS_NAME;
        }

        #endregion
    }
}
