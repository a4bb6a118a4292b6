// Stand-in for the eSocial API and the client-credentials token server (part of the integration
// server stand-in): tokens for the configured client, events moved along the StatusESocial steps.
using System;
using System.Collections.Concurrent;
using System.Collections.Specialized;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Soltalin.Integration.Agent.CrossCutting.IoC;
using Soltalin.Integration.Agent.Domain.Entities.Integracao;
using Soltalin.Integration.Agent.Domain.ValueObjects;
using Soltalin.Integration.Agent.Domain.ValueObjects.Enum;

namespace Soltalin.Integration.Server.StandIn
{
    public partial class IntegrationServer
    {
        /// <summary>
        /// Each event's next status, from sent to accepted by Serpro.
        /// </summary>
        private static readonly StatusESocial[] Steps = { StatusESocial.Enviado, StatusESocial.FilaTransmissaoSerpro, StatusESocial.TransmitidoSerpro, StatusESocial.AguardandoProcessamentoSerpro, StatusESocial.AceitoSerpro };

        private readonly string _clientId = ServiceConfig.ClientIdESocial, _secret = ServiceConfig.SecretESocial, _scope = ServiceConfig.ScopeESocial;
        private readonly ConcurrentDictionary<string, DateTime> _tokens = new ConcurrentDictionary<string, DateTime>();
        private readonly ConcurrentDictionary<Guid, (EventBatchItem Item, string Conteudo)> _eventos = new ConcurrentDictionary<Guid, (EventBatchItem, string)>();

        /// <summary>
        /// Client credentials from the Basic header or the form; a token lives an hour.
        /// </summary>
        private object Token(HttpListenerContext context, string body)
        {
            var form = new NameValueCollection();
            foreach (var pair in body.Split('&').Select(p => p.Split(new[] { '=' }, 2)).Where(p => p.Length == 2))
            {
                form[pair[0]] = Uri.UnescapeDataString(pair[1].Replace('+', ' '));
            }
            var basic = context.Request.Headers["Authorization"];
            if (basic != null && basic.StartsWith("Basic "))
            {
                var pair = Encoding.UTF8.GetString(Convert.FromBase64String(basic.Substring(6))).Split(new[] { ':' }, 2);
                form["client_id"] = Uri.UnescapeDataString(pair[0]);
                form["client_secret"] = Uri.UnescapeDataString(pair[1]);
            }

            // A wrong client sent in a Basic header gets 400 here, where an OAuth 2.0 token server
            // answers 401 with a WWW-Authenticate header.
            var error = form["grant_type"] != "client_credentials" ? "unsupported_grant_type"
                : form["client_id"] != _clientId || form["client_secret"] != _secret ? "invalid_client"
                : form["scope"] != _scope ? "invalid_scope" : null;
            if (error != null)
            {
                context.Response.StatusCode = 400;
                return new { error };
            }

            var token = Guid.NewGuid().ToString("N");
            _tokens[token] = DateTime.UtcNow.AddHours(1);
            return new { access_token = token, expires_in = 3600, token_type = "Bearer", scope = form["scope"] };
        }

        private bool Authorized(HttpListenerContext context)
        {
            var header = context.Request.Headers["Authorization"] ?? string.Empty;
            if (header.StartsWith("Bearer ") && _tokens.TryGetValue(header.Substring(7), out var expires) && expires > DateTime.UtcNow)
            {
                return true;
            }
            context.Response.StatusCode = 401;
            return false;
        }

        /// <summary>
        /// Takes one event; one without an external id or content is rejected, which is final.
        /// </summary>
        private object ESocialEnvio(HttpListenerContext context, string body)
        {
            if (!Authorized(context)) return "Token inválido.";
            var evento = JsonConvert.DeserializeObject<ESocialSender>(body);
            var item = new EventBatchItem { Transacao = Guid.NewGuid() };
            if (string.IsNullOrEmpty(evento?.IdExterno) || string.IsNullOrEmpty(evento.MessageContent))
            {
                item.Status = (int)StatusESocial.RejeitadoNuvem;
                item.SerproStatusDs = "Rejeitado";
                item.XmlRetorno = "<retorno><erro>Evento sem identificador ou conteúdo.</erro></retorno>";
                return item;
            }
            item.Status = (int)Steps[0];
            item.SerproIdEvento = "ID" + evento.IdExterno;
            item.SerproStatusDs = Steps[0].ToString();
            item.XmlRetorno = $"<retorno><status>{Steps[0]}</status>{evento.MessageContent}</retorno>";
            _eventos[item.Transacao] = (item, evento.MessageContent);
            return item;
        }

        /// <summary>
        /// Moves each known event one step on, its return XML holding the event; an unknown one is
        /// rejected.
        /// </summary>
        private object ESocialMonitoramento(HttpListenerContext context, string body)
        {
            if (!Authorized(context)) return "Token inválido.";
            var lote = JsonConvert.DeserializeObject<EventBatch>(body);
            return new EventBatch
            {
                EventBatchItens = lote.EventBatchItens.Select(pedido =>
                {
                    if (!_eventos.TryGetValue(pedido.Transacao, out var evento))
                    {
                        return new EventBatchItem { Transacao = pedido.Transacao, Status = (int)StatusESocial.RejeitadoNuvem, SerproStatusDs = "Transação desconhecida", XmlRetorno = "<retorno><erro>Transação desconhecida.</erro></retorno>" };
                    }
                    var item = evento.Item;
                    var step = Array.IndexOf(Steps, (StatusESocial)item.Status);
                    var status = Steps[Math.Min(step + 1, Steps.Length - 1)];
                    item.Status = (int)status;
                    item.SerproStatusDs = status.ToString();
                    item.SerproStatusCodigo = (int)status;
                    item.Protocolo = status >= StatusESocial.TransmitidoSerpro ? "1.2." + item.Transacao.ToString("N").Substring(0, 10) : null;
                    item.XmlRetorno = $"<retorno><status>{status}</status>{evento.Conteudo}</retorno>";
                    return item;
                }).ToList()
            };
        }
    }
}
