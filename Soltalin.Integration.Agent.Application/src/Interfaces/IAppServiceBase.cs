/*
 * Shared contract for app services: named, disposable, with a Run returning a bool.
 */
using System;

namespace Soltalin.Integration.Agent.Application.Interfaces
{
    public interface IAppServiceBase : IDisposable
    {
        bool Run();

        string Name { get; set; }
    }
}
