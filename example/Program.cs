using System;
using System.Windows;
using Ellemex.Framework.Policy;
using Ellemex.Framework.Toolkit;
using Ellemex.Framework.Wpf;
using Ellemex.License;

namespace Ellemex.Framework.Policy.Example
{
	/// <summary>
	/// Creates the application and the policy, initializes the policy, runs one window and
	/// uninitializes the policy after the application has ended
	/// </summary>
	public static class Program
	{
		[STAThread]
		public static int Main(string[] args)
		{
			EllemexApplication app = new EllemexApplication();
			Ellemex11Policy policy = new Ellemex11Policy((EllemexApplicationId)7);
			try
			{
				policy.Initialize();
			}
			catch (FrameworkException e)
			{
				Console.Error.WriteLine(e.Message);
				return 1;
			}

			app.Run(new Window { Title = policy.GetApplicationName() });
			policy.Uninitialize();
			return 0;
		}
	}
}
