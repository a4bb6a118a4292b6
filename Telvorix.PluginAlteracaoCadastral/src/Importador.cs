/*
 * Carries out a cadastral change by handing the data to an external executable through files.
 * Validar accepts everything. Importar copies the envelope's employee and company codes into the
 * payload, converts it with GetValoresGAP, and marks blanks with SetCamposEmBranco. It then writes
 * the payload as XML into a timestamp-named working folder and runs the executable with an
 * argument list that includes that timestamp. After the process ends, it judges the outcome only
 * from a result text file in the same folder.
 */
using Telvorix.Psl.Solicitacao.Importacao.Plugin;
using Telvorix.PluginAlteracaoCadastral.Helper;
using System;
using System.Diagnostics;
using System.Linq;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace Telvorix.PluginAlteracaoCadastral
{
    public class Importador : SolicitacaoImportacaoPluginBase<Dados>
    {
        /// <summary>
        /// Always returns an empty error list.
        /// </summary>
        public override SolicitacaoImportacaoPluginValidacaoResultado Validar(Dados dados)
        {
            return new SolicitacaoImportacaoPluginValidacaoResultado(new string[0]);
        }

        public override void Importar(Dados dados)
        {
            // The codes must be in place before conversion and serialization: the XML carries
            // them, and the result file is checked for the employee code.
            dados.AlteracaoCadastral.FuncionarioCodigo = dados.EmpresaContribuinteFuncionarioCodigo;
            dados.AlteracaoCadastral.EmpresaCodigo = dados.EmpresaContribuinteCodigo;

            // Conversion mutates the payload in place and returns the same object.
            var alteracaoFuncionario = GetValoresGAP(dados.AlteracaoCadastral);
            alteracaoFuncionario = Extensions.SetCamposEmBranco(alteracaoFuncionario);
            var nomeArquivo = "Alteracao_Cadastral.xml";
            // Second-resolution timestamp used both as the working folder name and as the result
            // file name. For example, 20150309143005 gives folder Temp/20150309143005 and file
            // 20150309143005.txt.
            var nomeArquivoSaida = DateTime.Now.ToString("yyyyMMddHHmmss");

            var arquivoSaida = nomeArquivoSaida + ".txt";
            // CreateDirectory also creates the Temp level when it is missing, and does nothing if
            // the folder already exists.
            var caminhoArquivoSaida = Path.Combine(Parametros["DirG"], "Temp", nomeArquivoSaida);
            Directory.CreateDirectory(caminhoArquivoSaida);
            // A null DirP value falls back to empty text, which leaves a path relative to the
            // current directory.
            var caminhoExecutavel = Path.Combine(Parametros["DirP"] ?? "", "PcGold", "Gps", "GPS010100.exe");
            // Comma-separated argument string. It includes the timestamp name that is also used
            // for the working folder and the expected result file.
            var parametros = "PcGold," + Parametros["CodigoOperador"] + ",0," + Parametros["ProEmp"] + "," + Parametros["ProEmp"] + ",000000000000259," + Parametros["Servidor"] + "," + Parametros["Servidor"] + ",1," + nomeArquivoSaida + ",A";

            // Writes the converted payload as Alteracao_Cadastral.xml inside the working folder
            // before the process is launched.
            CriarDadosXml(alteracaoFuncionario, Path.Combine(caminhoArquivoSaida, nomeArquivo));

            ProcessStartInfo psi = new ProcessStartInfo(caminhoExecutavel, parametros);
            using (Process proc = new Process { StartInfo = psi })
            {
                proc.Start();
                // Blocks until the executable exits. There is no timeout, so Importar waits for as
                // long as the process runs.
                proc.WaitForExit();
            }
            // A missing result file is treated as a cancellation by the user and leaves the
            // working folder in place.
            if (File.Exists(Path.Combine(caminhoArquivoSaida, arquivoSaida)))
            {
                string linha;
                using (var sr = new StreamReader(new FileStream(Path.Combine(caminhoArquivoSaida, arquivoSaida), FileMode.Open, FileAccess.Read), Encoding.UTF8))
                {
                    // Only the first line is read.
                    linha = sr.ReadLine();
                }
                // Success requires the employee code to appear on the first line; an empty result
                // file is a failure. The working folder is kept on failure.
                if (linha != null && linha.Contains(dados.EmpresaContribuinteFuncionarioCodigo))
                {
                    Directory.Delete(caminhoArquivoSaida, true);
                    return;
                }
                throw new Exception("Não foi possivel realizar a alteração cadastral do funcionário.");
            }
            throw new ImportacaoInterrompidaException("Cancelado pelo usuário.");
        }
        /// <summary>
        /// Rewrites the payload's fields in place into the target formats. Order matters in two
        /// places. CarteiraProfNumero is read for CartTrabComplemento before it is cleared.
        /// eSocialDependenteTipo is mapped to a relation before it is padded, since a padded 03
        /// would not match the unpadded 3.
        /// </summary>
        private static AlteracaoCadastral GetValoresGAP(AlteracaoCadastral funcionario)
        {
            funcionario.IndicadorSalarial15 = funcionario.IndicadorSalarial15.ToGapBool();
            funcionario.GrauInstrucao = Extensions.GetGrauInstrucaoGAP(funcionario.GrauInstrucao);
            funcionario.EstadoCivil = Extensions.GetEstadoCivilGAP(funcionario.EstadoCivil);
            funcionario.RacaCor = Extensions.GetRacaCorGAP(funcionario.RacaCor);
            funcionario.CartHabilCategoria = Extensions.GetHabilitacaoCategoriaGAP(funcionario.CartHabilCategoria);
            funcionario.CartTrabComplemento = !string.IsNullOrEmpty(funcionario.CarteiraProfNumero) && funcionario.CarteiraProfNumero.Length > 7 ? funcionario.CarteiraProfNumero.Substring(0, 1) : null;
            funcionario.CarteiraProfNumero = null;

            string ddd;
            // The same ddd variable serves both phones. Each assignment reads it right after its
            // own call.
            funcionario.CelularNumero = Extensions.ToGAPNumero(funcionario.CelularNumero, out ddd);
            funcionario.CelularDDD = ddd;

            funcionario.TelefoneNumero = Extensions.ToGAPNumero(funcionario.TelefoneNumero, out ddd);
            funcionario.TelefoneDdd = ddd;

            // Keeps the text before the first dot and left-pads it to 11 digits.
            funcionario.PisNumero = string.IsNullOrEmpty(funcionario.PisNumero) ? null : funcionario.PisNumero.Split('.').FirstOrDefault().PadLeft(11, '0');
            funcionario.EstrangeiroPortariaNaturaliz = Extensions.ToGAPEstrangeiroPortariaNaturalizacao(funcionario.EstrangeiroPortariaNaturaliz);

            funcionario.PisDataCadastramento = Extensions.ToGapDate(funcionario.PisDataCadastramento);
            funcionario.RgDataEmissao = Extensions.ToGapDate(funcionario.RgDataEmissao);
            funcionario.EstrangeiroDataNaturalizacao = Extensions.ToGapDate(funcionario.EstrangeiroDataNaturalizacao);
            funcionario.EstrangeiroRNEDataExpedicao = Extensions.ToGapDate(funcionario.EstrangeiroRNEDataExpedicao);
            funcionario.EstrangeiroDataChegada = Extensions.ToGapDate(funcionario.EstrangeiroDataChegada);
            funcionario.NascimentoData = Extensions.ToGapDate(funcionario.NascimentoData);
            funcionario.AdmissaoData = Extensions.ToGapDate(funcionario.AdmissaoData);
            funcionario.CarteiraProfDataExpedicao = Extensions.ToGapDate(funcionario.CarteiraProfDataExpedicao);
            funcionario.ConselhoRegionalDataValidade = Extensions.ToGapDate(funcionario.ConselhoRegionalDataValidade);
            funcionario.ConselhoRegionalDataExpedicao = Extensions.ToGapDate(funcionario.ConselhoRegionalDataExpedicao);
            funcionario.CartHabilDataValidade = Extensions.ToGapDate(funcionario.CartHabilDataValidade);
            funcionario.CartHabilDataExpedicao = Extensions.ToGapDate(funcionario.CartHabilDataExpedicao);
            funcionario.HabilitacaoDataPrimeira = Extensions.ToGapDate(funcionario.HabilitacaoDataPrimeira);
            // A null list is skipped. Each item inside must have a non-null DependenteCodigo.
            if (funcionario.Dependentes != null)
            {
                foreach (var dependente in funcionario.Dependentes)
                {
                    dependente.RelacaoDependencia = (byte?)Extensions.GetRelacaoDependenciaGAP(dependente.eSocialDependenteTipo, dependente.IncapacidadeFisicaMentalTrabalho);
                    dependente.eSocialDependenteTipo = !string.IsNullOrEmpty(dependente.eSocialDependenteTipo) ? dependente.eSocialDependenteTipo.PadLeft(2, '0') : dependente.eSocialDependenteTipo;
                    dependente.DependenteCodigo = dependente.DependenteCodigo.PadLeft(2, '0');
                    dependente.DataNascimento = Extensions.ToGapDate(dependente.DataNascimento);
                }
            }
            return funcionario;
        }
        /// <summary>
        /// Serializes using the compile-time type T, and creates or overwrites the file at the
        /// given path.
        /// </summary>
        private static void CriarDadosXml<T>(T dados, string localArquivo)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            using (XmlWriter writer = XmlWriter.Create(localArquivo))
            {
                serializer.Serialize(writer, dados);
                writer.Close();
            }
        }
    }
}
