/*
 * Writes monthly variable entries for employees into the GPS Vmmaaaa file, and offers exact-match
 * lookups on the Vmmaaaa, employee and event files, all through the shared ConexaoBtr connection.
 * Each method first opens its file through ConexaoBtr.Instancia when it is not open yet. For each
 * employee event, the write path calls VerificarExistenciaRegistro, which leaves a found record
 * current so that saving updates it; otherwise it adds a new record. It also asks
 * RetornarDivisaoRhCadastroFuncionario for the registered division to set the allocation flag, and
 * stops at the first failure.
 */
using System;
using System.Linq;

namespace Telvorix.PluginVariaveisMensais
{
    /// <summary>
    /// Single shared instance, reached through Instancia, that keeps its settings and last error
    /// between calls.
    /// </summary>
    public class RepositorioBtr
    {
        #region Constantes

        /// <summary>
        /// Operator value passed to every Ler call in this class; each lookup here tests whether a
        /// full key exists.
        /// </summary>
        private const int OPERADOR_IGUAL = 5;

        #endregion

        #region Construtor

        /// <summary>
        /// Created on first access of Instancia and reused afterward; the private constructor
        /// leaves that getter as the only way to obtain an object.
        /// </summary>
        private static RepositorioBtr _instancia;
        private RepositorioBtr()
        {
        }

        public static RepositorioBtr Instancia
        {
            get
            {
                if (_instancia == null)
                    _instancia = new RepositorioBtr();

                return _instancia;
            }
        }

        #endregion

        /// <summary>
        /// Directory passed to the hours conversion when GravarGpsVmmaaaaa converts event values.
        /// </summary>
        public string DirG { get; set; }
        public string CodigoOperador { get; set; }
        /// <summary>
        /// Set only by GravarGpsVmmaaaaa when it returns false, from either the file setup or a
        /// failed save. The lookup methods throw instead, so callers read these after a false
        /// result. They are never cleared on success.
        /// </summary>
        public long ErroNumero { get; set; }
        public string ErroDescricao { get; set; }

        #region GPS - VMMAAAA

        /// <summary>
        /// Gravar Gps_Vmmaaaa
        /// </summary>
        /// <param name="dados">Competencia, DadosFuncionario</param>
        /// <returns>Indicador de sucesso na gravação</returns>
        public bool GravarGpsVmmaaaaa(Dados dados)
        {
            // Returns true once every event of every employee has been saved. On the first failed
            // open or save it copies the error into ErroNumero and ErroDescricao and returns
            // false, and it does not undo records saved earlier in the loop.
            int i = 0;
            int count;
            bool status;
            string divisaoCadastrada;
            string alocacao = string.Empty;

            if (ConexaoBtr.ProMdGps.Vmmaaaa.Complementos.ArquivoAberto == false)
                if (!ConexaoBtr.Instancia.ConfigurarGpsVmmaaaaa(dados.Competencia))
                {
                    ErroNumero = ConexaoBtr.Instancia.ErroNumero;
                    ErroDescricao = ConexaoBtr.Instancia.ErroDescricao;
                    return false;
                }

            for (i = 0; i < dados.SolicitacaoFuncionarios.Count; i++)
            {
                // Counts the request entries with the same employee code, the current one
                // included, so 1 means the employee appears once. For example, two entries for
                // employee 10 in different divisions give 2 for both.
                count = dados.SolicitacaoFuncionarios.Where(f => f.EmpresaContribuinteFuncionarioCodigo.Equals(dados.SolicitacaoFuncionarios[i].EmpresaContribuinteFuncionarioCodigo)).Count();
                // Reset for each employee so that neither the division nor the flag carries over
                // from the previous one.
                divisaoCadastrada = null;
                alocacao = string.Empty;
                // The registered division is looked up only for an employee who appears once,
                // because a repeated employee always gets flag "1".
                if (count < 2)
                {
                    divisaoCadastrada = RetornarDivisaoRhCadastroFuncionario(dados.EmpresaContribuinteCodigo, dados.SolicitacaoFuncionarios[i].EmpresaContribuinteFuncionarioCodigo);
                }

                for (int j = 0; j < dados.SolicitacaoFuncionarios[i].SolicitacaoEmpresaContribuinteFuncionarioEventos.Count; j++)
                {
                    // A found record stays current in the Vmmaaaa file, so the assignments below
                    // overwrite its values and Gravar updates it instead of adding a duplicate.
                    bool indicador = VerificarExistenciaRegistro(dados.Competencia, dados.EmpresaContribuinteCodigo, dados.SolicitacaoFuncionarios[i].EmpresaContribuinteFuncionarioCodigo, dados.SolicitacaoFuncionarios[i].SolicitacaoEmpresaContribuinteFuncionarioEventos[j].EventoCodigo, dados.SolicitacaoFuncionarios[i].DivisaoCodigo, dados.SolicitacaoFuncionarios[i].ConvocacaoCodigo);
                    if (!indicador)
                    {
                        // Only a new record gets its key fields here; an existing one keeps its
                        // stored keys. The event code is padded to three digits, for example "7"
                        // becomes "007", which matches the key used by
                        // VerificarExistenciaRegistro.
                        ConexaoBtr.ProMdGps.Vmmaaaa.AdicionarNovo();

                        ConexaoBtr.ProMdGps.Vmmaaaa.EmpresaCodigo = dados.EmpresaContribuinteCodigo;
                        ConexaoBtr.ProMdGps.Vmmaaaa.FuncionarioCodigo = dados.SolicitacaoFuncionarios[i].EmpresaContribuinteFuncionarioCodigo;
                        ConexaoBtr.ProMdGps.Vmmaaaa.DivisaoRHCodigo = dados.SolicitacaoFuncionarios[i].DivisaoCodigo;
                        ConexaoBtr.ProMdGps.Vmmaaaa.ConvocacaoCodigo = dados.SolicitacaoFuncionarios[i].ConvocacaoCodigo;
                        ConexaoBtr.ProMdGps.Vmmaaaa.EventoCodigo = Convert.ToInt16(dados.SolicitacaoFuncionarios[i].SolicitacaoEmpresaContribuinteFuncionarioEventos[j].EventoCodigo).ToString("D3");
                    }

                    Telvorix.Gps.Eventos.ConversaoHoras.Conversao conversao = new Gps.Eventos.ConversaoHoras.Conversao();
                    // The conversion receives the value with two decimals, a dot separator and no
                    // group separators, e.g. 8,5 becomes "8,50" and then "8.50". It reads the
                    // event code from the current record, which is the stored code when the
                    // record already existed.
                    Telvorix.Gps.Eventos.ConversaoHoras.Model.DadosRetorno resultado = conversao.obterDados(ConexaoBtr.ProMdGps.Vmmaaaa.EventoCodigo, dados.SolicitacaoFuncionarios[i].SolicitacaoEmpresaContribuinteFuncionarioEventos[j].EventoValor.ToString("F2").Replace(',', '.'), Instancia.DirG);
                    // For event "002", or when the conversion gives no centesimal value, the raw
                    // value is stored as its default ToString prints it, with a dot separator and
                    // without the fixed two decimals used for the conversion.
                    if (resultado.ValorCentesimal == null || ConexaoBtr.ProMdGps.Vmmaaaa.EventoCodigo == "002")
                    {
                        ConexaoBtr.ProMdGps.Vmmaaaa.ValoresHorasPercentuais = dados.SolicitacaoFuncionarios[i].SolicitacaoEmpresaContribuinteFuncionarioEventos[j].EventoValor.ToString().Replace(',', '.');
                    }
                    else
                    {
                        ConexaoBtr.ProMdGps.Vmmaaaa.ValoresHorasPercentuais = resultado.ValorCentesimal.ToString().Replace(',', '.');
                    }
                    // If the registered division was not found, alocacao stays empty for this
                    // employee.
                    if (count > 1)
                    {
                        alocacao = "1";
                    }
                    else
                    {
                        if(divisaoCadastrada != null)
                        {
                            // Only the registered division is trimmed; the requested DivisaoCodigo
                            // is compared exactly as it arrives.
                            if (divisaoCadastrada.Trim().Equals(dados.SolicitacaoFuncionarios[i].DivisaoCodigo))

                                alocacao = "0";
                            else
                                alocacao = "1";
                        }
                    }

                    ConexaoBtr.ProMdGps.Vmmaaaa.FuncionariosAlocacao = alocacao;

                    // Saves once per event, so an employee with three events causes three writes
                    // that carry the same allocation flag.
                    status = ConexaoBtr.ProMdGps.Vmmaaaa.Gravar();
                    if (!status)
                    {
                        ErroNumero = (long)ConexaoBtr.ProMdGps.Vmmaaaa.ErroNumero;
                        ErroDescricao = (string)ConexaoBtr.ProMdGps.Vmmaaaa.ErroDescricao;
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Verificar Existência do Registro Gps_Vmmaaaa
        /// </summary>
        /// <param name="competencia">Competencia de Competencia</param>
        /// <param name="empresaCodigo">Código Operador de Empresa</param>
        /// <param name="funcionarioCodigo">Código Operador de Funcionario</param>
        /// <param name="eventoCodigo">Código Operador de Evento</param>
        /// <param name="divisaoCodigo">Divisão do Operador da Tela</param>
        /// <param name="convocacaoCodigo">Convocação de Convocação do Operador de Tela</param>
        /// <returns>Indicador de Existência</returns>
        public bool VerificarExistenciaRegistro(string competencia, string empresaCodigo, string funcionarioCodigo, string eventoCodigo, string divisaoCodigo, string convocacaoCodigo)
        {
            // Unlike GravarGpsVmmaaaaa, a failure to open the file here throws an Exception
            // carrying the connection's error number and description, and ErroNumero is left
            // unchanged.
            bool indicador = false;
            if (ConexaoBtr.ProMdGps.Vmmaaaa.Complementos.ArquivoAberto == false)
                if (!ConexaoBtr.Instancia.ConfigurarGpsVmmaaaaa(competencia))
                    throw new Exception("Erro " + ConexaoBtr.Instancia.ErroNumero + " - " + ConexaoBtr.Instancia.ErroDescricao);

            // Normalizes the event code to three digits before building the key, for example "12"
            // becomes "012". Convert.ToInt16 throws for text that is not a number within the Int16
            // range.
            eventoCodigo = Convert.ToInt16(eventoCodigo).ToString("D3");

            // With a convocation code, the record is found by company, employee, convocation and
            // event, and the division is ignored. Without one, it is found by company, employee,
            // event and division.
            if (!string.IsNullOrEmpty(convocacaoCodigo))
            {
                ConexaoBtr.ProMdGps.Vmmaaaa.MontarChave2(
                    empresaCodigo,
                    funcionarioCodigo,
                    convocacaoCodigo,
                    eventoCodigo);

                indicador = ConexaoBtr.ProMdGps.Vmmaaaa.Ler(OPERADOR_IGUAL);
            }
            else
            {
                ConexaoBtr.ProMdGps.Vmmaaaa.MontarChave0(
                    empresaCodigo,
                    funcionarioCodigo,
                    eventoCodigo,
                    divisaoCodigo,
                    null);

                indicador = ConexaoBtr.ProMdGps.Vmmaaaa.Ler(OPERADOR_IGUAL);
            }

            return indicador;
        }

        /// <summary>
        /// Verificar Existência do Funcionario
        /// </summary>
        /// <param name="empresaCodigo">Código Operador de Empresa</param>
        /// <param name="funcionarioCodigo">Código Operador de Funcionario</param>
        /// <returns>Indicador de Existência</returns>
        public bool VerificarExistenciaFuncionario(string empresaCodigo, string funcionarioCodigo)
        {
            // Opens the employee file when needed, throwing on failure, and reports whether the
            // pair of company and employee codes exists there.
            bool indicador = false;
            if (ConexaoBtr.ProMdGps.Funcionario.Complementos.ArquivoAberto == false)
                if (!ConexaoBtr.Instancia.ConfigurarGpsFuncionario())
                    throw new Exception("Erro " + ConexaoBtr.Instancia.ErroNumero + " - " + ConexaoBtr.Instancia.ErroDescricao);

            ConexaoBtr.ProMdGps.Funcionario.MontarChave0(
                empresaCodigo,
                funcionarioCodigo);

            indicador = ConexaoBtr.ProMdGps.Funcionario.Ler(OPERADOR_IGUAL);

            return indicador;
        }

        /// <summary>
        /// Retornar Divisão do Cadastro do Funcionario
        /// </summary>
        /// <param name="empresaCodigo">Código Operador de Empresa</param>
        /// <param name="funcionarioCodigo">Código Operador de Funcionario</param>
        /// <returns>Divisão do Cadastro do Funcionario</returns>
        public string RetornarDivisaoRhCadastroFuncionario(string empresaCodigo, string funcionarioCodigo)
        {
            // Performs the same lookup as VerificarExistenciaFuncionario but returns the found
            // record's DivisaoRh, untrimmed. It returns null when the employee is missing, and
            // GravarGpsVmmaaaaa then leaves the allocation flag empty.
            bool indicador = false;
            if (ConexaoBtr.ProMdGps.Funcionario.Complementos.ArquivoAberto == false)
                if (!ConexaoBtr.Instancia.ConfigurarGpsFuncionario())
                    throw new Exception("Erro " + ConexaoBtr.Instancia.ErroNumero + " - " + ConexaoBtr.Instancia.ErroDescricao);

            ConexaoBtr.ProMdGps.Funcionario.MontarChave0(
                empresaCodigo,
                funcionarioCodigo);

            indicador = ConexaoBtr.ProMdGps.Funcionario.Ler(OPERADOR_IGUAL);

            if (indicador)
                return (string)ConexaoBtr.ProMdGps.Funcionario.DivisaoRh;
            else
                return null;
        }

        /// <summary>
        /// Verificar Existência do Código do Evento
        /// </summary>
        /// <param name="eventoCodigo">Código Operador de Evento</param>
        /// <returns>Indicador de Existência</returns>
        public bool VerificarExistenciaEvento(string eventoCodigo)
        {
            // Reports whether the event file holds the given code. Unlike
            // VerificarExistenciaRegistro, this method uses the code as passed, without
            // three-digit padding.
            bool indicador = false;
            if (ConexaoBtr.ProMdGps.Evento.Complementos.ArquivoAberto == false)
                if (!ConexaoBtr.Instancia.ConfigurarGpsEvento())
                    throw new Exception("Erro " + ConexaoBtr.Instancia.ErroNumero + " - " + ConexaoBtr.Instancia.ErroDescricao);

            ConexaoBtr.ProMdGps.Evento.MontarChave0(
                eventoCodigo);

            indicador = ConexaoBtr.ProMdGps.Evento.Ler(OPERADOR_IGUAL);

            return indicador;
        }

        #endregion
    }
}
