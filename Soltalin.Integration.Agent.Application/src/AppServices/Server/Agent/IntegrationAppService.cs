/*
 * Binds the shared server agent behaviour of AppServerServiceBase to the IntegrationAgent value;
 * it adds no work of its own, so Run comes unchanged from the base class.
 */
using Soltalin.Integration.Agent.Application.Interfaces.Server.Agent;
using Soltalin.Integration.Agent.CrossCutting.IoC.Common;
using Soltalin.Integration.Agent.Domain.Interfaces.Services.Common;
using Soltalin.Integration.Agent.Domain.Interfaces.Services.Integracao.Server;
using Soltalin.Integration.Agent.Domain.ValueObjects;

namespace Soltalin.Integration.Agent.Application.AppServices.Server.Agent
{
    public class IntegrationAppService : AppServerServiceBase, IIntegrationAppService
    {
        /// <summary>
        /// Passes every dependency straight to the base constructor in the same order; none is kept
        /// in this class.
        /// </summary>
        public IntegrationAppService(IQueueMessageService queue
            , IFilaIntegracaoService filaIntegracaoService
            , IProcessamentoIntegracaoService processamentoIntegracaoService
            , ILogger logger
            )
            :base(queue
                , filaIntegracaoService
                , processamentoIntegracaoService
                , logger)
        { }

        public override AgentEnumServer Agent
        {
            get { return AgentEnumServer.IntegrationAgent; }
        }
    }
}
