namespace Soltalin.Integration.Agent.CrossCutting.IoC.Config.ProcessorTime
{
    /// <summary>
    /// Implementations return a 0–100 CPU percentage. Both shown return 70 when reading fails
    /// instead of throwing.
    /// </summary>
    public interface IProcessorTimeStrategy
    {
        /// <returns>Retorna de 0-100 o valor percentual atual do tempo de processamento da máquina</returns>
        int GetPercentProcessorTime();
    }
}
