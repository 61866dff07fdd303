/*
 * Holds a single static resource dictionary, settable only from within this assembly.
 */
using Ellemex.Framework.Toolkit;
using System.Collections.Generic;
using System.Windows;

namespace Ellemex.Framework.Policy
{
	internal static class LicenseGlobalDictionaryHook
	{
		public static ResourceDictionary Dictionary  { get; internal set; }
	}
}
