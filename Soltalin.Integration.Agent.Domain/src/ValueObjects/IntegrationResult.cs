/*
 * Pairs a RetornarFila flag with a company id. Every constructor chains to the two-argument one,
 * so a value left out defaults to false or 0; new IntegrationResult(7), for example, gives false
 * and 7.
 */
namespace Soltalin.Integration.Agent.Domain.ValueObjects
{
    public class IntegrationResult
    {
        public IntegrationResult() : this(false, 0)
        {

        }

        public IntegrationResult(bool retornarFila) : this(retornarFila, 0)
        {

        }

        public IntegrationResult(int empresaLicenciadaId) : this(false, empresaLicenciadaId)
        {

        }

        public IntegrationResult(bool retornarFila, int empresaLicenciadaId)
        {
            RetornarFila = retornarFila;
            EmpresaLicenciadaId = empresaLicenciadaId;
        }

        public bool RetornarFila { get; set; }

        public int EmpresaLicenciadaId { get; set; }
    }
}
