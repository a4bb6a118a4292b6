/*
 * Carries three code strings alongside a list of event code and value pairs.
 */
using System.Collections.Generic;

namespace Telvorix.PluginVariaveisMensais
{
    public class SolicitacaoFuncionarios
    {
        public string EmpresaContribuinteFuncionarioCodigo { get; set; }
        public string DivisaoCodigo { get; set; }
        public string ConvocacaoCodigo { get; set; }
        public List<SolicitacaoEmpresaContribuinteFuncionarioEventos> SolicitacaoEmpresaContribuinteFuncionarioEventos { get; set; }

        public SolicitacaoFuncionarios()
        {
            // Starting with an empty list lets callers add events right after construction,
            // without first checking for null.
            SolicitacaoEmpresaContribuinteFuncionarioEventos = new List<SolicitacaoEmpresaContribuinteFuncionarioEventos>();
        }
    }
}
