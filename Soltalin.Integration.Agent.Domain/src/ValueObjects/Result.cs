/*
 * Collects error messages, where an empty list means success; Result<TValue> adds a carried value.
 */
namespace Soltalin.Integration.Agent.Domain.ValueObjects
{
	using System.Collections.Generic;
	using System.Linq;

	public class Result
	{
		/// <summary>
		/// isValid throws if ErrorMessages was set to null through the public setter, whereas
		/// HasError treats null as having no errors.
		/// </summary>
		public bool isValid => !ErrorMessages.Any();

		public ICollection<ErrorMessage> ErrorMessages { get; set; }

		public bool HasError => ErrorMessages != null && ErrorMessages.Any();

		/// <summary>
		/// The initializer gives the enum's zero-valued member, not null.
		/// </summary>
		public Enum.Status? StatusCode { get; set; } = default(Enum.Status);

		public Result()
		{
			ErrorMessages = new List<ErrorMessage>();
		}

		public Result(string errorMessage) : this(new[] { errorMessage })
		{
		}

		public Result(IEnumerable<string> errorMessages) : this(ErrorMessage.FromStrings(errorMessages))
		{
		}

		/// <summary>
		/// this() first creates an empty list, which is then replaced by a copy of the given
		/// messages.
		/// </summary>
		public Result(IEnumerable<ErrorMessage> errorMessages) : this()
		{
			ErrorMessages = errorMessages.ToList();
		}

		/// <summary>
		/// A null array and null entries are skipped, so Add(a, null, b) adds two messages.
		/// </summary>
		public void Add(params ErrorMessage[] errorMessage)
		{
			if (errorMessage == null)
			{
				return;
			}

			foreach (var result in errorMessage.Where(result => result != null))
			{
				ErrorMessages.Add(result);
			}
		}

		public static Result Success()
		{
			return new Result();
		}

		public static Result<TResult> Success<TResult>(TResult result)
		{
			return new Result<TResult>(result);
		}
	}
}
