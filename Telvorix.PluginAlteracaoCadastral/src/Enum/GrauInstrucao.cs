/*
 * Education levels as int codes (no byte base, unlike the other enums).
 */
namespace Telvorix.PluginAlteracaoCadastral.Enum.Outros
{
    public enum GrauInstrucao
    {
        Analfabeto = 1,

        AteQuintoAnoIncompleto,
        
        QuintoAnoCompleto,

        DoSextoAoNonoAnoIncompleto,

        EnsinoFundamentalCompleto,

        EnsinoMedioIncompleto,

        EnsinoMedioCompleto,

        EducacaoSuperiorIncompleta,

        EducacaoSuperiorCompleta,

        /// <summary>
        /// Implicit values give Analfabeto 1 through EducacaoSuperiorCompleta 9, so numeric order
        /// here differs from declaration order: Mestrado 10, Doutorado 11, PosGraduacao 12.
        /// </summary>
        PosGraduacaoCompleta = 12,

        MestradoCompleto = 10 ,

        DoutoradoCompleto = 11
    }
}
