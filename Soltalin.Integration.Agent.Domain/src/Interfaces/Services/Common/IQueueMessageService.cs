/*
 * Declares a message queue that sends, receives and counts per AgentEnumServer value.
 * Send(FilaIntegracao) is the one member that takes no agent argument.
 */
using Soltalin.Integration.Agent.Domain.Entities.Integracao;
using Soltalin.Integration.Agent.Domain.ValueObjects;

namespace Soltalin.Integration.Agent.Domain.Interfaces.Services.Common
{
    public interface IQueueMessageService
    {
        void Send(FilaIntegracao filaIntegracao);
        void Send(long filaIntegracaoId, AgentEnumServer agent);
        void Send<T>(T sender, AgentEnumServer agent);
        T Receive<T>(AgentEnumServer agent);
        int Count(AgentEnumServer agent);
    }
}
