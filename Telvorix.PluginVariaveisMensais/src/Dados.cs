/*
 * Carries one import request's data through the plugin data interface: a company code, a period
 * string and a list of employee request entries.
 */
using System.Collections.Generic;

using Telvorix.Gap.Essenciais;
using Telvorix.Psl.Solicitacao.Importacao.Plugin;

namespace Telvorix.PluginVariaveisMensais
{
    public class Dados : ISolicitacaoImportacaoPluginDados
    {
        #region Especializados

        public string EmpresaContribuinteCodigo
        { get; set; }
        
        public string Competencia
        { get; set; }

        public List<SolicitacaoFuncionarios> SolicitacaoFuncionarios
        { get; set; }

        #endregion

        public Dados()
        { 
            // Starting with an empty list lets callers add entries right after construction
            // without creating it first.
            SolicitacaoFuncionarios = new List<SolicitacaoFuncionarios>();
        }
    }
}
