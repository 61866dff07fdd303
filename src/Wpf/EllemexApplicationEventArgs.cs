/*
 * Three event argument types, each holding one value from its constructor that handlers can read
 * but not replace because of the private setter: the first window shown, the last window closed,
 * or the new UI culture.
 */
using System;
using System.Globalization;
using System.Windows;

namespace Ellemex.Framework.Wpf
{
	public class FirstWindowShowEventArgs : EventArgs
	{
		public FirstWindowShowEventArgs(Window firstWindow)
		{
			FirstWindow = firstWindow;
		}

		public Window FirstWindow { get; private set; }
	}

	public class LastWindowCloseEventArgs : EventArgs
	{
		public LastWindowCloseEventArgs(Window lastWindow)
		{
			LastWindow = lastWindow;
		}

		public Window LastWindow { get; private set; }
	}

	public class UICultureChangedEventArgs : EventArgs
	{
		public UICultureChangedEventArgs(CultureInfo newCulture)
		{
			NewCulture = newCulture;
		}

		public CultureInfo NewCulture { get; private set; }
	}
}
