/*
 * Adds nothing to IClientAppService; only the type itself distinguishes this service.
 */
namespace Soltalin.Integration.Agent.Application.Interfaces.Client.Agent.Monitor
{
    public interface IModulesAppService : IClientAppService { }
}
