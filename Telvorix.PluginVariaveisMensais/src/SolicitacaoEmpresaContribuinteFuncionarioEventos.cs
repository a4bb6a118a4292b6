/*
 * Pairs an event code string with its numeric value, held as a double.
 */
namespace Telvorix.PluginVariaveisMensais
{
    public class SolicitacaoEmpresaContribuinteFuncionarioEventos
    {
        public string EventoCodigo { get; set; }
        public double EventoValor { get; set; }
    }
}
