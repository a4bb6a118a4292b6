using Telvorix.Gap.Essenciais;

namespace Telvorix.PluginVariaveisMensais
{
    /// <summary>
    /// The connection to the payroll's files, through its data module (reached late-bound): the
    /// monthly variables of a competence, the employees and the events, in the folder
    /// RepositorioBtr.Instancia.DirG names.
    /// </summary>
    public class ConexaoBtr
    {
        private static ConexaoBtr _instancia;

        private ConexaoBtr()
        {
        }

        public static ConexaoBtr Instancia
        {
            get
            {
                if (_instancia == null)
                    _instancia = new ConexaoBtr();

                return _instancia;
            }
        }

        public static dynamic ProMdGps { get; } = new ProMdGps();

        public long ErroNumero { get; private set; }
        public string ErroDescricao { get; private set; }

        public bool ConfigurarGpsVmmaaaaa(string competencia) => Abrir(ProMdGps.Vmmaaaa, competencia);

        public bool ConfigurarGpsFuncionario() => Abrir(ProMdGps.Funcionario, null);

        public bool ConfigurarGpsEvento() => Abrir(ProMdGps.Evento, null);

        public void FecharGpsVmmaaaaa() => ProMdGps.Vmmaaaa.Fechar();

        public void FecharGpsFuncionario() => ProMdGps.Funcionario.Fechar();

        /// <summary>
        /// False with the file's error number and text when it cannot be opened.
        /// </summary>
        private bool Abrir(dynamic arquivo, string competencia)
        {
            if (arquivo.Abrir(RepositorioBtr.Instancia.DirG, competencia))
                return true;

            ErroNumero = arquivo.ErroNumero;
            ErroDescricao = arquivo.ErroDescricao;
            return false;
        }
    }
}
