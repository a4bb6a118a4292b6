/*
 * Updates a monitoring record through a late-bound COM component: it creates the component, asks
 * it for a filter object, fills that filter from the arguments, and hands the filter back to the
 * component's recording method. Any exception is logged and turned into the returned text
 * (message, " - ", stack trace) instead of being thrown, so callers get a string either way.
 */
namespace Soltalin.Integration.Agent.Domain.Services.Common
{
    using System;
    using Soltalin.Integration.Agent.CrossCutting.IoC.Common;

    public static class FacadeIntegrador
	{
		private const string CALLER = "FacadeIntegrador";

		public static string AtualizarStatus(string idEvento, string usuarioId, string protocolo, string retorno, int status, int? serproStatusCodigo, string xmlMsg, ILogger logger)
		{
			// One array serves both calls: its single null element is the argument to
			// RetornarFiltro, and the same slot then carries the filled filter to
			// GravarRetornoSerpro.
			object[] @params = new object[1];
			object integrador = null;
			dynamic filtro = null;

			logger.Debug(CALLER, "Iniciando atualização do Monitoramento...");
			try
			{
				logger.Debug(CALLER, "    - Iniciando obtenção do Filtro...");
				// Late-bound COM creation by ProgID; the component must be registered on the host
				// machine (under Mono, the class of that full name in the program's folder).
				integrador = Microsoft.VisualBasic.Interaction.CreateObject("TelvorixESocialIntegrador.clsIntegrador");
				filtro = integrador.GetType().InvokeMember("RetornarFiltro", System.Reflection.BindingFlags.InvokeMethod, null, integrador, @params);

				filtro.IdEvento = idEvento;
				filtro.OperadorCodigo = usuarioId;
				filtro.ReciboNumero = protocolo;
				filtro.RetornoMensagem = retorno;
				filtro.StatusInterno = status;
				// A null code becomes 0 and null XML becomes an empty string, so the component
				// never receives nulls for these fields.
				filtro.StatusSerpro = serproStatusCodigo ?? 0;
				filtro.Xml = xmlMsg ?? "";

				@params[0] = filtro;
				logger.Debug(CALLER, "    - Iniciando gracação do status no monitoramento...");
				object resultado = integrador.GetType().InvokeMember("GravarRetornoSerpro", System.Reflection.BindingFlags.InvokeMethod, null, integrador, @params);
				integrador = null;
				// If the component returns something other than a string, this cast throws and the
				// catch below returns the error text.
				return (string)resultado;
			}
			catch (Exception ex)
			{
				logger.Error(CALLER, ex);
				return ex.Message + " - " + ex.StackTrace;
			}
		}
	}
}
