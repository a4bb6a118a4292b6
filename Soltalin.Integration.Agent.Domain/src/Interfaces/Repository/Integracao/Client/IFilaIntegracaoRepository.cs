/*
 * Declares the disposable client-side queue store, with two parallel sets of paged reads and int
 * totals. One set serves FilaIntegracao items keyed by a long id and a transaction Guid, and the
 * other serves FilaIntegracaoESocial items. Status writes and ConfigPurge-driven purge operations
 * round it out.
 */
using System;
using System.Collections.Generic;
using Soltalin.Integration.Agent.Domain.Entities.Integracao;
using Soltalin.Integration.Agent.Domain.ValueObjects;
using Soltalin.Integration.Agent.Domain.ValueObjects.Enum;

namespace Soltalin.Integration.Agent.Domain.Interfaces.Repository.Integracao.Client
{
    public interface IFilaIntegracaoRepository : IDisposable
    {
        /// <summary>
        /// Reads take a page number, while the matching GetAll members take no page and return an
        /// int instead of items.
        /// </summary>
        IEnumerable<FilaIntegracao> GetItemsToIntegrate(int page);
        int GetAllItemsToIntegrate();
        int GetAllItemsToMonitor();
        FilaIntegracao Get(Guid transacaoUid);
        IEnumerable<Guid> GetItemsToMonitor(int page);
        /// <summary>
        /// The three success overloads differ in key: id plus Guid, Guid alone with a Status and
        /// text, or both keys with Status and text.
        /// </summary>
        int ChangeStatusSuccess(long filaIntegracaoId, Guid transacaoUid);
        int ChangeStatusSuccess(Guid transacaoUid, Status status, string retorno);
        int ChangeStatusSuccess(long filaIntegracaoId, Guid transacaoUid, Status status, string retorno);
        /// <summary>
        /// Error overloads act on a batch of ids or of Guids, and the status is nullable, so
        /// callers may pass null instead of a Status.
        /// </summary>
        int ChangeStatusError(IEnumerable<long> filaIntegracaoIds, Status? status, string retorno);
        int ChangeStatusError(IEnumerable<Guid> transacaoUid, Status? status, string retorno);
        /// <summary>
        /// HasItemForPurge and RemoveAll take the same ConfigPurge, so one settings object can
        /// drive both the check and the removal.
        /// </summary>
        int HasItemForPurge(ConfigPurge configPurge);
        int RemoveAll(ConfigPurge configPurge);
        void Remove(long filaIntegracaoId);
        IEnumerable<FilaIntegracaoESocial> GetItemsToIntegrateESocial(int page);
        IEnumerable<FilaIntegracaoESocial> GetItemsToMonitorESocial(int page);
        int GetAllItemsToIntegrateESocial();
        int GetAllItemsToMonitorESocial();
        /// <summary>
        /// The eSocial status is a plain int here, not the Status enum, and the widest overload
        /// also records a transaction Guid.
        /// </summary>
        int ChangeStatus(long filaIntegracaoId, string retorno);
        int ChangeStatus(long filaIntegracaoId, int statusESocial, string retorno);
        int ChangeStatus(long filaIntegracaoId, int statusESocial, Guid transacaoUid, string retorno);
    }
}
