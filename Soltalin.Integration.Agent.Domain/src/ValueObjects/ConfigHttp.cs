/*
 * Holds HTTP service and token-endpoint settings and checks the four token settings on demand.
 */
namespace Soltalin.Integration.Agent.Domain.ValueObjects
{
	public class ConfigHttp
	{
        public ConfigHttp()
		{
			ResultadoValidacao = new Result();
		}

	    public string ServiceName { get; set; } = string.Empty;

        public string ServerEndPoint { get; set; }

        public string ServerPath { get; set; }

        public string IdentityTokenEndPoint { get; set; }

        public string ClientId { get; set; }

        public string Secret { get; set; }

        public string Scope { get; set; }

		/// <summary>
		/// Filled only by IsValid, so read IsValid first to get current messages.
		/// </summary>
		public Result ResultadoValidacao { get; private set; }

		/// <summary>
		/// Each read clears and refills the messages, so they show only the latest check.
		/// ServiceName, ServerEndPoint and ServerPath are not checked. Example: ClientId "  " and
		/// Scope null give two messages and false.
		/// </summary>
		public bool IsValid
		{
			get
			{
				ResultadoValidacao.ErrorMessages.Clear();

				if (string.IsNullOrWhiteSpace(IdentityTokenEndPoint))
				{
					ResultadoValidacao.Add(new ErrorMessage("Parametro referente ao identityTokenEndPoint não foi definido"));
				}

				if (string.IsNullOrWhiteSpace(ClientId))
				{
					ResultadoValidacao.Add(new ErrorMessage("Parametro referente ao clientId não foi definido"));
				}

				if (string.IsNullOrWhiteSpace(Secret))
				{
					ResultadoValidacao.Add(new ErrorMessage("Parametro referente ao secret não foi definido"));
				}

				if (string.IsNullOrWhiteSpace(Scope))
				{
					ResultadoValidacao.Add(new ErrorMessage("Parametro referente ao scope não foi definido"));
				}

				return !ResultadoValidacao.HasError;
			}
		}
    }
}
