// Stand-in for the payroll program GPS010100.exe that the registration-change plug-in runs. Its one
// argument is comma-separated; the tenth value names the request: it reads
// DirG/Temp/<name>/Alteracao_Cadastral.xml and writes <name>.txt beside it, whose first line names the
// employee it changed, or says why it changed none (no XML, no employee code, a code not all digits). DirG comes from its own config.
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Telvorix.Gps.StandIn
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var valores = string.Join(" ", args).Split(',');
            var nome = valores.Length > 9 ? valores[9] : string.Empty;
            var pasta = Path.Combine(ConfigurationManager.AppSettings["DirG"] ?? string.Empty, "Temp", nome);
            if (nome.Length == 0 || !Directory.Exists(pasta))
            {
                Console.Error.WriteLine("Pasta da solicitação não encontrada: " + pasta);
                return 1;
            }

            var xml = Path.Combine(pasta, "Alteracao_Cadastral.xml");
            string resultado;
            if (!File.Exists(xml))
            {
                resultado = "Arquivo Alteracao_Cadastral.xml não encontrado.";
            }
            else
            {
                var alteracao = XDocument.Load(xml).Root;
                var funcionario = (string)alteracao.Element("FuncionarioCodigo");
                resultado = string.IsNullOrEmpty(funcionario) || funcionario == "Em Branco" ? "Código do funcionário não informado."
                    : !funcionario.All(char.IsDigit) ? "Código do funcionário inválido: só dígitos."
                    : $"Funcionário {funcionario} da empresa {(string)alteracao.Element("EmpresaCodigo")} alterado: {alteracao.Elements().Count(e => (string)e != "Em Branco")} campo(s) gravado(s).";
            }
            File.WriteAllText(Path.Combine(pasta, nome + ".txt"), resultado + Environment.NewLine);
            return 0;
        }
    }
}
