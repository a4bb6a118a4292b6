/*
 * Runs the eSocial sender and monitor agents against the reset database and a started Server. Each
 * test then checks both the queue rows and the records the integrator appends to
 * clsIntegrador.Arquivo. The constructor deletes that file, so Gravados, which reads one JSON
 * clsFiltro per line, sees only the current test's records.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Soltalin.Integration.Agent.Application.AppServices.Client.Agent;
using Soltalin.Integration.Agent.Client;
using Soltalin.Integration.Agent.CrossCutting.IoC;
using Soltalin.Integration.Agent.Domain.Services.Common;
using Soltalin.Integration.Agent.Domain.ValueObjects;
using Soltalin.Integration.Agent.Infra.Network;
using TelvorixESocialIntegrador;
using Xunit;
using static Soltalin.Integration.Agent.Tests.Database;

namespace Soltalin.Integration.Agent.Tests
{
    /// <summary>
    /// The eSocial sender and monitor as IntegrationAgentService builds them, against the eSocial
    /// API and token stand-ins, storing statuses through FacadeIntegrador's integrator stand-in.
    /// </summary>
    public class ESocialAgentTests
    {
        private readonly ListLogger logger = new ListLogger();
        private readonly IntegrationAgentService service;

        public ESocialAgentTests()
        {
            Database.Reset();
            Server.Start();
            System.IO.File.Delete(clsIntegrador.Arquivo);
            service = new IntegrationAgentService(logger);
        }

        private bool Process(string agent) => Service.Agents(service)[agent].Process();

        /// <summary>
        /// Queues an S-2200 event for cadastro 20 at status 1, with its JSON message stored as
        /// UTF-8 bytes; a null idExterno or usuarioId stays null in the row or message.
        /// </summary>
        private static void AddEvent(string codigo, string idExterno, string usuarioId, string conteudo = "<evtAdmissao/>")
        {
            var mensagem = JsonConvert.SerializeObject(new ESocialSender { IdExterno = idExterno, clientGuid = Guid.NewGuid().ToString(), MessageType = "S-2200", MessageContent = conteudo });
            Database.Execute("INSERT INTO FilaIntegracao (CadastroId, Codigo, Status, UsuarioId, TipoMensagem, Mensagem) VALUES (20, ?, 1, ?, 2, ?)", codigo, usuarioId, System.Text.Encoding.UTF8.GetBytes(mensagem));
        }

        private static List<clsFiltro> Gravados() => System.IO.File.ReadAllLines(clsIntegrador.Arquivo).Select(JsonConvert.DeserializeObject<clsFiltro>).ToList();

        [Fact]
        public void Sender_posts_each_waiting_event_and_keeps_or_removes_it_by_the_answer()
        {
            AddEvent("E1", "1001", "00001");
            AddEvent("E2", null, "00001");
            AddEvent("E3", "1003", null);

            Process("SenderAgentESocial");

            // E1 is complete and ends at status 2, "Enviado". E2 has no IdExterno and is removed.
            // E3 has no operator, so it stays untouched and its rejection is logged.
            Assert.Equal(2, Row("E1")[0]);
            Assert.Equal("Enviado", Row("E1")[1]);
            Assert.NotNull(Row("E1")[2]);
            Assert.Null(Row("E2"));
            Assert.Equal(new object[] { 1, null, null }, Row("E3"));
            // Sorted by StatusInterno, the file holds one record with event id ID1001 at status 2
            // and one with no id at status 4.
            Assert.Equal(new[] { ("ID1001", 2), (null, 4) }, Gravados().OrderBy(g => g.StatusInterno).Select(g => (g.IdEvento, g.StatusInterno)));
            Assert.True(logger.Has("WARN", "rejeitado no Envio de Eventos devido a erro: Operador do evento não informado."));
        }

        [Fact]
        public void Monitor_moves_events_along_until_a_final_status_removes_them()
        {
            AddEvent("E1", "1001", "00001", "<evtAdmissao>" + new string('x', 4000) + "</evtAdmissao>");
            Process("SenderAgentESocial");
            // E9 has a random transaction id, and the first monitor run must remove it.
            Database.Execute("INSERT INTO FilaIntegracao (CadastroId, Codigo, Status, UsuarioId, TransacaoUid) VALUES (20, 'E9', 2, '00001', ?)", Guid.NewGuid().ToString());

            Process("StatusMonitorAgentESocial");
            Assert.Null(Row("E9"));
            Assert.Equal(5, Row("E1")[0]);
            // The stored Retorno is cut to 3000 characters; the long event content makes the
            // server's answer longer than that.
            Assert.Equal(3000, ((string)Row("E1")[1]).Length);
            Assert.StartsWith("<retorno><status>FilaTransmissaoSerpro</status>", (string)Row("E1")[1]);

            var statuses = new List<object>();
            // Each further run must move E1 from 6 to 8 and then remove it. After that, the last
            // record has status 9 and a receipt number.
            for (int i = 0; i < 3; i++)
            {
                Process("StatusMonitorAgentESocial");
                statuses.Add(Row("E1")?[0]);
            }

            Assert.Equal(new object[] { 6, 8, null }, statuses);
            Assert.Equal(9, Gravados().Last().StatusInterno);
            Assert.StartsWith("1.2.", Gravados().Last().ReciboNumero);
        }

        [Fact]
        public void A_refused_token_posts_nothing_and_stores_the_support_message()
        {
            AddEvent("E1", "1001", "00001");
            // The wrong client id and secret make the token request fail before any event is
            // posted.
            var config = new ConfigHttp { ServerEndPoint = ServiceConfig.ServerEndPointESocial, ServerPath = ServiceConfig.ServerPathESocial, ServiceName = "envio", IdentityTokenEndPoint = ServiceConfig.IdentityTokenEndPoint, ClientId = "outro-cliente", Secret = "errado", Scope = ServiceConfig.ScopeESocial };
            var sender = new SenderESocialAppService(Service.Fila(logger),
                new HttpClientService(new HttpClientRepository(logger) { Config = config }), logger);

            sender.Run();

            // The row is unchanged, and the file gets one record for operator 00001 at status 1
            // with the support message.
            Assert.Equal(new object[] { 1, null, null }, Row("E1"));
            Assert.True(logger.Has("WARN", "Problemas na recuperação do Token"));
            Assert.Equal(("00001", 1, "Ocorreram problemas na execução. Entre em contato com o suporte."), Gravados().Select(g => (g.OperadorCodigo, g.StatusInterno, g.RetornoMensagem)).Single());
        }
    }
}
