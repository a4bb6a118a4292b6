using System;
using System.Linq;
using System.Management;
using Soltalin.Integration.Agent.CrossCutting.IoC.Common;

namespace Soltalin.Integration.Agent.CrossCutting.IoC.Config.ProcessorTime
{
    /// <summary>
    ///     Esta estratégia SEMPRE retorna o percentual de CPU dividido pelos cores
    /// </summary>
    public class ProcessorTimeWmiStrategy : IProcessorTimeStrategy
    {
        private static ILogger _logger;
        public static IProcessorTimeStrategy Instance { get; } = new ProcessorTimeWmiStrategy();

        private ProcessorTimeWmiStrategy()
        {
            _logger = new Logger();
        }

        public int GetPercentProcessorTime()
        {
            var valor = 0;

            try
            {
                // A new searcher is built on every call and disposed with its results; nothing is
                // cached between reads.
                using (var query =
                    new ManagementObjectSearcher(
                        @"SELECT PercentProcessorTime FROM Win32_PerfFormattedData_PerfOS_Processor WHERE Name=""_Total"""))
                using (var resultados = query.Get())
                {
                    // First throws when the query yields no rows. The catch below turns that into 70.
                    valor = Convert.ToInt32(resultados.Cast<ManagementObject>().First()["PercentProcessorTime"]);
                }
            }
            catch (Exception ex)
            {
                _logger.Error(nameof(ProcessorTimeWmiStrategy), ex);
                return 70;
            }

            _logger.Debug(nameof(ProcessorTimeWmiStrategy), $"PercentProcessorTime = {valor}%");
            return valor;
        }
    }
}
