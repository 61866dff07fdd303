// Stand-in for the licence library (Ellemex.License). It grants no licence: CheckAndInitLicense
// always returns null and CEllemexApplicationAdapter refuses every start, so the licence check
// of the policy stays in force. Company data and web links come from the data files beside it.
using System;
using System.Globalization;
using System.Linq;

namespace Ellemex.License
{
	public enum EllemexApplicationId {}

	public enum WebLinkId {}

	[Flags]
	public enum CheckAndInitLicense_Flag
	{
		CAIL_Flag_IgnoreEULA = 1,
	}

	public enum GetApplicationNameEx_Flag
	{
		GANEF_Flag_Default,
	}

	public enum EnumBrandingId
	{
		branding_Unknown,
		branding_Ellemex,
		branding_Corel,
		branding_Staples,
		branding_Ascom,
	}

	public enum EnumSubBrandId
	{
		subBrand_Unknown,
		subBrand_Standard,
		subBrand_Express,
		subBrand_Premium,
		subBrand_Pro,
	}

	public enum OnAppStart_Status
	{
		OS_Success,
		OS_Failure,
		OS_NoLanguage,
	}

	public enum EllemexCompanyStringID
	{
		ID_DataIndex_Copyright,
		ID_DataIndex_P_O_Box,
		ID_DataIndex_Trademarks,
	}

	public class FatalErrorException : Exception
	{
	}

	/// <summary>
	/// A granted licence; nothing here grants one
	/// </summary>
	public interface IApplicationLicense : IDisposable
	{
		string GetApplicationName();

		string GetApplicationNameEx(GetApplicationNameEx_Flag flag);

		string GetProductName();

		void GetBranding(out EnumBrandingId brandingId, out EnumSubBrandId subBrandId);

		bool IsLanguageAllowed(CultureInfo culture);
	}

	public static class Global
	{
		/// <summary>
		/// Old-generation products change nothing here, since no licence is granted
		/// </summary>
		public static void EnableOldGenProducts(bool enable)
		{
		}

		public static long GetEllemexLicenseVersion()
		{
			return 11;
		}

		/// <summary>
		/// Always refuses: there is no licence to find
		/// </summary>
		public static IApplicationLicense CheckAndInitLicense(EllemexApplicationId applicationId)
		{
			return null;
		}

		/// <summary>
		/// Always refuses, whatever the version and flags
		/// </summary>
		public static IApplicationLicense CheckAndInitLicense(EllemexApplicationId applicationId, long version,
			string licenseFile, CheckAndInitLicense_Flag flags)
		{
			return null;
		}
	}

	public interface IEllemexApplication : IDisposable
	{
		OnAppStart_Status OnAppStart(EllemexApplicationId applicationId, int reserved1, int reserved2,
			IntPtr parentWindow, CultureInfo culture);

		bool OnShowMainWindow(IntPtr mainWindow);

		void OnCloseMainWindow(IntPtr mainWindow);

		void OnAppExit();

		bool SetAdvrCntrLanguage(CultureInfo culture);

		bool CheckAndDisplayApplication(EllemexApplicationId applicationId, IntPtr parentWindow,
			string title, string message, int flags, ref bool allowed);
	}

	/// <summary>
	/// Refuses every start and every language, and allows no other application
	/// </summary>
	public class CEllemexApplicationAdapter : IEllemexApplication
	{
		public OnAppStart_Status OnAppStart(EllemexApplicationId applicationId, int reserved1, int reserved2,
			IntPtr parentWindow, CultureInfo culture)
		{
			return OnAppStart_Status.OS_Failure;
		}

		public bool OnShowMainWindow(IntPtr mainWindow)
		{
			return false;
		}

		public void OnCloseMainWindow(IntPtr mainWindow)
		{
		}

		public void OnAppExit()
		{
		}

		public bool SetAdvrCntrLanguage(CultureInfo culture)
		{
			return false;
		}

		public bool CheckAndDisplayApplication(EllemexApplicationId applicationId, IntPtr parentWindow,
			string title, string message, int flags, ref bool allowed)
		{
			allowed = false;
			return false;
		}

		public void Dispose()
		{
		}
	}

	public interface ICompanyData
	{
		string GetCompanyRelatedString(EllemexCompanyStringID id);
	}

	/// <summary>
	/// Company strings from CompanyData.txt: one line per string, its ID, a tab and the text
	/// </summary>
	public class CCompanyDataAdapter : ICompanyData
	{
		string ICompanyData.GetCompanyRelatedString(EllemexCompanyStringID id)
		{
			return DataFile.Read("CompanyData.txt")
				.Where(row => row[0] == id.ToString())
				.Select(row => row[1]).FirstOrDefault();
		}
	}

	public interface IWebLink
	{
		string GetURL();
	}

	/// <summary>
	/// Web links from WebLinks.txt: one line per link and culture, the link's number, the culture
	/// name and the URL, tab separated. A culture without its own line takes its parent's.
	/// </summary>
	public class CWebLinkAdapter : IWebLink
	{
		private WebLinkId linkId;
		private CultureInfo culture;

		public CWebLinkAdapter(WebLinkId linkId, CultureInfo culture)
		{
			this.linkId = linkId;
			this.culture = culture;
		}

		public string GetURL()
		{
			string[][] links = DataFile.Read("WebLinks.txt")
				.Where(row => row[0] == ((int)linkId).ToString(CultureInfo.InvariantCulture)).ToArray();
			for (CultureInfo ci = culture; ci != null && ci.Name.Length > 0; ci = ci.Parent)
			{
				string[] link = links.FirstOrDefault(row => row[1] == ci.Name);
				if (link != null)
				{
					return link[2];
				}
			}
			return null;
		}
	}
}
