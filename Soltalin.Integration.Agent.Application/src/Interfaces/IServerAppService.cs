/*
 * Server-side contract adding an async run, execution by filaIntegracaoId, and an AgentEnumServer
 * value.
 */
using System.Threading.Tasks;
using Soltalin.Integration.Agent.Domain.ValueObjects;

namespace Soltalin.Integration.Agent.Application.Interfaces
{
    public interface IServerAppService : IAppServiceBase
    {
        Task<bool> RunAsync();

        void Execute(long filaIntegracaoId);

        AgentEnumServer Agent { get; }
    }

}
