/*
 * Adds a typed Value to the request outcome alongside the raw content.
 */
namespace Soltalin.Integration.Agent.Domain.ValueObjects
{
    public class RequestResult<TRequest> : RequestResult
    {
        public TRequest Value { get; set; }
    }
}
