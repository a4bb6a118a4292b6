/*
 * Maps the numeric ProcessorTimeStrategy setting values to the two CPU-sampling strategies.
 */
namespace Soltalin.Integration.Agent.CrossCutting.IoC
{
    public enum BaseConfigurationProcessorTimeStrategyOptionEnum
    {
        PerformanceCounter = 1,
        Wmi = 2
    }
}
