/*
 * Marks code configuration rows as integrated with the portal.
 */
using Soltalin.Integration.Agent.Domain.Interfaces.Repository.Integracao.Client;
using Soltalin.Integration.Agent.Domain.ValueObjects.Enum;
using System;

namespace Soltalin.Integration.Agent.Infra.DataClient.Repositories
{
    public sealed class ConfiguracoesCodigosRepository : IConfiguracoesCodigosRepository, IDisposable
    {
        public void Dispose()
        {
        }

        public int Update(Cadastro cadastro, short? proEmpId, string codigo)
        {
            // Sets IntegradoPortal for rows of this cadastro and key and returns the affected row
            // count; a null code matches an empty Chave, and except for Cadastro.Unico a quoted
            // ProempId filter is added, which becomes ProempId='' when proEmpId is null.
            return DataHelper.Execute($@"UPDATE ConfiguracoesCodigos SET IntegradoPortal=1  WHERE  CadastroId={(int)cadastro} AND Chave=? {(cadastro == Cadastro.Unico ? string.Empty : string.Format(" AND ProempId='{0}'", proEmpId))}  ", DataHelper.CreateParameter("Chave", codigo ?? string.Empty));
        }
    }
}
