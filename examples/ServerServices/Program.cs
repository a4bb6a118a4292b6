/*
 * Runs the server-side integration services against the in-memory repositories and the storage
 * queues, in five printed steps. The steps are: filling in missing COL codes, the queue agents,
 * the priority manager, the daily purge, and a receive on an empty queue. Every service is built
 * through Fila() or Processo(), so all of them share the same two static repositories, and Show
 * prints the live state they leave behind. The order in Main matters. The purge hour is written to
 * the config before anything reads settings, and the Logger is created only after that. The HTTP
 * hook is installed before the queue service exists.
 */
using System;
using System.Configuration;
using System.Linq;
using System.Text;
using System.Threading;
using Microsoft.WindowsAzure.Storage;
using Soltalin.Integration.Agent.Application.AppServices.Server.Agent;
using Soltalin.Integration.Agent.CrossCutting.IoC.Common;
using Soltalin.Integration.Agent.Domain.Entities.Integracao;
using Soltalin.Integration.Agent.Domain.Services.Common;
using Soltalin.Integration.Agent.Domain.Services.Integracao.Server;
using Soltalin.Integration.Agent.Domain.ValueObjects;
using Soltalin.Integration.Agent.Domain.ValueObjects.Enum;

namespace Soltalin.Integration.Agent.Examples
{
    /// <summary>
    /// The caller's part of the server-side services: it hands in its repositories and entity
    /// service, puts items on the storage queues and runs the services, printing what happens.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// A single store shared by every service instance the program builds, so one service sees
        /// what another changed.
        /// </summary>
        private static readonly FilaIntegracaoRepositoryEmMemoria Repositorio = new FilaIntegracaoRepositoryEmMemoria();
        private static readonly ProcessamentoIntegracaoRepositoryEmMemoria Processamento = new ProcessamentoIntegracaoRepositoryEmMemoria();
        /// <summary>
        /// Assigned in Main only after the config is saved; Fila() and the app services receive
        /// whatever value it holds when they are built.
        /// </summary>
        private static Logger Logger;

        private static FilaIntegracaoService Fila() => new FilaIntegracaoService(Repositorio, new EntidadeServiceExemplo(), Logger);
        private static ProcessamentoIntegracaoService Processo() => new ProcessamentoIntegracaoService(Processamento);

        /// <summary>
        /// Defaults: JSON format, an empty "{}" message, priority 0 and no priority key. Every item
        /// starts in Sent status.
        /// </summary>
        private static void Add(long id, Cadastro cadastro, string codigo, string col, MsgFormatType tipo = MsgFormatType.Json, string mensagem = null, int prioridade = 0, string chave = null)
        {
            Repositorio.Add(new FilaIntegracao { FilaIntegracaoId = id, CadastroId = cadastro, Codigo = codigo, EmpresaLicenciadaCodigoCol = col, Status = Status.Sent, TipoMensagem = tipo, Mensagem = Encoding.UTF8.GetBytes(mensagem ?? "{}"), Prioridade = prioridade, ChavePrioridade = chave });
        }

        private static void Show(params long[] ids)
        {
            foreach (var id in ids)
            {
                // Reads the stored item itself, not a copy. An id the purge has removed prints as
                // "removido".
                var item = Repositorio.Itens.TryGetValue(id, out var i) ? i : null;
                // The status is printed as its numeric byte value, not its name.
                Console.WriteLine(item == null ? $"  #{id}: removido" : $"  #{id} {item.CadastroId} {item.Codigo}: COL {item.EmpresaLicenciadaCodigoCol ?? "-"}, status {(byte)item.Status}, tentativas {item.QuantidadeTentativas} {item.Retorno}");
            }
        }

        public static void Wait(Func<bool> done, int seconds = 120)
        {
            // Polls every 500 ms until the condition holds or the time runs out (120 s by
            // default). A timeout returns without any signal, so the next output may show
            // unfinished work.
            for (var end = DateTime.Now.AddSeconds(seconds); !done() && DateTime.Now < end;) Thread.Sleep(500);
        }

        /// <summary>
        /// Under Mono a bodiless DELETE with no Content-Length can fail after the storage has
        /// already deleted the message, and its retry then finds none; a length of 0 avoids that.
        /// </summary>
        public static void ConfigurarHttp()
        {
            // GlobalSendingRequest is a process-wide event, so this applies to every storage
            // request, including those the queue service makes later.
            OperationContext.GlobalSendingRequest += (sender, e) =>
            {
                if (e.Request.Method == "DELETE") e.Request.ContentLength = 0;
            };
        }

        public static void Main()
        {
            // The purge runs in the hour TimeForDailyPurge names: this run's hour, set before the
            // settings are first read.
            var config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            // The TimeForDailyPurge key must already exist in the exe's config, since the settings
            // indexer gives null for a missing key.
            config.AppSettings.Settings["TimeForDailyPurge"].Value = DateTime.Now.Hour.ToString();
            config.Save();
            Logger = new Logger();

            ConfigurarHttp();
            var queue = new QueueMessageService();

            Console.WriteLine("1. Códigos COL que faltam, lidos da mensagem (XML, JSON, ilegível):");
            // Three items without a COL code: one XML, one JSON, and one whose text neither parser
            // can read.
            Add(1, Cadastro.Funcionarios, "000045", null, MsgFormatType.Xml, "<root><EmpresaLicenciada>000123</EmpresaLicenciada><Entidade/></root>");
            Add(2, Cadastro.GestaoTarefas, "T-01", null, MsgFormatType.Json, "{\"root\":{\"EmpresaLicenciada\":\"000123\",\"Entidade\":{}}}");
            Add(3, Cadastro.Cargo, "C-01", null, MsgFormatType.Json, "isto não é JSON");
            Fila().AjustarEmpresaLicenciadaCodigoColNull();
            Show(1, 2, 3);

            Console.WriteLine("2. Agentes das filas: sucesso, falha, volta para a fila até Tentativas:");
            // The codes follow EntidadeServiceExemplo's rules: "F-02" is refused as invalid, and
            // "R-03" asks to go back to the queue.
            Add(4, Cadastro.Funcionarios, "F-02", "000123");
            Add(5, Cadastro.Usuario, "R-03", "000123");
            var integracao = new IntegrationAppService(queue, Fila(), Processo(), Logger) { Name = "Integration" };
            var tarefas = new IntegrationGestaoTarefasAppService(queue, Fila(), Processo(), Logger) { Name = "GestaoTarefas" };
            var usuario = new IntegrationUsuarioAppService(queue, Fila(), Processo(), Logger) { Name = "Usuario" };
            // Items 1 and 2 are sent as whole entities; items 4 and 5 are sent by id to a named
            // agent queue.
            queue.Send(Repositorio.Itens[1]);
            queue.Send(Repositorio.Itens[2]);
            queue.Send(4, AgentEnumServer.IntegrationAgent);
            queue.Send(5, AgentEnumServer.IntegrationAgentUsuario);
            integracao.RunAsync().Wait();
            tarefas.RunAsync().Wait();
            integracao.RunAsync().Wait();
            Show(1, 2, 4);
            // Three runs of the user agent show, after each one, how many messages are still
            // queued and item 5's attempt count.
            for (int tentativa = 1; tentativa <= 3; tentativa++)
            {
                usuario.RunAsync().Wait();
                Console.Write($"  tentativa {tentativa}, na fila: {queue.Count(AgentEnumServer.IntegrationAgentUsuario)}");
                Show(5);
            }
            // Empresas[123] throws if no integration registered company 123. That number comes
            // from EntidadeServiceExemplo parsing "000123".
            Console.WriteLine($"  empresa 123: última integração {Processamento.Empresas[123].UltimaIntegracao:T}; último processamento {Processamento.UltimoProcessamento:T}");

            Console.WriteLine("3. Gerenciador: prioridade 0 segue direto; prioridade maior espera as antecessoras:");
            // Items 10 and 13 are the lower-priority predecessors on keys "K" and "Z". They are
            // never sent to the manager, so they stay Sent and hold back 11 and 14 until changed.
            Add(10, Cadastro.Funcionarios, "000010", "000123", prioridade: 1, chave: "K");
            Add(11, Cadastro.Funcionarios, "000011", "000123", prioridade: 2, chave: "K");
            Add(12, Cadastro.Usuario, "000012", "000123");
            Add(13, Cadastro.Funcionarios, "000013", "000123", prioridade: 1, chave: "Z");
            Add(14, Cadastro.Funcionarios, "000014", "000123", prioridade: 2, chave: "Z");
            var manager = new IntegrationManagerAppService(queue, Fila(), Repositorio, Processo(), Logger);
            // Only 12, 11 and 14 pass through the manager, one message and one Run each, in this
            // order.
            foreach (var id in new long[] { 12, 11, 14 })
            {
                var item = Repositorio.Itens[id];
                queue.Send(new FilaIntegracaoManager { FilaIntegracaoId = id, CadastroId = item.CadastroId, Codigo = item.Codigo, EmpresaLicenciadaCodigoCol = item.EmpresaLicenciadaCodigoCol, Prioridade = item.Prioridade, ChavePrioridade = item.ChavePrioridade }, AgentEnumServer.IntegrationManager);
                manager.Run();
            }
            Console.WriteLine($"  #12 (Usuario) na fila do agente de usuários: {queue.Receive<long>(AgentEnumServer.IntegrationAgentUsuario)}");
            Console.WriteLine($"  na fila de espera: {queue.Count(AgentEnumServer.IntegrationManagerAwait)}");
            Wait(() => Repositorio.Verificados.Count(id => id == 11) >= 2);
            // With 10 final, CheckIsProcessed no longer finds an unfinished lower-priority item on
            // "K", so 11 can move on.
            Repositorio.Success(10);
            Console.WriteLine("  #10 processado; #11 segue para a fila de integração: " + queue.Receive<long>(AgentEnumServer.IntegrationAgent));
            // Item 13 is never finished, so 14 stays held on key "Z". This waits up to 120 s for
            // 14 to reach Erro.
            Wait(() => Repositorio.Itens[14].Status == Status.Erro);
            Show(14);

            Console.WriteLine($"4. Expurgo na hora configurada (TimeForDailyPurge = {Soltalin.Integration.Agent.CrossCutting.IoC.ServiceConfig.TimeForDailyPurge}):");
            // The purge thread changes the count after this point, so the number removed is the
            // difference.
            var antes = Repositorio.Itens.Count;
            // A background thread does not keep the process alive, so the program still ends after
            // Main even if Run is still going.
            new Thread(() => new IntegrationPurgeAppService(queue, Fila(), Processo(), Logger) { Name = "Purge" }.Run()) { IsBackground = true }.Start();
            // Done when no Processado or Erro items are left to remove.
            Wait(() => Repositorio.HasItem2Purge() == 0);
            Console.WriteLine($"  {antes - Repositorio.Itens.Count} item(ns) processado(s) ou com erro removido(s); restam {Repositorio.Itens.Count}");

            Console.WriteLine("5. Fila vazia: Receive desiste após cerca de 75 s e o agente registra o tempo esgotado:");
            Logger.ShowDebug = true;
            integracao.RunAsync().Wait();
        }
    }
}
