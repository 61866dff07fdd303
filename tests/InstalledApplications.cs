using System;
using System.Globalization;
using System.IO;
using SolutionExplorerCLI;

// The register of installed applications is named by one environment variable of the process
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Ellemex.Framework.Policy.Tests
{
	/// <summary>
	/// A register of installed applications in a new folder, for the Solution Explorer stand-in
	/// </summary>
	internal class InstalledApplications
	{
		public const int AppId = 7;

		public InstalledApplications(string languages)
		{
			Folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(Folder);
			string register = Path.Combine(Folder, "installed.txt");
			File.WriteAllText(register, String.Join("\t", AppId, "Tools", "11.0.1",
				Path.Combine(Folder, "app.exe"), languages, "en-US") + "\n");
			Environment.SetEnvironmentVariable(SEFactory.DataVariable, register);
			Explorer = SEFactory.CreateSolutionExplorerInstance(AppId);
		}

		public string Folder { get; private set; }

		public SolutionExplorer Explorer { get; private set; }

		/// <summary>
		/// The helper as Initialize builds it, with allowed standing in for the licence's check
		/// </summary>
		public CultureInfoHelper CultureHelper(Predicate<CultureInfo> allowed)
		{
			return new CultureInfoHelper(Explorer[AppId].GetAppInstalledLanguages(), allowed);
		}
	}
}
