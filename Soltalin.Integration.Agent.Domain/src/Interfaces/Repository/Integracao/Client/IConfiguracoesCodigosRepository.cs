/*
 * Declares a disposable repository whose one write stores a code for a Cadastro kind and an
 * optional short id, returning an int.
 */
using System;
using Soltalin.Integration.Agent.Domain.ValueObjects.Enum;

namespace Soltalin.Integration.Agent.Domain.Interfaces.Repository.Integracao.Client
{
    public interface IConfiguracoesCodigosRepository : IDisposable
    {
        int Update(Cadastro cadastro, short? proEmpId, string codigo);
    }
}
