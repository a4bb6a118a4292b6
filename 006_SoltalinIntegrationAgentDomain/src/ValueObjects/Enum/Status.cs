namespace Soltalin.Integration.Agent.Domain.ValueObjects.Enum
{
    /// <summary>
    /// Stored as a byte. None is 0, so an unset or default Status reads as None rather than as any
    /// processing outcome.
    /// </summary>
    public enum Status : byte
    {
        /// <summary>
        /// Nenhum Status definido
        /// </summary>
        None = 0,

        /// <summary>
        /// Enviado para a fila de Integração
        /// </summary>
        Sent = 1,

        /// <summary>
        /// Processado, Integrado com sucesso pelo Agent
        /// </summary>
        Proccessed = 2,

        /// <summary>
        /// Falhou durante o processamento de integração pelo Agent
        /// </summary>
        Failed = 3,

        /// <summary>
        /// Registro integrado conforme o GAP, ou seja, sem nenhum erro a ser identificado
        /// </summary>
        Finalized = 4,

        /// <summary>
        /// Após a integração, foram detectados divergências de informações nas tabelas do GAP, isto é
        /// Em algum momento alguma informacão foi perdida, alterada, etc.
        /// </summary>
        Atencao = 5,

        /// <summary>
        /// Registro em processamento (primeira tentativa de integracao)
        /// </summary>
        Processing = 6,
    }
}
