using System;

namespace Ellemex.Framework.Toolkit
{
	/// <summary>
	/// Failure of the framework or of a component that it calls
	/// </summary>
	public class FrameworkException : Exception
	{
		public FrameworkException(string message) : base(message) {}

		public FrameworkException(string message, Exception innerException) : base(message, innerException) {}
	}
}
