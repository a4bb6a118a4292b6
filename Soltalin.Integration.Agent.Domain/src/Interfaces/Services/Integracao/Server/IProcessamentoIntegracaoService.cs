/*
 * Declares the service counterpart of IProcessamentoIntegracaoRepository, with the same four
 * members and disposal.
 */
using System;

namespace Soltalin.Integration.Agent.Domain.Interfaces.Services.Integracao.Server
{
    public interface IProcessamentoIntegracaoService : IDisposable
    {
        bool Any(int empresaLicenciadaId);
        void AtualizaDataRegistro(int empresaLicenciadaId);
        void AtualizaUltimoProcessamento();
        void Add(int empresaLicenciadaId);
    }
}
