/*
 * Result with a Value: the error constructors leave Value at its default, and the value
 * constructor leaves the error list empty.
 */
namespace Soltalin.Integration.Agent.Domain.ValueObjects
{
	using System.Collections.Generic;

	public class Result<TValue> : Result
	{
		public TValue Value { get; set; }

		public Result()
		{
		}

		public Result(string errorMessage) : base(errorMessage)
		{
		}

		public Result(IEnumerable<string> errorMessages) : base(errorMessages)
		{
		}

		public Result(IEnumerable<ErrorMessage> errorMessages) : base(errorMessages)
		{
		}

		/// <summary>
		/// This chains implicitly to the base parameterless constructor, so the list exists and
		/// HasError is false.
		/// </summary>
		public Result(TValue value)
		{
			Value = value;
		}
	}
}
