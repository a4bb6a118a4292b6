/*
 * Abstract base for a row of an integration queue, holding the columns shared by the plain queue
 * and the eSocial queue: the raw message bytes in Mensagem, the TipoMensagem that
 * FilaIntegracaoService tests for Xml or Json when it reads them, and the status, action and
 * priority fields. Every property is virtual, so derived classes can override any of them.
 */
using System;
using Soltalin.Integration.Agent.Domain.ValueObjects;
using Soltalin.Integration.Agent.Domain.ValueObjects.Enum;

namespace Soltalin.Integration.Agent.Domain.Entities.Integracao.Base
{
    public abstract class FilaIntegracaoBase
    {
        public virtual long FilaIntegracaoId { get; set; }
        public virtual string EmpresaLicenciadaCodigoCol { get; set; }
        public virtual short? ProEmpId { get; set; }
        /// <summary>
        /// CadastroId is typed as Cadastro, not as an integer key; FilaIntegracaoService logs it
        /// with ToString.
        /// </summary>
        public virtual Cadastro CadastroId { get; set; }
        public virtual string Codigo { get; set; }
        public virtual DateTime DataInclusao { get; set; }
        public virtual DateTime? DataAtualizacao { get; set; }
        public virtual Status Status { get; set; }
        public virtual Acao Acao { get; set; }
        public virtual byte[] Mensagem { get; set; }
        public virtual string Retorno { get; set; }
        public virtual string Digest { get; set; }
        public virtual short? ProempV7 { get; set; }
        public virtual Guid? TransacaoUid { get; set; }
        public virtual MsgFormatType? TipoMensagem { get; set; }
        public virtual string ChavePrioridade { get; set; }
        public virtual int Prioridade { get; set; }
        public virtual int Versao { get; set; }
    }
}
