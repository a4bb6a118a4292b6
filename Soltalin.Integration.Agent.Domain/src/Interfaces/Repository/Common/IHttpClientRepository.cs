/*
 * Async JSON POST contract: the first type argument types the posted body and any second one types
 * the returned payload, while the ESocial variants wrap replies in RequestResult.
 */
using System.Threading.Tasks;
using Soltalin.Integration.Agent.Domain.ValueObjects;

namespace Soltalin.Integration.Agent.Domain.Interfaces.Repository.Common
{
    public interface IHttpClientRepository
    {
        Task<Result<TRequest>> PostAsJsonAsync<TResponse, TRequest>(TResponse json);
        Task<Result> PostAsJsonAsync<TResponse>(TResponse json);
        Task<Result<RequestResult>> PostAsJsonESocialAsync<TResponse>(TResponse json);
        Task<Result<RequestResult<TRequest>>> PostAsJsonESocialAsync<TResponse, TRequest>(TResponse json);
    }
}
