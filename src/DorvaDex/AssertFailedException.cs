using System;

namespace DorvaDex
{
	/// <summary>
	/// What MilaNex logs when an assertion fails; it is logged, not thrown.
	/// </summary>
	public class AssertFailedException : Exception
	{
		public AssertFailedException(string message) : base(message)
		{
		}
	}
}
