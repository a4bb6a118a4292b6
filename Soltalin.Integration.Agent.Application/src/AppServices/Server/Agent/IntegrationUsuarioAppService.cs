/*
 * Ties the generic AppServerServiceBase agent behaviour to the IntegrationAgentUsuario value;
 * apart from that value it matches the other non-purge agent services and inherits Run from the
 * base class.
 */
using Soltalin.Integration.Agent.Application.Interfaces.Server.Agent;
using Soltalin.Integration.Agent.CrossCutting.IoC.Common;
using Soltalin.Integration.Agent.Domain.Interfaces.Services.Common;
using Soltalin.Integration.Agent.Domain.Interfaces.Services.Integracao.Server;
using Soltalin.Integration.Agent.Domain.ValueObjects;

namespace Soltalin.Integration.Agent.Application.AppServices.Server.Agent
{
    public class IntegrationUsuarioAppService : AppServerServiceBase, IIntegrationUsuarioAppService
    {
        /// <summary>
        /// Dependencies are forwarded unchanged to the base constructor; nothing is stored or
        /// checked in this class.
        /// </summary>
        public IntegrationUsuarioAppService(IQueueMessageService queue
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
            // The enum member's word order differs from the class name (Agent before Usuario), so
            // search for IntegrationAgentUsuario when tracing this agent.
            get { return AgentEnumServer.IntegrationAgentUsuario; }
        }
    }
}
