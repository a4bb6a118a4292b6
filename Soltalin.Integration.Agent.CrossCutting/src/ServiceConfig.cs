/*
 * Exposes each agent setting as a static property that reads the application settings through
 * Convert on every access, so this class caches nothing. Convert turns the text into the
 * property's type with the invariant culture and falls back to the property's default. GetPages
 * does ceiling division for paging, and PerformanceCounter delegates to the chosen processor-time
 * strategy.
 */
using System;
using System.Configuration;
using System.Globalization;
using Soltalin.Integration.Agent.CrossCutting.IoC.Config.ProcessorTime;

namespace Soltalin.Integration.Agent.CrossCutting.IoC
{
    /// <summary>
    /// The settings the agents read, from the application config; a missing or unreadable value
    /// gives the default named here.
    /// </summary>
    public static class ServiceConfig
    {
        /// <summary>
        /// Each flag is false unless its setting reads as true.
        /// </summary>
        public static bool IsDisabledModules => Convert("IsDisabledModules", false);
        public static bool IsDisabledSender => Convert("IsDisabledSender", false);
        public static bool IsDisabledMonitor => Convert("IsDisabledMonitor", false);
        public static bool IsDisabledPurge => Convert("IsDisabledPurge", false);
        public static bool IsDisabledESocial => Convert("IsDisabledESocial", false);

        public static int WaitForNewInSeconds => Convert("WaitForNewInSeconds", 0);
        public static int WaitForMonitorInSeconds => Convert("WaitForMonitorInSeconds", 0);
        public static int WaitForPurgeClientInSeconds => Convert("WaitForPurgeClientInSeconds", 0);

        /// <summary>
        /// String settings default to empty, never to null.
        /// </summary>
        public static string ServerEndPoint => Convert("ServerEndPoint", string.Empty);
        public static string ServerPath => Convert("ServerPath", string.Empty);
        public static string Modules => Convert("Modules", string.Empty);
        public static string MonitorStatus => Convert("MonitorStatus", string.Empty);
        public static string ServerEndPointESocial => Convert("ServerEndPointESocial", string.Empty);
        public static string ServerPathESocial => Convert("ServerPathESocial", string.Empty);
        public static string ServerEndPointMonitorESocial => Convert("ServerEndPointMonitorESocial", string.Empty);
        public static string ServerPathMonitorESocial => Convert("ServerPathMonitorESocial", string.Empty);
        public static string IdentityTokenEndPoint => Convert("IdentityTokenEndPoint", string.Empty);
        public static string ClientIdESocial => Convert("ClientIdESocial", string.Empty);
        public static string SecretESocial => Convert("SecretESocial", string.Empty);
        public static string ScopeESocial => Convert("ScopeESocial", string.Empty);

        /// <summary>
        /// Batch and page sizes default to 50; a configured 0 passes through unchanged.
        /// </summary>
        public static int ItemsPerBatch => Convert("ItemsPerBatch", 50);
        public static int ItemsPerBatchMonitor => Convert("ItemsPerBatchMonitor", 50);
        public static int ItemsPerBatchESocial => Convert("ItemsPerBatchESocial", 50);
        public static int PagingConfig => Convert("PagingConfig", 50);
        public static int PagingConfigMonitor => Convert("PagingConfigMonitor", 50);

        public static int Tentativas => Convert("Tentativas", 3);
        public static int WaitAntecessorasMaxCount => Convert("WaitAntecessorasMaxCount", 10);
        public static int TimeForDailyPurge => Convert("TimeForDailyPurge", 2);

        /// <summary>
        /// Current CPU use, 0 to 100, from the strategy the registry or the settings choose.
        /// </summary>
        public static int PerformanceCounter => ProcessorTimeStrategyConfigHelper.GetProcessorTimeStrategy().GetPercentProcessorTime();

        /// <summary>
        /// Pages needed to hold total items, pageSize to a page: 101 items at 50 a page need 3.
        /// </summary>
        public static int GetPages(int total, int pageSize)
        {
            // Adding pageSize - 1 before the integer division rounds up. A total of 0 gives 0
            // pages, and a pageSize of 0 throws DivideByZeroException.
            return (total + pageSize - 1) / pageSize;
        }

        public static T Convert<T>(string key, T defaultValue)
        {
            var value = ConfigurationManager.AppSettings[key];
            // Text that is only whitespace counts as absent.
            if (string.IsNullOrWhiteSpace(value))
            {
                return defaultValue;
            }

            try
            {
                // Trimming lets " 30 " read as 30. The invariant culture makes "1.5" parse the
                // same on any machine, and a bool accepts "true" or "False".
                return (T)System.Convert.ChangeType(value.Trim(), typeof(T), CultureInfo.InvariantCulture);
            }
            catch (Exception ex) when (ex.CanHandle())
            {
                // Text that cannot be converted, such as "abc" for an int, throws inside
                // ChangeType. The default is returned only when CanHandle accepts that exception;
                // otherwise it propagates.
                return defaultValue;
            }
        }
    }
}
