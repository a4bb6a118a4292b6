/*
 * Lists driver's licence categories as byte values, each with a DataAnnotations Display
 * description equal to its name.
 */
using System.ComponentModel.DataAnnotations;

namespace Telvorix.PluginAlteracaoCadastral.Enum.Outros
{
    public enum CNHCategoria : byte
    {
        [Display(Description = "A")]
        A = 1,

        [Display(Description = "B")]
        B,

        [Display(Description = "C")]
        C,

        [Display(Description = "D")]
        D,

        [Display(Description = "E")]
        E,

        [Display(Description = "AB")]
        AB,

        [Display(Description = "AC")]
        AC,

        [Display(Description = "AD")]
        AD,

        [Display(Description = "AE")]
        AE
    }
}
