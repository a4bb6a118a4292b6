/*
 * Holds one employee's registration data as a flat set of auto-properties: admission and contract
 * details, personal and birth data, foreign-national data, home address and contacts, disability
 * flags, identity documents, internship data, and dependant and regime settings. The type has no
 * constructor, methods or validation, so any mix of values, including nulls and empty strings, can
 * be stored. Every property is a string except AdmissaoData. Codes such as EstadoCivil,
 * GrauInstrucao, RacaCor and CartHabilCategoria are kept as text, and nothing in this class maps
 * them to the enums in Enum.Outros.
 */
using System;

namespace Telvorix.PluginAlteracaoCadastral.Entities
{
    /// <summary>
    /// Every property can be set on its own, and the type enforces no link between any of them, so
    /// callers must keep related fields consistent.
    /// </summary>
    public class SolicitacaoAlteracaoCadastralFuncionario
    {
        public string EmpresaCodigo { get; set; }

        public string FuncionarioCodigo { get; set; }

        public string FuncionarioNome { get; set; }

        public string Condicao { get; set; }

        /// <summary>
        /// This is the only non-string property, so it is never null; an instance that was never
        /// assigned holds DateTime.MinValue, which cannot be told apart from one set to that value
        /// on purpose.
        /// </summary>
        public DateTime AdmissaoData { get; set; }

        public string DivisaoRH { get; set; }

        public string AdmissaoCodigoSindicato { get; set; }

        public string DescricaoSalarioVariavel { get; set; }

        public string EFDCategoriaTrabalhador { get; set; }

        public string AdmissaoIndicativo { get; set; }

        public string TipoAdmissao { get; set; }

        public string PreencheCotaDeficiente { get; set; }

        public string ContratoTrabalhoDuracao { get; set; }

        public string JornadaRegime { get; set; }

        public string JornadaCodigo { get; set; }

        /// <summary>
        /// Bank data is split into agency, account and check digit, and all three are strings, so
        /// leading zeros are kept as given.
        /// </summary>
        public string DepositoBancoAgencia { get; set; }

        public string DepositoNumeroConta { get; set; }

        public string DepositoDigVerifCCorrente { get; set; }

        public string RecebeAposentadoriaContribIdade { get; set; }

        public string AdmissaoEmpregoAnterior { get; set; }

        /// <summary>
        /// Unlike AdmissaoData, this and every other date here is a string, so no format is parsed
        /// or checked at this point.
        /// </summary>
        public string NascimentoData { get; set; }

        public string Sexo { get; set; }

        /// <summary>
        /// This string shares its name with the GrauInstrucao enum but holds text, so any numeric
        /// code must be converted by the caller.
        /// </summary>
        public string GrauInstrucao { get; set; }

        public string FiliacaoMaeNome { get; set; }

        public string FiliacaoPaiNome { get; set; }

        public string EstadoCivil { get; set; }

        public string PaisNascimentoCodigo { get; set; }

        public string PaisNacionalidadeCodigo { get; set; }

        public string NascimentoUF { get; set; }

        public string MunicipioNascimentoCodigo { get; set; }

        public string EstrangeiroDataChegada { get; set; }

        public string EstrangeiroDataNaturalizacao { get; set; }

        public string EstrangeiroPortariaNaturaliz { get; set; }

        public string EstrangeiroCasadoBrasileiro { get; set; }

        public string EstrangeiroFilhoComBrasileiro { get; set; }

        public string EstrangeiroValCartTrabalho { get; set; }

        public string ResidenteExtCodigoPostal { get; set; }

        public string ResidenteExtCidade { get; set; }

        public string EnderecoCep { get; set; }

        public string EnderecoTipoLogradouro { get; set; }

        public string EnderecoNomeLogradouro { get; set; }

        public string EnderecoNumero { get; set; }

        public string EnderecoComplemento { get; set; }

        public string EnderecoBairro { get; set; }

        public string EnderecoUf { get; set; }

        /// <summary>
        /// Both a municipality code and a municipality name are kept, and nothing here checks that
        /// they agree.
        /// </summary>
        public string MunicipioMoradiaCodigo { get; set; }

        public string EnderecoMunicipio { get; set; }

        public string TelefoneDDD { get; set; }

        public string TelefoneNumero { get; set; }

        public string CelularDDD { get; set; }

        public string CelularNumero { get; set; }

        public string Email { get; set; }

        public string RacaCor { get; set; }

        /// <summary>
        /// Each disability is its own string flag, and none of them is tied to
        /// PreencheCotaDeficiente by this class.
        /// </summary>
        public string DeficienciaFisica { get; set; }

        public string DeficienciaVisual { get; set; }

        public string DeficienciaAuditiva { get; set; }

        public string DeficienciaMental { get; set; }

        public string DeficienciaIntelectual { get; set; }

        public string Reabilitado { get; set; }

        public string DefeitosMarcas { get; set; }

        /// <summary>
        /// Document numbers are strings, so leading zeros survive, and no check-digit or length
        /// validation happens here.
        /// </summary>
        public string CpfNumero { get; set; }

        public string CartTrabComplemento { get; set; }

        public string CarteiraProfNumeroSerie { get; set; }

        public string CarteiraProfDataExpedicao { get; set; }

        public string PisNumero { get; set; }

        public string PisDataCadastramento { get; set; }

        public string RgNumero { get; set; }

        public string RgDataEmissao { get; set; }

        public string RgOrgaoEmissor { get; set; }

        public string RgUf { get; set; }

        public string CartHabilNumero { get; set; }

        public string CartHabilDataValidade { get; set; }

        public string HabilitacaoDataPrimeira { get; set; }

        /// <summary>
        /// This is text, while the CNHCategoria enum gives each category a Display description
        /// equal to its name.
        /// </summary>
        public string CartHabilCategoria { get; set; }

        public string CarteiraHabilitacaoOrgaoEmissor { get; set; }

        public string HabilitacaoUFOrgaoEmissor { get; set; }

        public string CartHabilDataExpedicao { get; set; }

        public string ConselhoRegionalNumRegistro { get; set; }

        public string ConselhoRegionalOrgaoEmissor { get; set; }

        public string ConselhoRegionalNome { get; set; }

        public string ConselhoRegionalCrcRegiao { get; set; }

        public string ConselhoRegionalDataExpedicao { get; set; }

        public string ConselhoRegionalDataValidade { get; set; }

        public string EstrangeiroNumCartMod19 { get; set; }

        public string EstrangeiroRNEOrgaoEmissor { get; set; }

        public string EstrangeiroRNEDataExpedicao { get; set; }

        /// <summary>
        /// The Estag and Estagiario properties, including the school and agent address fields, form
        /// one group, but the class does not require them to be set together.
        /// </summary>
        public string EstagNaturezaEstagio { get; set; }

        public string EstagNivelEstagio { get; set; }

        public string EstagiarioAreaEstagio { get; set; }

        public string EstagiarioFaculdade { get; set; }

        public string EstagiarioCNPJFaculdade { get; set; }

        public string EstagInstEnsinoCEP { get; set; }

        public string EstagInstEnsinoLogradouro { get; set; }

        public string EstagInstEnsinoNumero { get; set; }

        public string EstagInstEnsinoBairro { get; set; }

        public string EstagInstEnsinoUF { get; set; }

        public string EstagAgenteCNPJ { get; set; }

        public string EstagAgenteNomeRazao { get; set; }

        public string EstagAgenteCEP { get; set; }

        public string EstagAgenteLogradouro { get; set; }

        public string EstagAgenteNumero { get; set; }

        public string EstagAgenteBairro { get; set; }

        public string EstagAgenteUF { get; set; }

        public string EstagAgenteCodigoMunicipio { get; set; }

        public string EstagCoordenadorNome { get; set; }

        public string EstagCPFCoordenadorEstagio { get; set; }

        public string EstagiarioApoliceSeguro { get; set; }

        public string EstagiarioCompaniaSeguro { get; set; }

        /// <summary>
        /// These two settings are strings as well, so whatever values mark them on or off are
        /// interpreted outside this class.
        /// </summary>
        public string DepSalFamLerCadastro { get; set; }

        public string DepImpRendaLerCadastro { get; set; }

        public string TipoRegimeTrabalhista { get; set; }

        public string TipoRegimePrevidenciario { get; set; }
    }
}
