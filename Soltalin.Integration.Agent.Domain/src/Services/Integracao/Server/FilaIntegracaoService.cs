/*
 * Runs the server-side queue work. AjustarEmpresaLicenciadaCodigoColNull fills in the company code
 * on rows that lack it, IniciarIntegracao sends one row through the entity service and records
 * success, retry or error, and Purge waits for the configured hour, deletes the rows the
 * repository marks for purge and blocks the calling thread for many hours per call. These three
 * catch their own exceptions and log under Name. Dispose releases the repository and the logger.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Soltalin.Integration.Agent.CrossCutting.IoC;
using Soltalin.Integration.Agent.CrossCutting.IoC.Common;
using Soltalin.Integration.Agent.Domain.Entities.Integracao;
using Soltalin.Integration.Agent.Domain.Interfaces.Repository.Integracao.Server;
using Soltalin.Integration.Agent.Domain.Interfaces.Services.Integracao.Server;
using Soltalin.Integration.Agent.Domain.ValueObjects;
using Soltalin.Integration.Agent.Domain.ValueObjects.Enum;

namespace Soltalin.Integration.Agent.Domain.Services.Integracao.Server
{
    public class FilaIntegracaoService : IFilaIntegracaoService, IDisposable
    {
        #region Properties

        private readonly ILogger logger;
        private readonly IFilaIntegracaoRepository filaIntegracaoRepository;
        private readonly IIntegrationEntityService entityService;

        /// <summary>
        /// Source label on every log call; it stays null unless the caller sets it.
        /// </summary>
        public string Name { get; set; }
        #endregion

        #region Constructors

        public FilaIntegracaoService(IFilaIntegracaoRepository filaIntegracaoRepository,
                                     IIntegrationEntityService entityService,
                                     ILogger logger)
        {
            if (filaIntegracaoRepository == null)
                throw new ArgumentNullException("filaIntegracaoRepository");

            if (entityService == null)
                throw new ArgumentNullException("entityService");

            this.filaIntegracaoRepository = filaIntegracaoRepository;
            this.entityService = entityService;
            this.logger = logger;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Each row gets its own try block, so one failing row is marked with Error and the loop
        /// goes on; the outer catch covers the fetch and logs a fresh Guid as a code to find the
        /// entry.
        /// </summary>
        public void AjustarEmpresaLicenciadaCodigoColNull()
        {
            try
            {
                // ToArray runs the query once, so Any and the foreach see the same rows.
                var filaIntegracao = filaIntegracaoRepository.GetEmpresaLicenciadaCodigoColNull().ToArray();

                if (filaIntegracao.Any())
                {
                    logger.Debug(Name, "Verificando codigo da col da(s) empresa(s) licenciada", null);

                    // Each iteration assigns this before using it; when the lookup throws, the log
                    // and update are skipped, so an earlier row's code is never written to another
                    // row.
                    string empresaLicenciadaCodigoCol = null;

                    foreach (var item in filaIntegracao)
                    {
                        try
                        {
                            // The lookup gets the row, tests for Xml and Json TipoMensagem and a
                            // selector for the Mensagem bytes; its result is stored on the row
                            // below.
                            empresaLicenciadaCodigoCol = ConfigEmpresaLicenciada.LocalizarEmpresaLicenciadaCol<FilaIntegracao>(item,
                                                                                                                         f => f.TipoMensagem == MsgFormatType.Xml,
                                                                                                                         f => f.TipoMensagem == MsgFormatType.Json,
                                                                                                                         f => f.Mensagem
                                                                                                                        );


                            logger.Debug(Name, string.Format("Inserindo codigo da col da empresa licenciada :{0} na fila de integração", empresaLicenciadaCodigoCol), null);

                            filaIntegracaoRepository.UpdateEmpresaLicenciadaCodigoColNull(item.FilaIntegracaoId, empresaLicenciadaCodigoCol);
                        }
                        catch (Exception ex)
                        {
                            string error = string.Format("Ocorreu um erro na verificação do item da fila Id: {0}, {1}", item.FilaIntegracaoId, ex.Message);
                            logger.Error(Name, error, ex, logger.ConvertEntityInProperties(item));

                            filaIntegracaoRepository.Error(item.FilaIntegracaoId, error);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                var code = Guid.NewGuid();
                string error = string.Format("Ocorreu um erro na busca dos itens da fila de integração erro codigo: {0}", code);
                logger.Error(Name, error, ex, new Dictionary<string, string>() { { "Codigo", code.ToString() } });
            }
        }

        public bool HasEmpresaLicenciadaCodigoColNull()
        {
            return filaIntegracaoRepository.HasEmpresaLicenciadaCodigoColNull();
        }

        /// <summary>
        /// Returns the row's EmpresaLicenciadaId on success; a missing row or a final failure also
        /// returns a successful result carrying 0, and only a retryable failure or an exception
        /// returns an error result.
        /// </summary>
        public Result<int> IniciarIntegracao(long filaIntegracaoId)
        {
            var empresaLicenciadaId = 0;
            try
            {
                var fila = filaIntegracaoRepository.Get(filaIntegracaoId);
                if (fila != null)
                {
                    logger.Debug(Name, string.Format("Processando item #{0}", filaIntegracaoId), null);
                    logger.Debug(Name, string.Format("#{0}-EmpresaLicenciada: {1} executando o cadastro:{2}", filaIntegracaoId, fila.EmpresaLicenciadaCodigoCol, fila.CadastroId.ToString()), null);

                    // The row is marked as processing before Create runs; if Create throws, the
                    // catch below doesn't call Error for the row.
                    filaIntegracaoRepository.Processing(filaIntegracaoId);

                    var resultado = entityService.Create(fila);

                    if (resultado.HasError)
                    {
                        // Messages are joined with | into one string used for the log, the
                        // returned result and Error.
                        var errors = string.Join("|", resultado.ErrorMessages.Select(e => e.Message));
                        logger.Warning(Name, string.Format("#{0}-Falha ao processar o item - {1}", filaIntegracaoId, errors), null);

                        if (resultado.Value != null
                            && resultado.Value.RetornarFila)
                        {
                            // fila holds the count read before this increment, so
                            // QuantidadeTentativas + 1 below is the new count; the warning still
                            // prints the old one.
                            filaIntegracaoRepository.UpdateQuantidadeTentativas(filaIntegracaoId);

                            // With Tentativas 3, loaded counts 0 and 1 give 1 and 2 and return
                            // without calling Error, while a loaded 2 gives 3 and falls through to
                            // Error.
                            if ((fila.QuantidadeTentativas + 1) < ServiceConfig.Tentativas) { 
                                return new Result<int>(errors);
                            }
                            else 
                            { 
                                logger.Warning(Name, $"FilaIntegracaoId {filaIntegracaoId} excedeu a quantidade de tentativas {fila.QuantidadeTentativas}", null);
                            }
                        }
                        // Reached when the result has no value, doesn't ask for RetornarFila, or
                        // has used up its attempts.
                        filaIntegracaoRepository.Error(filaIntegracaoId, errors);
                    }
                    else
                    {
                        empresaLicenciadaId = resultado.Value.EmpresaLicenciadaId;
                        filaIntegracaoRepository.Success(filaIntegracaoId);
                        logger.Debug(Name, string.Format("#{0}-Processado com sucesso.", filaIntegracaoId), null);
                    }
                }
                else
                {
                    logger.Warning(Name, $"FilaIntegracaoId {filaIntegracaoId} não encontrado", null);
                }
            }
            catch (Exception ex)
            {
                // Only the generic Messages.Ops text goes back to the caller; the exception itself
                // goes only to the log.
                var msg = Messages.Ops;
                logger.Error(Name, msg, ex, null);

                return new Result<int>(msg);
            }

            return ValueObjects.Result.Success(empresaLicenciadaId);
        }

        public void UpdateEmpresaLicenciadaCodigoColNull(long filaIntegracaoId, string empresaLicenciadaCodigoCol)
        {
            filaIntegracaoRepository.UpdateEmpresaLicenciadaCodigoColNull(filaIntegracaoId, empresaLicenciadaCodigoCol);
        }

        /// <summary>
        /// Disposes the repository and the injected logger, each only if non-null; entityService is
        /// not disposed here.
        /// </summary>
        public void Dispose()
        {
            if (filaIntegracaoRepository != null) filaIntegracaoRepository.Dispose();
            if (logger != null) logger.Dispose();
        }

        /// <summary>
        /// Returns true after one cycle, and false if anything throws, including a
        /// TimeForDailyPurge outside 0 to 23, which the DateTime constructor rejects. Example with
        /// hour 2, called at 14:37:20: the first wait is 12 hours, to about 02:37:20; the hour
        /// matches, so pending rows are deleted; a fixed 23-hour wait then ends near 01:37, so the
        /// next call on a loop waits one hour.
        /// </summary>
        public bool Purge()
        {
            try
            {
                int horaExecucao = ServiceConfig.TimeForDailyPurge;
                var nowPurge = DateTime.Now;
                // Both instants keep the current minute and drop seconds, so their difference is a
                // whole number of hours.
                var nextPurge = new DateTime(nowPurge.Year, nowPurge.Month, nowPurge.Day, nowPurge.Hour, nowPurge.Minute, 0);

                // Same day and minute but at the purge hour. If that hour has already passed, the
                // first wait runs to the purge hour of the next day.
                var purgeDailyTimeAt = new DateTime(nowPurge.Year, nowPurge.Month, nowPurge.Day, horaExecucao, nowPurge.Minute, 0);
                // Called during the purge hour itself, the difference is zero, so the sleep is
                // zero and the purge runs at once.
                var ts = purgeDailyTimeAt - nextPurge;
                if (ts.TotalMilliseconds < 0)
                    ts = ts.Add(TimeSpan.FromDays(1));

                // The wait stays under one day, about 86,400,000 ms, so the cast to int can't
                // overflow.
                if (ts.TotalMilliseconds >= 0)
                    System.Threading.Thread.Sleep((int)ts.TotalMilliseconds);

                // The hour is checked again after the sleep.
                if (DateTime.Now.TimeOfDay.Hours == horaExecucao && filaIntegracaoRepository.HasItem2Purge() > 0)
                {
                    logger.Debug(Name, "Iniciando processo de expurgo de registros V7...", null);

                    // Runs only when HasItem2Purge reports at least one row; the removed count is
                    // logged.
                    var result = filaIntegracaoRepository.DeleteItemPurge();
                    logger.Debug(Name, string.Format("Total de registros removido(s) {0}", result), null);
                }

                // Both operands come from nextPurge, so this is always 23 hours, 82,800,000 ms.
                ts = (nextPurge.AddDays(1).AddHours(-1)) - nextPurge;
                System.Threading.Thread.Sleep((int)ts.TotalMilliseconds);

                return true;
            }
            catch (Exception ex)
            {
                logger.Error(Name, "Ocorreu um problema inesperado ao tentar excluir registros V7.", ex, null);

                return false;
            }
        }

        public bool CheckIsProcessed(FilaIntegracaoManager filaIntegracaoManager)
        {
            return filaIntegracaoRepository.CheckIsProcessed(filaIntegracaoManager);
        }
        #endregion


    }
}
