using System.Globalization;
using Ellemex.Framework.Toolkit;
using Xunit;

namespace Ellemex.Framework.Policy.Tests
{
	public class LanguageTests
	{
		private static CultureInfoHelper Helper()
		{
			// fr-CA is installed but refused by the licence
			return new InstalledApplications("de-DE,es-ES,fr-FR,fr-CA,en-US")
				.CultureHelper(ci => ci.Name != "fr-CA");
		}

		[Theory]
		[InlineData("de-DE", "de-DE")] // listed, installed and allowed
		[InlineData("es-MX", "es-ES")] // not installed: along its fallback chain
		[InlineData("fr-BE", "fr-FR")] // unlisted region: first listed culture of the language
		[InlineData("fr-CA", "fr-FR")] // refused by the licence: passed over
		public void FindsTheNearestAvailableCulture(string asked, string found)
		{
			Assert.Equal(found, Helper().FindAvailableCulture(new CultureInfo(asked)).Name);
		}

		[Theory]
		[InlineData("DEU", "de-DE")]
		[InlineData("fr-FR", "fr-FR")]
		[InlineData("no-such-culture", "en-US")]
		public void FindsACultureByCodeOrName(string asked, string found)
		{
			Assert.Equal(found, Helper().FindAvailableCulture(asked).Name);
		}

		[Fact]
		public void RefusesAnInstallationWithoutUsableCultures()
		{
			InstalledApplications installed = new InstalledApplications("no-such-culture");
			Assert.Throws<FrameworkException>(() => installed.CultureHelper(ci => true));
		}
	}
}
