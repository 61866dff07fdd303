using System;
using System.ComponentModel;
using System.Globalization;
using System.Threading;
using System.Windows;
using Ellemex.Framework.Toolkit;

namespace Ellemex.Framework.Wpf
{
	/// <summary>
	/// Application of the framework: adds the UI culture and the first and last window events to
	/// Application. An ImmediateExitException thrown by a handler of its events is logged and
	/// shuts the application down at once.
	/// </summary>
	public class EllemexApplication : Application
	{
		static EllemexApplication()
		{
			// Every window that gets loaded is seen here, whoever created it
			EventManager.RegisterClassHandler(typeof(Window), FrameworkElement.LoadedEvent,
				new RoutedEventHandler((sender, e) => {
					EllemexApplication theApp = Current;
					if (theApp != null)
					{
						theApp.WindowLoaded((Window)sender);
					}
				}));
		}

		/// <summary>
		/// The running EllemexApplication, null if there is none
		/// </summary>
		public static new EllemexApplication Current
		{
			get { return Application.Current as EllemexApplication; }
		}

		public event EventHandler<FirstWindowShowEventArgs> FirstWindowShow = delegate {};

		public event EventHandler<LastWindowCloseEventArgs> LastWindowClose = delegate {};

		public event EventHandler<UICultureChangedEventArgs> UICultureChanged = delegate {};

		/// <summary>
		/// UI language of the application; setting it makes it the thread's UI culture
		/// </summary>
		public CultureInfo UICulture
		{
			get { return Thread.CurrentThread.CurrentUICulture; }
			set
			{
				Thread.CurrentThread.CurrentUICulture = value;
				Raise(() => UICultureChanged(this, new UICultureChangedEventArgs(value)));
			}
		}

		protected override void OnStartup(StartupEventArgs e)
		{
			Raise(() => base.OnStartup(e));
		}

		protected override void OnExit(ExitEventArgs e)
		{
			Raise(() => base.OnExit(e));
		}

		private void WindowLoaded(Window window)
		{
			window.Closing += WindowClosing;
			if (!firstWindowShown)
			{
				firstWindowShown = true;
				Raise(() => FirstWindowShow(this, new FirstWindowShowEventArgs(window)));
			}
		}

		private void WindowClosing(object sender, CancelEventArgs e)
		{
			// Raised while the window and its handle still exist, once no other window is left
			if (!e.Cancel && Windows.Count == 1)
			{
				Raise(() => LastWindowClose(this, new LastWindowCloseEventArgs((Window)sender)));
			}
		}

		private void Raise(Action raise)
		{
			try
			{
				raise();
			}
			catch (ImmediateExitException e_)
			{
				Logger.Error("Immediate exit requested", e_);
				Shutdown(1);
			}
		}

		private bool firstWindowShown;
	}
}
