/*
 * Declares the logging contract the processor-time strategies log through. Each message carries a
 * caller name, a level (debug, info, warning or error) and, for most overloads, an optional
 * dictionary of string properties. Implementations are disposable and can be flushed.
 */
#region

using System;
using System.Collections.Generic;

#endregion

namespace Soltalin.Integration.Agent.CrossCutting.IoC.Common
{
    public interface ILogger : IDisposable
    {
        void Debug(string caller, string details, IDictionary<string, string> properties = null);
        void Error(string caller, Exception exception, IDictionary<string, string> properties = null);
        void Error(string caller, string details);
        void Error(string caller, string details, Exception exception, IDictionary<string, string> properties = null);
        void Warning(string caller, string details, IDictionary<string, string> properties = null);
        void Info(string caller, string details, IDictionary<string, string> properties = null);
        void Info(string caller, string details);
        bool ShowDebug { get; set; }

        #region public Methods

        void Flush();
        /// <summary>
        /// Returns a dictionary of the same string-to-string shape that the properties parameters
        /// accept, so an entity can be passed to any of the logging calls.
        /// </summary>
        Dictionary<string, string> ConvertEntityInProperties<TEntity>(TEntity entity) where TEntity : class;

        #endregion
    }
}
