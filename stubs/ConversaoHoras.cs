// Stand-in for the payroll's hour-conversion library (Telvorix.Gps.Eventos.ConversaoHoras): for an
// event kept in hours (Unidade "H" in the payroll's EVENTO file under DirG) it gives the value in
// hundredths of an hour, 8.30 (8 h 30 min) giving 8.50; for any other event, a null ValorCentesimal.
using System.Globalization;
using Telvorix.Gap.Essenciais;

namespace Telvorix.Gps.Eventos.ConversaoHoras.Model
{
    public class DadosRetorno
    {
        public string ValorCentesimal { get; set; }
        public long ErroNumero { get; set; }
        public string ErroDescricao { get; set; }
    }
}

namespace Telvorix.Gps.Eventos.ConversaoHoras
{
    using Telvorix.Gps.Eventos.ConversaoHoras.Model;

    public class Conversao
    {
        public DadosRetorno obterDados(string evento, string valor, string dirG)
        {
            dynamic eventos = new ProMdGps().Evento;
            if (!eventos.Abrir(dirG, null))
                return new DadosRetorno { ErroNumero = eventos.ErroNumero, ErroDescricao = eventos.ErroDescricao };
            eventos.MontarChave0(evento);
            if (!eventos.Ler(5) || eventos.Unidade != "H")
                return new DadosRetorno();

            if (!decimal.TryParse(valor, NumberStyles.Number, CultureInfo.InvariantCulture, out var partes))
                return new DadosRetorno { ErroNumero = 1, ErroDescricao = "Valor inválido: " + valor };
            var horas = decimal.Truncate(partes);
            var centesimal = horas + (partes - horas) * 100 / 60;
            return new DadosRetorno { ValorCentesimal = centesimal.ToString("0.00", CultureInfo.InvariantCulture) };
        }
    }
}
