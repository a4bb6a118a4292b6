/*
 * Passes most queue operations straight to the queue repository and returns its results unchanged.
 * Three paths add logic of their own. SaveConfiguracoesCodigos looks an item up by transaction and
 * copies its registration, company and code into the codes repository. Purge reads the purge
 * configuration and removes old rows only during the configured local hour. The page methods read
 * a total count and turn it into a page count with ServiceConfig.GetPages. Each paged item query
 * (integration, monitor and their eSocial forms) has a matching page-count method here.
 */
using System;
using System.Collections.Generic;
using Soltalin.Integration.Agent.CrossCutting.IoC;
using Soltalin.Integration.Agent.CrossCutting.IoC.Common;
using Soltalin.Integration.Agent.Domain.Entities.Integracao;
using Soltalin.Integration.Agent.Domain.Interfaces.Repository.Common;
using Soltalin.Integration.Agent.Domain.Interfaces.Repository.Integracao.Client;
using Soltalin.Integration.Agent.Domain.Interfaces.Services.Integracao.Client;
using Soltalin.Integration.Agent.Domain.ValueObjects;
using Soltalin.Integration.Agent.Domain.ValueObjects.Enum;

namespace Soltalin.Integration.Agent.Domain.Services.Integracao.Client
{
    /// <summary>
    /// Client-side queue service: status changes, paging of items to integrate and monitor, and the
    /// hourly-gated purge.
    /// </summary>
    public class FilaIntegracaoService : IFilaIntegracaoService
    {
        /// <summary>
        /// Only the queue repository serves the status, paging and removal calls; the codes and
        /// purge-config repositories are used just by SaveConfiguracoesCodigos and Purge.
        /// </summary>
        private readonly IFilaIntegracaoRepository filaIntegracaoRepository;
        private readonly IConfiguracoesCodigosRepository configuracoesCodigosRepository;
        private readonly IConfigPurgeRepository configPurgeRepository;
        private readonly ILogger logger;

        /// <summary>
        /// The logger is not checked for null; Purge writes to it.
        /// </summary>
        public FilaIntegracaoService(IFilaIntegracaoRepository filaIntegracaoRepository,
                                     IConfiguracoesCodigosRepository configuracoesCodigosRepository,
                                     IConfigPurgeRepository configPurgeRepository,
                                     ILogger logger)
        {
            // A missing repository fails here at construction rather than on the first call that
            // needs it.
            if (filaIntegracaoRepository == null)
                throw new ArgumentNullException("filaIntegracaoRepository");

            if (configuracoesCodigosRepository == null)
                throw new ArgumentNullException("configuracoesCodigosRepository");

            if (configPurgeRepository == null)
                throw new ArgumentNullException("configPurgeRepository");

            this.filaIntegracaoRepository = filaIntegracaoRepository;
            this.configuracoesCodigosRepository = configuracoesCodigosRepository;
            this.configPurgeRepository = configPurgeRepository;
            this.logger = logger;
        }

        /// <summary>
        /// The three ChangeStatusError overloads pick the items by transaction Guid, by id sequence
        /// or by id array; a long[] argument binds to the array overload as the more specific
        /// match. The nullable status is passed on as given.
        /// </summary>
        public int ChangeStatusError(IEnumerable<Guid> transacaoUid, Status? status, string retorno)
        {
            return filaIntegracaoRepository.ChangeStatusError(transacaoUid, status, retorno);
        }

        public int ChangeStatusError(IEnumerable<long> filaIntegracaoIds, Status? status, string retorno)
        {
            return filaIntegracaoRepository.ChangeStatusError(filaIntegracaoIds, status, retorno);
        }

        public int ChangeStatusError(long[] filaIntegracaoIds, Status? status, string retorno)
        {
            return filaIntegracaoRepository.ChangeStatusError(filaIntegracaoIds, status, retorno);
        }

        /// <summary>
        /// Success by id plus transaction here, by transaction with status and return text next; a
        /// four-value form sits further down.
        /// </summary>
        public int ChangeStatusSuccess(long filaIntegracaoId, Guid transacaoUid)
        {
            return filaIntegracaoRepository.ChangeStatusSuccess(filaIntegracaoId, transacaoUid);
        }

        public int ChangeStatusSuccess(Guid transacaoUid, Status status, string retorno)
        {
            return filaIntegracaoRepository.ChangeStatusSuccess(transacaoUid, status, retorno);
        }

        /// <summary>
        /// Reads one page of items to integrate; GetPagesForIntegration gives the total and page
        /// count for these pages.
        /// </summary>
        public IEnumerable<FilaIntegracao> GetItemsToIntegrate(int page)
        {
            return filaIntegracaoRepository.GetItemsToIntegrate(page);
        }

        /// <summary>
        /// Monitor pages hold only transaction Guids, not full queue items.
        /// </summary>
        public IEnumerable<Guid> GetItemsToMonitor(int page)
        {
            return filaIntegracaoRepository.GetItemsToMonitor(page);
        }

        /// <summary>
        /// Returns 0 when the transaction is unknown. Otherwise it returns the repository's update
        /// count for the item's registration, company and code.
        /// </summary>
        public int SaveConfiguracoesCodigos(Guid transacaoUid)
        {
            var fila = filaIntegracaoRepository.Get(transacaoUid);
            if (fila != null)
            {
                return configuracoesCodigosRepository.Update(fila.CadastroId, fila.ProEmpId, fila.Codigo);
            }
            return 0;
        }

        /// <summary>
        /// Does not wait. It purges only when it is called during the configured hour, so the
        /// caller must run it at least once within that hour. Calling it several times in that hour
        /// repeats the removal.
        /// </summary>
        public void Purge()
        {
            // The config is read on every call, so a changed purge hour applies from the next
            // call.
            var configPurge = configPurgeRepository.GetConfig();

            // Local clock hour, 0 to 23. With TimeForDailyPurge = 3, any call from 03:00 to 03:59
            // purges, and calls at other hours do nothing.
            var hour = DateTime.Now.TimeOfDay.Hours;
            if (hour == configPurge.TimeForDailyPurge)
            {
                logger.Debug("PURGE", string.Format("Iniciando processo de expurgo de registros. {0}", DateTime.Now), null);
                // The whole config object goes to RemoveAll, and its return is logged as the
                // number of records removed.
                var result = filaIntegracaoRepository.RemoveAll(configPurge);

                // Zero or any negative value is logged as nothing found to remove.
                if (result > 0)
                    logger.Debug("RemoveOldRegisters", string.Format("Removido {0} registro(s)", result), null);
                else
                    logger.Debug("RemoveOldRegisters", "Não foram encontrados registros para remover", null);
            }
        }

        public PagesForIntegration GetPagesForIntegration()
        {
            // The count method is passed uncalled, so its query runs inside GetPages.
            return GetPages(filaIntegracaoRepository.GetAllItemsToIntegrate);
        }

        public PagesForIntegration GetAllItemsToMonitor()
        {
            return GetPages(filaIntegracaoRepository.GetAllItemsToMonitor, ServiceConfig.PagingConfigMonitor);
        }

        public PagesForIntegration GetAllItemsToMonitorESocial()
        {
            return GetPages(filaIntegracaoRepository.GetAllItemsToMonitorESocial, ServiceConfig.PagingConfigMonitor);
        }

        /// <summary>
        /// Uses the default page size, that of the integration pages. The monitor pages use
        /// PagingConfigMonitor instead.
        /// </summary>
        private PagesForIntegration GetPages(Func<int> get)
        {
            return GetPages(get, ServiceConfig.PagingConfig);
        }

        /// <summary>
        /// The total is read once, and both the page count and the total come from that same read,
        /// so they match.
        /// </summary>
        private PagesForIntegration GetPages(Func<int> get, int pagingConfig)
        {
            // A zero total is passed to ServiceConfig.GetPages as it is; the page count that
            // yields is up to that method.
            var total = get();
            var pages = new PagesForIntegration
            {
                Pages = ServiceConfig.GetPages(total, pagingConfig),
                Total = total
            };

            return pages;
        }

        /// <summary>
        /// The eSocial reads return FilaIntegracaoESocial rows; their page counts come from
        /// GetAllItemsToMonitorESocial and GetPagesForIntegrationESocial.
        /// </summary>
        public IEnumerable<FilaIntegracaoESocial> GetItemsToMonitorESocial(int page)
        {
            return filaIntegracaoRepository.GetItemsToMonitorESocial(page);
        }

        public IEnumerable<FilaIntegracaoESocial> GetItemsToIntegrateESocial(int page)
        {
            return filaIntegracaoRepository.GetItemsToIntegrateESocial(page);
        }

        public PagesForIntegration GetPagesForIntegrationESocial()
        {
            return GetPages(filaIntegracaoRepository.GetAllItemsToIntegrateESocial);
        }

        /// <summary>
        /// The ChangeStatus overloads set an eSocial status with a transaction Guid, an eSocial
        /// status alone, or only the return text, from most to least data.
        /// </summary>
        public int ChangeStatus(long filaIntegracaoId, int statusESocial, Guid transacaoUid, string retorno)
        {
            return filaIntegracaoRepository.ChangeStatus(filaIntegracaoId, statusESocial, transacaoUid, retorno);
        }

        public int ChangeStatus(long filaIntegracaoId, int statusESocial, string retorno)
        {
            return filaIntegracaoRepository.ChangeStatus(filaIntegracaoId, statusESocial, retorno);
        }

        public int ChangeStatus(long filaIntegracaoId, string retorno)
        {
            return filaIntegracaoRepository.ChangeStatus(filaIntegracaoId, retorno);
        }

        /// <summary>
        /// Success form that records id, transaction, status and return text together.
        /// </summary>
        public int ChangeStatusSuccess(long filaIntegracaoId, Guid transacaoUid, Status status, string retorno)
        {
            return filaIntegracaoRepository.ChangeStatusSuccess(filaIntegracaoId, transacaoUid, status, retorno);
        }

        /// <summary>
        /// Removes one item by id; the repository's outcome is not returned.
        /// </summary>
        public void Remove(long filaIntegracaoId)
        {
            filaIntegracaoRepository.Remove(filaIntegracaoId);
        }
    }
}
