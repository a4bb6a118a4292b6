// Stand-in for the maker's Btrieve client (Telvorix.Core.Data.BtrieveClient). The real client is
// licence-keyed; this one refuses every key, so no Btrieve file is ever read through it.
using System;
using System.Data;

namespace Telvorix.Core.Data.BtrieveClient.Config
{
    public class BtrOptions
    {
        public string Path { get; set; }
        public string PathConfig { get; set; }
        public string Template { get; set; }
    }
}

namespace Telvorix.Core.Data.BtrieveClient
{
    using Telvorix.Core.Data.BtrieveClient.Config;

    public sealed class ContextManager : IDisposable
    {
        public void Dispose()
        {
        }
    }

    public sealed class BtrManager
    {
        private BtrManager()
        {
        }

        public static BtrManager Initialize(BtrOptions options, ContextManager context, string licenseKey)
        {
            throw new UnauthorizedAccessException("Chave de licença do cliente Btrieve recusada.");
        }

        public DataTable ExecuteReader(string sql)
        {
            throw new InvalidOperationException("Cliente Btrieve não inicializado.");
        }
    }
}
