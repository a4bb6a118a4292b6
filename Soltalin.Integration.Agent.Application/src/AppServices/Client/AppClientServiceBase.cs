/*
 * Pushes queued integration data to a server page by page. Execute asks a supplied function for
 * the page count and item total, logs them, then hands off to CreateTaskItems. CreateTaskItems
 * calls the abstract SendItem once per page, in order, on the calling thread. SendToServer is a
 * separate helper: it splits a collection into pages of a given size and runs a send callback for
 * each page as a parallel task. It waits for the current batch whenever
 * ServiceConfig.PerformanceCounter reads above 70. Subclasses provide Run and SendItem.
 */
using Soltalin.Integration.Agent.Application.Interfaces;
using Soltalin.Integration.Agent.CrossCutting.IoC;
using Soltalin.Integration.Agent.CrossCutting.IoC.Common;
using Soltalin.Integration.Agent.Domain.Interfaces.Services.Common;
using Soltalin.Integration.Agent.Domain.Interfaces.Services.Integracao.Client;
using Soltalin.Integration.Agent.Domain.ValueObjects;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Soltalin.Integration.Agent.Application.AppServices.Client
{
    public abstract class AppClientServiceBase : IAppServiceBase
    {
        #region Properties
        protected readonly IFilaIntegracaoService filaIntegracaoService;
        protected readonly IHttpClientService httpClientService;
        protected readonly ILogger logger;
        #endregion

        #region Abstract Method
        public abstract bool Run();
        #endregion

        #region Protected Abstract Method
        protected abstract void SendItem(int page, PagesForIntegration pagesForIntegration);
        #endregion

        #region Protected Constant

        /// <summary>
        /// Shared by every subclass as one static array; readonly fixes only the reference, not the
        /// elements.
        /// </summary>
        protected static readonly int[] ESocialStatusFinal = new int[] { 4, 7, 9, 10, 11, 12 };
        #endregion

        #region Constructor
        protected AppClientServiceBase(
            IFilaIntegracaoService filaIntegracaoService, IHttpClientService httpClientService, ILogger logger)
        {
            // Both collaborators are required, so a missing one fails at construction instead of
            // at first use.
            if (filaIntegracaoService == null)
            {
                throw new ArgumentNullException("filaIntegracaoService");
            }
            if (httpClientService == null)
            {
                throw new ArgumentNullException("httpClientService");
            }
            this.filaIntegracaoService = filaIntegracaoService;
            this.httpClientService = httpClientService;
            // Starts empty so the log calls have a non-null source until a subclass assigns a
            // name.
            Name = string.Empty;
            this.logger = logger;
        }
        #endregion

        #region Property PagesForIntegration
        protected PagesForIntegration PagesForIntegration { get; set; }
        #endregion Property PagesForIntegration

        #region Property Name
        public string Name { get; set; }
        #endregion

        #region Protected Method
        protected virtual bool Execute(Func<PagesForIntegration> getPages)
        {
            logger.Debug(Name, "Verificando a fila de envio", null);
            // The result is used directly, so a null return throws when Total is read on the next
            // line.
            var pagesForIntegration = getPages();
            logger.Debug(Name, $"Total de item(s) para envio {pagesForIntegration.Total} e pagina(s) para envio: {pagesForIntegration.Pages}", null);
            // SendItem becomes the per-page callback; the base CreateTaskItems always returns
            // true.
            return CreateTaskItems(pagesForIntegration, SendItem);
        }

        protected virtual void SendToServer<T>(IEnumerable<T> entities, int divisor, Action<int, int> send)
        {
            var tasks = new List<Task>();
            var count = entities.Count();
            // Page indices run from 0 to GetPages(count, divisor) minus one, and each index is
            // passed to send together with the divisor.
            var range = Enumerable.Range(0, ServiceConfig.GetPages(count, divisor));

            logger.Debug(Name, $"Total de Item(s) encontrado(s) {count}", null);

            foreach (var localPage in range)
            {
                // The counter is sampled once per page. If it is above 70, every task queued so
                // far, including the one just added, is awaited before the next page starts. For
                // example, a reading above 70 at page 2 makes pages 0 to 2 finish before page 3 is
                // started.
                var perCounter = ServiceConfig.PerformanceCounter;
                // localPage is the foreach variable, so each closure captures its own page number.
                tasks.Add(Task.Run(() => send(localPage, divisor)));
                if (perCounter > 70)
                {
                    var batchCount = tasks.Count();
                    logger.Info(Name, $"Há um lote de {batchCount} tarefa(s) consumindo {perCounter}% de processamento. Um novo lote será iniciado após conclusão.");
                    Task.WaitAll(tasks.ToArray());
                    tasks.Clear();
                    logger.Info(Name, $"Lote de {batchCount} tarefa(s) concluído.");
                }

            }
            // Waits for the tasks left after the last batch; Task.WaitAll rethrows any failure
            // from send as an AggregateException, here or at the batch wait.
            Task.WaitAll(tasks.ToArray());
            logger.Debug(Name, $"Finalizando as task's", null);
            tasks.Clear();
        }

        protected virtual bool CreateTaskItems(PagesForIntegration pagesForIntegration, Action<int, PagesForIntegration> sender)
        {
            // When Pages is zero or negative no page is sent, and the method still returns true.
            for (int localPage = 0; localPage < pagesForIntegration.Pages; localPage++)
            {
                logger.Debug(Name, $"Enviando pagina {(localPage + 1)} de {pagesForIntegration.Pages}", null);
                sender(localPage, pagesForIntegration);
            }
            return true;
        }
        #endregion
        #region Method Public
        public virtual void Dispose()
        {

        }
        #endregion
    }
}
