/*
 * Checks on queued transactions already sent to the server and stores the status the server
 * reports for each. Run passes Execute the queue service's GetAllItemsToMonitor, and SendItem
 * handles one page of queue ids. It splits that page into batches through SendToServer and posts
 * each batch's ids. An error reply gives every id in the batch the same error status. Otherwise
 * each returned status is stored, and the client's code settings are saved once a transaction
 * reaches Processado or Erro.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Soltalin.Integration.Agent.Application.Interfaces.Client.Agent;
using Soltalin.Integration.Agent.CrossCutting.IoC;
using Soltalin.Integration.Agent.CrossCutting.IoC.Common;
using Soltalin.Integration.Agent.Domain.Interfaces.Services.Common;
using Soltalin.Integration.Agent.Domain.Interfaces.Services.Integracao.Client;
using Soltalin.Integration.Agent.Domain.ValueObjects;

namespace Soltalin.Integration.Agent.Application.AppServices.Client.Agent
{
    public class MonitorAppService : AppClientServiceBase, IMonitorAppService
    {
        public MonitorAppService(IFilaIntegracaoService filaIntegracaoService, IHttpClientService httpClientService, ILogger logger) : base(filaIntegracaoService, httpClientService, logger)
        {
        }

        public override bool Run()
        {
            return Execute(filaIntegracaoService.GetAllItemsToMonitor);
        }

        protected override void SendItem(int page, PagesForIntegration pagesForIntegration)
        {
            logger.Debug(Name, $"Buscando item da pagina {page} para monitoramento.");

            var entities = filaIntegracaoService.GetItemsToMonitor(page).ToArray();

            SendToServer(entities, ServiceConfig.ItemsPerBatchMonitor, (i, itemsPerBatchMonitor) =>
            {
                // Batch i covers ids i*n up to i*n+n-1. With n = 50 and i = 2 that is ids 100 to
                // 149, and the last batch may be shorter. The query is deferred, so Count, the
                // post and ChangeStatusError each enumerate it again over the same array.
                var items = entities.Skip(i * itemsPerBatchMonitor).Take(itemsPerBatchMonitor);

                logger.Debug(Name, $"Enviando item(s) {items.Count()} de {entities.Length}");

                // Result blocks until the post completes. It sits outside the try below, so an
                // exception from the post is not handled by that catch.
                var result = httpClientService.PostAsJsonAsync<IEnumerable<Guid>, MonitorStatus[]>(items).Result;
                
                try
                {
                    if (result.HasError)
                    {
                        logger.Debug(Name, $"Atualizando item(s) enviados com erro(s)");

                        // All error messages are joined with commas into one text for the status
                        // update of this batch's items.
                        filaIntegracaoService.ChangeStatusError(
                            items,
                            result.StatusCode,
                            string.Join(",", result.ErrorMessages.Select(m => m.Message)));
                    }
                    else
                    {
                        logger.Debug(Name, $"Atualizando item(s) enviado com sucesso.");

                        // Only ids that come back in the reply are updated. Ids the server leaves
                        // out keep their current status.
                        foreach (var item in result.Value)
                        {
                            filaIntegracaoService.ChangeStatusSuccess(
                                item.TransacaoUid.Value,
                                item.Status,
                                item.Retorno);

                            // Salvar as configuraçoes do cliente 
                            if (item.Status == Domain.ValueObjects.Enum.Status.Processado || item.Status == Domain.ValueObjects.Enum.Status.Erro)
                            {
                                filaIntegracaoService.SaveConfiguracoesCodigos(item.TransacaoUid.Value);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The failure is logged and the batch ends. Returned items after the failing
                    // one are not updated in this pass.
                    logger.Error(Name, Messages.Ops, ex);
                }
            });
        }
    }
}
