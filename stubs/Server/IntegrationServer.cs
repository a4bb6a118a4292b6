// Stand-in for the integration web server, the eSocial API and its token server: one HttpListener on
// the client's ServerEndPoint serving the paths its config names (envio, monitoramento, modulos, the
// eSocial envio and monitoramento, the token endpoint), working from what it receives.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Soltalin.Integration.Agent.CrossCutting.IoC;
using Soltalin.Integration.Agent.Domain.Entities.Integracao;
using Soltalin.Integration.Agent.Domain.ValueObjects;
using Soltalin.Integration.Agent.Domain.ValueObjects.Enum;

namespace Soltalin.Integration.Server.StandIn
{
    public partial class IntegrationServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly Dictionary<string, Func<HttpListenerContext, string, object>> _routes = new Dictionary<string, Func<HttpListenerContext, string, object>>(StringComparer.OrdinalIgnoreCase);
        private readonly ConcurrentDictionary<Guid, JObject> _itens = new ConcurrentDictionary<Guid, JObject>();
        private readonly string _modulosFile;

        public IntegrationServer(string endPoint, string modulosFile)
        {
            _modulosFile = modulosFile;
            _listener.Prefixes.Add(endPoint.EndsWith("/") ? endPoint : endPoint + "/");
            Route("ServerPath", Envio);
            Route("MonitorStatus", Monitoramento);
            Route("Modules", Modulos);
            Route("IdentityTokenEndPoint", Token);
            Route("ServerPathESocial", ESocialEnvio);
            Route("ServerPathMonitorESocial", ESocialMonitoramento);
        }

        public static void Main(string[] args)
        {
            var endPoint = args.Length > 0 ? args[0] : ServiceConfig.ServerEndPoint;
            using (var server = new IntegrationServer(endPoint, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "modulos.json")))
            {
                server.Start();
                Console.WriteLine("Integration server stand-in listening on " + endPoint);
                Thread.Sleep(Timeout.Infinite);
            }
        }

        /// <summary>
        /// Serves the path the setting names; the handler takes the request and its JSON body, and
        /// may set the answer's status code.
        /// </summary>
        private void Route(string setting, Func<HttpListenerContext, string, object> handler)
        {
            var path = ConfigurationManager.AppSettings[setting];
            if (Uri.TryCreate(path, UriKind.Absolute, out var uri)) path = uri.AbsolutePath;
            if (!string.IsNullOrEmpty(path)) _routes["/" + path.Trim('/')] = handler;
        }

        public void Start()
        {
            _listener.Start();
            new Thread(() =>
            {
                while (_listener.IsListening)
                {
                    try
                    {
                        var context = _listener.GetContext();
                        ThreadPool.QueueUserWorkItem(_ => Handle(context));
                    }
                    catch (Exception) when (!_listener.IsListening) { }
                }
            }) { IsBackground = true }.Start();
        }

        private void Handle(HttpListenerContext context)
        {
            object answer;
            try
            {
                var body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
                if (_routes.TryGetValue(context.Request.Url.AbsolutePath.TrimEnd('/'), out var handler))
                {
                    answer = handler(context, body);
                }
                else
                {
                    context.Response.StatusCode = 404;
                    answer = "Not found";
                }
            }
            catch (Exception ex)
            {
                context.Response.StatusCode = 500;
                answer = ex.Message;
            }

            var bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(answer));
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        /// <summary>
        /// Takes the batch the sender compressed; keeps each item carrying a licensed-company code.
        /// </summary>
        private object Envio(HttpListenerContext context, string body)
        {
            var lote = JObject.Parse(LZString.decompressFromUTF16(JsonConvert.DeserializeObject<string>(body)));
            var statuses = new List<MonitorStatus>();
            foreach (JObject item in lote["Items"])
            {
                var uid = item["TransacaoUid"].ToObject<Guid>();
                if (string.IsNullOrEmpty((string)item["EmpresaLicenciadaCodigoCol"]))
                {
                    statuses.Add(new MonitorStatus { TransacaoUid = uid, Status = Status.Erro, Retorno = "Item sem o código COL da empresa licenciada." });
                    continue;
                }
                _itens[uid] = item;
                statuses.Add(new MonitorStatus { TransacaoUid = uid, Status = Status.Sent, Retorno = "Recebido para integração." });
            }
            return new Result<IEnumerable<MonitorStatus>>(statuses);
        }

        private object Monitoramento(HttpListenerContext context, string body)
        {
            return JsonConvert.DeserializeObject<Guid[]>(body).Select(uid => _itens.ContainsKey(uid)
                ? new MonitorStatus { TransacaoUid = uid, Status = Status.Processado, Retorno = "Integrado com sucesso." }
                : new MonitorStatus { TransacaoUid = uid, Status = Status.Erro, Retorno = "Transação desconhecida pelo servidor." }).ToArray();
        }

        /// <summary>
        /// The modules kept for the COL number in the data file, each due again in a day.
        /// </summary>
        private object Modulos(HttpListenerContext context, string body)
        {
            var col = LZString.decompressFromBase64(JsonConvert.DeserializeObject<string>(body));
            var modulos = JsonConvert.DeserializeObject<Dictionary<string, List<Cadastros>>>(File.ReadAllText(_modulosFile));
            if (col == null || !modulos.TryGetValue(col, out var cadastros))
            {
                return new Result<IEnumerable<Cadastros>>($"Número COL {col} não licenciado.");
            }
            cadastros.ForEach(c => c.DataAtualizacao = DateTime.Now.AddDays(1));
            return new Result<IEnumerable<Cadastros>>(cadastros);
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
