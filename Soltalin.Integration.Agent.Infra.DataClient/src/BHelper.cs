/*
 * Empty class: it has only a parameterless constructor and holds no state.
 */
namespace Soltalin.Integration.Agent.Infra.DataClient
{
    class BHelper
    {
        public BHelper()
        {
        }
    }
}
