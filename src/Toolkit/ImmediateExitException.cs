using System;

namespace Ellemex.Framework.Toolkit
{
	/// <summary>
	/// Failure after which the application must end at once; EllemexApplication shuts down when
	/// one of its event handlers throws it.
	/// </summary>
	public class ImmediateExitException : FrameworkException
	{
		public ImmediateExitException(string message) : base(message) {}

		public ImmediateExitException(string message, Exception innerException) : base(message, innerException) {}
	}
}
