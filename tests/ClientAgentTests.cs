/*
 * Runs the client agents against a freshly reset database and a started Server, then checks what
 * they leave in FilaIntegracao, Cadastro and ConfiguracoesCodigos. Most tests fetch an agent by
 * name and call Process. Others build an app service by hand, with a custom path, repository or
 * HTTP wrapper, and call Run. Row(codigo) returns a queue row's status, its return text and a
 * third column that sending fills.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Soltalin.Integration.Agent.Application.AppServices.Client.Agent;
using Soltalin.Integration.Agent.Application.AppServices.Client.Agent.Monitor;
using Soltalin.Integration.Agent.Client;
using Soltalin.Integration.Agent.CrossCutting.IoC;
using Soltalin.Integration.Agent.Domain.Interfaces.Repository.Integracao.Client;
using Soltalin.Integration.Agent.Domain.Interfaces.Services.Common;
using Soltalin.Integration.Agent.Domain.Services.Common;
using Soltalin.Integration.Agent.Domain.Services.Integracao.Client;
using Soltalin.Integration.Agent.Domain.ValueObjects;
using Soltalin.Integration.Agent.Infra.DataClient.Repositories;
using Soltalin.Integration.Agent.Infra.Network;
using Xunit;
using static Soltalin.Integration.Agent.Tests.Database;

namespace Soltalin.Integration.Agent.Tests
{
    /// <summary>
    /// The client agents as IntegrationAgentService builds them, on the SQLite database and against
    /// the integration server stand-in.
    /// </summary>
    public class ClientAgentTests
    {
        /// <summary>
        /// ListLogger keeps the entries so tests can check them with Has(level, text).
        /// </summary>
        private readonly ListLogger logger = new ListLogger();

        public ClientAgentTests()
        {
            // xUnit builds a new instance per test, so this reset runs before each one; otherwise
            // the static COL would carry over from an earlier test.
            Database.Reset();
            Server.Start();
            ConfigEmpresaLicenciada.EmpresaLicenciadaCodigoCol = null;
        }

        /// <summary>
        /// Each call builds a new IntegrationAgentService and takes the named agent from it.
        /// </summary>
        private AgentBase Agent(string name) => Service.Agents(new IntegrationAgentService(logger))[name];

        [Fact]
        public void Service_starts_a_worker_thread_per_agent_and_stops_them_all()
        {
            var service = new IntegrationAgentService(logger);

            var inicio = DateTime.Now;
            service.OnStartInteractive(new string[0]);
            Assert.True(DateTime.Now - inicio < TimeSpan.FromSeconds(5), "OnStart must not wait for the later agents");
            service.OnStopInteractive();

            // Six threads, one per agent named below, and each must log a normal finish after
            // OnStopInteractive.
            Assert.True(logger.Has("DEBUG", "6 worker threads iniciadas"));
            foreach (var agent in new[] { "ModulesAgent", "SenderAgent", "StatusMonitorAgent", "PurgeAgent", "SenderAgentESocial", "StatusMonitorAgentESocial" })
            {
                Assert.True(logger.Has("DEBUG", agent + " worker thread finalizou normalmente"), agent);
            }
        }

        [Fact]
        public void Sender_sends_pending_rows_takes_the_COL_from_their_messages_and_leaves_eSocial_rows()
        {
            // 000045 and 000046 belong to cadastro 14. 000047 belongs to cadastro 20, which the
            // eSocial agents handle, so this sender must leave it at status 0.
            Database.AddRow(14, "000045", 0);
            // The message is compressed with compressToUTF16 and stored as UTF-8 bytes, and the
            // sender must read COL 000123 from it.
            var compactada = System.Text.Encoding.UTF8.GetBytes(LZString.compressToUTF16("{\"root\":{\"EmpresaLicenciada\":\"000123\"}}"));
            Database.Execute("INSERT INTO FilaIntegracao (CadastroId, Codigo, Status, TipoMensagem, Mensagem) VALUES (14, '000046', 0, 4, ?)", compactada);
            Database.AddRow(20, "000047", 0);

            Agent("SenderAgent").Process();

            Assert.Equal("000123", ConfigEmpresaLicenciada.EmpresaLicenciadaCodigoCol);
            foreach (var codigo in new[] { "000045", "000046" })
            {
                // Sent rows move to status 1 with the server's acknowledgement and a filled third
                // column.
                Assert.Equal(1, Row(codigo)[0]);
                Assert.Equal("Recebido para integração.", Row(codigo)[1]);
                Assert.NotNull(Row(codigo)[2]);
            }
            Assert.Equal(new object[] { 0, null, null }, Row("000047"));
        }

        [Fact]
        public void Monitor_stores_the_server_status_of_sent_rows_and_marks_their_codes()
        {
            Database.AddRow(14, "000045", 0);
            // Sending first gives 000045 a transaction the server knows, while 000050 gets a
            // random one.
            Agent("SenderAgent").Process();
            Database.Execute("INSERT INTO FilaIntegracao (ProEmpId, CadastroId, Codigo, Status, TransacaoUid) VALUES (1, 14, '000050', 1, ?)", Guid.NewGuid().ToString());
            // Only the ProempId 1 entries match queue rows, so the ProempId 2 entry for 000045
            // must stay unmarked.
            Database.Execute("INSERT INTO ConfiguracoesCodigos (CadastroId, ProempId, Chave) VALUES (14, 1, '000045'), (14, 1, '000050'), (14, 2, '000045')");

            Agent("StatusMonitorAgent").Process();

            // A known transaction ends at status 2 and an unknown one at status 3, each with the
            // server's text.
            Assert.Equal(new object[] { 2, "Integrado com sucesso." }, Row("000045").Take(2));
            Assert.Equal(new object[] { 3, "Transação desconhecida pelo servidor." }, Row("000050").Take(2));
            Assert.Equal(new object[] { true, true, false }, Database.Query("SELECT IntegradoPortal FROM ConfiguracoesCodigos ORDER BY rowid").Select(r => r[0]));
        }

        /// <summary>
        /// The integration server, but the first post that holds the given transaction fails, and
        /// answers only once the batch before it has been stored.
        /// </summary>
        private class LoteFalha : IHttpClientService
        {
            private readonly IHttpClientService servidor;
            private readonly Guid falha;
            /// <summary>
            /// Stays 0 until the single failure has been produced. Interlocked.Exchange lets only
            /// one post take the failing path, even when posts run concurrently.
            /// </summary>
            private int falhou;

            public LoteFalha(IHttpClientService servidor, Guid falha)
            {
                this.servidor = servidor;
                this.falha = falha;
            }

            public Task<Result<TRequest>> PostAsJsonAsync<TResponse, TRequest>(TResponse json)
            {
                // The posted body is a sequence of transaction ids. Posts without the chosen id,
                // and every post after the first failure, go to the real server.
                if (!((IEnumerable<Guid>)json).Contains(falha) || Interlocked.Exchange(ref falhou, 1) == 1) return servidor.PostAsJsonAsync<TResponse, TRequest>(json);
                // Waits up to five seconds until ten rows hold a Retorno, so the failure arrives
                // after an earlier batch has been stored.
                SpinWait.SpinUntil(() => Database.Query("SELECT 1 FROM FilaIntegracao WHERE Retorno IS NOT NULL").Count >= 10, 5000);
                return Task.FromResult(new Result<TRequest>("Falha no lote.") { StatusCode = null });
            }

            public Task<Result> PostAsJsonAsync<TResponse>(TResponse json) => throw new NotImplementedException();
            public Task<Result<RequestResult>> PostAsJsonESocialAsync<TResponse>(TResponse json) => throw new NotImplementedException();
            public Task<Result<RequestResult<TRequest>>> PostAsJsonESocialAsync<TResponse, TRequest>(TResponse json) => throw new NotImplementedException();
        }

        [Fact]
        public void Monitor_goes_through_every_page_and_a_failed_batch_marks_only_its_own_rows()
        {
            // Creates 45 random transactions, none of them known to the server; transacoes[10]
            // belongs to row 000011.
            var transacoes = Enumerable.Range(1, 45).Select(_ => Guid.NewGuid()).ToArray();
            for (int i = 0; i < 45; i++) Database.Execute("INSERT INTO FilaIntegracao (ProEmpId, CadastroId, Codigo, Status, TransacaoUid) VALUES (1, 14, ?, 1, ?)", (i + 1).ToString("000000"), transacoes[i].ToString());
            var servidor = new HttpClientService(new HttpClientRepository(logger) { Config = new ConfigHttp { ServerEndPoint = ServiceConfig.ServerEndPoint, ServerPath = ServiceConfig.MonitorStatus, ServiceName = "monitoramento" } });
            var monitor = new MonitorAppService(Service.Fila(logger), new LoteFalha(servidor, transacoes[10]), logger);

            monitor.Run();

            // Every row, including those in the batch whose post failed, must end at status 3 with
            // the unknown-transaction text.
            Assert.All(Database.Query("SELECT Status, Retorno FROM FilaIntegracao"), row => Assert.Equal(new object[] { 3, "Transação desconhecida pelo servidor." }, row));
        }

        [Fact]
        public void Modules_posts_the_COL_and_rewrites_the_modules_from_the_answer()
        {
            // Cadastro 3 starts with IntegrarPortal 1. The answer for COL 000123 must set it to 0
            // and add modules 1, 14 and 20.
            Database.Execute("INSERT INTO Cadastro VALUES (3, 'Departamento', 1, 0, 1, NULL)");
            ConfigEmpresaLicenciada.EmpresaLicenciadaCodigoCol = "000123";

            Assert.True(Agent("ModulesAgent").Process());

            var modules = Database.Query("SELECT CadastroId, IntegrarPortal, DataAtualizacao FROM Cadastro ORDER BY CadastroId");
            Assert.Equal(new object[] { 1, 3, 14, 20 }, modules.Select(m => m[0]));
            Assert.Equal(new object[] { true, false, true, true }, modules.Select(m => m[1]));
            Assert.True((DateTime)modules[0][2] > DateTime.Now);
        }

        [Fact]
        public void Modules_logs_a_body_error_and_changes_nothing_for_an_unknown_COL()
        {
            Database.Execute("INSERT INTO Cadastro VALUES (3, 'Departamento', 1, 0, 1, NULL)");
            ConfigEmpresaLicenciada.EmpresaLicenciadaCodigoCol = "999999";

            Assert.True(Agent("ModulesAgent").Process());

            Assert.True(logger.Has("WARN", "Número COL 999999 não licenciado."));
            // Single() holds because the reset leaves Cadastro empty, so nothing was added and row
            // 3 keeps IntegrarPortal true.
            Assert.Equal(true, Database.Query("SELECT IntegrarPortal FROM Cadastro").Single()[0]);
        }

        private class EmptyCol : IEmpresaLicenciadaRepository
        {
            public string GetCode() => string.Empty;
        }

        [Fact]
        public void Modules_without_a_COL_warns_and_returns_false()
        {
            // Built by hand so that CadastroService reads the COL from EmptyCol, which yields an
            // empty code.
            var modules = new ModulesAppService(Service.Fila(logger),
                new HttpClientService(new HttpClientRepository(logger) { Config = new ConfigHttp() }), logger, new CadastroService(new CadastroRepository(), new EmptyCol()));

            Assert.False(modules.Run());
            Assert.True(logger.Has("WARN", "Falha ao obter número COL"));
        }

        [Fact]
        public void Sender_splits_an_oversized_batch_and_marks_an_item_still_over_the_limit()
        {
            ConfigEmpresaLicenciada.EmpresaLicenciadaCodigoCol = "000123";
            // Seed 1 makes the payloads identical on every run.
            var random = new Random(1);
            foreach (var (codigo, size) in new[] { ("000061", 700000), ("000062", 700000), ("000063", 1400000) })
            {
                var bytes = new byte[size];
                random.NextBytes(bytes);
                Database.Execute("INSERT INTO FilaIntegracao (CadastroId, Codigo, Status, TipoMensagem, Mensagem) VALUES (14, ?, 0, 3, ?)", codigo, bytes);
            }

            Agent("SenderAgent").Process();

            // Together the three rows exceed the limit, so the batch is split. 000061 and 000062
            // go through, while 000063 alone stays over 2MB and gets status 3 with a message
            // naming its cadastro and code.
            Assert.Equal(1, Row("000061")[0]);
            Assert.Equal(1, Row("000062")[0]);
            Assert.Equal(3, Row("000063")[0]);
            Assert.Contains("<<Cadastro Funcionarios,codigo 000063>>", (string)Row("000063")[1]);
            Assert.Contains("superior ao permitido ( 2MB )", (string)Row("000063")[1]);
        }

        [Fact]
        public void Sender_keeps_the_status_and_stores_the_message_when_the_server_answers_an_error()
        {
            Database.AddRow(14, "000045", 0);
            var sender = new SenderAppService(Service.Fila(logger),
                new HttpClientService(new HttpClientRepository(logger) { Config = new ConfigHttp { ServerEndPoint = ServiceConfig.ServerEndPoint, ServerPath = "api/inexistente", ServiceName = "envio" } }), logger);

            sender.Run();

            // Status 0 keeps the row pending, as it was inserted.
            Assert.Equal(0, Row("000045")[0]);
            Assert.Contains("Serviço de envio não encontrou o recurso", (string)Row("000045")[1]);
        }

        [Fact]
        public void Sender_goes_through_every_page_of_pending_rows_once()
        {
            // Inserts 120 rows, more than the default page size of 50 holds.
            for (int i = 1; i <= 120; i++) Database.AddRow(14, i.ToString("000000"), 0);

            Agent("SenderAgent").Process();

            var sent = Database.Query("SELECT Status, TransacaoUid FROM FilaIntegracao");
            Assert.All(sent, row => Assert.Equal(1, row[0]));
            // 120 distinct TransacaoUid values show that each row was sent with its own
            // transaction and none was left behind.
            Assert.Equal(120, sent.Select(row => row[1]).Distinct().Count());
        }
    }
}
