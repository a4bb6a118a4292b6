/*
 * Envelope pairing the EmpresaLicenciada string with one entity of any reference type; Root wraps
 * it.
 */
namespace Soltalin.Integration.Agent.Domain.Entities.Integracao
{
    public class Mensagem<TEntity> where TEntity : class
    {
        public string EmpresaLicenciada { get; set; }

        public TEntity Entidade { get; set; }

    }
}
