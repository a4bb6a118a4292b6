/*
 * General queue row: the shared base fields plus a retry counter.
 */
using Soltalin.Integration.Agent.Domain.Entities.Integracao.Base;
using Soltalin.Integration.Agent.Domain.ValueObjects;
using Soltalin.Integration.Agent.Domain.ValueObjects.Enum;

namespace Soltalin.Integration.Agent.Domain.Entities.Integracao
{
    public class FilaIntegracao : FilaIntegracaoBase
    {
        /// <summary>
        /// IniciarIntegracao adds one to this and compares the sum with ServiceConfig.Tentativas to
        /// choose between a retry and an error.
        /// </summary>
        public int QuantidadeTentativas { get; set; }

        public FilaIntegracao()
            : base()
        {
        }
    }
}
