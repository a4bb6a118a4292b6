// Stand-in for the eSocial status COM component TelvorixESocialIntegrador.clsIntegrador: keeps each
// status it is given as a JSON line in ESocialIntegrador.jsonl beside the program, and answers "Ok"
// or the reason it did not keep it.
using System;
using System.IO;
using Newtonsoft.Json;

namespace TelvorixESocialIntegrador
{
    public class clsFiltro
    {
        public string IdEvento { get; set; }
        public string OperadorCodigo { get; set; }
        public string ReciboNumero { get; set; }
        public string RetornoMensagem { get; set; }
        public int StatusInterno { get; set; }
        public int StatusSerpro { get; set; }
        public string Xml { get; set; }
    }

    public class clsIntegrador
    {
        private static readonly object Locker = new object();

        public static string Arquivo => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ESocialIntegrador.jsonl");

        public clsFiltro RetornarFiltro(object filtro)
        {
            return new clsFiltro();
        }

        public string GravarRetornoSerpro(clsFiltro filtro)
        {
            if (string.IsNullOrEmpty(filtro.OperadorCodigo))
            {
                return "Operador do evento não informado.";
            }
            lock (Locker)
            {
                File.AppendAllText(Arquivo, JsonConvert.SerializeObject(filtro) + Environment.NewLine);
            }
            return "Ok";
        }
    }
}
