/*
 * Routes integration queue items to worker agents and holds back prioritized items until a
 * dependency check lets them through. Run takes one FilaIntegracaoManager from this agent's queue.
 * Items with Prioridade of zero or less send only their id to the agent queue chosen by
 * GetAgentType. Prioritized items go through CheckIsProcessed, which either forwards them or parks
 * them on the IntegrationManagerAwait queue with a retry time five seconds ahead and a higher wait
 * count; past ServiceConfig.WaitAntecessorasMaxCount the row is marked as an error instead. A
 * five-second timer drains the await queue through the private Run overload until it returns
 * false. Unexpected failures mark the row as an error and rethrow.
 */
using Soltalin.Integration.Agent.Application.Interfaces.Server.Agent;
using Soltalin.Integration.Agent.CrossCutting.IoC;
using Soltalin.Integration.Agent.CrossCutting.IoC.Common;
using Soltalin.Integration.Agent.Domain.Interfaces.Repository.Integracao.Server;
using Soltalin.Integration.Agent.Domain.Interfaces.Services.Common;
using Soltalin.Integration.Agent.Domain.Interfaces.Services.Integracao.Server;
using Soltalin.Integration.Agent.Domain.ValueObjects;
using Soltalin.Integration.Agent.Domain.ValueObjects.Enum;
using System;
using System.Data.SqlClient;
using System.Timers;

namespace Soltalin.Integration.Agent.Application.AppServices.Server.Agent
{
    public class IntegrationManagerAppService : AppServerServiceBase, IIntegrationPurgeAppService
    {
        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread; it is started in the
        /// constructor, so draining begins as soon as the instance exists.
        /// </summary>
        private Timer timer;

        private IFilaIntegracaoRepository filaIntegracaoRepository;

        public IntegrationManagerAppService(
                IQueueMessageService queue,
                IFilaIntegracaoService filaIntegracaoService,
                IFilaIntegracaoRepository filaIntegracaoRepository,
                IProcessamentoIntegracaoService processamentoIntegracaoService,
                ILogger logger) : base(queue, filaIntegracaoService, processamentoIntegracaoService, logger)
        {
            if (filaIntegracaoRepository == null)
                throw new ArgumentNullException("filaIntegracaoRepository");
            Name = "IntegrationManagerAppService";
            this.filaIntegracaoService.Name = Name;
            this.filaIntegracaoRepository = filaIntegracaoRepository;
            timer = new Timer(5000)
            {
                AutoReset = true
            };
            timer.Elapsed += Timer_Elapsed;
            timer.Start();
        }

        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Stopped while draining so Elapsed cannot overlap itself on another thread-pool
            // thread, and started again even when an item makes the drain throw.
            timer.Stop();
            bool processed = false;
            try
            {
                // The loop stops on the first false from Run. That covers a timeout, an empty
                // receive, an item whose retry time has not arrived, and a dependency check that
                // threw. The remaining parked items wait for the next tick.
                do
                {
                    processed = Run(AgentEnumServer.IntegrationManagerAwait);
                } while (processed);
            }
            finally
            {
                timer.Start();
            }
        }
        public override AgentEnumServer Agent
        {
            get
            {
                return AgentEnumServer.IntegrationManager;
            }
        }

        public override bool Run()
        {
            #region Check Agent
            // With this class's Agent value the check always passes; it only applies if a subclass
            // overrides Agent.
            if (Agent == AgentEnumServer.Undefined)
            {
                logger.Debug(Name, "Agent não iniciado...", null);
                return false;
            }
            #endregion
            FilaIntegracaoManager queueItem = null;
            try
            {
                logger.Debug(Name, "Aguardando item da MessageQueue", null);
                queueItem = queue.Receive<FilaIntegracaoManager>(Agent);
            }
            catch (TimeoutException)
            {
                logger.Debug(Name, $"Timeout aguardando mensagem na fila (FilaIntegracaoManager).", null);
                // A timeout returns true here, unlike the private overload and the base Run, which
                // return false; a caller looping on Run keeps polling.
                return true;
            }

            if (queueItem == null)
            {
                logger.Warning(Name, $"QueueItem == null (Run())", null);
                return true;
            }

            try
            {
                logger.Debug(Name, $"Item da MessageQueue obtido #{queueItem.FilaIntegracaoId}", null);
                // CheckedItem's result is dropped, so Run reports true whether the item was
                // forwarded or parked.
                CheckedItem(queueItem);
            }
            catch (Exception ex)
            {
                logger.Error(Name, ex, null);
                logger.Debug(Name, $"#{(queueItem == null ? 0 : queueItem.FilaIntegracaoId)} limbo 'Run'", null);
                // queueItem cannot be null here, since a null item returned earlier. The row is
                // marked as an error before rethrowing, so it is recorded even if the caller
                // stops.
                filaIntegracaoRepository.Error(queueItem.FilaIntegracaoId, $"Ocorreu um erro imprevisto (60f02d2e): {queueItem.FilaIntegracaoId}, {ex.Message}");
                throw;
            }
            return true;
        }

        /// <summary>
        /// Reads from the queue it is given (the await queue from Timer_Elapsed). It returns false
        /// on a timeout or a null item so the drain loop ends.
        /// </summary>
        private bool Run(AgentEnumServer agentEnumServer)
        {
            FilaIntegracaoManager queueItem = null;
            try
            {
                logger.Debug(Name, "Aguardando item da fila de espera", null);
                queueItem = queue.Receive<FilaIntegracaoManager>(agentEnumServer);
            }
            catch (TimeoutException)
            {
                logger.Debug(Name, $"Timeout aguardando mensagem na fila ({agentEnumServer}).", null);
                return false;
            }
            if (queueItem == null)
            {
                logger.Warning(Name, $"QueueItem == null (Run())", null);
                return false;
            }
            try
            {
                logger.Debug(Name, $"Item da fila de espera obtido #{queueItem.FilaIntegracaoId}, {queueItem.CadastroId} : Codigo {queueItem.Codigo} ", null);
                // True means the item was forwarded, parked again with a new retry time, or marked
                // as an error. False means it was put back unchanged because it was not yet due,
                // or its dependency check failed.
                return CheckedItem(queueItem);
            }
            catch (Exception ex)
            {
                logger.Error(Name, ex, null);
                logger.Debug(Name, $"#{queueItem.FilaIntegracaoId} limbo 'Run()'", null);
                filaIntegracaoRepository.Error(queueItem.FilaIntegracaoId, $"Ocorreu um erro imprevisto (43eeec65): {queueItem.FilaIntegracaoId}, {ex.Message}");
                throw;
            }

        }

        private bool CheckedItem(FilaIntegracaoManager filaIntegracaoManager)
        {
            // Only items with a positive priority go through the dependency check and the waiting
            // cycle.
            if (filaIntegracaoManager.Prioridade > 0)
            {
                return CheckIsProcessed(filaIntegracaoManager);
            }
            // Only the id is sent, as a long, which is the type the base Run receives on the agent
            // queues.
            queue.Send<long>(filaIntegracaoManager.FilaIntegracaoId, GetAgentType(filaIntegracaoManager));
            return true;
        }

        private AgentEnumServer GetAgentType(FilaIntegracaoManager filaIntegracao)
        {
            // Usuario goes to IntegrationAgentUsuario; every other CadastroId, EmpresaLicenciada
            // included, goes to IntegrationAgent.
            if (filaIntegracao.CadastroId == Cadastro.Usuario)
                return AgentEnumServer.IntegrationAgentUsuario;
            else if (filaIntegracao.CadastroId == Cadastro.EmpresaLicenciada)
                return AgentEnumServer.IntegrationAgent;
            return AgentEnumServer.IntegrationAgent;
        }

        private bool CheckIsProcessed(FilaIntegracaoManager filaIntegracaoManager)
        {
            // The item is not due yet. It goes back unchanged and the method returns false, which
            // ends the current drain so the item is retried on a later tick.
            if (filaIntegracaoManager.TempoParaRetorno > DateTime.Now)
            {
                queue.Send(filaIntegracaoManager, AgentEnumServer.IntegrationManagerAwait);
                return false;
            }

            logger.Debug(Name, $"#{filaIntegracaoManager.FilaIntegracaoId} Verificando prioridade <{filaIntegracaoManager.Prioridade}> do cadastro <{filaIntegracaoManager.CadastroId}> : Codigo <{filaIntegracaoManager.Codigo}> da empresa licenciada <{filaIntegracaoManager.EmpresaLicenciadaCodigoCol}> chave <{filaIntegracaoManager.ChavePrioridade}>", null);

            try
            {
                // A false result forwards the item to its agent; a true result falls through to
                // the waiting path below.
                if (!filaIntegracaoService.CheckIsProcessed(filaIntegracaoManager))
                {
                    logger.Debug(Name, $"#{filaIntegracaoManager.FilaIntegracaoId} Enviando item para processamento", null);
                    queue.Send(filaIntegracaoManager.FilaIntegracaoId, GetAgentType(filaIntegracaoManager));
                    return true;
                }
            }
            catch (Exception ex)
            {
                // LogException either parks the item again (SQL errors) or marks the row as an
                // error; returning false ends the drain.
                LogException(ex, filaIntegracaoManager);
                return false;
            }
            // Example: with WaitAntecessorasMaxCount set to 3, waits 1 to 3 park the item again
            // five seconds ahead. On the fourth the count becomes 4 and the row is marked as an
            // error.
            filaIntegracaoManager.TempoParaRetorno = DateTime.Now.AddSeconds(5);
            filaIntegracaoManager.WaitAntecessorasCount++;
            if (filaIntegracaoManager.WaitAntecessorasCount > ServiceConfig.WaitAntecessorasMaxCount)
            {
                logger.Warning(Name, $"#{filaIntegracaoManager.FilaIntegracaoId} Não foi possível integrar uma ou mais dependências: Prioridade <{filaIntegracaoManager.Prioridade}> do cadastro <{filaIntegracaoManager.CadastroId}> : Codigo <{filaIntegracaoManager?.Codigo}> da empresa licenciada <{filaIntegracaoManager?.EmpresaLicenciadaCodigoCol}> chave <{filaIntegracaoManager?.ChavePrioridade}>", null);
                // After it is marked as an error the item is not sent to any queue, so it leaves
                // the waiting cycle.
                filaIntegracaoRepository.Error(filaIntegracaoManager.FilaIntegracaoId, "Não foi possível integrar uma ou mais dependências.");
            }
            else
            {
                logger.Debug(Name, $"#{filaIntegracaoManager.FilaIntegracaoId} Antecessores não processandos: prioridade <{filaIntegracaoManager.Prioridade}> do cadastro <{filaIntegracaoManager.CadastroId}> : Codigo <{filaIntegracaoManager.Codigo}> da empresa licenciada <{filaIntegracaoManager.EmpresaLicenciadaCodigoCol}> chave <{filaIntegracaoManager.ChavePrioridade}>", null);
                queue.Send(filaIntegracaoManager, AgentEnumServer.IntegrationManagerAwait);
            }
            return true;
        }

        public override void Dispose()
        {
            // The timer is disposed before the base disposes the services the drain uses.
            timer.Dispose();
            base.Dispose();
        }

        /// <summary>
        /// Unwraps inner exceptions until it reaches a SqlException or the innermost exception. For
        /// example, an InvalidOperationException wrapping a SqlException is handled as the
        /// SqlException.
        /// </summary>
        public void LogException(Exception ex, FilaIntegracaoManager filaIntegracaoManager)
        {
            #region Erros lidados com intuito de evitar limbo
            if (ex.InnerException != null && !(ex is SqlException))
            {
                LogException(ex.InnerException, filaIntegracaoManager);
                return;
            }
            string message = $"#FilaIntegracaoId - {filaIntegracaoManager.FilaIntegracaoId}. {Messages.Ops}";

            // SQL errors are treated as retryable. The item is logged and parked again with its
            // retry time and wait count unchanged. Four error numbers get their own message text;
            // any other keeps the generic Messages.Ops text.
            if (ex is SqlException)
            {
                switch ((ex as SqlException).Number)
                {
                    case -1:
                        message = $"Codigo - {filaIntegracaoManager.FilaIntegracaoId}. O tempo limite expirou. O período de tempo limite decorrido antes da conclusão da operação ou o servidor não está respondendo.";
                        break;
                    case -2:
                        message = $"Codigo - {filaIntegracaoManager.FilaIntegracaoId}. Ocorreu um erro ao estabelecer uma conexão com o servidor.";
                        break;
                    case 258:
                        message = $"Codigo - {filaIntegracaoManager.FilaIntegracaoId}. Erro de rede ou específico à instância ao estabelecer conexão com o SQL Server.";
                        break;
                    case 1205:
                        message = $"Codigo - {filaIntegracaoManager.FilaIntegracaoId}. A transação entrou em deadlock com outro processo e foi escolhida como a vítima do deadlock. Execute a transação novamente.";
                        break;
                    default:
                        break;
                }
                logger.Error(Name, message, ex, null);
                logger.Debug(Name, $"#{filaIntegracaoManager.FilaIntegracaoId} Erro SQL: enviando para a fila 'IntegrationManagerAwait'", null);
                queue.Send(filaIntegracaoManager, AgentEnumServer.IntegrationManagerAwait);
                return;
            }
            #endregion
            // Any non-SQL error marks the row as an error, and the item is not sent to a queue
            // again.
            logger.Error(Name, message, ex, null);
            logger.Debug(Name, $"#{filaIntegracaoManager.FilaIntegracaoId} limbo 'LogException'", null);
            filaIntegracaoRepository.Error(filaIntegracaoManager.FilaIntegracaoId, $"Ocorreu um erro imprevisto (b3dd8091): {filaIntegracaoManager.FilaIntegracaoId}, {ex.Message}");
        }
    }
}
