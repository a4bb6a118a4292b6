/*
 * Extends IClientAppService with no members, so only its type sets it apart.
 */
namespace Soltalin.Integration.Agent.Application.Interfaces.Client.Agent
{
    public interface ISenderESocialAppService : IClientAppService { }
}
