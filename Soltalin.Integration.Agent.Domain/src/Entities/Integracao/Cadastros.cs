/*
 * Row that CadastroService.Change upserts, keyed by CadastroId.
 */
using System;

namespace Soltalin.Integration.Agent.Domain.Entities.Integracao
{
    public class Cadastros
    {
        public Cadastros()
        {

        }
        public int CadastroId { get; set; }
        public string Nome { get; set; }
        public bool Principal { get; set; }
        public bool PossuiProemp { get; set; }
        /// <summary>
        /// On an existing row Change copies only Nome, DataAtualizacao and this flag, so Principal
        /// and PossuiProemp keep their stored values.
        /// </summary>
        public bool IntegrarPortal { get; set; }
        public DateTime? DataAtualizacao { get; set; }
    }

}
