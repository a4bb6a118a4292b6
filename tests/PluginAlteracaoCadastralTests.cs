/*
 * Runs the registration-change plug-in through Importador, with a unique DirG under the temp
 * folder and DirP pointing at the payroll program under stubs. Each test then checks the working
 * folders left in DirG's Temp. Solicitacao loads the example request and sets the employee code,
 * and that code decides success or failure.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Newtonsoft.Json;
using Telvorix.PluginAlteracaoCadastral;
using Telvorix.Psl.Solicitacao.Importacao.Plugin;
using Xunit;

namespace Telvorix.Plugins.Tests
{
    /// <summary>
    /// The registration-change plug-in as the import host runs it, with the payroll program
    /// stand-in built under stubs/GPS010100/bin/DirP.
    /// </summary>
    public class PluginAlteracaoCadastralTests
    {
        /// <summary>
        /// Four levels above the test binaries' folder, where stubs and examples are found.
        /// </summary>
        private static readonly string Raiz = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", ".."));
        /// <summary>
        /// A fresh folder per test instance, so tests never see each other's working folders.
        /// </summary>
        private readonly string dirG = Path.Combine(Path.GetTempPath(), "dirg-" + Guid.NewGuid().ToString("N"));
        private readonly Importador importador = new Importador();

        public PluginAlteracaoCadastralTests()
        {
            Directory.CreateDirectory(Path.Combine(dirG, "Temp"));
            importador.Parametros["DirG"] = dirG;
            importador.Parametros["DirP"] = Path.Combine(Raiz, "stubs", "GPS010100", "bin", "DirP");
            importador.Parametros["CodigoOperador"] = "00001";
            importador.Parametros["ProEmp"] = "0001";
            importador.Parametros["Servidor"] = "localhost";
            // Configures the payroll program for this DirG before each test; a test may configure
            // it again.
            Folha(dirG);
        }

        private void Folha(string pasta) => Examples.Program.ConfigurarFolha(importador.Parametros["DirP"], pasta);

        private static Dados Solicitacao(string funcionario)
        {
            var dados = JsonConvert.DeserializeObject<Dados>(File.ReadAllText(Path.Combine(Raiz, "examples", "Plugins", "requests", "alteracao-cadastral.json")));
            dados.EmpresaContribuinteFuncionarioCodigo = funcionario;
            return dados;
        }

        [Fact]
        public void Import_runs_the_payroll_program_and_removes_the_working_folder()
        {
            var dados = Solicitacao("000045");

            // A valid request has no validation errors, and a successful import deletes its
            // working folder.
            Assert.Empty(importador.Validar(dados).Erros);
            importador.Importar(dados);

            Assert.Empty(Directory.GetDirectories(Path.Combine(dirG, "Temp")));
        }

        [Fact]
        public void A_result_without_the_employee_fails_and_keeps_the_converted_XML()
        {
            // A45 is not all digits, so the payroll program reports failure and the import throws
            // a plain Exception.
            var ex = Assert.Throws<Exception>(() => importador.Importar(Solicitacao("A45")));

            Assert.Equal("Não foi possivel realizar a alteração cadastral do funcionário.", ex.Message);
            // On failure the single working folder stays, holding the converted XML and a result
            // file named after the folder.
            var pasta = Directory.GetDirectories(Path.Combine(dirG, "Temp")).Single();
            var xml = XDocument.Load(Path.Combine(pasta, "Alteracao_Cadastral.xml")).Root;
            string Campo(string nome) => (string)xml.Element(nome);
            // The XML must carry the request's values in the payroll program's format, with dates
            // as yyyyMMdd.
            Assert.Equal(("A45", "0001"), (Campo("FuncionarioCodigo"), Campo("EmpresaCodigo")));
            Assert.Equal(("19900715", "20200302", "20100110"), (Campo("NascimentoData"), Campo("AdmissaoData"), Campo("HabilitacaoDataPrimeira")));
            Assert.Equal(("11", "987654321", "11", "33334444"), (Campo("CelularDDD"), Campo("CelularNumero"), Campo("TelefoneDdd"), Campo("TelefoneNumero")));
            Assert.Equal(("00001234567", "1", "1"), (Campo("PisNumero"), Campo("IndicadorSalarial15"), Campo("CartTrabComplemento")));
            Assert.Equal(("11", "1", "0", "AB"), (Campo("GrauInstrucao"), Campo("EstadoCivil"), Campo("RacaCor"), Campo("CartHabilCategoria")));
            Assert.Equal(("Em Branco", null, ""), (Campo("Email"), Campo("CarteiraProfNumero"), Campo("TipoAdmissao")));
            var dependente = xml.Element("Dependentes").Element("Dependente");
            Assert.Equal(("01", "03", "21", "0", "20150901"), ((string)dependente.Element("DependenteCodigo"), (string)dependente.Element("eSocialDependenteTipo"),
                (string)dependente.Element("RelacaoDependencia"), (string)dependente.Element("IncapacidadeFisicaMentalTrabalho"), (string)dependente.Element("DataNascimento")));
            // The first line of the result file is the payroll program's error text.
            Assert.Equal("Código do funcionário inválido: só dígitos.", File.ReadAllLines(Path.Combine(pasta, Path.GetFileName(pasta) + ".txt"))[0]);
        }

        [Fact]
        public void No_result_file_means_the_user_cancelled()
        {
            // Pointing the payroll program at another folder leaves no result file where the
            // import looks, and the import treats that as a cancellation.
            Folha(Path.Combine(dirG, "outra"));

            var ex = Assert.Throws<ImportacaoInterrompidaException>(() => importador.Importar(Solicitacao("000045")));

            Assert.Equal("Cancelado pelo usuário.", ex.Message);
        }
    }
}
