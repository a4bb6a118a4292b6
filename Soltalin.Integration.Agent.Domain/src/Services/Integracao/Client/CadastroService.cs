/*
 * Keeps stored Cadastros rows in step with incoming ones: Change upserts one row, DisableModule
 * and GetNumCol pass straight through to their repositories, and NextUpdate tells whether the
 * stored next-update time has passed. Both repositories must be non-null at construction.
 */
using System;
using Soltalin.Integration.Agent.Domain.Entities.Integracao;
using Soltalin.Integration.Agent.Domain.Interfaces.Repository.Integracao.Client;
using Soltalin.Integration.Agent.Domain.Interfaces.Services.Integracao.Client;
using Soltalin.Integration.Agent.Domain.ValueObjects;

namespace Soltalin.Integration.Agent.Domain.Services.Integracao.Client
{
    public class CadastroService : ICadastroService
    {
        private readonly ICadastroRepository cadastroRepository;
        private readonly IEmpresaLicenciadaRepository empresaLicenciadaRepository;

        public CadastroService(ICadastroRepository cadastroRepository, IEmpresaLicenciadaRepository empresaLicenciadaRepository)
        {
            if (cadastroRepository == null)
                throw new ArgumentNullException("cadastroRepository");

            if (empresaLicenciadaRepository == null)
                throw new ArgumentNullException("empresaLicenciadaRepository");

            this.cadastroRepository = cadastroRepository;
            this.empresaLicenciadaRepository = empresaLicenciadaRepository;
        }

        /// <summary>
        /// Upsert by CadastroId; a null cadastro throws a NullReferenceException when CadastroId is
        /// read, before any repository write.
        /// </summary>
        public void Change(Cadastros cadastro)
        {
            if (cadastroRepository.Exists(cadastro.CadastroId))
            {
                // The stored entity is loaded and edited, rather than the argument being written
                // whole, so the fields not copied below keep their stored values.
                Cadastros dbEtt = cadastroRepository.Get(cadastro.CadastroId);
                dbEtt.Nome = cadastro.Nome;
                dbEtt.DataAtualizacao = cadastro.DataAtualizacao;
                dbEtt.IntegrarPortal = cadastro.IntegrarPortal;

                cadastroRepository.Update(cadastro.CadastroId, dbEtt);
            }
            else
                cadastroRepository.Create(cadastro);
        }

        public void DisableModule()
        {
            cadastroRepository.DisableModules();
        }

        public string GetNumCol()
        {
            return empresaLicenciadaRepository.GetCode();
        }

        /// <summary>
        /// True when no next-update time is stored; otherwise true only once that time is earlier
        /// than the local DateTime.Now.
        /// </summary>
        public bool NextUpdate()
        {
            var next = cadastroRepository.GetNextUpdate();
            return next.HasValue ? next < DateTime.Now : true;
        }
    }
}
