/*
 * Tests help launching and help file naming against an install folder that InstalledApplications
 * builds from a comma-separated culture list. One test saves a shell script under the fr-FR help
 * name and asks for fr-CA help, then waits for the script's marker file to show that the fallback
 * file ran. Another test expects failure when no help file exists. The third test checks that
 * unwanted characters are removed from the application name in the help path.
 */
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading;
using Ellemex.Framework.Policy.Brivarel;
using Ellemex.License;
using Xunit;

namespace Ellemex.Framework.Policy.Tests
{
	public class HelpTests
	{
		private const string appName = "My App: Pro";

		[Fact]
		public void OpensTheHelpOfTheFallbackCulture()
		{
			InstalledApplications installed = new InstalledApplications("fr-FR,fr-CA,en-US");
			string opened = Path.Combine(installed.Folder, "opened");
			// The help file is a script that records that it was opened
			string help = Path.Combine(installed.Folder, "MyAppPro_fr-FR.chm");
			File.WriteAllText(help, "#!/bin/sh\ntouch '" + opened + "'\n");
			Process.Start("chmod", "+x " + help).WaitForExit();

			Assert.True(Launcher(installed).LaunchHelp(new CultureInfo("fr-CA")));
			// Checks up to 100 times with 100 ms between checks, so the script gets about ten
			// seconds to create the file.
			for (int i = 0; i < 100 && !File.Exists(opened); i++)
			{
				Thread.Sleep(100);
			}
			Assert.True(File.Exists(opened));
		}

		[Fact]
		public void FailsWithoutHelpFile()
		{
			InstalledApplications installed = new InstalledApplications("fr-FR,en-US");
			Assert.False(Launcher(installed).LaunchHelp(new CultureInfo("fr-FR")));
		}

		[Fact]
		public void HelpFileNameDropsUnwantedCharacters()
		{
			string folder = new InstalledApplications("en-US").Folder;
			string help = Path.Combine(folder, "abcdefghijklmn.chm");
			File.WriteAllText(help, "");

			// The quotes, asterisk, colon, angle brackets, question mark, slashes, pipe, control
			// characters and spaces are all removed, which leaves abcdefghijklmn.
			HelpPathHelper helper = new HelpPathHelper("a\"b*c:d<e>f?g\\h/i|j\u0001k\u001Fl m n");
			Assert.Equal(help, helper.GetHelpFilePath(folder, null, ".chm"));
		}

		private static HelpLauncher Launcher(InstalledApplications installed)
		{
			// The predicate given to CultureHelper allows every culture.
			return new HelpLauncher((EllemexApplicationId)InstalledApplications.AppId, appName,
				installed.CultureHelper(ci => true), installed.Explorer);
		}
	}
}
