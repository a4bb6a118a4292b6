/*
 * Plain data holder with a single search-code string and no behavior.
 */
namespace Soltalin.Integration.Agent.Domain.ValueObjects
{
    public class Modulo
    {
        public string CodigoBusca { get; set; }
    }
}
