/*
 * Sends queued eSocial messages to the server one at a time and records the outcome. Run passes
 * Execute GetPagesForIntegrationESocial, and SendItem loads one page of entries and splits it into
 * batches. Each message is parsed into an ESocialSender and posted on its own.
 * FacadeIntegrador.AtualizarStatus records the reply. If that returns "Ok", the queue entry is
 * removed for a final status or updated with the returned transaction and description otherwise. A
 * client error records status 1 with a generic message for the user.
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
    public class SenderESocialAppService : AppClientServiceBase, ISenderESocialAppService
    {
        /// <summary>
        /// This is stored as the user-facing return text, while the actual error messages go only
        /// to the log.
        /// </summary>
        private const string msgUserErrorReturn = "Ocorreram problemas na execução. Entre em contato com o suporte.";

        public SenderESocialAppService(IFilaIntegracaoService filaIntegracaoService, IHttpClientService httpClientService, ILogger logger) : base(filaIntegracaoService, httpClientService, logger)
        {
        }

        public override bool Run()
        {
            return Execute(filaIntegracaoService.GetPagesForIntegrationESocial);
        }

        protected override void SendItem(int page, PagesForIntegration pagesForIntegration)
        {
            // The page index is shown one-based in the log, so page 0 appears as page 1.
            logger.Debug(Name, $"Buscando item da pagina {page + 1} para envio");

            var entities = filaIntegracaoService.GetItemsToIntegrateESocial(page).ToArray();

            SendToServer(entities, ServiceConfig.ItemsPerBatchESocial, (i, itemsPerBatch) =>
            {
                // ToList materialises the batch once, so the Count in the log and the foreach use
                // the same list.
                var msgsFila = entities.Skip(i * itemsPerBatch).Take(itemsPerBatch).ToList();

                // The logged position is page * PagingConfig + i * itemsPerBatch + batch size.
                // With PagingConfig 100, page 2, i = 1, a batch size of 20 and 20 messages, it
                // logs 240 of Total.
                logger.Debug(Name, $"Enviando item(s) {page * ServiceConfig.PagingConfig + i * itemsPerBatch + msgsFila.Count} de {pagesForIntegration.Total}");

                foreach (var campo in msgsFila)
                {
                    try
                    {
                        // Obtain the informations to send num esocial.
                        var esocialInformation = campo.Mensagem.ParseMensagemToEntity<ESocialSender>();

                        // Sends the message to the server and wait for response.
                        var result = httpClientService.PostAsJsonESocialAsync<ESocialSender, EventBatchItem>(esocialInformation).Result;

                        // On a client error the queue entry itself is neither removed nor changed.
                        // The status text returned by AtualizarStatus is not checked here.
                        if (result.HasError)
                        {
                            logger.Warning(Name, String.Join(",", result.ErrorMessages.Select(e => e.Message)));

                            // Atualiza o status de envio do FilaIntegracaoESocial e FilaIntegracaoESocialVersao.
                            FacadeIntegrador.AtualizarStatus(
                                idEvento: null,
                                usuarioId: campo.UsuarioId,
                                protocolo: null, // Este campo protocolo não tem correspondecia com o número da transação. Ver INT-2128.
                                retorno: msgUserErrorReturn,
                                status: 1,
                                serproStatusCodigo: null,
                                xmlMsg: null,
                                logger: logger);
                        }
                        else
                        {
                            var integracao = result.Value.Value;

                            // A status of 4 with no Serpro event id is only logged. The status is
                            // still recorded below with an empty event id.
                            if (integracao.Status == 4 && string.IsNullOrEmpty(integracao.SerproIdEvento))
                            {
                                logger.Warning(Name, integracao.XmlRetorno);
                            }                            

                            // Atualiza o status de envio do FilaIntegracaoESocial e FilaIntegracaoESocialVersao.
                            var msgStatus = FacadeIntegrador.AtualizarStatus(
                                integracao.SerproIdEvento,
                                campo.UsuarioId,
                                protocolo: null,
                                retorno: string.Empty,
                                status: integracao.Status,
                                serproStatusCodigo: null,
                                xmlMsg: integracao.XmlRetorno,
                                logger: logger);

                            if (msgStatus == "Ok")
                            {
                                logger.Debug(Name, $"Atualização do Monitoramento realizada com sucesso.");

                                // Errors from the queue update are logged; the status already
                                // stored by AtualizarStatus stands.
                                try
                                {
                                    // Final statuses drop the entry. Other statuses keep it,
                                    // storing the server's Transacao and SerproStatusDs.
                                    if (ESocialStatusFinal.Contains(integracao.Status))
                                    {
                                        //removendo item da fila para não ficar tentando monitorar eventos que ja concluíram o processo, nesse caso só há um erro.
                                        filaIntegracaoService.Remove(campo.FilaIntegracaoId);
                                    }
                                    else
                                    {
                                        filaIntegracaoService.ChangeStatus(campo.FilaIntegracaoId, integracao.Status, integracao.Transacao, integracao.SerproStatusDs);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    logger.Error(Name, Messages.Ops, ex);
                                }
                            }
                            else
                            {
                                logger.Warning(Name, $"Identificador de Evento da Serpro = {integracao.SerproIdEvento} rejeitado no Envio de Eventos devido a erro: {msgStatus}");
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any failure while parsing, posting or recording is logged, and the loop
                        // goes on to the next message. A failed post surfaces through Result
                        // wrapped in an AggregateException.
                        logger.Error(Name, Messages.Ops, ex);
                    }
                }
            });
        }
    }
}
