/*
 * Thin pass-through over the injected repository: each method forwards its argument and returns
 * the repository's result unchanged, adding no validation, logging or error handling.
 */
namespace Soltalin.Integration.Agent.Domain.Services.Common
{
    using System.Threading.Tasks;
    using Soltalin.Integration.Agent.Domain.Interfaces.Repository.Common;
    using Soltalin.Integration.Agent.Domain.Interfaces.Services.Common;
    using Soltalin.Integration.Agent.Domain.ValueObjects;

	public class HttpClientService : IHttpClientService
	{
		/// <summary>
		/// Set once by the constructor and not checked for null, so a null repository only fails on
		/// the first call.
		/// </summary>
		public readonly IHttpClientRepository httpClientRepository;

		public HttpClientService(IHttpClientRepository httpClientRepository)
		{
			this.httpClientRepository = httpClientRepository;
		}

		public async Task<Result> PostAsJsonAsync<TResponse>(TResponse json)
		{
			return await httpClientRepository.PostAsJsonAsync<TResponse>(json);
		}

		/// <summary>
		/// The argument is the payload sent, of type TResponse; the returned result carries a value
		/// of type TRequest.
		/// </summary>
		public async Task<Result<TRequest>> PostAsJsonAsync<TResponse, TRequest>(TResponse json)
		{
			return await httpClientRepository.PostAsJsonAsync<TResponse, TRequest>(json);
		}

		public async Task<Result<RequestResult>> PostAsJsonESocialAsync<TResponse>(TResponse json)
		{
			return await httpClientRepository.PostAsJsonESocialAsync<TResponse>(json);
		}

		/// <summary>
		/// Returns the repository's task directly instead of awaiting it, so an exception thrown
		/// synchronously by the repository call escapes here rather than inside the task.
		/// </summary>
		public Task<Result<RequestResult<TRequest>>> PostAsJsonESocialAsync<TResponse, TRequest>(TResponse json)
		{
			return httpClientRepository.PostAsJsonESocialAsync<TResponse, TRequest>(json);
		}
	}
}
