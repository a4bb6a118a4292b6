/*
 * Declares a contract whose single member reads one code string.
 */
namespace Soltalin.Integration.Agent.Domain.Interfaces.Repository.Integracao.Client
{
    public interface IEmpresaLicenciadaRepository
    {
        string GetCode();
    }
}
