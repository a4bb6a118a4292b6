/*
 * Declares the eSocial queue row, which adds a user id to the shared base fields, and
 * EventBatchItem, one per-transaction result of the kind EventBatch gathers.
 */
using System;
using System.Security.AccessControl;
using Soltalin.Integration.Agent.Domain.Entities.Integracao.Base;
using Soltalin.Integration.Agent.Domain.ValueObjects.Enum;

namespace Soltalin.Integration.Agent.Domain.Entities.Integracao
{
    public class EventBatchItem
    {
        public Guid Transacao { get; set; }
        public string Protocolo { get; set; }
        /// <summary>
        /// Status is a plain int here, while queue rows use the Status enum.
        /// </summary>
        public int Status { get; set; }
        public string SerproIdEvento { get; set; }
        public int? SerproStatusCodigo { get; set; }
        public string SerproStatusDs { get; set; }
        public string XmlRetorno { get; set; }

        public EventBatchItem()
        {
        }
    }

    public class FilaIntegracaoESocial : FilaIntegracaoBase
    {
        public string UsuarioId { get; set; }
        public FilaIntegracaoESocial() : base()
        {
        }
    }
}
