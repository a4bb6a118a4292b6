/*
 * Runs the monthly-variables Importador as the import host does: DirG and CodigoOperador are set,
 * Validar is called, and Importar follows when there are no errors. The payroll's JSON files sit
 * in a temporary DirG, and the tests check both the returned messages and the monthly file left
 * behind. xUnit builds a new instance for each test, so every test starts with the 12/2026 monthly
 * file deleted and FUNCIONARIO and EVENTO rewritten; a test that needs existing monthly records
 * writes them first. Helpers build requests from employees with (code, value) events, and build
 * monthly records with their fields in file order, so files can be compared as serialized JSON.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Telvorix.PluginVariaveisMensais;
using Xunit;

namespace Telvorix.Plugins.Tests
{
    /// <summary>
    /// The monthly-variables plug-in as the import host runs it, on the payroll data module and
    /// hour-conversion stand-ins, with the payroll's files in one DirG.
    /// </summary>
    public class PluginVariaveisMensaisTests : IDisposable
    {
        private static readonly string DirG = Path.Combine(Path.GetTempPath(), "dirg-variaveis-mensais");
        /// <summary>
        /// V followed by the digits of competence 12/2026, which is how the stub's Abrir names the
        /// monthly file.
        /// </summary>
        private static string Mensal => Path.Combine(DirG, "V122026.json");
        private readonly Importador importador = new Importador();

        public PluginVariaveisMensaisTests()
        {
            Directory.CreateDirectory(DirG);
            File.Delete(Mensal);
            // Employees registered in company 0001; their divisions are stored with a trailing
            // space, unlike the divisions in the requests.
            Gravar("FUNCIONARIO", new { EmpresaCodigo = "0001", FuncionarioCodigo = "000045", DivisaoRh = "000000001 " },
                new { EmpresaCodigo = "0001", FuncionarioCodigo = "000046", DivisaoRh = "000000002 " },
                new { EmpresaCodigo = "0001", FuncionarioCodigo = "000048", DivisaoRh = "000000003 " });
            // Events 001, 002 and 050 are hour events (Unidade H) and event 100 is a value event
            // (V); only the hour events have their minutes checked in the tests below.
            Gravar("EVENTO", new { EventoCodigo = "001", RotinaRecibo = "03", Unidade = "H" }, new { EventoCodigo = "002", RotinaRecibo = "03", Unidade = "H" },
                new { EventoCodigo = "050", RotinaRecibo = "04", Unidade = "H" }, new { EventoCodigo = "100", RotinaRecibo = "20", Unidade = "V" });
            importador.Parametros["DirG"] = DirG;
            importador.Parametros["CodigoOperador"] = "00001";
        }

        public void Dispose() => importador.Dispose();

        private static void Gravar(string arquivo, params object[] registros) => File.WriteAllText(Path.Combine(DirG, arquivo + ".json"), JsonConvert.SerializeObject(registros));

        /// <summary>
        /// Every field a monthly record holds, in the order the read-back file must show them;
        /// convocation defaults to null and allocation to "0", so the file must carry
        /// ConvocacaoCodigo even when it is null.
        /// </summary>
        private static object Registro(string funcionario, string evento, string divisao, string valor, string convocacao = null, string alocacao = "0")
            => new { EmpresaCodigo = "0001", FuncionarioCodigo = funcionario, DivisaoRHCodigo = divisao, ConvocacaoCodigo = convocacao, EventoCodigo = evento, ValoresHorasPercentuais = valor, FuncionariosAlocacao = alocacao };

        private static List<Dictionary<string, string>> Lidos() => JsonConvert.DeserializeObject<List<Dictionary<string, string>>>(File.ReadAllText(Mensal));

        private static SolicitacaoFuncionarios Funcionario(string codigo, string divisao, string convocacao, params (string Codigo, double Valor)[] eventos) => new SolicitacaoFuncionarios
        {
            EmpresaContribuinteFuncionarioCodigo = codigo,
            DivisaoCodigo = divisao,
            ConvocacaoCodigo = convocacao,
            SolicitacaoEmpresaContribuinteFuncionarioEventos = eventos.Select(e => new SolicitacaoEmpresaContribuinteFuncionarioEventos { EventoCodigo = e.Codigo, EventoValor = e.Valor }).ToList()
        };

        private static Dados Solicitacao(string empresa, params SolicitacaoFuncionarios[] funcionarios) => new Dados { EmpresaContribuinteCodigo = empresa, Competencia = "12/2026", SolicitacaoFuncionarios = funcionarios.ToList() };

        [Fact]
        public void Validar_throws_on_bad_parameters_and_lists_each_bad_field()
        {
            var dados = Solicitacao("01", Funcionario("", "", null, ("", 1)), Funcionario("0099", "12345", null, ("1234", 1)), Funcionario("000045", "000000001", null, ("1", 8.60)));

            importador.Parametros["CodigoOperador"] = "123";
            // A bad parameter throws rather than being listed: "123" is rejected, while "00001"
            // passes.
            Assert.Equal("O parâmetro 'CodigoOperador' não é válido.", Assert.Throws<Exception>(() => importador.Validar(dados)).Message);
            importador.Parametros["CodigoOperador"] = "00001";
            // The errors are taken here, while both parameters are valid, before DirG is blanked
            // for the next check.
            var erros = importador.Validar(dados).Erros;
            importador.Parametros["DirG"] = "";
            Assert.Equal("O parâmetro 'DirG' não pode ser deixado em branco.", Assert.Throws<Exception>(() => importador.Validar(dados)).Message);

            // Messages come company first, then for each employee in order: its code, whether it
            // is registered in company 01, its division, then its events. The third employee,
            // whose 8.60 keeps within sixty minutes, adds none.
            Assert.Equal(new[]
            {
                "O campo 'EmpresaCodigo' não é válido.",
                "O campo 'FuncionarioCodigo' não pode ser deixado em branco.",
                "O funcionário com o código não está cadastrado na empresa 01 no sistema Prosoft.",
                "O campo 'EventoCodigo' não pode ser deixado em branco.",
                "O campo 'FuncionarioCodigo' não é válido.",
                "O funcionário com o código0099 não está cadastrado na empresa 01 no sistema Prosoft.",
                "O campo 'DivisaoRhCodigo' não é válido.",
                "O campo 'EventoCodigo' não é válido.",
            }, erros);
        }

        [Fact]
        public void More_than_sixty_minutes_in_an_hour_event_leaves_only_the_inconsistent_events()
        {
            // Event 1 at 8.61 has 61 minutes, so it is inconsistent. Event 100 at 8.99 is a value
            // event, and 2.60 keeps within sixty minutes, so neither is listed; the blank employee
            // code gets no message of its own.
            var dados = Solicitacao("0001", Funcionario("000045", "", null, ("1", 8.61), ("100", 8.99)), Funcionario("", "", null, ("50", 2.60)));

            var erro = importador.Validar(dados).Erros.Single();

            Assert.StartsWith("Eventos inconsistentes. \nFuncionário: 000045 Evento: 1 / Quantidade: 8.61", erro);
            Assert.DoesNotContain("Evento: 50", erro);
            Assert.DoesNotContain("Evento: 100", erro);

            // The same single message is expected when the request ends with an employee whose
            // only event is the value event 100.
            var ultimoSemRotina = Solicitacao("0001", Funcionario("000045", "", null, ("1", 8.61)), Funcionario("000046", "", null, ("100", 1)));
            Assert.StartsWith("Eventos inconsistentes. \nFuncionário: 000045 Evento: 1 / Quantidade: 8.61", importador.Validar(ultimoSemRotina).Erros.Single());
        }

        [Fact]
        public void Importar_updates_by_key_0_or_2_adds_the_rest_converts_hours_and_flags_the_allocation()
        {
            // Existing records: 000045/001 with no convocation, reached by key 0, and 000046/050
            // with convocation C01, reached by key 2, which includes the convocation.
            Gravar("V122026", Registro("000045", "001", "000000001", "1.00"), Registro("000046", "050", "000000001", "9.00", "C01", "1"));
            var dados = Solicitacao("0001",
                Funcionario("000045", "000000001", null, ("1", 8.30), ("2", 7.45), ("100", 250.75)),
                Funcionario("000046", "000000001", "C01", ("50", 2.15)),
                Funcionario("000046", "000000002", null, ("1", 1.00)),
                Funcionario("000048", "000000001", null, ("1", 2.00), ("50", 1000.30)));

            Assert.Empty(importador.Validar(dados).Erros);
            importador.Importar(dados);
            // The test disposes before reading back, and the class's Dispose then disposes again,
            // so Dispose must accept a second call.
            importador.Dispose();

            // Serialized strings are compared, so record order and field order both count. The two
            // existing records are updated in place, keeping their allocation flags; new records
            // follow in request order. Hour minutes become hundredths: 8.30 gives 8.50, 2.15 gives
            // 2.25 and 1000.30 gives 1000.50.
            Assert.Equal(JsonConvert.SerializeObject(new[]
            {
                Registro("000045", "001", "000000001", "8.50"),
                Registro("000046", "050", "000000001", "2.25", "C01", "1"),
                Registro("000045", "002", "000000001", "7.45"),
                Registro("000045", "100", "000000001", "250.75"),
                Registro("000046", "001", "000000002", "1.00", null, "1"),
                Registro("000048", "001", "000000001", "2.00", null, "1"),
                Registro("000048", "050", "000000001", "1000.50", null, "1"),
            }), JsonConvert.SerializeObject(Lidos()));
            // After Dispose, the plug-in's payroll module must report both files closed.
            Assert.False((bool)ConexaoBtr.ProMdGps.Vmmaaaa.Complementos.ArquivoAberto);
            Assert.False((bool)ConexaoBtr.ProMdGps.Funcionario.Complementos.ArquivoAberto);
        }

        [Fact]
        public void A_failed_write_aborts_the_whole_import()
        {
            Gravar("V122026", Registro("000045", "001", "000000001", "1.00"));
            // Employee 000046's new record is written first. The 000045 record with convocation
            // C09 does not match the existing record, which has none, so a record is added whose
            // key 0 repeats the existing one.
            var dados = Solicitacao("0001", Funcionario("000046", "000000002", null, ("100", 3)), Funcionario("000045", "000000001", "C09", ("1", 2.00)));

            Assert.Empty(importador.Validar(dados).Erros);
            var ex = Assert.Throws<Exception>(() => importador.Importar(dados));

            // The message reads "Erro", then the stub's error number, then its description; number
            // 5 is the stub Gravar's refusal of a repeated key 0.
            Assert.Equal("Erro 5 - Chave duplicada: 0001/000045/001/000000001", ex.Message);
            // The file holds only its original record, so the 000046 record written before the
            // failure was undone along with the rest of the import.
            Assert.Equal(JsonConvert.SerializeObject(new[] { Registro("000045", "001", "000000001", "1.00") }), JsonConvert.SerializeObject(Lidos()));
        }
    }
}
