/*
 * Declares the client queue service, which mirrors the client IFilaIntegracaoRepository members
 * but returns totals as PagesForIntegration instead of int. It also adds saving configuration
 * codes for a transaction and a purge that takes no arguments.
 */
using System;
using System.Collections.Generic;
using Soltalin.Integration.Agent.Domain.Entities.Integracao;
using Soltalin.Integration.Agent.Domain.ValueObjects;
using Soltalin.Integration.Agent.Domain.ValueObjects.Enum;

namespace Soltalin.Integration.Agent.Domain.Interfaces.Services.Integracao.Client
{
    public interface IFilaIntegracaoService
    {
        IEnumerable<FilaIntegracaoESocial> GetItemsToMonitorESocial(int page);
        IEnumerable<FilaIntegracaoESocial> GetItemsToIntegrateESocial(int page);
        void Remove(long filaIntegracaoId);
        int ChangeStatus(long filaIntegracaoId, string retorno);
        int ChangeStatus(long filaIntegracaoId, int statusESocial, string retorno);
        int ChangeStatus(long filaIntegracaoId, int statusESocial, Guid transacaoUid, string retorno);
        /// <summary>
        /// Each PagesForIntegration member pairs with the paged read of the same queue, whose page
        /// argument the caller supplies.
        /// </summary>
        PagesForIntegration GetAllItemsToMonitorESocial();
        PagesForIntegration GetPagesForIntegrationESocial();
        PagesForIntegration GetAllItemsToMonitor();
        IEnumerable<Guid> GetItemsToMonitor(int page);
        IEnumerable<FilaIntegracao> GetItemsToIntegrate(int page);
        PagesForIntegration GetPagesForIntegration();
        int ChangeStatusSuccess(long filaIntegracaoId, Guid transacaoUid);
        int ChangeStatusSuccess(Guid transacaoUid, Status status, string retorno);
        int ChangeStatusSuccess(long filaIntegracaoId, Guid transacaoUid, Status status, string retorno);
        int ChangeStatusError(IEnumerable<Guid> transacaoUid, Status? status, string retorno);
        int ChangeStatusError(IEnumerable<long> filaIntegracaoIds, Status? status, string retorno);
        /// <summary>
        /// Only a transaction Guid is given here, so the Cadastro kind and code passed to
        /// IConfiguracoesCodigosRepository.Update have to come from elsewhere.
        /// </summary>
        int SaveConfiguracoesCodigos(Guid transacaoUid);
        /// <summary>
        /// Unlike the repository, Purge takes no ConfigPurge and returns nothing.
        /// </summary>
        void Purge();
    }
}
