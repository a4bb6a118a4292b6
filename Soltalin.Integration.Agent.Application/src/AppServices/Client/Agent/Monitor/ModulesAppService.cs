/*
 * Refreshes the stored list of active modules from a remote endpoint when
 * cadastroService.NextUpdate() says an update is due. It reads the COL number, compresses it to
 * Base64 with LZString, posts it, and on success calls DisableModule and then Change for each
 * returned Cadastros entry. Errors at either result level are logged as warnings, and exceptions
 * are logged as errors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Soltalin.Integration.Agent.Application.Interfaces.Client.Agent.Monitor;
using Soltalin.Integration.Agent.CrossCutting.IoC;
using Soltalin.Integration.Agent.CrossCutting.IoC.Common;
using Soltalin.Integration.Agent.Domain.Interfaces.Services.Common;
using Soltalin.Integration.Agent.Domain.Entities.Integracao;
using Soltalin.Integration.Agent.Domain.Interfaces.Services.Integracao.Client;
using Soltalin.Integration.Agent.Domain.ValueObjects;

namespace Soltalin.Integration.Agent.Application.AppServices.Client.Agent.Monitor
{
    public class ModulesAppService : AppClientServiceBase, IModulesAppService
    {
        private readonly ICadastroService cadastroService;

        public ModulesAppService(IFilaIntegracaoService filaIntegracaoService,
                                 IHttpClientService httpClientService,
                                 ILogger logger,
                                 ICadastroService cadastroService)
              : base(filaIntegracaoService,
                     httpClientService,
                     logger)
        {
            this.cadastroService = cadastroService;
        }

        /// <summary>
        /// Returns false only when the COL number is null or empty; when no update is due, on error
        /// results, or after an exception it still returns true.
        /// </summary>
        public override bool Run()
        {

            if (cadastroService.NextUpdate())
            {
                try
                {
                    string numCol = cadastroService.GetNumCol();
                    if (String.IsNullOrEmpty(numCol))
                    {
                        logger.Warning(Name, "Falha ao obter número COL, conteúdo vazio. Não será possivel atualizar a lista de módulos ativos.");
                        return false;
                    }

                    string content = LZString.compressToBase64(numCol);

                    // .Result blocks until the post finishes. The response's Value is itself a
                    // Result, so errors are checked at two levels.
                    var result = httpClientService.PostAsJsonAsync<string, Result<IEnumerable<Cadastros>>>(content).Result;

                    if (result.HasError)
                    {
                        logger.Warning(Name, String.Join(",", result.ErrorMessages.Select(e => e.Message)));
                    }
                    else
                    {
                        var modules = result.Value;
                        if (modules.HasError)
                        {
                            logger.Warning(Name, String.Join(",", modules.ErrorMessages.Select(e => e.Message)));
                        }
                        else
                        {
                            logger.Debug(Name, "Atualizando item(s) do cadastro.");
                            // Runs only once both result levels are free of errors, so a failed
                            // request leaves the current modules untouched; Change is then applied
                            // after it.
                            cadastroService.DisableModule();
                            // An empty list means no Change calls follow DisableModule.
                            foreach (var module in modules.Value)
                            {
                                cadastroService.Change(module);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    logger.Error(Name, Messages.Ops, ex);
                }
            }
            return true;
        }

        /// <summary>
        /// Left empty, so this service sends no paged items.
        /// </summary>
        protected override void SendItem(int page, PagesForIntegration pagesForIntegration) { }
    }
}
