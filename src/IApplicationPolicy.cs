/*
 * Declares the interface through which framework code asks the licence policy for the
 * application's identity, branding, localized legal text, help and language support, and asks it
 * to start another application by id. Each result comes from whichever implementation is supplied.
 */
using System;
using System.Globalization;
using System.Windows;

using Ellemex.License;

namespace Ellemex.Framework.Policy
{
	/// <summary>
	/// What an application of the framework asks of its licence policy
	/// </summary>
	public interface IApplicationPolicy
	{
		ResourceDictionary GlobalDictionary { get; }

		string GetApplicationId();

		string GetProductLine();

		string GetGeneration();

		string GetApplicationVersion();

		string GetProductName();

		string GetApplicationName();

		Branding GetBranding();

		ApplicationFlavour GetFlavour();

		string GetCopyright(CultureInfo ci);

		string GetCompanyAddress(CultureInfo ci);

		string GetTrademarkDisclaimer(CultureInfo ci);

		/// <summary>
		/// The link is chosen by an integer id together with the culture.
		/// </summary>
		Uri GetLicenseWeblink(int linkId, CultureInfo ci);

		bool LaunchHelp(CultureInfo startCulture);

		bool IsLanguageAllowed(CultureInfo culture);

		/// <summary>
		/// The two overloads take the requested culture either as an object or as a name.
		/// </summary>
		CultureInfo FindAvailableCulture(CultureInfo culture);

		CultureInfo FindAvailableCulture(string culture);

		CultureInfo GetLanguage();

		Object GetUnderlyingObject(String name);

		bool StartEllemexApplication(EllemexApplicationId eAppID, String arguments);
	}
}
