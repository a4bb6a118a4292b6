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

        /// <summary>
        /// Recusado pelo servidor por um erro que não é interno; será tentado novamente
        /// </summary>
        Blocked = 7,

        // Nomes usados pelos repositórios e serviços para os status acima.
        Pendente = None,
        Processado = Proccessed,
        Erro = Failed,
        Error = Failed,
        Confirmado = Finalized,
        ProcessadoAdvertencia = Atencao,

        // Status eSocial gravados na mesma coluna, com os números de StatusESocial.
        ESocialAguardandoEnvioLote = (byte)StatusESocial.Aguardando,
        ESocialEnviado = (byte)StatusESocial.Enviado,
        ESocialGerarArquivo = (byte)StatusESocial.FilaTransmissaoSerpro,
        ESocialConsultaLote = (byte)StatusESocial.TransmitidoSerpro,
        ESocialConsultaRecibo = (byte)StatusESocial.AguardandoProcessamentoSerpro,
    }
}
