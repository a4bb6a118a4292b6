/*
 * Builds purge settings from service configuration, one key per setting, with a fallback for each
 * when no value is configured.
 */
using Soltalin.Integration.Agent.CrossCutting.IoC;
using Soltalin.Integration.Agent.Domain.Interfaces.Repository.Common;
using Soltalin.Integration.Agent.Domain.ValueObjects;
using System;

namespace Soltalin.Integration.Agent.Infra.DataClient.Repositories
{
    public class ConfigPurgeRepository : IConfigPurgeRepository
    {
        public ConfigPurge GetConfig()
        {
            // A new ConfigPurge is built and configuration read on every call; nothing is kept in
            // this class.
            return new ConfigPurge
            {
                DaysForPurgeFinalizedAndErrors = ServiceConfig.Convert("daysForPurgeFinalizedAndErrors", 30), // 30 is default value
                DaysForPurgeWarnings = ServiceConfig.Convert("daysForPurgeWarnings", 5), // 5 is default value
                TimeForDailyPurge = ServiceConfig.Convert("timeForDailyPurge", 2) // 2 is default value
            };
        }
    }
}
