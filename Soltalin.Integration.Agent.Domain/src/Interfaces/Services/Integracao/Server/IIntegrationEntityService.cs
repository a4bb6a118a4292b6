/*
 * Declares creating the integration entity for one FilaIntegracao, returning Result wrapping an
 * IntegrationResult.
 */
using Soltalin.Integration.Agent.Domain.Entities.Integracao;
using Soltalin.Integration.Agent.Domain.ValueObjects;

namespace Soltalin.Integration.Agent.Domain.Interfaces.Services.Integracao.Server
{
    public interface IIntegrationEntityService
    {
        Result<IntegrationResult> Create(FilaIntegracao filaIntegracao);
    }
}
