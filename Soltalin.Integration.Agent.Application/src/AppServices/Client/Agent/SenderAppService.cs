/*
 * Sends queued integration items to a server in size-checked batches and records each item's
 * outcome back in the queue. Run passes GetPagesForIntegration to the inherited Execute, and
 * SendItem handles one zero-based page (logged as page + 1). SendItem loads that page's items,
 * prepares them, and lets the inherited SendToServer drive a callback once per batch index. Each
 * batch is serialized and compressed into one string; an oversized batch is split into single-item
 * payloads, and a single item still too large is marked as an error without being sent. PostAsJson
 * posts one payload and writes error or success for every item it carried.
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
using Soltalin.Integration.Agent.Domain.ValueObjects;
using Soltalin.Integration.Agent.Domain.ValueObjects.Enum;

namespace Soltalin.Integration.Agent.Application.AppServices.Client.Agent
{
    public class SenderAppService : AppClientServiceBase, ISenderAppService
    {
        public SenderAppService(IFilaIntegracaoService filaIntegracaoService, IHttpClientService httpClientService, ILogger logger)
                : base(filaIntegracaoService, httpClientService, logger)
        {
        }

        public override bool Run()
        {
            return Execute(filaIntegracaoService.GetPagesForIntegration);
        }

        protected override void SendItem(int page, PagesForIntegration pagesForIntegration)
        {
            logger.Debug(Name, $"Buscando item da pagina {(page + 1)} para envio");

            // The page is materialized into an array before LocalizarEmpresaLicenciadaCol runs,
            // and the result is reused by every batch below.
            var entities = filaIntegracaoService.GetItemsToIntegrate(page).ToArray()
                .LocalizarEmpresaLicenciadaCol(item => item.TipoMensagem == MsgFormatType.Compactado, 
                                               item => item.TipoMensagem == MsgFormatType.Normal, 
                                               item => item.Mensagem, 
                                               item => {
                                                   // Every item is stamped with the configured
                                                   // EmpresaLicenciadaCodigoCol before it is
                                                   // serialized.
                                                   item.EmpresaLicenciadaCodigoCol = ConfigEmpresaLicenciada.EmpresaLicenciadaCodigoCol;
                                                   return item;
                                               });

            SendToServer(entities, ServiceConfig.ItemsPerBatch, (i, itemsPerBatch) =>
            {
                // Batch i covers positions i*itemsPerBatch onward; with itemsPerBatch 50 and i 2
                // that is items 100 to 149, and the last batch may be shorter.
                var items = entities.Skip(i * itemsPerBatch).Take(itemsPerBatch).ToArray();
                // Every payload gets a fresh Guid Id, including the single-item retries below.
                var json = new { Id = Guid.NewGuid(), Items = items }.compressDynamicToUTF16();
                var fileDetails = json.SizeFile();
                logger.Warning(Name, $"Tamanho da mensagem: {fileDetails.Format} ");
                // A payload counts as oversized only when Length is above 2 and Size is at or
                // above EnumSize.MB; a Length of 2 or less passes in any unit.
                if (fileDetails.Length > 2 && fileDetails.Size >= EnumSize.MB)
                {
                    logger.Warning(Name, $"Tamanho da mensagem e superior ao permitido.");

                    foreach(var item in items)
                    {
                        // Each item is rebuilt into its own payload so that items small enough on
                        // their own can still be delivered.
                        json = new { Id = Guid.NewGuid(), Items = new FilaIntegracao[] { item } }.compressDynamicToUTF16();
                        fileDetails = json.SizeFile();
                        logger.Warning(Name, $"Tamanho da mensagem: {fileDetails.Format} ");
                        if (fileDetails.Length > 2 && fileDetails.Size >= EnumSize.MB)
                        {
                            var mensagem = $"<<Cadastro {item.CadastroId},codigo {item.Codigo}>>. O tamanho dessa mensagem é de: {fileDetails.Format} que é superior ao permitido ( 2MB ) ";
                            // The item is never posted; its queue row gets Status.Error and a
                            // message naming its CadastroId and Codigo.
                            filaIntegracaoService.ChangeStatusError(new long[] { item.FilaIntegracaoId }, Status.Error, mensagem);
                            logger.Warning(Name, mensagem);
                        }
                        else
                        {
                            PostAsJson(json, pagesForIntegration, new FilaIntegracao[] { item });
                        }
                    }
                }
                else
                {
                    PostAsJson(json, pagesForIntegration, items);    
                }                
            });
        }
        
        private void PostAsJson(string json, PagesForIntegration pagesForIntegration, FilaIntegracao[] filaIntegracoes)
        {
            var filaIntegracoesCount = filaIntegracoes.Count();
            logger.Debug(Name, $"Enviando item(s) {filaIntegracoesCount} de {pagesForIntegration.Total}");

            // Result blocks until the post finishes, and because the call sits outside the try, an
            // exception from it is not caught by the handler below.
            var httpResult = httpClientService.PostAsJsonAsync<string, Result<IEnumerable<MonitorStatus>>>(json).Result;

            try
            {
                // A failed request marks every item in the payload with the HTTP status code and
                // the joined error messages.
                if (httpResult.HasError)
                {
                    logger.Debug(Name, "Atualizando item(s) enviados com erro(s)");
                    filaIntegracaoService.ChangeStatusError(filaIntegracoes.Select(e => e.FilaIntegracaoId).ToArray(), httpResult.StatusCode, string.Join(",", httpResult.ErrorMessages.Select(e => e.Message)));
                }
                else if (httpResult.Value != null)
                {
                    // The server answered but its own result reports errors, so every item gets
                    // Status.Error.
                    if (httpResult.Value.HasError)
                    {
                        filaIntegracaoService.ChangeStatusError(filaIntegracoes.Select(f => f.FilaIntegracaoId).ToArray(), Status.Error, string.Join(",", httpResult.Value.ErrorMessages.Select(e => e.Message)));
                    }
                    else
                    {
                        logger.Debug(Name, "Atualizando item(s) enviado com sucesso.");
                        foreach (var monitorStatus in httpResult.Value.Value)
                        {
                            // Returned statuses are matched to sent items by TransacaoUid; First
                            // throws when no item matches, which lands in the catch and leaves the
                            // remaining statuses unapplied.
                            var fila = filaIntegracoes.Where(f => f.TransacaoUid == monitorStatus.TransacaoUid).Select(f => f.FilaIntegracaoId).First();
                            filaIntegracaoService.ChangeStatusSuccess(fila, monitorStatus.TransacaoUid.Value, monitorStatus.Status, monitorStatus.Retorno);
                        }
                    }
                }
                else
                {
                    // With no result body, every item is marked successful using only its own
                    // TransacaoUid.
                    logger.Debug(Name, "Atualizando item(s) enviado com sucesso.");
                    foreach (var filaIntegracao in filaIntegracoes)
                    {
                        filaIntegracaoService.ChangeStatusSuccess(filaIntegracao.FilaIntegracaoId, filaIntegracao.TransacaoUid.Value);
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions from the status updates are logged and not rethrown, so the caller
                // moves on to the next item or batch.
                logger.Error(Name, Messages.Ops, ex);
            }
        }
    }
}
