/*
 * Declares JSON POST calls that each return a Task of Result. In every generic pair, the first
 * type parameter is the body sent and the second is the type inside the returned Result.
 */
using System.Threading.Tasks;
using Soltalin.Integration.Agent.Domain.ValueObjects;

namespace Soltalin.Integration.Agent.Domain.Interfaces.Services.Common
{
    public interface IHttpClientService
    {
        Task<Result<TRequest>> PostAsJsonAsync<TResponse, TRequest>(TResponse json);
        Task<Result> PostAsJsonAsync<TResponse>(TResponse json);
        /// <summary>
        /// The eSocial variants wrap their payload in RequestResult, typed when a second parameter
        /// is given.
        /// </summary>
        Task<Result<RequestResult>> PostAsJsonESocialAsync<TResponse>(TResponse json);
        Task<Result<RequestResult<TRequest>>> PostAsJsonESocialAsync<TResponse, TRequest>(TResponse json);
    }
}
