using System;
using System.Diagnostics;
using System.Globalization;
using System.Linq;

namespace Ellemex.Framework.Toolkit
{
	/// <summary>
	/// Writes each message with its level to System.Diagnostics.Trace. The details that follow a
	/// message, such as an exception, a culture or a URL, are appended to it.
	/// </summary>
	public static class Logger
	{
		public static void Debug(string message, params object[] details)
		{
			Write("DEBUG", message, details);
		}

		public static void DebugFormat(string format, params object[] args)
		{
			Write("DEBUG", String.Format(CultureInfo.InvariantCulture, format, args));
		}

		public static void Warn(string message, params object[] details)
		{
			Write("WARN", message, details);
		}

		public static void WarnFormat(string format, params object[] args)
		{
			Write("WARN", String.Format(CultureInfo.InvariantCulture, format, args));
		}

		public static void Error(string message, params object[] details)
		{
			Write("ERROR", message, details);
		}

		public static void ErrorFormat(string format, params object[] args)
		{
			Write("ERROR", String.Format(CultureInfo.InvariantCulture, format, args));
		}

		private static void Write(string level, string message, params object[] details)
		{
			Trace.WriteLine(String.Join(" | ", new object[] { message }.Concat(details)), level);
		}
	}
}
