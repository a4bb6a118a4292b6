/*
 * Dependency-relation codes as bytes, where several members share a value (for example Conjuge and
 * Companheiros are both 11, ExConjuge and Outros both 99), so converting a code back cannot tell
 * them apart.
 */
namespace Telvorix.PluginAlteracaoCadastral.Enum.Outros
{
    public enum RelacaoDependecia : byte
    {
        Conjuge = 11,

        Companheiros = 11,

        Filhos = 21,

        FilhosUniversitarios = 22,

        FilhosIncapaz = 21,

        Irmao = 24,

        IrmaoUniversitarios = 25,

        IrmaoIncapaz = 24,

        PaisAvos = 31,

        Menor = 41,

        PessoaIncapaz = 51,

        ExConjuge = 99,

        Outros = 99
    }
}
