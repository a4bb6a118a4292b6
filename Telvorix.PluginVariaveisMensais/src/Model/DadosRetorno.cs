/*
 * Holds a result value as a string, beside an error number and description.
 */
namespace Telvorix.PluginVariaveisMensais.Model
{
    public class DadosRetorno
    {
        public string ValorCentesimal { get; set; }
        public long ErroNumero { get; set; }
        public string ErroDescricao { get; set; }
    }
}
