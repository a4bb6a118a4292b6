/*
 * Declares a disposable store that tracks processing per licensed company by int id: an existence
 * check, adding an id, refreshing its registration date and refreshing a global last-processing
 * mark.
 */
using System;

namespace Soltalin.Integration.Agent.Domain.Interfaces.Repository.Integracao.Server
{
    public interface IProcessamentoIntegracaoRepository : IDisposable
    {
        bool Any(int empresaLicenciadaId);
        void AtualizaDataRegistro(int empresaLicenciadaId);
        void AtualizaUltimoProcessamento();
        void Add(int empresaLicenciadaId);
    }
}
