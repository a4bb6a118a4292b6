/*
 * Plain outcome of an HTTP request: a success flag, the response body text and a Status value.
 */
using Soltalin.Integration.Agent.Domain.ValueObjects.Enum;

namespace Soltalin.Integration.Agent.Domain.ValueObjects
{
    public class RequestResult
    {
        public bool IsSuccessStatusCode { get; set; }
        public string Content { get; set; }
        public Status StatusCode { get; set; }
    }
}
