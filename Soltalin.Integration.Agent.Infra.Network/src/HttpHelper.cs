using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Net.Http.Headers;
using System.Text;
using IdentityModel.Client;
using Soltalin.Integration.Agent.Domain.ValueObjects;
using Soltalin.Integration.Agent.Domain.ValueObjects.Enum;

namespace Soltalin.Integration.Agent.Infra.Network
{
    public static class HttpHelper
    {
        /// <summary>
        /// Extension method that maps an HTTP status to a Portuguese message with servico
        /// substituted into it; Forbidden/Unauthorized and GatewayTimeout/RequestTimeout share a
        /// text, and any code not listed, success codes included, falls to the generic default
        /// message.
        /// </summary>
        public static string GetMessageReturned(this HttpStatusCode status, string servico)
        {
            string msg = string.Empty;
            switch (status)
            {
                case HttpStatusCode.BadRequest:
                    msg = string.Format("Ocorreu um erro interno no serviço de {0} (servidor), entre em contato com o suporte, o procedimento será tentado novamente.", servico);
                    break;
                case HttpStatusCode.Forbidden:
                case HttpStatusCode.Unauthorized:
                    msg = string.Format("Serviço de {0} informou que o recurso desejado não pode ser dispobilizado devido a permissão, entre em contato com o suporte, o procedimento será tentado novamente.", servico);
                    break;
                case HttpStatusCode.NotFound:
                    msg = string.Format("Serviço de {0} não encontrou o recurso no servidor, entre em contato com o suporte, o procedimento será tentado novamente.", servico);
                    break;
                case HttpStatusCode.ProxyAuthenticationRequired:
                    msg = string.Format("Serviço de {0} informou problema na autenticacao no servidor, entre em contato com o suporte, o procedimento será tentado novamente.", servico);
                    break;
                case HttpStatusCode.InternalServerError:
                    msg = string.Format("Serviço de {0} respondeu com um erro interno, entre em contato com o suporte.", servico);
                    break;
                case HttpStatusCode.ServiceUnavailable:
                    msg = string.Format("Serviço de {0} não disponível no momento, entre em contato com o suporte, o procedimento será tentado novamente.", servico);
                    break;
                case HttpStatusCode.GatewayTimeout:
                case HttpStatusCode.RequestTimeout:
                    msg = string.Format("Serviço de {0} expirou o tempo de resposta do servidor, entre em contato com o suporte, o procedimento será tentado novamente.", servico);
                    break;

                default:
                    msg = string.Format("Ocorreu um erro não identificado no acesso ao serviço de {0}, entre em contato com o suporte, o procedimento será tentado novamente.", servico);
                    break;
            }
            return msg;
        }

        /// <summary>
        /// Only InternalServerError (500) maps to Status.Error; every other code, for example
        /// NotFound (404) or even OK (200), returns Status.Blocked.
        /// </summary>
        public static Status GetStatus(HttpStatusCode status)
        {
            Status ret = Status.Blocked;
            switch (status)
            {
                case HttpStatusCode.InternalServerError:
                    ret = Status.Error;
                    break;

                default:
                    ret = Status.Blocked;
                    break;
            }
            return ret;
        }

        #region Configuração do HttpClient

        public static void ConfigHttpClient(HttpClient client, ConfigHttp config)
        {
            // new Uri throws if ServerEndPoint is null or not an absolute URI, so the client is
            // left unchanged past this point.
            client.BaseAddress = new Uri(config.ServerEndPoint);
            // Clearing before adding keeps the Accept header at exactly one application/json entry
            // even when the same client is configured more than once.
            client.DefaultRequestHeaders.Accept.Clear();
            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
        }

        /// <summary>
        /// The token is resolved before the client is touched, so on failure the error Result is
        /// returned and the client keeps its previous base address and headers; on success the
        /// bearer header is set and then the base address and Accept header.
        /// </summary>
        public static Result ConfigHttpClientToken(HttpClient client, ConfigHttp config)
        {
            Result errorResult;
            var accessToken = TryGetValidToken(config, out errorResult);
            if (accessToken == null)
            {
                return errorResult;
            }

            client.SetBearerToken(accessToken.AccessToken);
            ConfigHttpClient(client, config);

            return Result.Success();
        }

        /// <summary>
        /// Double-checked lookup: the cache is first read without locking, and only when the entry
        /// is missing or no longer valid does the thread take the per-ClientId lock and read again,
        /// so a thread that waited on the lock reuses the token another thread just stored instead
        /// of requesting a second one. errorResult stays null whenever a token is returned.
        /// </summary>
        private static JwtToken TryGetValidToken(ConfigHttp config, out Result errorResult)
        {
            errorResult = null;

            var accessToken = GetTokenFromCache(config.ClientId);
            if (accessToken == null || !accessToken.IsValid)
            {
                lock (GetTokenCacheLock(config.ClientId))
                {
                    accessToken = GetTokenFromCache(config.ClientId);
                    if (accessToken == null || !accessToken.IsValid)
                    {
                        accessToken = TryGetAccessTokenFromIdentity(config, out errorResult);
                        if (accessToken == null) return null;
                    }
                }
            }
            return accessToken;
        }

        #region ControleToken        
        /// <summary>
        /// Tokens keyed by ClientId; an entry is overwritten when a new token is fetched and is not
        /// removed in this class.
        /// </summary>
        private static ConcurrentDictionary<string, JwtToken> s_jwtTokenCache = new ConcurrentDictionary<string, JwtToken>();
        /// <summary>
        /// One lock object per ClientId, so token refreshes for different clients do not wait on
        /// each other.
        /// </summary>
        private static ConcurrentDictionary<string, object> s_jwtTokenCacheLock = new ConcurrentDictionary<string, object>();

        /// <summary>
        /// Returns null when the ClientId has no entry, which TryGetValidToken treats the same as
        /// an expired token.
        /// </summary>
        private static JwtToken GetTokenFromCache(string clientId)
        {
            JwtToken token = null;

            if (s_jwtTokenCache.ContainsKey(clientId))
            {
                token = s_jwtTokenCache[clientId];
            }
            return token;
        }

        /// <summary>
        /// Returns the stored lock object for the ClientId, creating and storing a new one the
        /// first time that ClientId is seen.
        /// </summary>
        private static object GetTokenCacheLock(string clientId)
        {
            object locker = null;

            if (s_jwtTokenCacheLock.ContainsKey(clientId))
            {
                locker = s_jwtTokenCacheLock[clientId];
            }
            else
            {
                locker = new object();
                s_jwtTokenCacheLock[clientId] = locker;
            }

            return locker;
        }

        private static JwtToken TryGetAccessTokenFromIdentity(ConfigHttp config, out Result errorResult)
        {
            errorResult = null;

            // A fresh HttpClient is built for every token request, using the identity endpoint and
            // credentials from the same ConfigHttp as the API call.
            var tokenClient = new TokenClient(new HttpClient(), new TokenClientOptions { Address = config.IdentityTokenEndPoint, ClientId = config.ClientId, ClientSecret = config.Secret });
            // Blocks on the async request with .Result, so the calling thread waits for the
            // identity server; a request that gets no HTTP answer comes back as an error of type
            // Exception, with its message in Error and no Json.
            var tokenResult = tokenClient.RequestClientCredentialsTokenAsync(config.Scope).Result;
            if (tokenResult.IsError)
            {
                // For an HTTP error the detail is the status and reason, e.g. a 401 gives
                // "Unauthorized - " followed by the reason phrase; for other error types it is the
                // response Json text, or Error when there is no Json.
                var erroInfo = new StringBuilder(tokenResult.ErrorType == ResponseErrorType.Http ? string.Format("\n\r\t=== FALHA ===\n\r\n\r{0} - {1}", tokenResult.HttpStatusCode, tokenResult.HttpErrorReason) : string.Format("\n\r\t=== FALHA ===\n\r\n\r{0}", tokenResult.Json?.ToString() ?? tokenResult.Error));

                errorResult = new Result("Problemas na recuperação do Token: " + erroInfo.ToString());
                return null;
            }

            // A blank token is reported as an empty authorization token.
            if (string.IsNullOrWhiteSpace(tokenResult.AccessToken))
            {
                errorResult = new Result("Token de Autorização vazio");
                return null;
            }
            // Only a successful, non-blank token is cached, so after any failure the next call
            // goes back to the identity server.
            var ret = new JwtToken(tokenResult);
            s_jwtTokenCache[config.ClientId] = ret;
            return ret;
        }
        #endregion
        #endregion
    }
}
