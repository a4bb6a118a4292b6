/*
 * Passes each call to the processing-record repository, keyed by EmpresaLicenciadaId except
 * AtualizaUltimoProcessamento, which takes no key. Disposal follows the Dispose(bool) pattern:
 * disposedValue lets the repository be disposed at most once, and since no finalizer is declared
 * here, Dispose(false) can only come from a subclass.
 */
using System;
using System.Linq;
using Soltalin.Integration.Agent.Domain.Interfaces.Repository.Integracao.Server;
using Soltalin.Integration.Agent.Domain.Interfaces.Services.Integracao.Server;

namespace Soltalin.Integration.Agent.Domain.Services.Integracao.Server
{
    public class ProcessamentoIntegracaoService : IProcessamentoIntegracaoService, IDisposable
    {
        private readonly IProcessamentoIntegracaoRepository processamentoIntegracaoRepository;
        /// <summary>
        /// Set by the first Dispose, so later calls do nothing.
        /// </summary>
        private bool disposedValue;

        #region Constructors

        public ProcessamentoIntegracaoService(IProcessamentoIntegracaoRepository processamentoIntegracaoRepository)
        {
            if (processamentoIntegracaoRepository == null)
                throw new ArgumentNullException("processamentoIntegracaoRepository");

            this.processamentoIntegracaoRepository = processamentoIntegracaoRepository;
        }

        #endregion



        public void Add(int empresaLicenciadaId)
        {
            processamentoIntegracaoRepository.Add(empresaLicenciadaId);
        }

        public bool Any(int empresaLicenciadaId)
        {
            return processamentoIntegracaoRepository.Any(empresaLicenciadaId);
        }

        public void AtualizaDataRegistro(int empresaLicenciadaId)
        {
            processamentoIntegracaoRepository.AtualizaDataRegistro(empresaLicenciadaId);
        }

        public void AtualizaUltimoProcessamento()
        {
            processamentoIntegracaoRepository.AtualizaUltimoProcessamento();
        }

        /// <summary>
        /// Virtual so a subclass can release its own resources and then call this one; the
        /// repository is touched only when disposing is true.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    processamentoIntegracaoRepository.Dispose();
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            // Não altere este código. Coloque o código de limpeza no método 'Dispose(bool disposing)'
            Dispose(disposing: true);
        }
    }
}
