/*
 * Marital-status codes as bytes, with explicit, non-consecutive values.
 */
namespace Telvorix.PluginAlteracaoCadastral.Enum.Outros
{
    public enum EstadoCivil : byte
    {
        Solteiro = 1,

        Casado = 2,

        Separado = 8,

        Divorciado = 4,

        Viuvo = 6
    }
}
