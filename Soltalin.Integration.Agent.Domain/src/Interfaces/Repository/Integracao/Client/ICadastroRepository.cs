/*
 * Declares storage access for Cadastros records keyed by an int id: an existence check, create and
 * update that report success as bool, single and full reads, a nullable next-update time and
 * disabling modules.
 */
using System;
using System.Collections.Generic;
using Soltalin.Integration.Agent.Domain.Entities.Integracao;

namespace Soltalin.Integration.Agent.Domain.Interfaces.Repository.Integracao.Client
{
    public interface ICadastroRepository
    {
        bool Exists(int cadastroId);
        bool Create(Cadastros entity);
        bool Update(int cadastroId, Cadastros entity);
        Cadastros Get(int cadastroId);
        IEnumerable<Cadastros> GetAll();
        DateTime? GetNextUpdate();
        void DisableModules();
    }
}
