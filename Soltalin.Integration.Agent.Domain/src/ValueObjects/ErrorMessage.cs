/*
 * One error entry, a message text with an optional property name, as collected by Result.
 */
namespace Soltalin.Integration.Agent.Domain.ValueObjects
{
	using System.Collections.Generic;

	public class ErrorMessage
	{
		public ErrorMessage()
		{
		}

		public ErrorMessage(string message)
		{
			Message = message;
		}

		public ErrorMessage(string message, string propertyName)
		{
			Message = message;
			PropertyName = propertyName;
		}

		public string Message { get; set; }

		public string PropertyName { get; set; }

		/// <summary>
		/// Deferred iterator: nothing runs and a null sequence does not fail until enumeration;
		/// Result's constructor enumerates it at once through ToList.
		/// </summary>
		public static IEnumerable<ErrorMessage> FromStrings(IEnumerable<string> messages)
		{
			foreach (var message in messages)
			{
				yield return new ErrorMessage(message);
			}
		}
	}
}
