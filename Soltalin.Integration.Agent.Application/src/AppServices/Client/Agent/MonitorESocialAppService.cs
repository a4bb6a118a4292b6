/*
 * Monitors eSocial events already sent. Run passes Execute GetAllItemsToMonitorESocial, and
 * SendItem loads one page of queue entries and posts each batch's transaction ids in an EventBatch
 * envelope. For every event in a successful reply, FacadeIntegrador.AtualizarStatus records the
 * result. When that call answers "Ok", the queue entry is removed if the status is final and
 * updated otherwise. A non-success HTTP reply writes the response content to every entry of the
 * batch. Each event is handled in its own try, so one failure only skips that event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Soltalin.Integration.Agent.Application.Interfaces.Client.Agent;
using Soltalin.Integration.Agent.CrossCutting.IoC;
using Soltalin.Integration.Agent.CrossCutting.IoC.Common;
using Soltalin.Integration.Agent.Domain.Entities.Integracao;
using Soltalin.Integration.Agent.Domain.Interfaces.Services.Common;
using Soltalin.Integration.Agent.Domain.Interfaces.Services.Integracao.Client;
using Soltalin.Integration.Agent.Domain.Services.Common;
using Soltalin.Integration.Agent.Domain.ValueObjects;

namespace Soltalin.Integration.Agent.Application.AppServices.Client.Agent
{
    public class MonitorESocialAppService : AppClientServiceBase, IMonitorESocialAppService
    {
        public MonitorESocialAppService(IFilaIntegracaoService filaIntegracaoService, IHttpClientService httpClientService, ILogger logger) : base(filaIntegracaoService, httpClientService, logger)
        {
        }

        public override bool Run()
        {
            return Execute(filaIntegracaoService.GetAllItemsToMonitorESocial);
        }

        protected override void SendItem(int page, PagesForIntegration pagesForIntegration)
        {
            logger.Debug(Name, $"Buscando item da pagina {page} para monitoramento.");

            var entities = filaIntegracaoService.GetItemsToMonitorESocial(page).ToArray();

            SendToServer(entities, ServiceConfig.ItemsPerBatchMonitor, (i, itemsPerBatch) =>
            {
                // Both msgsFila and the Select below are deferred. Every enumeration of
                // msgsTransacoes, whether by Count, serialisation or the error loop further down,
                // builds new EventBatchItem objects from the same entities.
                var msgsFila = entities.Skip(i * itemsPerBatch).Take(itemsPerBatch);

                //Converte mensagens da Fila para o formato do envelope
                var msgsTransacoes = msgsFila.Select(item => new EventBatchItem
                {
                    Transacao = item.TransacaoUid.Value
                });

                logger.Debug(Name, $"Enviando item(s) {msgsTransacoes.Count()} de {entities.Length}");

                //Envia payload
                var itensEnvelope = new EventBatch
                {
                    EventBatchItens = msgsTransacoes
                };

                // The result has two levels. HasError reports a failure of the client call itself.
                // Value holds the HTTP response, with its status, content and the deserialised
                // body.
                var result = httpClientService.PostAsJsonESocialAsync<EventBatch, EventBatch>(itensEnvelope).Result;

                try
                {
                    if (result.HasError)
                    {
                        // Only a warning is logged here, and no queue entry of this batch is
                        // changed.
                        logger.Warning(Name, String.Join(",", result.ErrorMessages.Select(e => e.Message)));
                    }
                    else
                    {
                        var request = result.Value;

                        if (request.IsSuccessStatusCode)
                        {
                           foreach (var integracao in request.Value.EventBatchItens)
                            {
                                try
                                {
                                    // Tratamento para tratar valor nulo da propriedade Protocolo (monitoramento) ao receber a resposta do WebApi.
                                    integracao.Protocolo = string.IsNullOrEmpty(integracao.Protocolo) ? String.Empty : integracao.Protocolo;

                                    // Events are matched to queue entries by transaction id. An id
                                    // that is not in this page gives null, and the following use
                                    // of UsuarioId throws, so the inner catch logs it and skips
                                    // that event.
                                    var filaIntegracaoESocial = entities.FirstOrDefault(fi => fi.TransacaoUid == integracao.Transacao);

                                    // Caracteres especiais devem se feito o escape.  
                                    string replaceGeral = (integracao.XmlRetorno == null) ? "" : integracao.XmlRetorno.Replace("'", "''");

                                    // Atualiza o status de envio do FilaIntegracaoESocial e FilaIntegracaoESocialVersao.
                                    var msgStatus = FacadeIntegrador.AtualizarStatus(
                                        integracao.SerproIdEvento,
                                        filaIntegracaoESocial.UsuarioId,
                                        integracao.Protocolo,
                                        integracao.SerproStatusDs,
                                        integracao.Status,
                                        integracao.SerproStatusCodigo,
                                        replaceGeral,
                                        logger);

                                    // Only the exact text "Ok" counts as success. Any other text
                                    // is logged as the reason the status was not written.
                                    if (msgStatus == "Ok")
                                    {
                                        logger.Debug(Name, $"Atualização do Monitoramento realizada com sucesso. Protocolo = {integracao.Protocolo}");

                                        // A final status removes the entry, so it is not fetched
                                        // for monitoring again.
                                        if (ESocialStatusFinal.Contains(integracao.Status))
                                        {
                                            //removendo item da fila para não ficar tentando monitorar eventos que ja concluíram o processo.
                                            filaIntegracaoService.Remove(filaIntegracaoESocial.FilaIntegracaoId);
                                        }
                                        else
                                        {
                                            // This stores the unescaped XML cut to its first 3000
                                            // characters. A 4500-character reply keeps characters
                                            // 0 to 2999, and one of 3000 or fewer is kept whole.
                                            string xmlRetorno = (integracao.XmlRetorno == null) ? "" : (integracao.XmlRetorno.Length > 3000 ? integracao.XmlRetorno.Substring(0, 3000) : integracao.XmlRetorno);
                                            filaIntegracaoService.ChangeStatus(filaIntegracaoESocial.FilaIntegracaoId, integracao.Status, xmlRetorno);
                                        }
                                    }
                                    else
                                    {
                                        logger.Warning(Name, $"Protocolo {integracao.Protocolo} do evento não gravado no Monitoramento devido a: {msgStatus}");
                                    }
                                }
                                catch (Exception ex)
                                {
                                    logger.Error(Name, Messages.Ops, ex);
                                }
                            }
                        }
                        else
                        {
                            // A non-success response marks every entry sent in this batch, not
                            // only some of them.
                            logger.Warning(Name, $"Servidor respondeu com erro: {request.StatusCode} - {request.Content}");

                            foreach (var integracao in msgsTransacoes)
                            {
                                logger.Debug(Name, $"Uid do Evento não enviada: {integracao.Transacao}");

                                var filaIntegracaoESocial = entities.FirstOrDefault(fi => fi.TransacaoUid == integracao.Transacao);

                                // Here the two-argument ChangeStatus is used, which stores only
                                // the response content and passes no eSocial status.
                                filaIntegracaoService.ChangeStatus(filaIntegracaoESocial.FilaIntegracaoId, request.Content);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Failures outside the per-event loop, such as a null reply body, end this
                    // batch after logging.
                    logger.Error(Name, Messages.Ops, ex);
                }
            });
        }
    }
}
