/*
 * Plain settings holder for purge retention day counts and a daily purge time value.
 */
namespace Soltalin.Integration.Agent.Domain.ValueObjects
{
    public class ConfigPurge
    {
        public int DaysForPurgeWarnings { get; set; }

        public int DaysForPurgeFinalizedAndErrors { get; set; }

        public int TimeForDailyPurge { get; set; }
    }
}
