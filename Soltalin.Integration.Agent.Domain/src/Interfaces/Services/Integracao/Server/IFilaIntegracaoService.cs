/*
 * Declares the disposable server queue service, named through a settable Name. It repairs items
 * whose licensed-company code is null, starts integration of one item by id, purges, and checks a
 * FilaIntegracaoManager for prior processing.
 */
using System;
using Soltalin.Integration.Agent.Domain.Entities.Integracao;
using Soltalin.Integration.Agent.Domain.ValueObjects;

namespace Soltalin.Integration.Agent.Domain.Interfaces.Services.Integracao.Server
{
    public interface IFilaIntegracaoService : IDisposable
    {
        string Name { get; set; }

        bool HasEmpresaLicenciadaCodigoColNull();
        void AjustarEmpresaLicenciadaCodigoColNull();
        /// <summary>
        /// The outcome comes back as Result of int, not as an exception-only contract.
        /// </summary>
        Result<int> IniciarIntegracao(long filaIntegracaoId);
        bool Purge();
        bool CheckIsProcessed(FilaIntegracaoManager filaIntegracaoManager);
    }
}
