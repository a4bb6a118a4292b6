// Stand-in for the import host's plug-in framework (Telvorix.Psl.Solicitacao.Importacao.Plugin): the
// base class and contracts the request-import plug-ins build on. The host sets Parametros, calls
// Validar, reads the errors back and, when there are none, calls Importar.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

namespace Telvorix.Psl.Solicitacao.Importacao.Plugin
{
    /// <summary>
    /// A request's data, as the host reads it for a plug-in.
    /// </summary>
    public interface ISolicitacaoImportacaoPluginDados
    {
    }

    public interface ISolicitacaoImportacaoPlugin<T> : IDisposable where T : ISolicitacaoImportacaoPluginDados
    {
        NameValueCollection Parametros { get; }
        SolicitacaoImportacaoPluginValidacaoResultado Validar(T dados);
        void Importar(T dados);
    }

    public abstract class SolicitacaoImportacaoPluginBase<T> : ISolicitacaoImportacaoPlugin<T> where T : ISolicitacaoImportacaoPluginDados
    {
        /// <summary>
        /// The host's parameters by name; a name the host did not set gives null.
        /// </summary>
        public NameValueCollection Parametros { get; } = new NameValueCollection();

        public abstract SolicitacaoImportacaoPluginValidacaoResultado Validar(T dados);

        public abstract void Importar(T dados);

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }

    public class SolicitacaoImportacaoPluginValidacaoResultado
    {
        public SolicitacaoImportacaoPluginValidacaoResultado(IEnumerable<string> erros)
        {
            Erros = erros.ToList();
        }

        public IReadOnlyList<string> Erros { get; }

        public bool Valido => Erros.Count == 0;
    }

    /// <summary>
    /// An import stopped on purpose (by the user), which the host reports apart from failures.
    /// </summary>
    public class ImportacaoInterrompidaException : Exception
    {
        public ImportacaoInterrompidaException(string message) : base(message)
        {
        }
    }
}
