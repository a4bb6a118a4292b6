/*
 * Contract for reading the purge settings as one ConfigPurge value.
 */
using Soltalin.Integration.Agent.Domain.ValueObjects;

namespace Soltalin.Integration.Agent.Domain.Interfaces.Repository.Common
{
    public interface IConfigPurgeRepository
    {
        ConfigPurge GetConfig();
    }
}
