/*
 * Adapts an IClientAppService to AgentBase: the constructor rejects a null service and passes the
 * logger to the base, and Process returns whatever the service's Run reports.
 */
using System;
using Soltalin.Integration.Agent.CrossCutting.IoC;
using Soltalin.Integration.Agent.Application.Interfaces.Client;
using Soltalin.Integration.Agent.CrossCutting.IoC.Common;

namespace Soltalin.Integration.Agent.Client.Agents
{
    public class IntegrationAgent : AgentBase
    {
        private readonly IClientAppService clientAppService;
       
        public IntegrationAgent(IClientAppService clientAppService, ILogger Logger) : base(Logger)
        {
            // A null service fails here, at construction, rather than on the first Process call.
            if (clientAppService == null)
            {
                throw new ArgumentNullException("clientAppService");
            }

            this.clientAppService = clientAppService;
        }
        
        public override bool Process()
        {
            return this.clientAppService.Run();
        }
    }
}
