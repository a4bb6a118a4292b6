/*
 * Plain data holder pairing a Status value with return text and an optional transaction Guid.
 */
namespace Soltalin.Integration.Agent.Domain.ValueObjects
{
    using System;

    public class MonitorStatus
    {
        public Enum.Status Status { get; set; }

        public string Retorno { get; set; }

        public Guid? TransacaoUid { get; set; }
    }
}
