/*
 * Declares the disposable server-side queue store. It finds and fills items whose licensed-company
 * code is null, lists licensed companies by code, and moves an item through processing, success or
 * error. It also counts tries, purges old items and checks a FilaIntegracaoManager for prior
 * processing.
 */
using System;
using System.Collections.Generic;
using Soltalin.Integration.Agent.Domain.Entities.Integracao;
using Soltalin.Integration.Agent.Domain.ValueObjects;

namespace Soltalin.Integration.Agent.Domain.Interfaces.Repository.Integracao.Server
{
    public interface IFilaIntegracaoRepository : IDisposable
    {
        bool HasEmpresaLicenciadaCodigoColNull();
        void UpdateEmpresaLicenciadaCodigoColNull(long filaIntegracaoId, string empresaLicenciadaCodigoCol);
        /// <summary>
        /// Because the parameter is params, callers may pass any number of codes, including none.
        /// </summary>
        IEnumerable<string> GetEmpresasLicenciadas(params string[] empresaLicenciadaCodigoCol);
        void Success(long filaIntegracaoId);
        void Error(long filaIntegracaoId, string retorno);
        void Processing(long filaIntegracaoId);
        FilaIntegracao Get(long filaIntegracaoId);
        IEnumerable<FilaIntegracao> GetEmpresaLicenciadaCodigoColNull();
        void UpdateQuantidadeTentativas(long filaIntegracaoId);
        int DeleteItemPurge();
        int HasItem2Purge();
        bool CheckIsProcessed(FilaIntegracaoManager filaIntegracaoManager);
    }
}
