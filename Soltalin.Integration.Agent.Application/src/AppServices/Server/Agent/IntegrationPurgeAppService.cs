/*
 * Subclass of AppServerServiceBase that reports IntegrationPurgeAgent and, unlike the sibling
 * agent services, replaces Run with a single call to Purge on the inherited filaIntegracaoService.
 */
using Soltalin.Integration.Agent.Application.Interfaces.Server.Agent;
using Soltalin.Integration.Agent.CrossCutting.IoC.Common;
using Soltalin.Integration.Agent.Domain.Interfaces.Services.Common;
using Soltalin.Integration.Agent.Domain.Interfaces.Services.Integracao.Server;
using Soltalin.Integration.Agent.Domain.ValueObjects;

namespace Soltalin.Integration.Agent.Application.AppServices.Server.Agent
{
    public class IntegrationPurgeAppService : AppServerServiceBase, IIntegrationPurgeAppService
    {
        public IntegrationPurgeAppService(IQueueMessageService queue
            , IFilaIntegracaoService filaIntegracaoService
            , IProcessamentoIntegracaoService processamentoIntegracaoService, ILogger logger)
            : base(queue, filaIntegracaoService, processamentoIntegracaoService, logger)
        {
        }

        public override AgentEnumServer Agent
        {
            get { return AgentEnumServer.IntegrationPurgeAgent; }
        }

        /// <summary>
        /// Replaces the base Run entirely: the boolean from filaIntegracaoService.Purge is returned
        /// unchanged as this run's result, with no extra logging or handling here.
        /// </summary>
        public override bool Run()
        {
            return filaIntegracaoService.Purge();
        }
    }
}
