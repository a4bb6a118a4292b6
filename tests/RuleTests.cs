/*
 * Checks small rules of the client agent: which token settings ConfigHttp reports as missing, how
 * HttpHelper maps HTTP status codes to a status and a message, how Result collects error messages,
 * and how FilaIntegracaoService counts pages and purges rows in the SQLite queue table. The last
 * test rebuilds the database with Database.Reset and uses a stub purge repository whose hour the
 * test moves to switch purging off and then on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Soltalin.Integration.Agent.Domain.Entities.Integracao;
using Soltalin.Integration.Agent.Domain.Interfaces.Repository.Common;
using Soltalin.Integration.Agent.Domain.Interfaces.Repository.Integracao.Client;
using Soltalin.Integration.Agent.Domain.Services.Integracao.Client;
using Soltalin.Integration.Agent.Domain.ValueObjects;
using Soltalin.Integration.Agent.Domain.ValueObjects.Enum;
using Soltalin.Integration.Agent.Infra.DataClient.Repositories;
using Xunit;
using Soltalin.Integration.Agent.Infra.Network;

namespace Soltalin.Integration.Agent.Tests
{
    public class RuleTests
    {
        [Fact]
        public void ConfigHttp_IsValid_names_each_missing_token_setting_and_clears_on_every_read()
        {
            // ClientId is given and Scope holds only a space, so the blank scope must count as
            // missing while the client id must not.
            var config = new ConfigHttp { ClientId = "id", Scope = " " };

            Assert.False(config.IsValid);
            // The fourth word of each message is the setting's name, so this checks both which
            // settings are reported and their order: endpoint, secret, scope.
            Assert.Equal(new[] { "identityTokenEndPoint", "secret", "scope" },
                config.ResultadoValidacao.ErrorMessages.Select(e => e.Message.Split(' ')[3]));

            config.IdentityTokenEndPoint = "http://127.0.0.1/token";
            config.Secret = "s";
            config.Scope = "esocial";
            Assert.True(config.IsValid);
            // Reading IsValid again leaves none of the three earlier messages, so the validation
            // result is rebuilt on each read rather than added to.
            Assert.Empty(config.ResultadoValidacao.ErrorMessages);
        }

        [Fact]
        public void Network_status_mapping_treats_only_500_as_an_error_and_shares_the_permission_message()
        {
            Assert.Equal(Status.Error, HttpHelper.GetStatus(HttpStatusCode.InternalServerError));
            // Only 500 maps to Error; a client error and even 200 both map to Blocked.
            Assert.Equal(Status.Blocked, HttpHelper.GetStatus(HttpStatusCode.BadRequest));
            Assert.Equal(Status.Blocked, HttpHelper.GetStatus(HttpStatusCode.OK));

            Assert.Equal(HttpHelper.GetMessageReturned(HttpStatusCode.Unauthorized, "envio"), HttpHelper.GetMessageReturned(HttpStatusCode.Forbidden, "envio"));
            // A status without its own text falls back to a message that names the service passed
            // in, here envio.
            Assert.Contains("não identificado no acesso ao serviço de envio", HttpHelper.GetMessageReturned(HttpStatusCode.OK, "envio"));
            Assert.DoesNotContain("tentado novamente", HttpHelper.GetMessageReturned(HttpStatusCode.InternalServerError, "envio"));
        }

        [Fact]
        public void Result_counts_only_real_messages_and_keeps_a_value_beside_them()
        {
            var result = new Result<int>(7);
            // Add with no arguments and the two null entries add nothing, which leaves exactly one
            // message.
            result.Add();
            result.Add(null, new ErrorMessage("a"), null);

            Assert.Equal(7, result.Value);
            Assert.True(result.HasError);
            Assert.Single(result.ErrorMessages);
            // A null message list reads as no error rather than throwing.
            Assert.False(new Result { ErrorMessages = null }.HasError);
            // The string constructor wraps each text as an ErrorMessage and keeps the given order.
            Assert.Equal(new[] { "x", "y" }, new Result(new[] { "x", "y" }).ErrorMessages.Select(e => e.Message));
        }

        /// <summary>
        /// Stub purge settings with 30 days for finalized and error rows, 5 for warnings, and an
        /// hour that the test can change between calls.
        /// </summary>
        private class CountRepository : IConfigPurgeRepository
        {
            public int Hour;
            public ConfigPurge GetConfig() => new ConfigPurge { TimeForDailyPurge = Hour, DaysForPurgeFinalizedAndErrors = 30, DaysForPurgeWarnings = 5 };
        }

        [Fact]
        public void Client_queue_service_pages_the_counts_and_purges_only_in_the_configured_hour()
        {
            Database.Reset();
            // 101 waiting rows for cadastro 14 with distinct six-digit codes, plus one esocial row
            // that is counted separately.
            for (int i = 0; i < 101; i++) Database.AddRow(14, i.ToString("000000"), 0);
            Database.AddRow(20, "esocial", 1);
            Database.Execute(@"INSERT INTO FilaIntegracao (CadastroId, Codigo, Status, DataAtualizacao) VALUES
                (14, 'velho', 4, datetime('now', 'localtime', '-40 day')), (14, 'velho', 5, datetime('now', 'localtime', '-6 day')),
                (14, 'recente', 3, datetime('now', 'localtime', '-10 day')), (14, 'recente', 5, datetime('now', 'localtime', '-2 day'))");
            // One hour ahead of now, wrapping 23 to 0, so the first Purge call falls outside the
            // configured hour.
            var purge = new CountRepository { Hour = (DateTime.Now.Hour + 1) % 24 };
            var service = new FilaIntegracaoService(new FilaIntegracaoRepository(), new ConfiguracoesCodigosRepository(), purge, new ListLogger());

            var pages = service.GetPagesForIntegration();
            Assert.Equal(101, pages.Total);
            // 101 rows are spread over three pages.
            Assert.Equal(3, pages.Pages);
            Assert.Equal(1, service.GetPagesForIntegrationESocial().Pages);
            // None of these rows is picked for monitoring.
            Assert.Equal(0, service.GetAllItemsToMonitor().Pages);

            service.Purge();
            // Outside the configured hour both 'velho' rows survive.
            Assert.Equal(2, Database.Query("SELECT 1 FROM FilaIntegracao WHERE Codigo = 'velho'").Count);
            purge.Hour = DateTime.Now.Hour;
            service.Purge();
            // Inside the hour the 'velho' rows, 40 and 6 days old, are past the stub's 30- and
            // 5-day limits and are deleted, while the 'recente' rows at 10 and 2 days old stay.
            Assert.Empty(Database.Query("SELECT 1 FROM FilaIntegracao WHERE Codigo = 'velho'"));
            Assert.Equal(2, Database.Query("SELECT 1 FROM FilaIntegracao WHERE Codigo = 'recente'").Count);
        }
    }
}
