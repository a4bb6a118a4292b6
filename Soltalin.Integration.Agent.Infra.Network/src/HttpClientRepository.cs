/*
 * Sends a JSON payload by POST to Config.ServerPath and wraps every outcome in a Result, logging
 * each step through the injected logger. Config must be assigned before any call; when it is null,
 * an error result comes back and no request is made. The two plain overloads share one private
 * method, which takes a delegate that turns a success body into a result. The two eSocial variants
 * first check Config.IsValid and set up a token through HttpHelper.ConfigHttpClientToken. Each
 * call builds and disposes its own HttpClient.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Soltalin.Integration.Agent.CrossCutting.IoC.Common;
using Soltalin.Integration.Agent.Domain.Interfaces.Repository.Common;
using IdentityModel.Client;
using System.Net.Http.Headers;
using Soltalin.Integration.Agent.Domain.ValueObjects.Enum;
using Newtonsoft.Json;
using Soltalin.Integration.Agent.Domain.ValueObjects;
using System.Net.Http.Formatting;
using System.Diagnostics;

namespace Soltalin.Integration.Agent.Infra.Network
{
    public class HttpClientRepository : IHttpClientRepository
    {

        /// <summary>
        /// Holds the runtime type name, so a subclass logs under its own name; every log call uses
        /// it as the source.
        /// </summary>
        public string Name;
        private readonly ILogger logger;
        public HttpClientRepository(ILogger logger)
        {
            Name = GetType().Name;
            this.logger = logger;
        }

        /// <summary>
        /// Every call reads this again, so changing it affects only later requests.
        /// </summary>
        public ConfigHttp Config { get; set; }

        /// <summary>
        /// The success body is thrown away and an empty Result&lt;object&gt; is returned, so only
        /// the status code and exceptions shape the outcome.
        /// </summary>
        public async Task<Result> PostAsJsonAsync<TResponse>(TResponse json)
        {
            return await PostAsJsonAsync<TResponse, object>(json, content =>
            {
                return new Result<object>();
            });
        }

        /// <summary>
        /// TResponse is the payload sent and TRequest is the type read back; a 2xx body is
        /// deserialized with default Json.NET settings.
        /// </summary>
        public async Task<Result<TRequest>> PostAsJsonAsync<TResponse, TRequest>(TResponse json)
        {

            return await PostAsJsonAsync(json, content =>
            {
                return new Result<TRequest>(JsonConvert.DeserializeObject<TRequest>(content));
            });
        }
        /// <summary>
        /// Shared path for both public overloads; successResult decides how a 2xx body becomes a
        /// result, so parsing errors inside it land in the generic catch below.
        /// </summary>
        private async Task<Result<TRequest>> PostAsJsonAsync<TResponse, TRequest>(TResponse json, Func<string, Result<TRequest>> successResult)
        {

            // This check sits outside the try because both catch blocks below read
            // Config.ServiceName.
            if (Config == null)
            {
                var error = "Configurações não encontradas";

                logger.Warning(Name, error);

                return new Result<TRequest>(error);
            }

            try
            {
                // A new client is made on each call and disposed after its response.
                using (var client = new HttpClient())
                {
                    HttpHelper.ConfigHttpClient(client, Config);

                    using (var response = await client.PostAsJsonAsync(Config.ServerPath, json))
                    {
                        // The body is read before the status check so that failed responses can
                        // log it.
                        var content = await response.Content.ReadAsStringAsync();

                        if (response.IsSuccessStatusCode)
                        {
                            logger.Debug(Name, "Servidor respondeu com sucesso");

                            return successResult(content);
                        }
                        else
                        {
                            logger.Warning(Name, $"Servidor respondeu erro - Content: {content}");

                            // The caller gets a message built by HttpHelper from the status code
                            // and service name; the raw body goes only to the log.
                            return new Result<TRequest>(HttpHelper.GetMessageReturned(response.StatusCode, Config.ServiceName))
                            {
                                StatusCode = null
                            };
                        }
                    }
                }

            }
            catch (HttpRequestException ex)
            {
                // Any HttpRequestException gets this fixed text, not just a refused connection;
                // the exception detail reaches only the log.
                var error = $"Não foi possivel conectar-se ao servidor de integração, Nenhuma conexão pôde ser feita porque a máquina de destino as recusou";

                logger.Error(this.Name, error, ex);

                return new Result<TRequest>(error)
                {
                    StatusCode = null
                };
            }
            catch (Exception e)
            {

                // Unlike the fixed text above, the raw exception message is returned to the caller
                // here.
                logger.Error($"Erro durante chamada do servidor {Config.ServiceName}:{Name}", e.Message, e);

                return new Result<TRequest>(e.Message)
                {
                    StatusCode = null
                };

            }
        }

        /// <summary>
        /// A non-2xx response still comes back as a successful Result, so callers must check
        /// RequestResult.IsSuccessStatusCode and StatusCode; the content stays as an unparsed
        /// string.
        /// </summary>
        public async Task<Result<RequestResult>> PostAsJsonESocialAsync<TResponse>(TResponse json)
        {

            if (Config == null)
            {
                var error = "Configurações não encontradas";

                logger.Warning(Name, error);

                return new Result<RequestResult>(error);
            }

            try
            {
                // When validation fails, the messages from ResultadoValidacao are joined with
                // commas and returned, and no client is created.
                if (Config.IsValid)
                {

                    using (var client = new HttpClient())
                    {

                        // Token setup reports failure through its result rather than by throwing;
                        // its messages are joined and returned before any POST.
                        var resConfig = HttpHelper.ConfigHttpClientToken(client, Config);
                        if (resConfig.HasError)
                            return new Result<RequestResult>(string.Join(",", resConfig.ErrorMessages.Select(e => e.Message)));

                        using (var response = await client.PostAsJsonAsync(Config.ServerPath, json))
                        {
                            var content = await response.Content.ReadAsStringAsync();

                            if (response.IsSuccessStatusCode)
                            {
                                logger.Debug(Name, "Servidor respondeu com sucesso");
                            }
                            else
                            {
                                logger.Warning(Name, $"Servidor respondeu erro - Content: {content}");
                            }

                            return Result.Success(new RequestResult()
                            {
                                IsSuccessStatusCode = response.IsSuccessStatusCode,
                                Content = content,
                                StatusCode = HttpHelper.GetStatus(response.StatusCode)
                            });

                        }
                    }
                }
                else
                {
                    var erro = String.Join(",", Config.ResultadoValidacao.ErrorMessages.Select(e => e.Message));
                    logger.Warning(Name, erro);

                    return new Result<RequestResult>(erro);
                }


            }
            catch (Exception e)
            {
                // The exception goes to the log, while the caller gets only a generic message
                // naming the service and this class.
                var erro = $"Erro durante chamada do servidor {Config.ServiceName}:{Name}";

                logger.Error(Name, erro, e);

                return new Result<RequestResult>(erro);

            }
        }

        /// <summary>
        /// Unlike the untyped eSocial variant, a non-2xx response becomes an error Result, so a
        /// successful Result here always has IsSuccessStatusCode true.
        /// </summary>
        public async Task<Result<RequestResult<TRequest>>> PostAsJsonESocialAsync<TResponse, TRequest>(TResponse json)
        {

            if (Config == null)
            {
                var error = "Configurações não encontradas";

                logger.Warning(Name, error);

                return new Result<RequestResult<TRequest>>(error);
            }

            try
            {
                if (Config.IsValid)
                {

                    using (var client = new HttpClient())
                    {

                        var resConfig = HttpHelper.ConfigHttpClientToken(client, Config);
                        if (resConfig.HasError)
                            return new Result<RequestResult<TRequest>>(string.Join(",", resConfig.ErrorMessages.Select(e => e.Message)));

                        // Elapsed time is logged only on the success path.
                        var watch = new Stopwatch();
                        watch.Start();

                        logger.Debug(Name, $"Iniciando o envio do item as {DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss")}");

                        using (var response = await client.PostAsJsonAsync(Config.ServerPath, json))
                        {

                            var content = await response.Content.ReadAsStringAsync();

                            var result = new RequestResult<TRequest>()
                            {
                                IsSuccessStatusCode = response.IsSuccessStatusCode
                            };

                            if (response.IsSuccessStatusCode)
                            {
                                logger.Debug(Name, "Servidor respondeu com sucesso");

                                // With NullValueHandling.Ignore, JSON nulls leave TRequest members
                                // at their defaults; a parse failure throws into the catch below
                                // and returns the generic message.
                                result.Value = JsonConvert.DeserializeObject<TRequest>(content, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
                            }
                            else
                            {
                                var error = HttpHelper.GetMessageReturned(response.StatusCode, Config.ServiceName);
                                logger.Warning(Name, $"Servidor respondeu erro - Content: {content}");
                                // This early return skips watch.Stop and the end-of-send log.
                                return new Result<RequestResult<TRequest>>(error);
                            }

                            watch.Stop();

                            logger.Debug(Name, $"Fim do envio do item as {DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss")}: Tempo em segundos {watch.Elapsed.TotalSeconds}");

                            return Result.Success(result);

                        }
                    }
                }
                else
                {
                    // The validation messages are joined the same way as in the untyped variant.
                    var erro = String.Join(",", Config.ResultadoValidacao.ErrorMessages.Select(e => e.Message));
                    logger.Warning(Name, erro);

                    return new Result<RequestResult<TRequest>>(erro);
                }


            }
            catch (Exception e)
            {
                var erro = $"Erro durante chamada do servidor {Config.ServiceName}:{Name}";

                logger.Error(Name, erro, e);

                return new Result<RequestResult<TRequest>>(erro);

            }
        }
    }

}
