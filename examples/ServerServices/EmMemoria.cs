using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Soltalin.Integration.Agent.Domain.Entities.Integracao;
using Soltalin.Integration.Agent.Domain.Interfaces.Repository.Integracao.Server;
using Soltalin.Integration.Agent.Domain.Interfaces.Services.Integracao.Server;
using Soltalin.Integration.Agent.Domain.ValueObjects;
using Soltalin.Integration.Agent.Domain.ValueObjects.Enum;

namespace Soltalin.Integration.Agent.Examples
{
    /// <summary>
    /// The server's queue table, in memory: what the caller of the server services hands in.
    /// </summary>
    public class FilaIntegracaoRepositoryEmMemoria : IFilaIntegracaoRepository
    {
        /// <summary>
        /// Add writes through the indexer, so adding an id a second time replaces the earlier item
        /// instead of failing.
        /// </summary>
        public ConcurrentDictionary<long, FilaIntegracao> Itens { get; } = new ConcurrentDictionary<long, FilaIntegracao>();
        public ConcurrentQueue<long> Verificados { get; } = new ConcurrentQueue<long>();

        public void Add(FilaIntegracao item) => Itens[item.FilaIntegracaoId] = item;

        /// <summary>
        /// MemberwiseClone reached through reflection gives a shallow copy: scalar fields are
        /// copied, but reference fields such as the Mensagem byte array stay shared with the stored
        /// item.
        /// </summary>
        private static FilaIntegracao Copia(FilaIntegracao item) => (FilaIntegracao)typeof(object).GetMethod("MemberwiseClone", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(item, null);

        /// <summary>
        /// Processado and Erro are the final states: the purge counts and removes only these, and
        /// CheckIsProcessed treats every other status as still pending.
        /// </summary>
        private static bool Final(FilaIntegracao item) => item.Status == Status.Processado || item.Status == Status.Erro;

        public bool HasEmpresaLicenciadaCodigoColNull() => Itens.Values.Any(i => i.EmpresaLicenciadaCodigoCol == null);
        public void UpdateEmpresaLicenciadaCodigoColNull(long filaIntegracaoId, string empresaLicenciadaCodigoCol) => Itens[filaIntegracaoId].EmpresaLicenciadaCodigoCol = empresaLicenciadaCodigoCol;
        /// <summary>
        /// An empty codigos list means no filter. Null codes are skipped and each code is returned
        /// once; for example, items with "000123", "000123" and null give just "000123".
        /// </summary>
        public IEnumerable<string> GetEmpresasLicenciadas(params string[] codigos) => Itens.Values.Select(i => i.EmpresaLicenciadaCodigoCol).Where(c => c != null && (codigos.Length == 0 || codigos.Contains(c))).Distinct();
        public void Success(long filaIntegracaoId) => Itens[filaIntegracaoId].Status = Status.Processado;
        public void Processing(long filaIntegracaoId) => Itens[filaIntegracaoId].Status = Status.Processing;
        /// <summary>
        /// An unknown id gives null here, while the update methods throw for one.
        /// </summary>
        public FilaIntegracao Get(long filaIntegracaoId) => Itens.TryGetValue(filaIntegracaoId, out var item) ? Copia(item) : null;
        public IEnumerable<FilaIntegracao> GetEmpresaLicenciadaCodigoColNull() => Itens.Values.Where(i => i.EmpresaLicenciadaCodigoCol == null).Select(Copia).ToList();
        public void UpdateQuantidadeTentativas(long filaIntegracaoId) => Itens[filaIntegracaoId].QuantidadeTentativas++;
        public int HasItem2Purge() => Itens.Values.Count(Final);
        public void Dispose() { }

        public void Error(long filaIntegracaoId, string retorno)
        {
            Itens[filaIntegracaoId].Status = Status.Erro;
            Itens[filaIntegracaoId].Retorno = retorno;
        }

        /// <summary>
        /// ToList takes a snapshot before removing. The count includes only the removals that
        /// succeed, so an item that something else deleted in the meantime is not counted.
        /// </summary>
        public int DeleteItemPurge() => Itens.Values.Where(Final).ToList().Count(i => Itens.TryRemove(i.FilaIntegracaoId, out _));

        /// <summary>
        /// True while an item of the same priority key with a lower priority is still unfinished.
        /// </summary>
        public bool CheckIsProcessed(FilaIntegracaoManager item)
        {
            // Every call is recorded, repeats included; the program waits until id 11 appears
            // twice, which shows it was checked again after first being held back.
            Verificados.Enqueue(item.FilaIntegracaoId);
            // Example: item 11 (key "K", priority 2) is held while item 10 (key "K", priority 1)
            // is still Sent. Once 10 is Processado, nothing lower on "K" is unfinished and the
            // call returns false.
            return Itens.Values.Any(i => i.ChavePrioridade == item.ChavePrioridade && i.Prioridade < item.Prioridade && !Final(i));
        }
    }

    public class ProcessamentoIntegracaoRepositoryEmMemoria : IProcessamentoIntegracaoRepository
    {
        public ConcurrentDictionary<int, ProcessamentoIntegracao> Empresas { get; } = new ConcurrentDictionary<int, ProcessamentoIntegracao>();
        public DateTime? UltimoProcessamento { get; private set; }

        public bool Any(int empresaLicenciadaId) => Empresas.ContainsKey(empresaLicenciadaId);
        /// <summary>
        /// TryAdd leaves an existing company's record, and its UltimaIntegracao, as it was.
        /// </summary>
        public void Add(int empresaLicenciadaId) => Empresas.TryAdd(empresaLicenciadaId, new ProcessamentoIntegracao { EmpresaLicenciadaId = empresaLicenciadaId });
        /// <summary>
        /// GetOrAdd creates the record when it is missing, so the timestamp is set even without an
        /// earlier Add.
        /// </summary>
        public void AtualizaDataRegistro(int empresaLicenciadaId) => Empresas.GetOrAdd(empresaLicenciadaId, id => new ProcessamentoIntegracao { EmpresaLicenciadaId = id }).UltimaIntegracao = DateTime.Now;
        public void AtualizaUltimoProcessamento() => UltimoProcessamento = DateTime.Now;
        public void Dispose() { }
    }

    /// <summary>
    /// Integrates an item by its code: "R…" asks to go back to the queue, "F…" fails, any other
    /// succeeds for the licensed company its COL number names.
    /// </summary>
    public class EntidadeServiceExemplo : IIntegrationEntityService
    {
        public Result<IntegrationResult> Create(FilaIntegracao item)
        {
            if (item.Codigo.StartsWith("R"))
                return new Result<IntegrationResult>("Destino ocupado, tente mais tarde.") { Value = new IntegrationResult(true) };
            if (item.Codigo.StartsWith("F"))
                return new Result<IntegrationResult>("Cadastro inválido.");
            // The COL code becomes the company number, so "000123" gives 123, the key the program
            // later reads from Empresas. Text that is not a number gives 0.
            return Result.Success(new IntegrationResult(int.TryParse(item.EmpresaLicenciadaCodigoCol, out var empresa) ? empresa : 0));
        }
    }
}
