/*
 * Drives the server agents end to end. Items go into an in-memory repository, their ids or routing
 * messages are sent to the storage queues through QueueMessageService, an agent runs, and the test
 * reads back statuses, return texts, attempt counts and queue lengths. xUnit builds a new instance
 * for each test, so the constructor empties every queue under the configured prefix and each test
 * gets fresh repositories and a fresh logger. The static constructor applies the HTTP settings
 * once. The purge test runs in a separate application domain so that a configuration file holding
 * the current hour is read.
 */
using System;
using System.IO;
using System.Configuration;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Microsoft.WindowsAzure.Storage;
using Soltalin.Integration.Agent.Application.AppServices.Server.Agent;
using Soltalin.Integration.Agent.Domain.Entities.Integracao;
using Soltalin.Integration.Agent.Domain.Interfaces.Repository.Integracao.Server;
using Soltalin.Integration.Agent.Domain.Services.Common;
using Soltalin.Integration.Agent.Domain.Services.Integracao.Server;
using Soltalin.Integration.Agent.Domain.ValueObjects;
using Soltalin.Integration.Agent.Domain.ValueObjects.Enum;
using Soltalin.Integration.Agent.Examples;
using Xunit;

namespace Soltalin.Integration.Agent.Tests
{
    /// <summary>
    /// The server-side services on the Azurite storage queues, with in-memory repositories and the
    /// example's entity service handed in as their caller does.
    /// </summary>
    public class ServerServicesTests
    {
        /// <summary>
        /// The in-memory repository, whose database can be made unreachable.
        /// </summary>
        private class RepositorioForaDoAr : FilaIntegracaoRepositoryEmMemoria, IFilaIntegracaoRepository
        {
            /// <summary>
            /// When true, CheckIsProcessed and Error throw as if the database were down.
            /// </summary>
            public bool ForaDoAr;
            /// <summary>
            /// Because the class lists IFilaIntegracaoRepository again, interface calls map to
            /// these new members and not to the base ones, so the services see the failure; calls
            /// made through the base type would not.
            /// </summary>
            public new bool CheckIsProcessed(FilaIntegracaoManager item) => ForaDoAr ? throw new InvalidOperationException("banco fora do ar") : base.CheckIsProcessed(item);
            public new void Error(long filaIntegracaoId, string retorno)
            {
                if (ForaDoAr) throw new InvalidOperationException("banco fora do ar");
                base.Error(filaIntegracaoId, retorno);
            }
        }

        private readonly ListLogger logger = new ListLogger();
        private readonly RepositorioForaDoAr repositorio = new RepositorioForaDoAr();
        private readonly ProcessamentoIntegracaoRepositoryEmMemoria processamento = new ProcessamentoIntegracaoRepositoryEmMemoria();
        private readonly QueueMessageService queue;

        /// <summary>
        /// Runs once per domain, the purge domain included, before any instance is built.
        /// </summary>
        static ServerServicesTests() => Program.ConfigurarHttp();

        public ServerServicesTests()
        {
            var client = CloudStorageAccount.Parse(ConfigurationManager.AppSettings["StorageConnectionString"]).CreateCloudQueueClient();
            // Clears the messages left by earlier tests in every queue whose name starts with the
            // configured prefix; the queues themselves are kept.
            foreach (var existing in client.ListQueues(ConfigurationManager.AppSettings["StorageQueuePrefix"])) existing.Clear();
            queue = new QueueMessageService();
        }

        /// <summary>
        /// Each call builds a new service, but all of them share one repository and one logger, so
        /// state written by one agent is seen by the next.
        /// </summary>
        private FilaIntegracaoService Fila() => new FilaIntegracaoService(repositorio, new EntidadeServiceExemplo(), logger);
        private ProcessamentoIntegracaoService Processo() => new ProcessamentoIntegracaoService(processamento);

        /// <summary>
        /// Stores the item as Sent with its message in UTF-8 and returns the same object, so a test
        /// can send it or change its status directly; passing null for col leaves the COL code
        /// missing.
        /// </summary>
        private FilaIntegracao Add(long id, Cadastro cadastro, string codigo, string col = "000123", MsgFormatType tipo = MsgFormatType.Json, string mensagem = "{}", int prioridade = 0, string chave = null)
        {
            var item = new FilaIntegracao { FilaIntegracaoId = id, CadastroId = cadastro, Codigo = codigo, EmpresaLicenciadaCodigoCol = col, Status = Status.Sent, TipoMensagem = tipo, Mensagem = Encoding.UTF8.GetBytes(mensagem), Prioridade = prioridade, ChavePrioridade = chave };
            repositorio.Add(item);
            return item;
        }

        [Fact]
        public void Queue_agents_integrate_the_items_of_their_own_queue_and_update_processing_times()
        {
            queue.Send(Add(1, Cadastro.Funcionarios, "000045"));
            queue.Send(Add(2, Cadastro.GestaoTarefas, "T-01"));

            new IntegrationAppService(queue, Fila(), Processo(), logger) { Name = "Integration" }.RunAsync().Wait();
            // The general agent takes only item 1; item 2 waits in the GestaoTarefas queue and
            // stays Sent.
            Assert.Equal(new[] { Status.Processado, Status.Sent }, new[] { repositorio.Itens[1].Status, repositorio.Itens[2].Status });

            new IntegrationGestaoTarefasAppService(queue, Fila(), Processo(), logger) { Name = "GestaoTarefas" }.RunAsync().Wait();
            Assert.Equal(Status.Processado, repositorio.Itens[2].Status);
            // The items carry the default COL code 000123, and the company entry is keyed 123.
            Assert.NotNull(processamento.Empresas[123].UltimaIntegracao);
            Assert.NotNull(processamento.UltimoProcessamento);
        }

        [Fact]
        public void An_item_asking_to_go_back_is_requeued_until_Tentativas_and_a_plain_failure_errs_at_once()
        {
            Add(5, Cadastro.Usuario, "R-03");
            Add(4, Cadastro.Funcionarios, "F-02");
            // The ids go straight to the agents' queues and skip the manager.
            queue.Send(5, AgentEnumServer.IntegrationAgentUsuario);
            queue.Send(4, AgentEnumServer.IntegrationAgent);
            var usuario = new IntegrationUsuarioAppService(queue, Fila(), Processo(), logger) { Name = "Usuario" };

            // Each of three runs records item 5's status and how many messages are left in the
            // Usuario queue.
            var naFila = Enumerable.Range(0, 3).Select(_ =>
            {
                usuario.RunAsync().Wait();
                return (repositorio.Itens[5].Status, queue.Count(AgentEnumServer.IntegrationAgentUsuario));
            }).ToArray();
            new IntegrationAppService(queue, Fila(), Processo(), logger) { Name = "Integration" }.RunAsync().Wait();

            // The first two runs put the item back, still Processing; the third marks it Erro and
            // leaves the queue empty, with three attempts counted.
            Assert.Equal(new[] { (Status.Processing, 1), (Status.Processing, 1), (Status.Erro, 0) }, naFila);
            Assert.Equal(3, repositorio.Itens[5].QuantidadeTentativas);
            // The plain failure errs on its first run without counting an attempt.
            Assert.Equal((Status.Erro, "Cadastro inválido.", 0), (repositorio.Itens[4].Status, repositorio.Itens[4].Retorno, repositorio.Itens[4].QuantidadeTentativas));
            Assert.Equal(0, queue.Count(AgentEnumServer.IntegrationAgent));
        }

        /// <summary>
        /// Carries only the routing fields; status and message stay in the repository.
        /// </summary>
        private static FilaIntegracaoManager Manager(FilaIntegracao item) => new FilaIntegracaoManager { FilaIntegracaoId = item.FilaIntegracaoId, CadastroId = item.CadastroId, Codigo = item.Codigo, Prioridade = item.Prioridade, ChavePrioridade = item.ChavePrioridade };

        /// <summary>
        /// SqlException and SqlError have no public constructors, so an error with number 1205 and
        /// class 13 is built through non-public members and wrapped in an exception that the
        /// manager can inspect.
        /// </summary>
        private static SqlException Deadlock()
        {
            var error = (SqlError)Activator.CreateInstance(typeof(SqlError), BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { 1205, (byte)0, (byte)13, "servidor", "deadlock", "", 0, null }, null);
            var errors = (SqlErrorCollection)Activator.CreateInstance(typeof(SqlErrorCollection), true);
            typeof(SqlErrorCollection).GetMethod("Add", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(errors, new object[] { error });
            return (SqlException)typeof(SqlException).GetMethod("CreateException", BindingFlags.NonPublic | BindingFlags.Static, null, new[] { typeof(SqlErrorCollection), typeof(string) }, null).Invoke(null, new object[] { errors, "11.0" });
        }

        [Fact]
        public void Manager_routes_by_priority_waits_for_predecessors_gives_up_and_requeues_sql_errors()
        {
            // Keys K and Z each pair a priority 1 item with a priority 2 item; item 12 has no key.
            Add(10, Cadastro.Funcionarios, "000010", prioridade: 1, chave: "K");
            var segundo = Add(11, Cadastro.Funcionarios, "000011", prioridade: 2, chave: "K");
            var usuario = Add(12, Cadastro.Usuario, "000012");
            Add(13, Cadastro.Funcionarios, "000013", prioridade: 1, chave: "Z");
            var bloqueado = Add(14, Cadastro.Funcionarios, "000014", prioridade: 2, chave: "Z");
            using var manager = new IntegrationManagerAppService(queue, Fila(), repositorio, Processo(), logger);

            // Each message is handled by one Run call: item 12 goes straight to its agent, while
            // 11 and 14 still have unfinished priority 1 items under their keys and are parked in
            // the await queue.
            foreach (var item in new[] { usuario, segundo, bloqueado })
            {
                queue.Send(Manager(item), AgentEnumServer.IntegrationManager);
                manager.Run();
            }
            Assert.Equal(12L, queue.Receive<long>(AgentEnumServer.IntegrationAgentUsuario));
            Assert.Equal(2, queue.Count(AgentEnumServer.IntegrationManagerAwait));

            // Waits until the await loop has checked item 11 at least twice, so the release below
            // happens while 11 is parked.
            Program.Wait(() => repositorio.Verificados.Count(id => id == 11) >= 2, 60);
            repositorio.Success(10);
            // Once item 10 succeeds, item 11 is passed on to the general agent.
            Assert.Equal(11L, queue.Receive<long>(AgentEnumServer.IntegrationAgent));
            // Item 13 never finishes, so the await loop gives up on item 14 and marks it Erro.
            Program.Wait(() => repositorio.Itens[14].Status == Status.Erro, 60);
            Assert.Equal("Não foi possível integrar uma ou mais dependências.", repositorio.Itens[14].Retorno);

            var sql = Add(15, Cadastro.Funcionarios, "000015", prioridade: 1, chave: "W");
            // A deadlock passed as the inner exception leaves the item Sent and requeues it for
            // checking, and the log entry names its code.
            manager.LogException(new Exception("falhou", Deadlock()), Manager(sql));
            Assert.Equal(Status.Sent, sql.Status);
            Program.Wait(() => repositorio.Verificados.Contains(15), 90);
            Assert.Contains(15L, repositorio.Verificados);
            Assert.True(logger.Has("ERROR", "Codigo - 15. A transação entrou em deadlock"));

            // Any other exception errs the item at once; the exact return text, with id and
            // message included, is asserted.
            manager.LogException(new InvalidOperationException("falhou"), Manager(Add(16, Cadastro.Cargo, "000016")));
            Assert.Equal("Ocorreu um erro imprevisto (b3dd8091): 16, falhou", repositorio.Itens[16].Retorno);

            // While the repository throws, item 17 ends in the logged limbo state and does not
            // stop the await loop; item 18, sent after the database is back, is still checked.
            repositorio.ForaDoAr = true;
            queue.Send(Manager(Add(17, Cadastro.Funcionarios, "000017", prioridade: 1, chave: "V")), AgentEnumServer.IntegrationManagerAwait);
            Program.Wait(() => logger.Has("DEBUG", "#17 limbo 'Run()'"), 90);
            Assert.True(logger.Has("DEBUG", "#17 limbo 'Run()'"));
            repositorio.ForaDoAr = false;
            queue.Send(Manager(Add(18, Cadastro.Funcionarios, "000018", prioridade: 1, chave: "V")), AgentEnumServer.IntegrationManagerAwait);
            Program.Wait(() => repositorio.Verificados.Contains(18), 60);
            Assert.Contains(18L, repositorio.Verificados);
        }

        /// <summary>
        /// Runs the purge in a domain of its own whose settings set TimeForDailyPurge to this hour.
        /// </summary>
        public class PurgeRunner : MarshalByRefObject
        {
            /// <summary>
            /// As a MarshalByRefObject the runner is used through a proxy, so this code runs inside
            /// the purge domain and its services read that domain's settings. Item 1 is Processado,
            /// item 2 is Erro and item 3 stays Sent; the purge runs on its own thread, and the
            /// method returns the ids left once fewer than three remain.
            /// </summary>
            public long[] Run()
            {
                var teste = new ServerServicesTests();
                teste.Add(1, Cadastro.Funcionarios, "000001").Status = Status.Processado;
                teste.Add(2, Cadastro.Funcionarios, "000002").Status = Status.Erro;
                teste.Add(3, Cadastro.Funcionarios, "000003");
                // A background thread, so it does not keep the process alive.
                new Thread(() => new IntegrationPurgeAppService(teste.queue, teste.Fila(), teste.Processo(), teste.logger).Run()) { IsBackground = true }.Start();
                Program.Wait(() => teste.repositorio.Itens.Count < 3, 30);
                return teste.repositorio.Itens.Keys.ToArray();
            }
        }

        [Fact]
        public void Purge_in_the_configured_hour_deletes_the_finished_items()
        {
            var config = XDocument.Load(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile);
            // A copy of the test configuration with TimeForDailyPurge set to the current hour; a
            // new domain is needed because the running one has already read its own file.
            config.Root.Element("appSettings").Add(new XElement("add", new XAttribute("key", "TimeForDailyPurge"), new XAttribute("value", DateTime.Now.Hour)));
            var file = Path.Combine(Path.GetTempPath(), "purge.config");
            config.Save(file);
            var domain = AppDomain.CreateDomain("purge", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = file });
            try
            {
                var runner = (PurgeRunner)domain.CreateInstanceAndUnwrap(typeof(PurgeRunner).Assembly.FullName, typeof(PurgeRunner).FullName);
                // Only item 3, still Sent, survives the purge.
                Assert.Equal(new long[] { 3 }, runner.Run());
            }
            finally
            {
                // Unloading the domain also ends the purge thread still running in it.
                AppDomain.Unload(domain);
            }
        }

        [Fact]
        public void Missing_COL_codes_are_read_from_XML_and_JSON_messages_and_an_unreadable_one_errs()
        {
            // Col is null on all three items, so the service must read the code from the message.
            Add(1, Cadastro.Funcionarios, "000001", null, MsgFormatType.Xml, "<root><EmpresaLicenciada>000111</EmpresaLicenciada><Entidade/></root>");
            Add(2, Cadastro.Funcionarios, "000002", null, MsgFormatType.Json, "{\"root\":{\"EmpresaLicenciada\":\"000222\"}}");
            // Marked as Json but holding XML, so the message cannot be read.
            Add(3, Cadastro.Funcionarios, "000003", null, MsgFormatType.Json, "<root><EmpresaLicenciada>000333</EmpresaLicenciada></root>");

            Fila().AjustarEmpresaLicenciadaCodigoColNull();

            Assert.Equal(new[] { "000111", "000222", null }, new long[] { 1, 2, 3 }.Select(id => repositorio.Itens[id].EmpresaLicenciadaCodigoCol));
            Assert.Equal(Status.Erro, repositorio.Itens[3].Status);
            Assert.StartsWith("Ocorreu um erro na verificação do item da fila Id: 3", repositorio.Itens[3].Retorno);
        }

        [Fact]
        public void Receive_on_an_empty_queue_times_out_and_Run_logs_it_and_executes_nothing()
        {
            var integracao = new IntegrationAppService(queue, Fila(), Processo(), logger) { Name = "Integration" };

            // Run and RunAsync race on the same empty queue; both must time out and return false.
            var sincrono = Task.Run(() => integracao.Run());
            Assert.False(integracao.RunAsync().Result);
            Assert.False(sincrono.Result);

            Assert.True(logger.Has("DEBUG", "Integration: Nenhum item obtido da queue."));
            // No lookup is made with a default id of 0.
            Assert.False(logger.Has("WARN", "FilaIntegracaoId 0 não encontrado"));
            // No processing time is recorded when nothing was received.
            Assert.Null(processamento.UltimoProcessamento);
        }
    }
}
