/*
 * Enumerations whose numeric values and Display descriptions serve as target codes when payload
 * fields are converted. Extensions uses EstadoCivil, GrauInstrucao, RacaCor, RelacaoDependecia and
 * CNHCategoria to produce output values. Display descriptions are only read back through
 * GetDescriptionAttributeFrom.
 */
using System.ComponentModel.DataAnnotations;

namespace Telvorix.PluginAlteracaoCadastral.Enum
{
    public enum RecebeAposentadoriaContribIdade
    {
        NaoRecebeAposentadoria = 0,
        RecebeAposentadoria = 1
    }
    public enum IndicativoRelacionamentoVinculado
    {
        Rescisao = 0,
        FuncionarioAtual = 1,
        Secretaria = 2,
        Duracao = 3,
        Data = 4,
        Afastamento = 5,
        Dependente = 9
    }

    public enum DeficienciaFisica
    {
        NaoPossuiDeficiencia = 0,
        PossuiDeficiencia = 1
    }
    public enum EstrangeiroFilhoComBrasileiro
    {
        NaoFilho = 0,
        Filho = 1
    }
    public enum AreaEstagio
    {
        NaoConcedido = 0,
        Concedido = 1
    }
    public enum EstadoCivil
    {
        Casado = 1,
        Solteiro = 2,

        /// <summary>
        /// GetDescriptionAttributeFrom returns descriptions like this one for a member. Members
        /// without a Display attribute yield their name instead.
        /// </summary>
        [Display(Description = "Divorciado, desquitado")]
        Divorciado = 3,
        Separado = 4,
        Viuvo = 5
    }
    /// <summary>
    /// GetGrauInstrucaoGAP uses only PosGraduacaoCompleta, MestradoCompleto and DoutoradoCompleto,
    /// as targets for incoming codes 10, 11 and 12.
    /// </summary>
    public enum GrauInstrucao
    {
        [Display(Description = "Analfabeto, até o 5º ano incompleto do ensino fundamental (antiga 4ª série).")]
        Analfabeto = 1,

        [Display(Description = "5º ano completo do ensino fundamenta(antiga 4ª série).")]
        Fundamental5a1a = 2,

        [Display(Description = "6º ao 9º completo do ensino fundamental(antiga 5ª à 8ª série).")]
        Fundamental6a9 = 3,

        [Display(Description = "Ensino médio incompleto.")]
        EnsinoMedioIncompleto = 4,

        [Display(Description = "Ensino médio completo.")]
        EnsinoMedioCompleto = 5,

        [Display(Description = "Educação superior incompleta.")]
        EducacaoSuperiorIncompleta = 6,

        [Display(Description = "Educação superior completa.")]
        EducacaoSuperiorCompleta = 7,

        PosGraduacaoIncompleta = 8,
        MestradoIncompleto = 9,

        [Display(Description = "Doutorado incompleto.")]
        DoutoradoIncompleto = 10,

        [Display(Description = "Pós-graduação completa.")]
        PosGraduacaoCompleta = 11,

        [Display(Description = "Mestrado completo.")]
        MestradoCompleto = 12,

        [Display(Description = "Doutorado completo.")]
        DoutoradoCompleto = 13,
    }
    public enum RacaCor
    {
        Branca = 1,
        Preta = 2,
        Parda = 3,
        Amarela = 4,
        Indigena = 5,

        [Display(Description = "Não preenchido")]
        NaoInformado = 0
    }
    /// <summary>
    /// Byte-backed so GetValoresGAP can cast a mapped value straight to the byte?
    /// RelacaoDependencia property. These values are the codes written out, not the incoming ones.
    /// </summary>
    public enum RelacaoDependecia : byte
    {
        Conjuge = 11,
        Filho = 21,
        FilhoIncapaz = 22,
        EnteadoIncapaz = 24,
        TuteladoCuradoIncapaz = 25,
        TuteladoCuradoMenor = 30,
        Agregado = 31,
        Pai = 41,
        Irmao = 51,
        Outros = 99
    }
    public enum Sexo
    {
        Masculino = 1,
        Feminino = 2
    }
    public enum IncapacidadeFisicaMentalTrabalho
    {
        Incapaz = 1,
        Saudavel = 0
    }

    /// <summary>
    /// No member carries a Display attribute, so the text produced for a licence category is the
    /// member name, for example AE.
    /// </summary>
    public enum CNHCategoria
    {
        A,
        B,
        C,
        D,
        E,
        AB,
        AC,
        AD,
        AE,
    }
}
