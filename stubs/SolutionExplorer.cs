// Stand-in for Solution Explorer (SolutionExplorerCLI), the register of installed applications.
// It reads the register from a tab-separated file whose path the environment variable
// SOLUTION_EXPLORER_DATA names; one line per application: ID, product line, version, installation
// path, installed languages (comma separated) and current language.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Ellemex.License;

namespace SolutionExplorerCLI
{
	public class SEGenericException : Exception
	{
		public SEGenericException(string message, Exception innerException) : base(message, innerException) {}
	}

	public static class SEFactory
	{
		public const string DataVariable = "SOLUTION_EXPLORER_DATA";

		/// <summary>
		/// Reads the register for the calling application; throws SEGenericException when the
		/// register can't be read
		/// </summary>
		public static SolutionExplorer CreateSolutionExplorerInstance(int appId)
		{
			string path = Environment.GetEnvironmentVariable(DataVariable);
			try
			{
				using (TextReader reader = File.OpenText(path))
				{
					return new SolutionExplorer(DataFile.Parse(reader)
						.Select(row => new ApplicationInstallationInfo(row)).ToArray());
				}
			}
			catch (Exception e_)
			{
				throw new SEGenericException("Cannot read the register of installed applications from `" +
					path + "' (" + DataVariable + ")", e_);
			}
		}
	}

	public class SolutionExplorer
	{
		private ApplicationInstallationInfo[] applications;

		internal SolutionExplorer(ApplicationInstallationInfo[] applications)
		{
			this.applications = applications;
		}

		public bool IsInstalledApp(int appId)
		{
			return this[appId] != null;
		}

		public int[] EnumerateInstalledAppIDs()
		{
			return applications.Select(app => app.AppId).ToArray();
		}

		/// <summary>
		/// The installed application with that ID, null if there is none
		/// </summary>
		public ApplicationInstallationInfo this[int appId]
		{
			get { return applications.FirstOrDefault(app => app.AppId == appId); }
		}
	}

	public class ApplicationInstallationInfo
	{
		private string[] installedLanguages;
		private string currentLanguage;

		internal ApplicationInstallationInfo(string[] row)
		{
			AppId = Int32.Parse(row[0], CultureInfo.InvariantCulture);
			AppProductLine = row[1];
			AppVersion = row[2];
			InstallationPath = row[3];
			installedLanguages = row[4].Split(',');
			currentLanguage = row[5];
		}

		internal int AppId { get; private set; }

		public string AppProductLine { get; private set; }

		public string AppVersion { get; private set; }

		public string InstallationPath { get; private set; }

		public string[] GetAppInstalledLanguages()
		{
			return installedLanguages;
		}

		public string GetAppCurrentLanguage()
		{
			return currentLanguage;
		}

		public void SetAppCurrentLanguage(string language)
		{
			currentLanguage = language;
		}
	}
}
