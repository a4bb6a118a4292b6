namespace Soltalin.Integration.Agent.Domain.Services.Common
{
    using System;
    using Soltalin.Integration.Agent.CrossCutting.IoC.Common;

    public static class FacadeIntegrador
	{
		private const string CALLER = "FacadeIntegrador";

		/// <summary>
		/// Never throws: on failure the exception message and stack trace are returned as the
		/// result string, so callers must inspect the text.
		/// </summary>
		public static string AtualizarStatus(string v_iIdEvento, string v_sOperadorCodigo, string v_sReciboNumero, string v_sRetornoMensagem, int v_iStatusInterno, int? v_iStatusSerpro, string v_sXmlRetorno, ILogger logger)
		{
			// One-slot array: empty for RetornarFiltro, then reused to carry the filter into
			// GravarRetornoSerpro.
			object[] @params = new object[1];
			object integrador = null;
			dynamic filtro = null;

			logger.Debug(CALLER, "Iniciando atualização do Monitoramento...");
			try
			{
				logger.Debug(CALLER, "    - Iniciando obtenção do Filtro...");
				// Late-bound COM creation by ProgID; the component must be registered on the host
				// machine.
				integrador = Activator.CreateInstance(Type.GetTypeFromProgID("TelvorixESocialIntegrador.clsIntegrador"));
				filtro = integrador.GetType().InvokeMember("RetornarFiltro", System.Reflection.BindingFlags.InvokeMethod, null, integrador, @params);

				filtro.IdEvento = v_iIdEvento;
				filtro.OperadorCodigo = v_sOperadorCodigo;
				filtro.ReciboNumero = v_sReciboNumero;
				filtro.RetornoMensagem = v_sRetornoMensagem;
				filtro.StatusInterno = v_iStatusInterno;
				// Nulls become 0 and an empty string, so the COM member never receives null.
				filtro.StatusSerpro = v_iStatusSerpro ?? 0;
				filtro.Xml = v_sXmlRetorno ?? "";

				@params[0] = filtro;
				logger.Debug(CALLER, "    - Iniciando gracação do status no monitoramento...");
				object retorno = integrador.GetType().InvokeMember("GravarRetornoSerpro", System.Reflection.BindingFlags.InvokeMethod, null, integrador, @params);
				integrador = null;
				return (string)retorno;
			}
			catch (Exception ex)
			{
				logger.Error(CALLER, ex);
				return ex.Message + " - " + ex.StackTrace;
			}
		}
	}
}
