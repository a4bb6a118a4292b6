/*
 * Declares client-side Cadastros upkeep: a bool next-update check, a code read, applying a changed
 * Cadastros and disabling modules.
 */
using Soltalin.Integration.Agent.Domain.Entities.Integracao;

namespace Soltalin.Integration.Agent.Domain.Interfaces.Services.Integracao.Client
{
    public interface ICadastroService
    {
        bool NextUpdate();
        string GetNumCol();
        void Change(Cadastros cadastro);
        void DisableModule();
    }
}
