namespace Soltalin.Integration.Agent.Domain.ValueObjects.Enum
{
    /// <summary>
    /// Stored as a byte starting at 1, so 0 is not a named member. Queue repository methods take
    /// this status as a plain int, so the numbers must stay stable.
    /// </summary>
    public enum StatusESocial : byte
    {
        /// <summary>
        /// Evento registrado pela empresa contribuinte.
        /// Não transmitido/Não enviado para a nuvem.
        /// </summary>
        Aguardando = 1,

        /// <summary>
        /// Evento transmitido pela empresa contribuinte.
        /// Recebido pela nuvem do eSocial.
        /// </summary>
        Enviado = 2,

        /// <summary>
        /// Evento excluído do Painel e marcado como recebido pela nuvem.
        /// Foi consultado com sucesso no SERPRO e transmitido pelo governo via Catalogo de Eventos ou Terceiros-em-lote
        /// </summary>
        RecebidoNuvem = 3,

        /// <summary>
        /// Evento excluído do Painel e marcado como rejeitado pela nuvem.
        /// OBS: Quando o evento estiver na fila da nuvem e com status de rejeitado, o mesmo não irá cair na consulta do Agent,
        /// o painel que controlará e atualizará para outro status se necessário.
        /// </summary>
        RejeitadoNuvem = 4,


        /// <summary>
        /// A Nuvem Consultou no SERPRO e o evento está em fila esperando transmissão pelo governo.
        /// </summary>
        FilaTransmissaoSerpro = 5,

        /// <summary>
        /// Evento transmitido pelo governo.
        /// </summary>
        TransmitidoSerpro = 6,

        /// <summary>
        /// Evento rejeitado pelo governo.
        /// </summary>
        RejeitadoSerpro = 7,

        /// <summary>
        /// Evento na fila de processamento do Serpro
        /// </summary>
        AguardandoProcessamentoSerpro = 8,

        /// <summary>
        /// Aceito pelo Serpro
        /// </summary>
        AceitoSerpro = 9,

        /// <summary>
        /// Devolvido pelo Serpro
        /// </summary>
        DevolvidoSerpro = 10,

        /// <summary>
        /// Has no description. Its meaning comes from the name only.
        /// </summary>
        NaoEntregue = 11,

        /// <summary>
        /// Highest value. Values above 12 passed as an int have no matching member.
        /// </summary>
        Cancelado = 12
    }
}
