/*
 * Runs the queue purge once per call. An ArgumentException is logged with its own message and any
 * other exception with the generic Messages.Ops text. In both cases the exception is rethrown only
 * when CanHandle returns false; otherwise Run returns true. SendItem does nothing, because purging
 * uses no pages.
 */
using System;
using Soltalin.Integration.Agent.Application.Interfaces.Client.Agent;
using Soltalin.Integration.Agent.CrossCutting.IoC;
using Soltalin.Integration.Agent.CrossCutting.IoC.Common;
using Soltalin.Integration.Agent.Domain.Interfaces.Services.Common;
using Soltalin.Integration.Agent.Domain.Interfaces.Services.Integracao.Client;
using Soltalin.Integration.Agent.Domain.ValueObjects;

namespace Soltalin.Integration.Agent.Application.AppServices.Client.Agent
{
    public class PurgeAppService : AppClientServiceBase, IPurgeAppService
    {
        public PurgeAppService(IFilaIntegracaoService filaIntegracaoService, IHttpClientService httpClientService, ILogger logger) : base(filaIntegracaoService, httpClientService, logger)
        {
        }

        public override bool Run()
        {
            try
            {
                filaIntegracaoService.Purge();
            }
            catch (ArgumentException ex)
            {
                logger.Error(Name, ex.Message, ex);

                // A handled exception is swallowed, so the caller sees true just as after a purge
                // without errors.
                if (!ex.CanHandle())
                {
                    throw;
                }
            }
            catch (Exception ex)
            {
                logger.Error(Name, Messages.Ops, ex);

                if (!ex.CanHandle())
                {
                    throw;
                }
            }

            return true;
        }

        /// <summary>
        /// Intentionally empty, since Run never goes through Execute.
        /// </summary>
        protected override void SendItem(int page, PagesForIntegration pagesForIntegration)
        {
        }
    }
}
