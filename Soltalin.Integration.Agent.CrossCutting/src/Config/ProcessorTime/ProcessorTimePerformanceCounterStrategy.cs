/*
 * Reads total CPU usage as a whole percentage from the Windows processor performance counter,
 * through one shared singleton. The counter is created on the first call, which waits a second to
 * get a usable sample. Later calls read the counter directly, with no delay.
 */
using System;
using System.Diagnostics;
using System.Threading;
using Soltalin.Integration.Agent.CrossCutting.IoC.Common;

namespace Soltalin.Integration.Agent.CrossCutting.IoC.Config.ProcessorTime
{
    /// <summary>
    ///     Esta estratégia consulta o PercentProcessorTime usando PerformanceCounter
    /// </summary>
    public class ProcessorTimePerformanceCounterStrategy : IProcessorTimeStrategy
    {
        private static ILogger _logger;
        public static IProcessorTimeStrategy Instance { get; } = new ProcessorTimePerformanceCounterStrategy();
        /// <summary>
        /// Static and shared by every call, so the one-second warm-up below is paid only once per
        /// process.
        /// </summary>
        private static PerformanceCounter _performanceCounter;

        private ProcessorTimePerformanceCounterStrategy()
        {
            _logger = new Logger();
        }

        public int GetPercentProcessorTime()
        {
            int valor;

            // This condition guards the whole try/catch block, so creation, priming and the sleep
            // run only while the counter is still null.
            if (_performanceCounter == null)
            try
            {
                _performanceCounter = new PerformanceCounter("Processor", "% Processor Time", "_Total");
                // A new counter's first NextValue is always 0, so it is read once here and sampled
                // again a second later.
                _performanceCounter.NextValue();
                Thread.Sleep(1000);
            }
            catch (Exception ex)
            {
                _logger.Error(nameof(ProcessorTimePerformanceCounterStrategy), ex);
                // Setup errors are logged, and a fixed 70 is returned instead of a reading.
                return 70;
            }

            // NextValue returns a float, and Convert.ToInt32 rounds it to the nearest integer with
            // ties to even, so 42.5 becomes 42 and 43.5 becomes 44.
            valor = Convert.ToInt32(_performanceCounter.NextValue());
            _logger.Debug(nameof(ProcessorTimePerformanceCounterStrategy), $"PercentProcessorTime = {valor}%");
            return valor;
        }
    }
}
