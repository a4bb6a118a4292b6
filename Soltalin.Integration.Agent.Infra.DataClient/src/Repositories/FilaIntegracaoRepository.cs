/*
 * Reads and updates rows of the FilaIntegracao queue table through the static DataHelper, using
 * SQL built mostly with string.Format. Rows whose CadastroId is the ESocial value go through their
 * own read and count methods, and all other rows go through the general ones. The read methods
 * page with nested TOP queries, and the ChangeStatus methods move rows between Status values. For
 * example, ChangeStatusSuccess(long, Guid) stores a TransacaoUid with Status 1, and
 * GetItemsToMonitor and Get later find rows by that value. The constructor queries the Versao
 * table at once, so every instance touches the database when it is built.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using Soltalin.Integration.Agent.CrossCutting.IoC;
using Soltalin.Integration.Agent.Domain.Entities.Integracao;
using Soltalin.Integration.Agent.Domain.Interfaces.Repository.Integracao.Client;
using Soltalin.Integration.Agent.Domain.ValueObjects;
using Soltalin.Integration.Agent.Domain.ValueObjects.Enum;

namespace Soltalin.Integration.Agent.Infra.DataClient.Repositories
{
    /// <summary>
    /// Holds no connection or other resource of its own, which is why Dispose is empty.
    /// </summary>
    public sealed class FilaIntegracaoRepository : IFilaIntegracaoRepository, IDisposable
    {
        #region Properties

        /// <summary>
        /// Highest value in the Versao table. GetItemsToIntegrate reads the Prioridade,
        /// ChavePrioridade and Versao columns only when this is above 6.
        /// </summary>
        public int Versao { get; set; }

        #endregion

        #region Constructor

        public FilaIntegracaoRepository()
        {
            // Set before Init so that a failed query leaves the value at 0, which keeps the extra
            // columns out of GetItemsToIntegrate.
            Versao = 0;
            Init();
        }

        #endregion

        /// <summary>
        /// Any exception is swallowed, so Versao keeps whatever value it had before the call.
        /// </summary>
        public void Init()
        {
            try
            {
                var sql = "SELECT MAX( V.Versao) FROM Versao V";

                Versao = DataHelper.Get<int>(sql);
            }
            catch (Exception)
            {                
            }
        }

        #region Methods

        /// <summary>
        /// Returns Status 0 rows from every CadastroId except ESocial. Each call pages again from
        /// the first row, so the same page number can return different rows once statuses change
        /// between calls.
        /// </summary>
        public IEnumerable<FilaIntegracao> GetItemsToIntegrate(int page)
        {
            // The inner TOP takes the first PagingConfig*(page+1) ids in ascending order. The
            // middle TOP takes the last PagingConfig of those by reading them in descending
            // order. The outer ORDER BY puts them back in ascending order. For example, with a
            // size of 50 and page 2, the inner query takes 150 ids and the page holds ids 101 to
            // 150. NewId() gives each row a new TransacaoUid on every read. That value is not
            // stored until a ChangeStatusSuccess call writes it.
            return DataHelper.List<FilaIntegracao>(string.Format(@"Select F.FilaIntegracaoId,  F.ProEmpId, CodigoCol EmpresaLicenciadaCodigoCol, F.DataInclusao,F.DataAtualizacao, F.CadastroId,F.Codigo,F.Status,F.Acao,F.TipoMensagem,F.Mensagem,F.ProempV7, NewId() TransacaoUid {0}
FROM FilaIntegracao F INNER JOIN 
(
	SELECT
		partion.FilaIntegracaoId
	FROM (
		SELECT TOP  {1}
			filter.FilaIntegracaoId
		FROM (
			SELECT TOP {2}
				Fila.FilaIntegracaoId
			FROM
				FilaIntegracao Fila
			WHERE
				Fila.Status = {3}
            AND 
                CadastroId != {4}
			
			ORDER BY
				Fila.FilaIntegracaoId, Fila.DataAtualizacao) filter
	ORDER BY filter.FilaIntegracaoId DESC) partion
	) source
	ON F.FilaIntegracaoId = source.FilaIntegracaoId
    ORDER BY F.FilaIntegracaoId;", (Versao > 6 ? ",Prioridade,ChavePrioridade,Versao" : string.Empty), ServiceConfig.PagingConfig, ServiceConfig.PagingConfig * (page + 1), 0, Convert.ToInt32(Cadastro.ESocial)));
        }

        /// <summary>
        /// Uses the same windowing as GetItemsToIntegrate, with pages of PagingConfigMonitor. The
        /// difference is that it reads Status 1, which is the value ChangeStatusSuccess(long, Guid)
        /// writes, and it returns only the stored TransacaoUid.
        /// </summary>
        public IEnumerable<Guid> GetItemsToMonitor(int page)
        {
            return DataHelper.List<Guid>(string.Format(@"Select F.TransacaoUid  
FROM FilaIntegracao F INNER JOIN 
(
	SELECT
		partion.FilaIntegracaoId
	FROM (
		SELECT TOP  {0}
			filter.FilaIntegracaoId
		FROM (
			SELECT TOP {1}
				Fila.FilaIntegracaoId
			FROM
				FilaIntegracao Fila
			WHERE
				Fila.Status = {2}
            AND 
                CadastroId != {3}
			
			ORDER BY
				Fila.FilaIntegracaoId, Fila.DataAtualizacao) filter
	ORDER BY filter.FilaIntegracaoId DESC) partion
	) source
	ON F.FilaIntegracaoId = source.FilaIntegracaoId
    ORDER BY F.FilaIntegracaoId;", ServiceConfig.PagingConfigMonitor, ServiceConfig.PagingConfigMonitor * (page + 1), 1, Convert.ToInt32(Cadastro.ESocial)));
        }

        /// <summary>
        /// Counts the rows that GetItemsToMonitor pages through: Status 1, excluding ESocial.
        /// </summary>
        public int GetAllItemsToMonitor()
        {
            return DataHelper.Get<int>(string.Format("Select Count(1) from FilaIntegracao WHERE Status={0}  and CadastroId != {1}", 1, Convert.ToInt32(Cadastro.ESocial)));
        }

        /// <summary>
        /// The ids are joined into an IN list, so ids 5 and 7 give "IN ( 5,7)". A null status
        /// writes Status=status, which assigns the column to itself, so only DataAtualizacao and
        /// Retorno change. Retorno is passed as a parameter rather than formatted into the text.
        /// </summary>
        public int ChangeStatusError(IEnumerable<long> filaIntegracaoIds, Status? status, string retorno)
        {
            var sql = string.Format("Update FilaIntegracao set Status={0}, DataAtualizacao = NOW(), Retorno=?\r\n                                 where FilaIntegracaoId IN ( {1})", (status.HasValue ? ((int)status).ToString() : "status"), string.Join(",", filaIntegracaoIds));
            var dbparameter = DataHelper.CreateParameter("Retorno", retorno);

            return DataHelper.Execute(sql, dbparameter);
        }

        /// <summary>
        /// Sets Status 1 and stores the Guid, leaving DataAtualizacao and Retorno unchanged. This
        /// is the state that the monitor queries read.
        /// </summary>
        public int ChangeStatusSuccess(long filaIntegracaoId, Guid transacaoUid)
        {
            var sql = string.Format(@"Update FilaIntegracao set Status={0}, TransacaoUid = '{1}' where FilaIntegracaoId={2}", 1, transacaoUid, filaIntegracaoId);

            return DataHelper.Execute(sql);
        }

        /// <summary>
        /// Reads only CadastroId, Codigo and ProEmpId. TOP 1 keeps one row even if several rows
        /// share the Guid.
        /// </summary>
        public FilaIntegracao Get(Guid transacaoUid)
        {
            var sql = string.Format(@"SELECT TOP 1 CadastroId, Codigo, ProEmpId as ProEmpId FROM FilaIntegracao  WHERE TransacaoUid = '{0}'", transacaoUid);
            return DataHelper.Get<FilaIntegracao>(sql);
        }

        /// <summary>
        /// Matches by TransacaoUid, so every row carrying that Guid is updated. The ? markers
        /// appear as Retorno then TransacaoUid, the same order in which the parameters are passed.
        /// </summary>
        public int ChangeStatusSuccess(Guid transacaoUid, Status status, string retorno)
        {
            var sql = string.Format(@"Update FilaIntegracao set Status={0}, Retorno=?  WHERE TransacaoUid=?", (int)status);
            var dbparamRetorno = DataHelper.CreateParameter("Retorno", retorno);
            var dbparamTransacaoUid = DataHelper.CreateParameter("TransacaoUid", transacaoUid);

            return DataHelper.Execute(sql,dbparamRetorno, dbparamTransacaoUid);
        }

        public int ChangeStatusError(IEnumerable<Guid> transacaoUid, Status? status, string retorno)
        {
            // Each Guid is quoted with its default string form, giving an IN list such as
            // 'a…','b…'.
            var filaIntegracaoIds =
                transacaoUid.Select(g => string.Format("'{0}'", g)).ToArray();

            var sql = string.Format("Update FilaIntegracao set Status={0}, DataAtualizacao = NOW(), Retorno = ?   where TransacaoUid IN ({1})", (status.HasValue ? ((int)status).ToString() : "status"), string.Join(",", filaIntegracaoIds));
            var dbparameter = DataHelper.CreateParameter("Retorno", retorno);

            return DataHelper.Execute(sql, dbparameter);
        }

        /// <summary>
        /// Deletes Confirmado and Erro rows older than DaysForPurgeFinalizedAndErrors, and
        /// ProcessadoAdvertencia rows older than DaysForPurgeWarnings. For example, with values of
        /// 30 and 7, an Erro row updated 10 days ago stays and a warning row updated 10 days ago is
        /// removed.
        /// </summary>
        public int RemoveAll(ConfigPurge configPurge)
        {
            return DataHelper.Execute(string.Format("DELETE FROM FilaIntegracao WHERE (Status in ({0} , {1}) AND DataAtualizacao <= DateAdd(day, -{2}, NOW())) or (Status = {3} AND DataAtualizacao <= DateAdd(day, -{4}, NOW()))", (int)Status.Confirmado, (int)Status.Erro, configPurge.DaysForPurgeFinalizedAndErrors, (int)Status.ProcessadoAdvertencia, configPurge.DaysForPurgeWarnings));
        }

        /// <summary>
        /// Uses the same predicate as RemoveAll, so the count equals the number of rows that
        /// RemoveAll would delete at that moment.
        /// </summary>
        public int HasItemForPurge(ConfigPurge configPurge)
        {
            return DataHelper.Get<int>(string.Format("SELECT count(1) FROM FilaIntegracao WHERE (Status IN ({0} , {1}) AND DataAtualizacao <= DateAdd(day, -{2}, NOW())) OR (Status = {3} AND DataAtualizacao <= DateAdd(day, -{4}, NOW()))", (int)Status.Confirmado, (int)Status.Erro, configPurge.DaysForPurgeFinalizedAndErrors, (int)Status.ProcessadoAdvertencia, configPurge.DaysForPurgeWarnings));
        }

        /// <summary>
        /// Counts Status.Pendente rows outside ESocial.
        /// </summary>
        public int GetAllItemsToIntegrate()
        {
            return DataHelper.Get<int>(string.Format(@"SELECT Count(1)
                    FROM FilaIntegracao 
                    WHERE Status = {0}  and CadastroId != {1}", (int)Status.Pendente, Convert.ToInt32(Cadastro.ESocial)));
        }

        /// <summary>
        /// Pages ESocial rows in Status 1 with the same TOP windowing, but filters through an IN
        /// subquery. Unlike the general query, it also reads Retorno, Digest and UsuarioId, and
        /// always includes them whatever the Versao value. TransacaoUid is again a new NewId() on
        /// every read.
        /// </summary>
        public IEnumerable<FilaIntegracaoESocial> GetItemsToIntegrateESocial(int page)
        {
            return DataHelper.List<FilaIntegracaoESocial>(string.Format(@"Select F.FilaIntegracaoId,  F.ProEmpId, CodigoCol EmpresaLicenciadaCodigoCol, F.CadastroId,F.Codigo,F.DataInclusao,F.DataAtualizacao,F.Status,F.Acao,F.TipoMensagem,F.Mensagem,F.Retorno,F.Digest,F.ProempV7, F.UsuarioId , NewId() TransacaoUid
from FilaIntegracao F Where F.FilaIntegracaoId in(
	Select
		partion.FilaIntegracaoId
	from (
		Select top {0}
			filter.FilaIntegracaoId
		from (
			Select Top {1}
				Fila.FilaIntegracaoId
			from
				FilaIntegracao Fila
			WHERE
				Fila.Status = {2}
            and
                CadastroId = {3}
			Order By
				Fila.FilaIntegracaoId) filter
	order by filter.FilaIntegracaoId desc) partion)
order By F.FilaIntegracaoId;",
            ServiceConfig.PagingConfig, ServiceConfig.PagingConfig * (page + 1), 1, Convert.ToInt32(Cadastro.ESocial)));
        }

        /// <summary>
        /// Pages ESocial rows in any of the four in-flight eSocial statuses, reading only
        /// FilaIntegracaoId, TransacaoUid and UsuarioId.
        /// </summary>
        public IEnumerable<FilaIntegracaoESocial> GetItemsToMonitorESocial(int page)
        {
            return DataHelper.List<FilaIntegracaoESocial>(string.Format(@"Select   F.FilaIntegracaoId,  F.TransacaoUid , F.UsuarioId
from FilaIntegracao F Where F.FilaIntegracaoId in(
	Select
		partion.FilaIntegracaoId
	from (
		Select top {0}
			filter.FilaIntegracaoId
		from (
			Select Top {1}
				Fila.FilaIntegracaoId
			from
				FilaIntegracao Fila
			WHERE
				Fila.Status  in ({2}, {3}, {4}, {5}) 
            and 
                CadastroId = {6}
			
			Order By
				Fila.FilaIntegracaoId, Fila.DataAtualizacao) filter
	order by filter.FilaIntegracaoId desc) partion)
order By F.FilaIntegracaoId;",
          ServiceConfig.PagingConfigMonitor, ServiceConfig.PagingConfigMonitor * (page + 1), (int)Status.ESocialGerarArquivo, (int)Status.ESocialEnviado, (int)Status.ESocialConsultaLote, (int)Status.ESocialConsultaRecibo, Convert.ToInt32(Cadastro.ESocial)));
        }

        /// <summary>
        /// Counts the same rows that GetItemsToMonitorESocial pages through.
        /// </summary>
        public int GetAllItemsToMonitorESocial()
        {
            return DataHelper.Get<int>(string.Format("Select Count(1) from FilaIntegracao WHERE Status in ({0}, {1}, {2}, {3})  and CadastroId = {4}", (int)Status.ESocialGerarArquivo, (int)Status.ESocialEnviado, (int)Status.ESocialConsultaLote, (int)Status.ESocialConsultaRecibo, Convert.ToInt32(Cadastro.ESocial)));
        }

        /// <summary>
        /// Counts ESocial rows in ESocialAguardandoEnvioLote.
        /// </summary>
        public int GetAllItemsToIntegrateESocial()
        {
            return DataHelper.Get<int>(string.Format(@"SELECT Count(1)
                    FROM FilaIntegracao 
                    WHERE Status = {0} and CadastroId = {1}", (int)Status.ESocialAguardandoEnvioLote, Convert.ToInt32(Cadastro.ESocial)));
        }

        /// <summary>
        /// Touches only DataAtualizacao and Retorno, leaving Status as it was.
        /// </summary>
        public int ChangeStatus(long filaIntegracaoId, string retorno)
        {
            var sql = string.Format(@"Update FilaIntegracao set  DataAtualizacao = NOW(), Retorno = ?  where FilaIntegracaoId = {0}", filaIntegracaoId);
            var param = DataHelper.CreateParameter("Retorno", retorno);

            return DataHelper.Execute(sql, param);
        }

        /// <summary>
        /// Takes the status as a raw int rather than the Status enum and writes it unchecked.
        /// </summary>
        public int ChangeStatus(long filaIntegracaoId, int statusESocial, string retorno)
        {
            var sql = string.Format(@"Update FilaIntegracao set Status = {0}, DataAtualizacao = NOW(), Retorno = ? where FilaIntegracaoId = {1}", statusESocial, filaIntegracaoId);
            var param = DataHelper.CreateParameter("Retorno", retorno);

            return DataHelper.Execute(sql, param);
        }

        /// <summary>
        /// Sets status, TransacaoUid and Retorno, but unlike the overload above it leaves
        /// DataAtualizacao unchanged.
        /// </summary>
        public int ChangeStatus(long filaIntegracaoId, int statusESocial, Guid transacaoUid, string retorno)
        {
            var sql = string.Format(@"Update FilaIntegracao set Status = {0}, TransacaoUid = '{1}' , Retorno = ?  where FilaIntegracaoId = {2}", statusESocial, transacaoUid, filaIntegracaoId);
            var param = DataHelper.CreateParameter("Retorno", retorno);

            return DataHelper.Execute(sql, param);
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// Matches by id and binds both Retorno and TransacaoUid as parameters, in the order their
        /// ? markers appear.
        /// </summary>
        public int ChangeStatusSuccess(long filaIntegracaoId, Guid transacaoUid, Status status, string retorno)
        {
            var sql = string.Format(@"Update FilaIntegracao set Status={0}, Retorno=?, TransacaoUid=? where FilaIntegracaoId = {1}", (int)status, filaIntegracaoId);
            var dbparamRetorno = DataHelper.CreateParameter("Retorno", retorno);
            var dbparamTransacaoUid = DataHelper.CreateParameter("TransacaoUid", transacaoUid);

            return DataHelper.Execute(sql, dbparamRetorno, dbparamTransacaoUid);
        }

        /// <summary>
        /// Deletes one row by id and discards the affected-row count.
        /// </summary>
        public void Remove(long filaIntegracaoId)
        {
            var sql = string.Format(@"Delete FilaIntegracao where FilaIntegracaoId={0}", filaIntegracaoId);

            DataHelper.Execute(sql);
        }

        #endregion Methods
    }
}
