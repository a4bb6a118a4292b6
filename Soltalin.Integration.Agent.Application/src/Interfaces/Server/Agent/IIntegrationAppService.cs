/*
 * Adds no members to IServerAppService; only its type sets this service apart.
 */
namespace Soltalin.Integration.Agent.Application.Interfaces.Server.Agent
{
    public interface IIntegrationAppService : IServerAppService { }
}
