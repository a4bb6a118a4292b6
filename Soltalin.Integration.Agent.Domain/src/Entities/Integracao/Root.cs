/*
 * Wraps a Mensagem in a single property whose name is lowercase root.
 */
namespace Soltalin.Integration.Agent.Domain.Entities.Integracao
{
    public class Root<TEntity> where TEntity : class
    {
        public Mensagem<TEntity> root { get; set; }
    }
}
