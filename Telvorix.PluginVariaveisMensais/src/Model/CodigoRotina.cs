/*
 * Builds a fixed list of eight two-digit codes, kept as strings so that leading zeros such as "03"
 * are preserved.
 */
using System.Collections.Generic;

namespace Telvorix.PluginVariaveisMensais.Model
{
    public class CodigoRotina
    {
        public List<CodigoRotina> Lista;
        public string Codigo { get; set; }
        public List<CodigoRotina> ListarRotina()
        {
            // Each call assigns a fresh list to Lista, so a list returned by an earlier call is
            // left as it was.
            Lista = new List<CodigoRotina>();

            Lista.Add(new CodigoRotina { Codigo = "03" });
            Lista.Add(new CodigoRotina { Codigo = "04" });
            Lista.Add(new CodigoRotina { Codigo = "06" });
            Lista.Add(new CodigoRotina { Codigo = "07" });
            Lista.Add(new CodigoRotina { Codigo = "10" });
            Lista.Add(new CodigoRotina { Codigo = "11" });
            Lista.Add(new CodigoRotina { Codigo = "17" });
            Lista.Add(new CodigoRotina { Codigo = "18" });

            return Lista;
        }
    }
}
