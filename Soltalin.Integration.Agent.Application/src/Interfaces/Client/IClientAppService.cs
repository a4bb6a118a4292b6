/*
 * Marker contract for client-side app services that adds nothing to IAppServiceBase.
 */
using Soltalin.Integration.Agent.Domain.Entities.Integracao;
using Soltalin.Integration.Agent.Domain.ValueObjects;

namespace Soltalin.Integration.Agent.Application.Interfaces.Client
{
    public interface IClientAppService : IAppServiceBase { }
}
