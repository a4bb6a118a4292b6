/*
 * Names the agent kinds used to select a queue in IQueueMessageService, where 0 means undefined.
 */
namespace Soltalin.Integration.Agent.Domain.ValueObjects
{
    public enum AgentEnumServer
    {
        Undefined = 0,
        IntegrationAgent = 1,
        IntegrationGestaoTarefasAgent = 2,
        /// <summary>
        /// Members without explicit values continue the sequence: IntegrationManager is 3,
        /// IntegrationPurgeAgent is 4, IntegrationManagerAwait is 5 and IntegrationAgentUsuario is
        /// 6.
        /// </summary>
        IntegrationManager,
        IntegrationPurgeAgent,
        IntegrationManagerAwait,
        IntegrationAgentUsuario
    }
}
