/*
 * Takes integration row ids from the queue named by Agent and runs the integration for each. Run
 * or RunAsync receives one long id. Execute then asks filaIntegracaoService to start the
 * integration: it sends the id back to the same queue when the result has an error, and otherwise
 * updates the record date. Either way it then updates the last-processing mark. Run starts Execute
 * without waiting and returns at once, while RunAsync awaits it. Setting Name also sets it on
 * filaIntegracaoService.
 */
using Soltalin.Integration.Agent.Application.Interfaces;
using Soltalin.Integration.Agent.CrossCutting.IoC;
using Soltalin.Integration.Agent.CrossCutting.IoC.Common;
using Soltalin.Integration.Agent.Domain.Interfaces.Services.Common;
using Soltalin.Integration.Agent.Domain.Interfaces.Services.Integracao.Server;
using Soltalin.Integration.Agent.Domain.ValueObjects;
using System;
using System.Threading.Tasks;

namespace Soltalin.Integration.Agent.Application.AppServices.Server
{
    public abstract class AppServerServiceBase : IServerAppService
    {
        #region Properties
        protected readonly IQueueMessageService queue;
        protected readonly IFilaIntegracaoService filaIntegracaoService;
        protected readonly IProcessamentoIntegracaoService processamentoIntegracaoService;
        protected readonly ILogger logger;
        #endregion

        #region Constructor
        public AppServerServiceBase(
            IQueueMessageService queue,
            IFilaIntegracaoService filaIntegracaoService,
            IProcessamentoIntegracaoService processamentoIntegracaoService,
            ILogger logger)
        {
            if (queue == null)
            {
                throw new ArgumentNullException("queue");
            }
            if (filaIntegracaoService == null)
            {
                throw new ArgumentNullException("filaIntegracaoService");
            }
            if (processamentoIntegracaoService == null)
            {
                throw new ArgumentNullException("processamentoIntegracaoService");
            }
            this.queue = queue;
            this.filaIntegracaoService = filaIntegracaoService;
            this.processamentoIntegracaoService = processamentoIntegracaoService;
            this.logger = logger;
        }
        #endregion

        #region Property Name
        /// <summary>
        /// The setter copies the value to filaIntegracaoService, so the service logs under the
        /// agent's name.
        /// </summary>
        private string _Name;
        public string Name
        {
            get
            {
                return _Name;
            }
            set
            {
                _Name = value;
                filaIntegracaoService.Name = value;
            }
        }
        #endregion

        #region Property Agent
        public abstract AgentEnumServer Agent { get; }
        #endregion

        #region Method Public
        public virtual bool Run()
        {
            if (Agent == AgentEnumServer.Undefined)
            {
                logger.Debug(Name, "Agent não iniciado...", null);
                return false;
            }
            // The name is set on the service again before each receive, so it is restored if the
            // service's Name was changed elsewhere.
            filaIntegracaoService.Name = Name;
            // When Receive times out no item was taken, so Execute is not started and Run reports
            // false.
            long filaIntegracaoId = 0;

            try
            {
                logger.Debug(Name, "Aguardando item da MessageQueue", null);
                filaIntegracaoId = queue.Receive<long>(Agent);
                logger.Debug(Name, string.Format("MessageQueue contém {0} menssagem(s)", queue.Count(Agent)), null);
                logger.Debug(Name, string.Format("Item da MessageQueue obtido #{0}", filaIntegracaoId), null);
            }
            catch (TimeoutException ex)
            {
                logger.Debug(Name, ex.Message, null);
                return false;
            }
            // Run returns true as soon as the task is started, so repeated Run calls can leave
            // several Execute calls running at once on the same services; Execute catches and logs
            // its own exceptions.
            Task.Factory.StartNew(() => Execute(filaIntegracaoId));
            return true;
        }

        public virtual void Execute(long filaIntegracaoId)
        {
            try
            {
                var fila = filaIntegracaoService.IniciarIntegracao(filaIntegracaoId);
                // On an error result the id goes back to the same Agent queue for a later Run to
                // pick up.
                if (fila.HasError)
                {
                    logger.Debug(Name, $"Adicionando item {filaIntegracaoId} para processar novamente.", null);
                    queue.Send(filaIntegracaoId, Agent);
                }
                else
                {
                    processamentoIntegracaoService.AtualizaDataRegistro(fila.Value);
                }
                // Runs after either outcome, but not when IniciarIntegracao or the steps before it
                // throw.
                processamentoIntegracaoService.AtualizaUltimoProcessamento();
            }
            catch (Exception ex)
            {
                logger.Error(Name, $"#{filaIntegracaoId}-Ocorreu um erro inesperado ao processar o item ", ex, null);
            }
            finally
            {
                // The flush runs after both success and failure.
                logger.Flush();
            }
        }

        public virtual void Dispose()
        {
            // Only the two integration services are disposed here; the queue and logger are not.
            if (filaIntegracaoService != null) (filaIntegracaoService as IDisposable).Dispose();
            if (processamentoIntegracaoService != null) (processamentoIntegracaoService as IDisposable).Dispose();
        }

        /// <summary>
        /// Same steps as Run, but Execute is awaited, so the returned task completes only after the
        /// item has been processed; Receive still blocks synchronously.
        /// </summary>
        public virtual async Task<bool> RunAsync()
        {
            #region Check Agent
            if (Agent == AgentEnumServer.Undefined)
            {
                logger.Debug(Name, "Agent não iniciado...", null);
                return false;
            }
            #endregion
            filaIntegracaoService.Name = Name;
            long filaIntegracaoId = 0;

            try
            {
                logger.Debug(Name, "Aguardando item da MessageQueue", null);
                filaIntegracaoId = queue.Receive<long>(Agent);
                logger.Debug(Name, string.Format("MessageQueue contém {0} menssagem(s)", queue.Count(Agent)), null);
                logger.Debug(Name, string.Format("Item da MessageQueue obtido #{0}", filaIntegracaoId), null);
            }
            catch (TimeoutException ex)
            {
                logger.Debug(Name, ex.Message, null);
                return false;
            }
            // Task.Run moves Execute off the caller's thread; awaiting it means a loop over
            // RunAsync handles one item at a time.
            await Task.Run(() => Execute(filaIntegracaoId));
            return true;
        }
        #endregion
    }
}
