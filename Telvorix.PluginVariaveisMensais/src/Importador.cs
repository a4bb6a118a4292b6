/*
 * Checks and imports a batch of monthly per-employee event values into the payroll store behind
 * RepositorioBtr and ConexaoBtr. Validar reads the DirG and CodigoOperador parameters into the
 * shared RepositorioBtr instance, then checks the company, each employee and each event,
 * collecting messages into the validation result. Importar writes the whole batch inside one
 * Vmmaaaa transaction, committing only if the repository write succeeds. Dispose closes the two
 * shared connections once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Telvorix.Psl.Solicitacao.Importacao.Plugin;
using Telvorix.PluginVariaveisMensais.Model;

namespace Telvorix.PluginVariaveisMensais
{
    public class Importador : SolicitacaoImportacaoPluginBase<Dados>, ISolicitacaoImportacaoPlugin<Dados>, IDisposable
    {
        /// <summary>
        /// Set after the first Dispose call so the two connections are closed only once, however
        /// often Dispose is called.
        /// </summary>
        private bool disposedValue = false;

        /// <summary>
        /// Parameter problems throw and stop validation, while data problems only add messages to
        /// the returned result. Each check runs independently, so one employee or event can produce
        /// several messages.
        /// </summary>
        public override SolicitacaoImportacaoPluginValidacaoResultado Validar(Dados dados)
        {
            bool existeEvento = false;
            string rotinaRecibo = string.Empty;
            string eventodescricao = string.Empty;
            CodigoRotina codigoRotina = null;
            List<CodigoRotina> todosRotinas = null;
            var resultado = new List<string>();
            int registros = 0;
            int registrosinconsistente = 0;
            var stringEventos = new StringBuilder();
            

            if (string.IsNullOrEmpty(this.Parametros["DirG"]))
                throw new Exception("O parâmetro 'DirG' não pode ser deixado em branco.");
            // The repository singleton receives both parameters before any employee or event
            // lookup in the loop below runs.
            RepositorioBtr.Instancia.DirG = this.Parametros["DirG"];

            if (string.IsNullOrEmpty(this.Parametros["CodigoOperador"]))
                throw new Exception("O parâmetro 'CodigoOperador' não pode ser deixado em branco.");
            else if (this.Parametros["CodigoOperador"].Length != 5)
                throw new Exception("O parâmetro 'CodigoOperador' não é válido.");
            RepositorioBtr.Instancia.CodigoOperador = this.Parametros["CodigoOperador"];


            if (string.IsNullOrEmpty(dados.EmpresaContribuinteCodigo))
                resultado.Add("O campo 'EmpresaCodigo' não pode ser deixado em branco.");
            else if (dados.EmpresaContribuinteCodigo.Length < 4)
                resultado.Add("O campo 'EmpresaCodigo' não é válido.");
            
            for (int i = 0; i < dados.SolicitacaoFuncionarios.Count; i++)
            {
                registros++;
                if (string.IsNullOrEmpty(dados.SolicitacaoFuncionarios[i].EmpresaContribuinteFuncionarioCodigo))
                    resultado.Add("O campo 'FuncionarioCodigo' não pode ser deixado em branco.");
                else if (dados.SolicitacaoFuncionarios[i].EmpresaContribuinteFuncionarioCodigo.Length < 5)
                    resultado.Add("O campo 'FuncionarioCodigo' não é válido."); 

                // The lookup still runs when the employee code is blank or too short, so such a
                // record also gets a not-registered message.
                if (!RepositorioBtr.Instancia.VerificarExistenciaFuncionario(dados.EmpresaContribuinteCodigo, dados.SolicitacaoFuncionarios[i].EmpresaContribuinteFuncionarioCodigo))
                {
                    resultado.Add("O funcionário com o código" + dados.SolicitacaoFuncionarios[i].EmpresaContribuinteFuncionarioCodigo + " não está cadastrado na empresa " + dados.EmpresaContribuinteCodigo + " no sistema Prosoft.");
                }

                // An empty division code is accepted; only codes of 1 to 8 characters are
                // rejected.
                if ((dados.SolicitacaoFuncionarios[i].DivisaoCodigo.Length > 0) && (dados.SolicitacaoFuncionarios[i].DivisaoCodigo.Length < 9))
                    resultado.Add("O campo 'DivisaoRhCodigo' não é válido.");

                for (int j = 0; j < dados.SolicitacaoFuncionarios[i].SolicitacaoEmpresaContribuinteFuncionarioEventos.Count; j++)
                {
                    if (string.IsNullOrEmpty(dados.SolicitacaoFuncionarios[i].SolicitacaoEmpresaContribuinteFuncionarioEventos[j].EventoCodigo))
                        resultado.Add("O campo 'EventoCodigo' não pode ser deixado em branco.");
                    else if (dados.SolicitacaoFuncionarios[i].SolicitacaoEmpresaContribuinteFuncionarioEventos[j].EventoCodigo.Length > 3)
                        resultado.Add("O campo 'EventoCodigo' não é válido.");

                    codigoRotina = new CodigoRotina();
                    todosRotinas = codigoRotina.ListarRotina();
                    
                    existeEvento = RepositorioBtr.Instancia.VerificarExistenciaEvento(dados.SolicitacaoFuncionarios[i].SolicitacaoEmpresaContribuinteFuncionarioEventos[j].EventoCodigo);
                    if (existeEvento)
                    {
                        // These values come from the shared ConexaoBtr.ProMdGps.Evento object and
                        // are read right after the existence lookup for this event code.
                        rotinaRecibo = (string)ConexaoBtr.ProMdGps.Evento.RotinaRecibo;
                        eventodescricao = (string)ConexaoBtr.ProMdGps.Evento.EventoDescricao;
                        // Event "002" never gets the minutes check, and neither does an event
                        // whose receipt routine is not in the routine list. An empty receipt
                        // routine is matched as routine "0".
                        if (dados.SolicitacaoFuncionarios[i].SolicitacaoEmpresaContribuinteFuncionarioEventos[j].EventoCodigo != "002") {
                            if (todosRotinas.Any(s => s.Codigo.Equals(rotinaRecibo == "" ? "0" : rotinaRecibo)))
                            {
                                // The value is formatted with two decimals in the current culture,
                                // commas become dots, and the last dot-separated piece is taken as
                                // minutes. For example 8.75 gives "8.75", pieces "8" and "75", so
                                // 75 minutes is recorded as inconsistent, while 8.30 gives 30 and
                                // passes.
                                string[] valoreventos = dados.SolicitacaoFuncionarios[i].SolicitacaoEmpresaContribuinteFuncionarioEventos[j].EventoValor.ToString("N2").Replace(',', '.').Split(new Char[] { '.' });
                                decimal minutos = 0;
                                if (valoreventos.Count() == 1)
                                    minutos = 0;
                                else
                                    minutos = Convert.ToInt32(valoreventos[valoreventos.Length - 1]);

                                if (minutos > 60)
                                {

                                    stringEventos.Append(string.Format("Funcionário: {0} ", dados.SolicitacaoFuncionarios[i].EmpresaContribuinteFuncionarioCodigo));
                                    stringEventos.AppendLine(string.Format("Evento: {0} / Quantidade: {1}", dados.SolicitacaoFuncionarios[i].SolicitacaoEmpresaContribuinteFuncionarioEventos[j].EventoCodigo, dados.SolicitacaoFuncionarios[i].SolicitacaoEmpresaContribuinteFuncionarioEventos[j].EventoValor));
                                    registrosinconsistente++;
                                }
                            }
                        }
                    }
                }
            }

            // Runs once every employee has been checked. Once an inconsistency has been recorded,
            // it discards every other message (blank codes, unknown employees) and reports only
            // the inconsistent events.
            if ((dados.SolicitacaoFuncionarios.Count() == registros) && (stringEventos.Length > 1))
            {
                resultado.Clear();
                resultado.Add("Eventos inconsistentes. \n" + stringEventos);
            }
            return new SolicitacaoImportacaoPluginValidacaoResultado(resultado);
        }

        /// <summary>
        /// The repository write runs inside a transaction opened here. The transaction is committed
        /// only when GravarGpsVmmaaaaa returns true, and it is aborted on any exception in between.
        /// </summary>
        public override void Importar(Dados dados)
        {
            bool status = false;
            if (ConexaoBtr.ProMdGps.Vmmaaaa.Complementos.IniciarTransacao() == false) {
                throw new Exception("Erro " + ConexaoBtr.ProMdGps.Vmmaaaa.ErroNumero + " - " + ConexaoBtr.ProMdGps.Vmmaaaa.ErroDescricao);
            }

            try
            {
                // When the write fails, the transaction is aborted here, and status is set so that
                // the catch block rethrows the repository error without aborting a second time.
                if (!RepositorioBtr.Instancia.GravarGpsVmmaaaaa(dados))
                {
                    if (ConexaoBtr.ProMdGps.Vmmaaaa.Complementos.AbortarTransacao() == false)
                    {
                        // This exception leaves status false, so the catch block tries to abort
                        // the transaction once more before rethrowing.
                        throw new Exception("Erro " + ConexaoBtr.ProMdGps.Vmmaaaa.ErroNumero + " - " + ConexaoBtr.ProMdGps.Vmmaaaa.ErroDescricao);
                    }
                    status = true;
                    throw new Exception("Erro " + RepositorioBtr.Instancia.ErroNumero + " - " + RepositorioBtr.Instancia.ErroDescricao);
                }
                if (ConexaoBtr.ProMdGps.Vmmaaaa.Complementos.FinalizarTransacao() == false) {
                    throw new Exception("Erro " + ConexaoBtr.ProMdGps.Vmmaaaa.ErroNumero + " - " + ConexaoBtr.ProMdGps.Vmmaaaa.ErroDescricao);
                }
            }
            catch
            {
                if (!status)
                {
                    // If this abort fails, the new exception carrying the Vmmaaaa error replaces
                    // the exception that was caught.
                    if (ConexaoBtr.ProMdGps.Vmmaaaa.Complementos.AbortarTransacao() == false) 
                    {
                        throw new Exception("Erro " + ConexaoBtr.ProMdGps.Vmmaaaa.ErroNumero + " - " + ConexaoBtr.ProMdGps.Vmmaaaa.ErroDescricao);
                    }
                    throw;
                }
                throw;
            }
        }

        protected override void Dispose(bool disposing)
        {
            // The base class is disposed first, and its call runs every time, whatever the state
            // of disposedValue.
            base.Dispose(disposing);
            if (!this.disposedValue)
            {
                // The connections are closed only on an explicit Dispose call. With disposing
                // false, the object is only marked as disposed.
                if (disposing)
                {
                    //Fecha as conexões existentes.
                    ConexaoBtr.Instancia.FecharGpsVmmaaaaa();
                    ConexaoBtr.Instancia.FecharGpsFuncionario();                    
                }
                this.disposedValue = true;
            }
        }
    }
}
