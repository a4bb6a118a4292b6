/*
 * Follows the same pattern as the other agent services: an AppServerServiceBase subclass whose
 * only distinct trait is the IntegrationGestaoTarefasAgent value it reports as Agent. Run is not
 * overridden, so the base class's implementation does the work for this agent.
 */
using Soltalin.Integration.Agent.Application.Interfaces.Server.Agent;
using Soltalin.Integration.Agent.CrossCutting.IoC.Common;
using Soltalin.Integration.Agent.Domain.Interfaces.Services.Common;
using Soltalin.Integration.Agent.Domain.Interfaces.Services.Integracao.Server;
using Soltalin.Integration.Agent.Domain.ValueObjects;

namespace Soltalin.Integration.Agent.Application.AppServices.Server.Agent
{
    public class IntegrationGestaoTarefasAppService : AppServerServiceBase, IIntegrationGestaoTarefasAppService
    {
        /// <summary>
        /// All four dependencies go straight to the base constructor, and the class keeps no state
        /// of its own.
        /// </summary>
        public IntegrationGestaoTarefasAppService(IQueueMessageService queue
            , IFilaIntegracaoService filaIntegracaoService
            , IProcessamentoIntegracaoService processamentoIntegracaoService
            , ILogger logger
            )
            :base(queue
                , filaIntegracaoService
                , processamentoIntegracaoService
                , logger)
        { }

        //////////////////////////////////////////////////////////////////////////////////////////
        // Attributes
        //////////////////////////////////////////////////////////////////////////////////////////
        public override AgentEnumServer Agent
        {
            // Returns a constant, so every instance reports the same agent.
            get { return AgentEnumServer.IntegrationGestaoTarefasAgent; }
        }
    }
}
