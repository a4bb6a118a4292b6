/*
 * Race and colour codes as explicit byte values, not in declaration order.
 */
namespace Telvorix.PluginAlteracaoCadastral.Enum.Outros
{
    public enum RacaCor : byte
    {
        Branca = 2,

        Preta = 4,

        Parda = 8,

        Amarela = 6,

        Indigena = 1,

        NaoInformado = 9
    }
}
