/*
 * Reads and writes rows of the Cadastro table through DataHelper, adapting to whether the schema
 * has the IntegrarPortal and DataAtualizacao columns. Create, Update and GetNextUpdate each call
 * HasFieldInPervasive first and pick a column list to match, so each of those calls costs an extra
 * catalog query. Commands use positional ? placeholders, so parameters bind by their order in the
 * list, not by name.
 */
using Soltalin.Integration.Agent.Domain.Entities.Integracao;
using Soltalin.Integration.Agent.Domain.Interfaces.Repository.Integracao.Client;
using Soltalin.Integration.Agent.Infra.DataClient;
using System;
using System.Collections.Generic;

namespace Soltalin.Integration.Agent.Infra.DataClient.Repositories
{
    public class CadastroRepository : ICadastroRepository
    {
        public bool Create(Cadastros entity)
        {
            // This order must follow the column list of either INSERT, since the ? markers are
            // matched by position; the two optional parameters are appended only in the extended
            // branch.
            var parametros = new List<System.Data.Common.DbParameter>{
                DataHelper.CreateParameter("CadastroId", entity.CadastroId, System.Data.DbType.Int32),
                DataHelper.CreateParameter("Nome", entity.Nome),
                DataHelper.CreateParameter("Principal", entity.Principal, System.Data.DbType.Boolean),
                DataHelper.CreateParameter("PossuiProemp", entity.PossuiProemp, System.Data.DbType.Boolean)
            };

            string comandoInsert = "";
            if (HasFieldInPervasive())
            {
                comandoInsert = @"INSERT INTO Cadastro (CadastroId, Nome, Principal, PossuiProemp, IntegrarPortal, DataAtualizacao)
                                        VALUES (?, ?, ?, ?, ?, ?)";

                parametros.Add(DataHelper.CreateParameter("IntegrarPortal", entity.IntegrarPortal, System.Data.DbType.Boolean));
                parametros.Add(DataHelper.CreateParameter("DataAtualizacao", entity.DataAtualizacao, System.Data.DbType.DateTime));
            }
            else
            {
                comandoInsert = @"INSERT INTO Cadastro (CadastroId, Nome, Principal, PossuiProemp)
                                        VALUES (?, ?, ?, ?)";
            }

            // True when at least one row was inserted.
            return DataHelper.Execute(comandoInsert, parametros.ToArray()) > 0;
        }

        public void DisableModules()
        {
            // Clears IntegrarPortal on every row, with no WHERE clause, and does not check first
            // whether the column exists.
            DataHelper.Execute("UPDATE Cadastro SET IntegrarPortal = 0;");
        }

        public bool Exists(int cadastroId)
        {
            // The id is an int, so interpolation puts only digits and possibly a minus sign into
            // the SQL text.
            return DataHelper.Get<int>($"select count(1) from Cadastro where cadastroid = {cadastroId}") > 0;
        }

        public Cadastros Get(int cadastroId)
        {
            return DataHelper.Get<Cadastros>($"select * from Cadastro where cadastroid = {cadastroId}");
        }

        public IEnumerable<Cadastros> GetAll()
        {
            return DataHelper.List<Cadastros>("select * from Cadastro;");
        }

        public DateTime? GetNextUpdate()
        {
            // With the extended columns, the latest DataAtualizacao across all rows is returned;
            // without them, the result is one day from now, so a call at 10:00 yields 10:00 the
            // next day.
            if (HasFieldInPervasive())
                return DataHelper.Get<Cadastros>("SELECT max(DataAtualizacao) DataAtualizacao FROM Cadastro;").DataAtualizacao;

            return DateTime.Now.AddDays(1);
        }

        public bool Update(int cadastroId, Cadastros entity)
        {
            // CadastroId is left out here and appended last, after any optional columns, because
            // its ? sits in the WHERE clause at the end of both commands.
            var parametros = new List<System.Data.Common.DbParameter>{
                    DataHelper.CreateParameter("Nome", entity.Nome),
                    DataHelper.CreateParameter("Principal", entity.Principal, System.Data.DbType.Boolean),
                    DataHelper.CreateParameter("PossuiProemp", entity.PossuiProemp, System.Data.DbType.Boolean)
                };

            string comandoUpdate = "";
            if (HasFieldInPervasive())
            {
                comandoUpdate = @"UPDATE Cadastro SET 
                	Nome = ?,
                	Principal = ?,
                	PossuiProemp = ?,
                	IntegrarPortal = ?,
                	DataAtualizacao = ?
                    WHERE CadastroId = ?";

                parametros.Add(DataHelper.CreateParameter("IntegrarPortal", entity.IntegrarPortal, System.Data.DbType.Boolean));
                parametros.Add(DataHelper.CreateParameter("DataAtualizacao", entity.DataAtualizacao, System.Data.DbType.DateTime));
            }
            else
            {
                comandoUpdate = @"UPDATE Cadastro
                 SET Nome = ?,
                	Principal = ?,
                	PossuiProemp = ?
                    WHERE CadastroId = ?";
            }
            parametros.Add(DataHelper.CreateParameter("CadastroId", entity.CadastroId, System.Data.DbType.Int32));


            return DataHelper.Execute(comandoUpdate, parametros.ToArray()) > 0;
        }

        private bool HasFieldInPervasive()
        {
            // X$Field is the Pervasive field catalog; the count spans every table in it and must
            // exceed one, so one matching row gives false, while both names present give at least
            // two.
            return DataHelper.Get<int>("Select count(1) from X$Field WHERE Xe$Name='IntegrarPortal' or Xe$Name='DataAtualizacao';") > 1;
        }
    }
}
