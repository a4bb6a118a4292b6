/*
 * Chooses the processor-time strategy from a ProcessorTimeStrategy value, looked up first in the
 * local-machine registry and then in the application's appSettings. Both sources parse the value
 * as an integer: 1 selects the performance-counter strategy and 2 selects the WMI strategy. Any
 * other registry value yields null and falls through to app config, whose fallback is the
 * performance-counter strategy. GetProcessorTimeStrategy therefore never returns null. Exceptions
 * in either lookup are logged and do not propagate.
 */
using System;
using Microsoft.Win32;
using System.Configuration;
using Soltalin.Integration.Agent.CrossCutting.IoC.Common;

namespace Soltalin.Integration.Agent.CrossCutting.IoC.Config.ProcessorTime
{
    /// <summary>
    ///     Esta Classe é usada para escolher a estratégia de obter o percentual da CPU,
    ///     a partir do registro do Windows ou da configuração da aplicação.
    /// </summary>
    public static class ProcessorTimeStrategyConfigHelper
    {
        private static ILogger _logger = new Logger();

        /// <summary>
        /// The registry wins only when it holds a recognised value; a null from it falls back to
        /// app config.
        /// </summary>
        public static IProcessorTimeStrategy GetProcessorTimeStrategy() =>
            (GetProcessorTimeStrategyFromRegister() ?? GetProcessorTimeStrategyFromAppConfig());

        private static IProcessorTimeStrategy GetProcessorTimeStrategyFromAppConfig()
        {
            IProcessorTimeStrategy result = ProcessorTimePerformanceCounterStrategy.Instance;
            try
            {
                var baseConfigurationProcessorTimeStrategyOption = 0;
                // A missing key or non-numeric text makes TryParse leave 0, which matches neither
                // option and so yields the supplied default.
                int.TryParse(ConfigurationManager.AppSettings["ProcessorTimeStrategy"], out baseConfigurationProcessorTimeStrategyOption);
                result = GetProcessorTimeStrategyFromSettingValue(
                    baseConfigurationProcessorTimeStrategyOption,
                    ProcessorTimePerformanceCounterStrategy.Instance);
            }
            catch (Exception ex)
            {
                _logger.Error("ServiceConfig", ex);
            }

            return result;
        }

        private static IProcessorTimeStrategy GetProcessorTimeStrategyFromRegister()
        {
            IProcessorTimeStrategy result = null;
            try
            {
                using (var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\WOW6432Node\Belvevik\Integrador"))
                {
                    if (key != null)
                    {
                        var baseConfigurationProcessorTimeStrategyOption = 0;
                        // Only a string registry value is honoured; a numeric value type becomes
                        // null through the "as" cast, parses as 0 and is ignored.
                        int.TryParse(key.GetValue("ProcessorTimeStrategy") as string,
                            out baseConfigurationProcessorTimeStrategyOption);
                        // A null default lets an unrecognised registry value defer to app config
                        // rather than forcing a strategy.
                        result = GetProcessorTimeStrategyFromSettingValue(baseConfigurationProcessorTimeStrategyOption, null);
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error("ServiceConfig", ex);
            }

            return result;
        }

        /// <summary>
        /// Example: 2 returns the WMI singleton, 1 returns the performance-counter singleton, and 5
        /// returns defaultStrategy.
        /// </summary>
        private static IProcessorTimeStrategy GetProcessorTimeStrategyFromSettingValue(
            int settingsValue,
            IProcessorTimeStrategy defaultStrategy)
        {
            if (settingsValue == (int) BaseConfigurationProcessorTimeStrategyOptionEnum.PerformanceCounter)
                return ProcessorTimePerformanceCounterStrategy.Instance;

            return settingsValue == (int) BaseConfigurationProcessorTimeStrategyOptionEnum.Wmi
                ? ProcessorTimeWmiStrategy.Instance
                : defaultStrategy;
        }
    }
}
