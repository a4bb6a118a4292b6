/*
 * Runs one import plug-in from the command line: the first argument picks the importer, the second
 * names a JSON request file, and later NAME=value arguments set parameters. Parameters are read
 * from the app config's appSettings first and from the command line second, so a command-line
 * value overrides the configured one. DirG is then made absolute, its Temp folder created and the
 * payroll program pointed at it before validation. Importar runs only when Validar reports no
 * errors. Exit codes: 64 for usage, 1 for validation errors, 2 for an interrupted import, 3 for
 * any other import error.
 */
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Telvorix.Psl.Solicitacao.Importacao.Plugin;

namespace Telvorix.Plugins.Examples
{
    /// <summary>
    /// The import host's part: loads a request from a JSON file, sets the plug-in's parameters,
    /// calls Validar, prints the errors and, when there are none, calls Importar.
    /// Usage: PluginHostExample.exe AlteracaoCadastral|VariaveisMensais request.json [NAME=value ...]
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            switch (args.FirstOrDefault())
            {
                case "AlteracaoCadastral":
                    return Executar(new PluginAlteracaoCadastral.Importador(), args);
                case "VariaveisMensais":
                    return Executar(new PluginVariaveisMensais.Importador(), args);
                default:
                    Console.WriteLine("Uso: PluginHostExample.exe AlteracaoCadastral|VariaveisMensais request.json [NOME=valor ...]");
                    return 64;
            }
        }

        private static int Executar<T>(SolicitacaoImportacaoPluginBase<T> importador, string[] args) where T : ISolicitacaoImportacaoPluginDados
        {
            using (importador)
            {
                foreach (string nome in ConfigurationManager.AppSettings) importador.Parametros[nome] = ConfigurationManager.AppSettings[nome];
                // Skip(2) drops the plug-in name and the request file. Splitting into at most two
                // parts keeps any later '=' in the value, so "DirG=C:\a=b" sets DirG to "C:\a=b".
                // Arguments without '=' are ignored.
                foreach (var par in args.Skip(2).Select(a => a.Split(new[] { '=' }, 2)).Where(p => p.Length == 2)) importador.Parametros[par[0]] = par[1];
                // Both DirG and DirP must be set here, either in the config or on the command
                // line, because Path.GetFullPath throws on null.
                foreach (var pasta in new[] { "DirG", "DirP" }) importador.Parametros[pasta] = Path.GetFullPath(importador.Parametros[pasta]);
                Directory.CreateDirectory(Path.Combine(importador.Parametros["DirG"], "Temp"));
                ConfigurarFolha(importador.Parametros["DirP"], importador.Parametros["DirG"]);

                var dados = JsonConvert.DeserializeObject<T>(File.ReadAllText(args[1]));
                var validacao = importador.Validar(dados);
                foreach (var erro in validacao.Erros) Console.WriteLine("Erro de validação: " + erro);
                if (!validacao.Valido) return 1;

                try
                {
                    // The interrupted-import catch must stay before the general one, since
                    // ImportacaoInterrompidaException derives from Exception.
                    importador.Importar(dados);
                    Console.WriteLine("Importação concluída.");
                    return 0;
                }
                catch (ImportacaoInterrompidaException ex)
                {
                    Console.WriteLine("Importação interrompida: " + ex.Message);
                    return 2;
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Importação com erro: " + ex.Message);
                    return 3;
                }
            }
        }

        /// <summary>
        /// Points the payroll program (DirP/PcGold/Gps/GPS010100.exe) at the same DirG.
        /// </summary>
        public static void ConfigurarFolha(string dirP, string dirG)
        {
            var programa = Path.Combine(dirP, "PcGold", "Gps", "GPS010100.exe");
            // Without the payroll program at that path, its config is left untouched.
            if (!File.Exists(programa)) return;
            var config = ConfigurationManager.OpenExeConfiguration(programa);
            config.AppSettings.Settings.Remove("DirG");
            config.AppSettings.Settings.Add("DirG", dirG);
            config.Save();
        }
    }
}
