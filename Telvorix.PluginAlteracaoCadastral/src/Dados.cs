/*
 * Defines the data a cadastral-change request carries into the plugin, and the shape that is
 * written out as XML for the external program. Dados is the envelope Importador receives. It holds
 * the request id, the creation time, the employee and company codes, and one AlteracaoCadastral
 * payload. Importador copies the two codes into the payload, rewrites many of its fields through
 * GetValoresGAP and SetCamposEmBranco, and then serializes the payload with XmlSerializer, so each
 * public property becomes an element. Dates, codes and numbers are mostly strings so they can hold
 * the reformatted text.
 */
using Telvorix.Psl.Solicitacao.Importacao.Plugin;
using System;
using System.Xml;
using System.Xml.Serialization;
using System.Collections.Generic;

namespace Telvorix.PluginAlteracaoCadastral
{
    /// <summary>
    /// Envelope of one request. Importador reads only the two code properties and
    /// AlteracaoCadastral from it, and never serializes the envelope itself.
    /// </summary>
    public class Dados : ISolicitacaoImportacaoPluginDados
    {
        public string SolicitacaoId { get; set; }
        public DateTime DataCriacao { get; set; }
        /// <summary>
        /// Copied into AlteracaoCadastral.FuncionarioCodigo before conversion. Later it is searched
        /// for in the first line of the result file to decide whether the change succeeded.
        /// </summary>
        public String EmpresaContribuinteFuncionarioCodigo { get; set; }
        public String EmpresaContribuinteCodigo { get; set; }

        /// <summary>
        /// The payload is converted in place and serialized. Importar dereferences it without a
        /// null check, so a request must supply it.
        /// </summary>
        public AlteracaoCadastral AlteracaoCadastral { get; set; }
    }

    /// <summary>
    /// Root object of the XML file. XmlSerializer names the root element after this type, and each
    /// property becomes a child element of the same name.
    /// </summary>
    public class AlteracaoCadastral
    {
        /// <summary>
        /// Overwritten from Dados.EmpresaContribuinteCodigo, so any incoming value is discarded.
        /// </summary>
        public string EmpresaCodigo { get; set; }
        public byte? TipoAdmissao { get; set; }
        public string EstagAgenteBairro { get; set; }
        public string EstagAgenteCEP { get; set; }
        public string EstagAgenteCNPJ { get; set; }
        public string EstagAgenteLogradouro { get; set; }
        public int? EstagAgenteCodigoMunicipio { get; set; }
        public string EstagAgenteNomeRazao { get; set; }
        public string EstagAgenteNumero { get; set; }
        public string EstagAgenteUF { get; set; }
        public string DepositoBanco { get; set; }
        public string DepositoBancoAgencia { get; set; }
        /// <summary>
        /// Arrives as a numeric code from 1 to 9 and leaves as a CNHCategoria name; for example, 6
        /// becomes AB. Other numbers become empty text, and non-numeric text becomes null.
        /// </summary>
        public String CartHabilCategoria { get; set; }
        /// <summary>
        /// Date fields like this one arrive as text with an optional time part after T and are
        /// rewritten to yyyyMMdd. For example, 2015-03-09T00:00:00 becomes 20150309.
        /// </summary>
        public string HabilitacaoDataPrimeira { get; set; }
        public string CartHabilDataExpedicao { get; set; }
        public string CartHabilDataValidade { get; set; }
        public string CartHabilNumero { get; set; }
        public string CarteiraHabilitacaoOrgaoEmissor { get; set; }
        public string HabilitacaoUFOrgaoEmissor { get; set; }
        /// <summary>
        /// Overwritten from Dados.EmpresaContribuinteFuncionarioCodigo before conversion.
        /// </summary>
        public string FuncionarioCodigo { get; set; }
        public String DepositoNumeroConta { get; set; }
        public string DepositoDigVerifCCorrente { get; set; }
        public byte? ContratoTrabalhoDuracao { get; set; }
        public string EstagCPFCoordenadorEstagio { get; set; }
        public string EstagCoordenadorNome { get; set; }
        public bool? PreencheCotaDeficiente { get; set; }
        public string CpfNumero { get; set; }
        public string ConselhoRegionalDataExpedicao { get; set; }
        public string ConselhoRegionalDataValidade { get; set; }
        public string ConselhoRegionalNome { get; set; }
        public string ConselhoRegionalNumRegistro { get; set; }
        public string ConselhoRegionalOrgaoEmissor { get; set; }
        public string CarteiraProfDataExpedicao { get; set; }
        public string CarteiraProfNumeroSerie { get; set; }
        /// <summary>
        /// Read only to derive CartTrabComplemento and then set to null, so it is never written
        /// with a value.
        /// </summary>
        public string CarteiraProfNumero { get; set; }
        /// <summary>
        /// Replaced by the first character of CarteiraProfNumero when that number has more than
        /// seven characters, and by null otherwise.
        /// </summary>
        public string CartTrabComplemento { get; set; }
        public string AdmissaoData { get; set; }
        public string NascimentoData { get; set; }
        public bool? DeficienciaAuditiva { get; set; }
        public bool? DeficienciaFisica { get; set; }
        public bool? DeficienciaIntelectual { get; set; }
        public bool? DeficienciaMental { get; set; }
        public string DefeitosMarcas { get; set; }
        public bool? Reabilitado { get; set; }
        public bool? DeficienciaVisual { get; set; }
        public string DivisaoRH { get; set; }
        public string Email { get; set; }
        public string EnderecoBairro { get; set; }
        public string EnderecoCep { get; set; }
        public string EnderecoComplemento { get; set; }
        public string EnderecoNomeLogradouro { get; set; }
        public int? MunicipioMoradiaCodigo { get; set; }
        public string EnderecoNumero { get; set; }
        public string EnderecoTipoLogradouro { get; set; }
        public string EnderecoUf { get; set; }
        /// <summary>
        /// Parsed as an integer and written back as that number, so 03 becomes 3 and non-numeric
        /// text becomes 0.
        /// </summary>
        public string EstadoCivil { get; set; }
        public string EstagiarioAreaEstagio { get; set; }
        public byte? EstagNaturezaEstagio { get; set; }
        public byte? EstagNivelEstagio { get; set; }
        public bool? EstrangeiroCasadoBrasileiro { get; set; }
        public string EstrangeiroDataChegada { get; set; }
        public string EstrangeiroRNEDataExpedicao { get; set; }
        public string EstrangeiroDataNaturalizacao { get; set; }
        public string EstrangeiroNumCartMod19 { get; set; }
        public string EstrangeiroRNEOrgaoEmissor { get; set; }
        /// <summary>
        /// Reduced to its leading digits, so 123/2010 becomes 123. Text that does not start with a
        /// digit becomes empty.
        /// </summary>
        public string EstrangeiroPortariaNaturaliz { get; set; }
        public bool? EstrangeiroFilhoComBrasileiro { get; set; }
        public string EstrangeiroValCartTrabalho { get; set; }
        public string ResidenteExtCodigoPais { get; set; }
        public string ResidenteExtCidade { get; set; }
        public string CodigoPostalResidenteExterior { get; set; }
        public string ResidenteExLogradouro { get; set; }
        public string ResidenteExteriorNumero { get; set; }
        public string ResidenteExtComplemento { get; set; }
        public string ResidenteExtBairro { get; set; }
        /// <summary>
        /// Codes 10, 11 and 12 move up by one to 11, 12 and 13. Any other text passes through
        /// unchanged.
        /// </summary>
        public string GrauInstrucao { get; set; }
        public byte? AdmissaoIndicativo { get; set; }
        public string EstagInstEnsinoBairro { get; set; }
        public string EstagInstEnsinoCEP { get; set; }
        public string EstagiarioCNPJFaculdade { get; set; }
        public string EstagInstEnsinoLogradouro { get; set; }
        public string EstagiarioFaculdade { get; set; }
        public string EstagInstEnsinoNumero { get; set; }
        public string EstagInstEnsinoUF { get; set; }
        public string JornadaCodigo { get; set; }
        public byte? JornadaRegime { get; set; }
        public string FiliacaoMaeNome { get; set; }
        public string PaisNacionalidadeCodigo { get; set; }
        public int? MunicipioNascimentoCodigo { get; set; }
        public string PaisNascimentoCodigo { get; set; }
        public string NascimentoUF { get; set; }
        /// <summary>
        /// Becomes 1 only when it is exactly true in lower case, and 0 for any other non-empty
        /// text.
        /// </summary>
        public string IndicadorSalarial15 { get; set; }
        public string FiliacaoPaiNome { get; set; }
        public string PisDataCadastramento { get; set; }
        /// <summary>
        /// Keeps the text before the first dot and left-pads it with zeros to 11 characters, so
        /// 1234567890.0 becomes 01234567890.
        /// </summary>
        public string PisNumero { get; set; }
        public byte? AdmissaoEmpregoAnterior { get; set; }
        /// <summary>
        /// Code 6 is rewritten to 0, the RacaCor.NaoInformado value. Codes 1 to 5 keep their
        /// numbers.
        /// </summary>
        public string RacaCor { get; set; }
        public bool? RecebeAposentadoriaContribIdade { get; set; }
        public string RgDataEmissao { get; set; }
        public string RgNumero { get; set; }
        public string RgOrgaoEmissor { get; set; }
        public string RgUf { get; set; }
        public string EstagiarioCompaniaSeguro { get; set; }
        public string EstagiarioApoliceSeguro { get; set; }
        public byte? Sexo { get; set; }
        public string AdmissaoCodigoSindicato { get; set; }
        /// <summary>
        /// Any incoming value is replaced by the first two digits of CelularNumero when that number
        /// has more than nine characters. The same rule fills TelefoneDdd from TelefoneNumero.
        /// </summary>
        public string CelularDDD { get; set; }
        public string TelefoneDdd { get; set; }
        /// <summary>
        /// Arrives with the area code in front and leaves without it, so 11987654321 becomes
        /// 987654321.
        /// </summary>
        public string CelularNumero { get; set; }
        public string TelefoneNumero { get; set; }
        public int? EFDCategoriaTrabalhador { get; set; }
        public string FuncionarioNome { get; set; }
        public int? ResideExterior { get; set; }

        /// <summary>
        /// Serialized as a Dependentes element that wraps one Dependente element per item.
        /// SetCamposEmBranco reaches into each item because List&lt;T&gt; is a generic type.
        /// </summary>
        [XmlArray("Dependentes")]
        [XmlArrayItem("Dependente", typeof(AlteracaoCadastralDependente))]
        public List<AlteracaoCadastralDependente> Dependentes { get; set; }
    }

    /// <summary>
    /// One dependent of the employee. GetValoresGAP rewrites its relation, type, code and birth
    /// date before serialization.
    /// </summary>
    public class AlteracaoCadastralDependente
    {
        /// <summary>
        /// Left-padded to two characters, so 3 becomes 03. It must not be null because PadLeft is
        /// called on it.
        /// </summary>
        public string DependenteCodigo { get; set; }
        public string DependenteNome { get; set; }
        public String CpfDependente { get; set; }
        /// <summary>
        /// Any incoming value is replaced by the byte value of the RelacaoDependecia derived from
        /// eSocialDependenteTipo, or by null when that code is not mapped.
        /// </summary>
        public byte? RelacaoDependencia { get; set; }
        public byte? Sexo { get; set; }
        /// <summary>
        /// Kept out of the XML directly. The string property below stands in for it so the value is
        /// written as 1 or 0.
        /// </summary>
        [XmlIgnore]
        public bool? IncapacidadeFisicaMentalTrabalho { get; set; }
        [XmlElement("IncapacidadeFisicaMentalTrabalho")]
        public string IncapacidadeFisicaMentalTrabalhoSerialize
        {
            // true gives 1, false gives 0, and null gives null, in which case XmlSerializer omits
            // the element.
            get {
                if(IncapacidadeFisicaMentalTrabalho == true) {
                    return "1";
                } else if(IncapacidadeFisicaMentalTrabalho == false) {
                    return "0";
                } else {
                    return null;
                }
            }
            // XmlConvert.ToBoolean accepts the XML Schema forms true, false, 1 and 0, so text
            // written by the getter reads back to the same value.
            set { IncapacidadeFisicaMentalTrabalho = XmlConvert.ToBoolean(value); }
        }
        public String DataNascimento { get; set; }
        public String LocalNascimento { get; set; }
        public String Cartorio { get; set; }
        public String NumeroRegistro { get; set; }
        public String NumeroLivro { get; set; }
        public String NumeroFolha { get; set; }
        /// <summary>
        /// Read as the source of RelacaoDependencia before it is left-padded to two characters. For
        /// example, 4 gives FilhoIncapaz and is then written as 04.
        /// </summary>
        public string eSocialDependenteTipo { get; set; }
    }
}
