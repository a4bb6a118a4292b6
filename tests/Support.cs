using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Mono.Data.Sqlite;
using Soltalin.Integration.Agent.CrossCutting.IoC;
using Soltalin.Integration.Agent.CrossCutting.IoC.Common;
using Soltalin.Integration.Agent.Domain.Services.Integracao.Client;
using Soltalin.Integration.Agent.Infra.DataClient.Repositories;
using Soltalin.Integration.Server.StandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Soltalin.Integration.Agent.Tests
{
    /// <summary>
    /// Records every entry, so a test can see what the code logged.
    /// </summary>
    public class ListLogger : ILogger
    {
        /// <summary>
        /// A concurrent queue, because agents log from their own threads while the test reads the
        /// entries.
        /// </summary>
        public ConcurrentQueue<string> Entries { get; } = new ConcurrentQueue<string>();
        public bool ShowDebug { get; set; } = true;

        /// <summary>
        /// Each entry starts with its level, so the level is matched as a prefix; the text may
        /// appear anywhere, including inside an exception's ToString output.
        /// </summary>
        public bool Has(string level, string text) => Entries.Any(e => e.StartsWith(level) && e.Contains(text));

        public void Debug(string caller, string details, IDictionary<string, string> properties = null) => Entries.Enqueue($"DEBUG {caller}: {details}");
        /// <summary>
        /// The exception is written with ToString, so its type, message and inner exceptions can
        /// all be searched.
        /// </summary>
        public void Error(string caller, Exception exception, IDictionary<string, string> properties = null) => Entries.Enqueue($"ERROR {caller}: {exception}");
        public void Error(string caller, string details) => Entries.Enqueue($"ERROR {caller}: {details}");
        public void Error(string caller, string details, Exception exception, IDictionary<string, string> properties = null) => Entries.Enqueue($"ERROR {caller}: {details} {exception}");
        public void Warning(string caller, string details, IDictionary<string, string> properties = null) => Entries.Enqueue($"WARN {caller}: {details}");
        public void Info(string caller, string details, IDictionary<string, string> properties = null) => Entries.Enqueue($"INFO {caller}: {details}");
        public void Info(string caller, string details) => Entries.Enqueue($"INFO {caller}: {details}");
        public void Flush() { }
        /// <summary>
        /// This logger ignores properties, so an empty dictionary is enough.
        /// </summary>
        public Dictionary<string, string> ConvertEntityInProperties<TEntity>(TEntity entity) where TEntity : class => new Dictionary<string, string>();
        public void Dispose() { }
    }

    /// <summary>
    /// The ERP database the repositories open (BELVEVIKINT.db beside the tests), made anew from the
    /// shipped schema.
    /// </summary>
    public static class Database
    {
        /// <summary>
        /// Worked out on each access from the current domain's base directory.
        /// </summary>
        public static string File => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "BELVEVIKINT.db");

        public static void Reset()
        {
            // Deleting the file first means no rows from an earlier test survive; running the
            // schema script then creates the file again on the first open.
            if (System.IO.File.Exists(File)) System.IO.File.Delete(File);
            Execute(System.IO.File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "schema.sql")));
        }

        public static void Execute(string sql, params object[] values)
        {
            using (var connection = new SqliteConnection("Data Source=" + File))
            using (var command = new SqliteCommand(sql, connection))
            {
                connection.Open();
                // Values bind in order to the positional ? markers in the SQL.
                foreach (var value in values) command.Parameters.Add(new SqliteParameter { Value = value });
                command.ExecuteNonQuery();
            }
        }

        public static List<object[]> Query(string sql)
        {
            var rows = new List<object[]>();
            using (var connection = new SqliteConnection("Data Source=" + File))
            using (var command = new SqliteCommand(sql, connection))
            {
                connection.Open();
                // Each row becomes an array in which DBNull turns into null and SQLite integers,
                // read as long, turn into int, so tests can compare them with int literals.
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read()) rows.Add(Enumerable.Range(0, reader.FieldCount).Select(i => reader.IsDBNull(i) ? null : reader.GetValue(i) is long l ? (int)l : reader.GetValue(i)).ToArray());
                }
            }
            return rows;
        }

        /// <summary>
        /// Status, Retorno and TransacaoUid of the queue row with this code; null when there is none.
        /// </summary>
        public static object[] Row(string codigo) => Query($"SELECT Status, Retorno, TransacaoUid FROM FilaIntegracao WHERE Codigo = '{codigo}'").SingleOrDefault();

        /// <summary>
        /// A queue row; the message is the JSON envelope root.EmpresaLicenciada.
        /// </summary>
        public static void AddRow(int cadastroId, string codigo, int status, string col = "000123", int tipoMensagem = 3)
        {
            // The doubled braces are literal braces, giving root with EmpresaLicenciada set to col
            // and Entidade holding Codigo set to codigo.
            var mensagem = System.Text.Encoding.UTF8.GetBytes($"{{\"root\":{{\"EmpresaLicenciada\":\"{col}\",\"Entidade\":{{\"Codigo\":\"{codigo}\"}}}}}}");
            // ProEmpId and Acao are fixed at 1; the other columns take the arguments in order.
            Execute("INSERT INTO FilaIntegracao (ProEmpId, CadastroId, Codigo, Status, Acao, TipoMensagem, Mensagem) VALUES (1, ?, ?, ?, 1, ?, ?)", cadastroId, codigo, status, tipoMensagem, mensagem);
        }
    }

    /// <summary>
    /// Reaches into the client agent service and builds the queue service its agents use.
    /// </summary>
    public static class Service
    {
        /// <summary>
        /// The agents IntegrationAgentService built, by name.
        /// </summary>
        public static Dictionary<string, AgentBase> Agents(Client.IntegrationAgentService service) =>
            (Dictionary<string, AgentBase>)typeof(Client.IntegrationAgentService).GetField("_agents", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(service);

        /// <summary>
        /// The queue service over the ERP database, as IntegrationAgentService gives each agent.
        /// </summary>
        public static FilaIntegracaoService Fila(ILogger logger) =>
            new FilaIntegracaoService(new FilaIntegracaoRepository(), new ConfiguracoesCodigosRepository(), new ConfigPurgeRepository(), logger);
    }

    /// <summary>
    /// The integration server stand-in on the configured ServerEndPoint, started once for all tests.
    /// </summary>
    public static class Server
    {
        /// <summary>
        /// Lazy is thread-safe by default, so the server is built and started at most once per
        /// domain.
        /// </summary>
        private static readonly Lazy<IntegrationServer> Instance = new Lazy<IntegrationServer>(() =>
        {
            // Serves on the configured ServerEndPoint with modulos.json from the test directory.
            var server = new IntegrationServer(ServiceConfig.ServerEndPoint, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "modulos.json"));
            server.Start();
            return server;
        });

        /// <summary>
        /// Reading Value starts the server on the first call; later calls do nothing.
        /// </summary>
        public static void Start() => _ = Instance.Value;
    }
}
