using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using Ellemex.Framework.Toolkit;
using Ellemex.License;
using SolutionExplorerCLI;

namespace Ellemex.Framework.Policy.Brivarel
{
	/// <summary>
	/// Opens the application's help file, in the asked language or the nearest one that has a file
	/// </summary>
	internal class HelpLauncher
	{
		private const string helpExtension = ".chm";

		private EllemexApplicationId applicationId;
		private HelpPathHelper helpPathHelper;
		private CultureInfoHelper cultureInfoHelper;
		private SolutionExplorer sExplorer;

		public HelpLauncher(EllemexApplicationId applicationId, string appName,
			CultureInfoHelper cultureInfoHelper, SolutionExplorer sExplorer)
		{
			this.applicationId = applicationId;
			this.helpPathHelper = new HelpPathHelper(appName);
			this.cultureInfoHelper = cultureInfoHelper;
			this.sExplorer = sExplorer;
		}

		/// <summary>
		/// Looks for the help file beside the application: for the available culture nearest to
		/// startCulture, then along its fallbacks, then the neutral file; opens the first found.
		/// </summary>
		/// <returns>True if a help file was found and opened</returns>
		public bool LaunchHelp(CultureInfo startCulture)
		{
			string helpFolder = Path.GetDirectoryName(sExplorer[(int)applicationId].InstallationPath);

			string helpPath = null;
			for (CultureInfo ci = cultureInfoHelper.FindAvailableCulture(startCulture);
				helpPath == null && ci != null; ci = cultureInfoHelper.GetAlternateCulture(ci))
			{
				helpPath = helpPathHelper.GetHelpFilePath(helpFolder, ci, helpExtension);
			}
			if (helpPath == null)
			{
				helpPath = helpPathHelper.GetHelpFilePath(helpFolder, null, helpExtension);
			}
			if (helpPath == null)
			{
				Logger.WarnFormat("No help file found in `{0}'", helpFolder);
				return false;
			}

			Process proc = new Process();
			proc.StartInfo.FileName = helpPath;
			proc.StartInfo.UseShellExecute = true;
			try
			{
				proc.Start();
			}
			catch (Win32Exception e_)
			{
				Logger.Warn("Opening help file failed", e_);
				return false;
			}
			finally
			{
				proc.Dispose();
			}
			return true;
		}
	}
}
