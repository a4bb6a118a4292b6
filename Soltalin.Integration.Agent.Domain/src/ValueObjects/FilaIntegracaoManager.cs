/*
 * Plain data carrier for a queue entry with priority fields and a return time; every member except
 * WaitAntecessorasCount is virtual, so subclasses can override them.
 */
namespace Soltalin.Integration.Agent.Domain.ValueObjects
{
    public class FilaIntegracaoManager
    {
        public virtual long FilaIntegracaoId { get; set; }
        public virtual string EmpresaLicenciadaCodigoCol { get; set; }
        public virtual Enum.Cadastro CadastroId { get; set; }
        public virtual string Codigo { get; set; }
        public virtual int Prioridade { get; set; }
        public virtual string ChavePrioridade { get; set; }
        public virtual System.DateTime TempoParaRetorno { get; set; }
        public int WaitAntecessorasCount { get; set; }
    }
}
