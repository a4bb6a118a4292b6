/*
 * Sends and receives integration messages on Azure Storage queues, one queue per AgentEnumServer
 * value, named from a configured prefix plus the lowercased enum name. The constructor fails at
 * once if the prefix setting is missing. The storage client is built lazily on first queue access,
 * and each queue is created if absent on first use and then cached. Send writes either a bare id
 * or a JSON/ToString payload. Receive polls with a per-agent delay that grows between empty polls,
 * throws a TimeoutException once the slept total passes a minute, and deletes a message only after
 * parsing it.
 */
using Microsoft.Azure;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Queue;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Reflection;
using System.Threading;
using Soltalin.Integration.Agent.Domain.Entities.Integracao;
using Soltalin.Integration.Agent.Domain.Interfaces.Services.Common;
using Soltalin.Integration.Agent.Domain.ValueObjects;
using Soltalin.Integration.Agent.Domain.ValueObjects.Enum;

namespace Soltalin.Integration.Agent.Domain.Services.Common
{
    public class QueueMessageService : IQueueMessageService
    {
        /// <summary>
        /// Current sleep per agent; it survives between Receive calls, so a later call resumes the
        /// backoff where the last empty poll left it, until a received message resets it to 5000.
        /// </summary>
        private readonly ConcurrentDictionary<AgentEnumServer, int> _sleepMiliseconds;

        private readonly string _queuePrefix;
        private ConcurrentDictionary<AgentEnumServer, CloudQueue> _queues;

        private CloudQueueClient _queueClient;
        private readonly object _queueClientLock = new object();
        /// <summary>
        /// Double-checked locking builds the client once even when several threads hit it first
        /// together.
        /// </summary>
        private CloudQueueClient QueueClient
        {
            get
            {
                if (_queueClient == null)
                {
                    lock (_queueClientLock)
                    {
                        if (_queueClient == null)
                        {
                            // This sets the protocol for every connection in the process, not just
                            // storage calls, and happens before the first storage connection is
                            // made.
                            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
                           
                            var connString = CloudConfigurationManager.GetSetting("StorageConnectionString");
                            if (string.IsNullOrEmpty(connString))
                            {
                                throw new Exception("App setting 'StorageConnectionString' value not found.");
                            }

                            CloudStorageAccount storageAccount = CloudStorageAccount.Parse(connString);
                            _queueClient = storageAccount.CreateCloudQueueClient();
                        }
                    }
                }

                return _queueClient;
            }
        }

        public QueueMessageService()
        {
            _sleepMiliseconds = new ConcurrentDictionary<AgentEnumServer, int>();
            _queuePrefix = CloudConfigurationManager.GetSetting("StorageQueuePrefix");
            if (string.IsNullOrEmpty(_queuePrefix))
            {
                throw new Exception("App setting 'StorageQueuePrefix' value not found.");
            }

            if (_queues == null)
            {
                _queues = new ConcurrentDictionary<AgentEnumServer, CloudQueue>();
            }
        }

        private CloudQueue Queue(AgentEnumServer agent)
        {
            // Two threads can both miss here and each create a reference; CreateIfNotExists
            // tolerates an existing queue, and the last AddOrUpdate wins with an equivalent
            // reference for the same name.
            if (!_queues.ContainsKey(agent))
            {
                // Azure queue names must be lowercase; with a prefix of "Prod" and
                // IntegrationAgent this gives "prodintegrationagent".
                var queueName = $"{_queuePrefix}{agent}".ToLower();

                var queue = QueueClient.GetQueueReference(queueName);
                queue.CreateIfNotExists();

                _queues.AddOrUpdate(agent, queue, (key, old) => queue);
            }

            return _queues[agent];
        }

        /// <summary>
        /// Only GestaoTarefas entries go to the task agent's queue; every other cadastro goes to
        /// IntegrationAgent.
        /// </summary>
        private AgentEnumServer GetAgentType(FilaIntegracao filaIntegracao)
        {
            if (filaIntegracao.CadastroId == Cadastro.GestaoTarefas)
            {
                return AgentEnumServer.IntegrationGestaoTarefasAgent;
            }
            else
            {
                return AgentEnumServer.IntegrationAgent;
            }
        }

        public void Send(FilaIntegracao filaIntegracao)
        {
            var queue = Queue(GetAgentType(filaIntegracao));
            // The body is just the id as decimal text, the same form the long overload produces.
            var message = new CloudQueueMessage(filaIntegracao.FilaIntegracaoId.ToString());
            queue.AddMessage(message);
        }

        /// <summary>
        /// long is a value type, so the generic Send takes its ToString branch and writes the plain
        /// number.
        /// </summary>
        public void Send(long filaIntegracaoId, AgentEnumServer agent)
        {
            this.Send<long>(filaIntegracaoId, agent);
        }

        public int Count(AgentEnumServer agent)
        {
            var queue = Queue(agent);
            // FetchAttributes refreshes the queue properties; without it ApproximateMessageCount
            // is not filled. The count can lag, and a null count is reported as 0.
            queue.FetchAttributes();
            return queue.ApproximateMessageCount ?? 0;
        }

        public void Send<T>(T sender, AgentEnumServer agent)
        {
            var queue = Queue(agent);

            CloudQueueMessage message;
            // A null sender throws here. Reference types, including string, are JSON-serialized (a
            // string gets quotes); value types are written with ToString.
            if (sender.GetType().GetTypeInfo().IsClass)
            {
                message = new CloudQueueMessage(JsonConvert.SerializeObject(sender));
            }
            else
            {
                message = new CloudQueueMessage(sender.ToString());
            }
            queue.AddMessage(message);
        }

        public T Receive<T>(AgentEnumServer agent)
        {
            // Trace from a fresh agent: sleeps of 5000, 10000, 15000, 20000 and 25000 ms bring the
            // total to 75000, which passes 60000 and throws. Once the delay has reached its 60000
            // cap, a later call sleeps 60000 (total equals the limit, so it continues) and then
            // 120000, and throws.
            int msMax = 60000;
            int msIncrement = 5000;
            int msTotal = 0;

            var queue = Queue(agent);

            if (!_sleepMiliseconds.ContainsKey(agent))
            {
                _sleepMiliseconds[agent] = msIncrement;
            }

            T itemReturn = default(T);
            CloudQueueMessage queueMessage = null;
            while (queueMessage == null)
            {
                queueMessage = queue.GetMessage();

                if (queueMessage == null)
                {
                    // Thread.Sleep blocks the calling thread for the whole wait.
                    Thread.Sleep(_sleepMiliseconds[agent]);
                    msTotal += _sleepMiliseconds[agent];

                    if (msTotal > msMax)
                    {
                        throw new TimeoutException("Nenhum item obtido da queue.");
                    }

                    if (_sleepMiliseconds[agent] < msMax) {
                        _sleepMiliseconds[agent] += msIncrement;
                    } else {
                        _sleepMiliseconds[agent] = msMax;
                    }
                }
                else
                {
                    // A received message resets the delay so the next empty poll starts short
                    // again.
                    _sleepMiliseconds[agent] = msIncrement;
                    if (typeof(T).GetType().GetTypeInfo().IsClass)
                    {
                        itemReturn = JsonConvert.DeserializeObject<T>(queueMessage.AsString);
                    }
                    else if (typeof(T) == typeof(long))
                    {
                        itemReturn = (T)Convert.ChangeType(long.Parse(queueMessage.AsString), typeof(T));
                    }
                    else if (typeof(T) == typeof(int))
                    {
                        itemReturn = (T)Convert.ChangeType(int.Parse(queueMessage.AsString), typeof(T));
                    }
                    else if (typeof(T) == typeof(short))
                    {
                        itemReturn = (T)Convert.ChangeType(short.Parse(queueMessage.AsString), typeof(T));
                    }
                    else
                    {
                        throw new Exception("Tipo não suportado.");
                    }

                    // Deletion comes only after parsing succeeds; if parsing throws, the message
                    // stays in the queue and becomes visible again after its visibility timeout.
                    queue.DeleteMessage(queueMessage);
                }
            }
            return itemReturn;
        }
    }
}
