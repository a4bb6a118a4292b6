/*
 * Per-EmpresaLicenciadaId record of the last processing and last integration times; both are
 * nullable.
 */
using System;

namespace Soltalin.Integration.Agent.Domain.Entities.Integracao
{
    public class ProcessamentoIntegracao
    {
        public int ProcessamentoIntegracaoId { get; set; }
        public DateTime? UltimoProcessamento { get; set; }
        public DateTime? UltimaIntegracao { get; set; }
        public int EmpresaLicenciadaId { get; set; }
    }
}
