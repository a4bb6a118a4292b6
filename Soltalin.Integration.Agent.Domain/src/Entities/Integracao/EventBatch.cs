/*
 * Holds a sequence of EventBatchItem results; the empty constructor leaves EventBatchItens null
 * until a caller assigns it.
 */
using System.Collections.Generic;
using Soltalin.Integration.Agent.Domain.Entities.Integracao.Base;

namespace Soltalin.Integration.Agent.Domain.Entities.Integracao
{
    public class EventBatch
    {
        public IEnumerable<EventBatchItem> EventBatchItens;

        public EventBatch()
        {
        }
    }
}
