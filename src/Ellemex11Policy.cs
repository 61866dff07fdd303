using Ellemex.Framework.Toolkit;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

using NOSUsageStatisticsLib;
using NOSProductRegistrationLib;

using Ellemex.License;
using Ellemex.Framework.Wpf;
using Ellemex.Framework.Policy.Brivarel;
using System.ComponentModel;

using SolutionExplorerCLI;

namespace Ellemex.Framework.Policy
{
	/// <summary>
	/// Implementation of the Ellemex 11 License Policy
	/// </summary>
	public class Ellemex11Policy : IApplicationPolicy
	{
		#region Private helper classes and methods

		/// <summary>
		/// Parameters that modify the policy behavior
		/// </summary>
		public class Parameters
		{
			public bool UseProductRegistration;

			public bool UseUsageStatistics;

			public bool EnableOldGenerationProducts;

			public bool DisableEulaCheck;

			public Parameters()
			{
				UseProductRegistration = true;
				UseUsageStatistics = true;
			}
		}

		#endregion

		// derived constructor
		public Ellemex11Policy(EllemexApplicationId eAppID): this(eAppID, new Parameters()) {}

		public event EventHandler Changed = delegate {};

		// fully constructor
		public Ellemex11Policy(EllemexApplicationId eAppID, Parameters parameters)
		{
			applicationId = eAppID;
			stateLock = new Object();

			this.GlobalDictionary = new ResourceDictionary();
			LicenseGlobalDictionaryHook.Dictionary = this.GlobalDictionary;
			this.parameters = parameters;
		}

		// destructor
		~Ellemex11Policy()
		{
			if (isInitialized)
			{
				System.Diagnostics.Debug.Assert(applicationLicense == null, "License Uninitialize() not called");
				if (applicationLicense != null)
					throw new FrameworkException("License Uninitialize() not called");
			}
		}

		/// <summary>
		/// Initializes needed objects and empties the app's license installation queue
		/// </summary>
		/// <returns>True if the queue was emptied</returns>
		public bool Initialize()
		{
			// All state changes happen under this lock; a second call throws rather than
			// re-running license setup, even after Uninitialize, because isInitialized is never
			// reset.
			lock (stateLock)
			{
				if (isInitialized)
				{
					throw new FrameworkException("Double license initialization");
				}
				try
				{
					// Must be set before CheckAndInitLicense so the license check sees the
					// old-generation setting.
					Global.EnableOldGenProducts(parameters.EnableOldGenerationProducts);
					if (parameters.DisableEulaCheck)
					{
						// The EULA-skipping overload needs the license version explicitly, so it
						// is read first.
						long version = Global.GetEllemexLicenseVersion();
						applicationLicense = Global.CheckAndInitLicense(applicationId, version, null,
							CheckAndInitLicense_Flag.CAIL_Flag_IgnoreEULA);
					}
					else
					{
						applicationLicense = Global.CheckAndInitLicense(applicationId);
					}
					if (applicationLicense != null)
					{
						ellemexApplication = new CEllemexApplicationAdapter();
					}
				}
				catch (Exception e_)
				{
					// On any failure both license objects are released here, so a failed
					// Initialize leaves nothing for Uninitialize or the finalizer to find.
					if (applicationLicense != null)
					{
						applicationLicense.Dispose();
						applicationLicense = null;
					}
					if (ellemexApplication != null)
					{
						ellemexApplication.Dispose();
						ellemexApplication = null;
					}
					throw new FrameworkException("License initialization failed", e_);
				}
				// A null license without an exception is also treated as failure; everything below
				// assumes applicationLicense is set.
				if (applicationLicense == null)
				{
					throw new FrameworkException("License initialization failed: " +
						"CheckAndInitLicense returned null");
				}

				// It is main questionable if there is an error, whether
				// continue with null literals or continue service with
				// an error report
				ReadLicenseValues();

				bool seReady = false;
				try
				{
					SolutionExplorer se_ = SEFactory.CreateSolutionExplorerInstance((int) applicationId);
					if (se_ == null)
					{
						throw new FrameworkException("Creating solution explorer failed");
					}

					// The current application must be registered with Solution Explorer; if not,
					// the installed IDs are logged, for example "3,7,12", to help diagnose the
					// mismatch.
					if (!se_.IsInstalledApp((int)applicationId))
					{
						int[] installedApps = se_.EnumerateInstalledAppIDs();
						String installedAppsList = installedApps != null
							? String.Join(",", Array.ConvertAll(installedApps, Convert.ToString))
							: "<cannot get list from SE>";

						Logger.ErrorFormat("Current app ID {0} is not installed according to SE, installed are: {1}",
							(int)applicationId, installedAppsList);
						throw new FrameworkException("Application with ID `" + (int)applicationId + "' is declared not installed by Solution Explorer");
					}
					// Stored only after the installed check passes, so a rejected instance is
					// never kept.
					sExplorer = se_;

					appInstInfo = sExplorer[(int)applicationId];
					productLine = appInstInfo.AppProductLine;
					appVersion = appInstInfo.AppVersion;

					cultureInfoHelper = 
						new CultureInfoHelper(appInstInfo.GetAppInstalledLanguages(), this.IsLanguageAllowed);
					seReady = true;
				}
				catch (SEGenericException e_)
				{
					// On Solution Explorer failure these are reset to empty strings, while
					// isInitialized stays false, so the getters still throw.
					productLine = "";
					appVersion = "";

					throw new FrameworkException("Solution Explorer initialization failed", e_);
				}
				finally
				{
					// Any Solution Explorer failure releases the license objects too, so a retried
					// Initialize does not overwrite them unreleased.
					if (!seReady)
						Uninitialize();
				}

				// Set only after license and Solution Explorer both succeeded; CheckLicenseCreated
				// depends on this flag.
				isInitialized = true;

				// appName may be null when the license gives no name; StartupHandler retries
				// creating the help launcher after re-reading license values.
				if (appName != null)
				{
					helpLauncher = new HelpLauncher(applicationId, appName, cultureInfoHelper, sExplorer);
				}

				// Hook into application's message pump
				EllemexApplication theApp = EllemexApplication.Current;
				// Handlers are hooked only when an EllemexApplication exists; without one, startup
				// licensing, usage statistics and registration never run.
				if (theApp != null)
				{
					theApp.Startup += StartupHandler;
					theApp.Exit += ExitHandler;
				}

				return true;
			}
		}

		/// <summary>
		/// Re-reads names, branding and flavour from the license and raises Changed once if any of
		/// them differ from the stored values.
		/// </summary>
		private void ReadLicenseValues()
		{
			bool changed = false;

			AssignWithCheck(ref appFullName, applicationLicense.GetApplicationName(), ref changed);
			AssignWithCheck
				(ref appName, applicationLicense.GetApplicationNameEx(GetApplicationNameEx_Flag.GANEF_Flag_Default),
				 ref changed);
			AssignWithCheck(ref productName, applicationLicense.GetProductName(), ref changed);

			EnumBrandingId brandingId;
			EnumSubBrandId subBrandId;
			applicationLicense.GetBranding(out brandingId, out subBrandId);

			// Unknown branding or sub-brand values are logged and mapped to a default instead of
			// throwing.
			bool brandingIsKnown = brandingMap.ContainsKey(brandingId);
			if (!brandingIsKnown)
			{
				Logger.ErrorFormat("Unknown branding `{0}', using default", brandingId);
			}
			AssignWithCheck(ref branding, brandingIsKnown ? brandingMap[brandingId] : Branding.Branding_Unknown, ref changed);

			bool flavourIsKnown = flavourMap.ContainsKey(subBrandId);
			if (!flavourIsKnown)
			{
				Logger.ErrorFormat("Unknown subbranding `{0}', using default application flavour", subBrandId);
			}
			AssignWithCheck(ref flavour, flavourIsKnown ? flavourMap[subBrandId] : ApplicationFlavour.ApplicationFlavour_Standard,
				ref changed);

			if (changed)
			{
				// Raised at most once per call, however many values changed.
				this.Changed(this, EventArgs.Empty);
			}
		}

		private void AssignWithCheck<T>(ref T target, T source, ref bool changed)
		{
			// Handles null on either side: null to null is no change, and a null source over a
			// non-null target counts as a change.
			if (source == null ? target != null : !source.Equals(target))
			{
				changed = true;
				target = source;
			}
		}

		/// <summary>
		/// Uninitializes the policy class instance's state, not the object itself.
		/// Must be called before deleting the object.
		/// </summary>
		/// <returns>true</returns>
		public bool Uninitialize()
		{
			lock (stateLock) 
			{
				// Handlers are detached first so no Startup or Exit event can reach a
				// half-torn-down object.
				EllemexApplication theApp = EllemexApplication.Current;
				if (theApp != null)
				{
					theApp.Exit -= ExitHandler;
					theApp.Startup -= StartupHandler;
				}

				try 
				{
					if (usageCollector != null)
					{
						usageCollector.Dispose();
					}
					usageCollector = null;

					appInstInfo = null;
					sExplorer = null;
				
					// here goes the license code
					if (ellemexApplication != null)
						ellemexApplication.Dispose();
					ellemexApplication = null;

					if (applicationLicense != null)
						applicationLicense.Dispose();
					applicationLicense = null;
				} 
				catch (Exception e_) 
				{
					throw new FrameworkException("License uninitialization failed", e_);
				}

				return true;
			}
		}

        /// <summary>
        /// Do something with ellemex application if and only if not destroyed,
        /// handle exceptions.
        /// </summary>
		private void WithLocalEllemexApplication(Action<IEllemexApplication> action)
		{
			// The field is copied under the lock but the action runs outside it, so a concurrent
			// Uninitialize cannot null the reference mid-call, and license calls do not hold the
			// lock.
			IEllemexApplication localEllemexApplication;
			lock (stateLock)
			{
				localEllemexApplication = ellemexApplication;
			}

			if (localEllemexApplication == null)
			{
				throw new FrameworkException("License destroyed prematurely");
			}

            try
            {
                action(localEllemexApplication);
            }
            catch (FrameworkException)
            {
                // rethrow framework's exceptions
                throw;
            }
            catch (Exception e_)
            {
                throw new FrameworkException("Unexpected license exception occurred", e_);
            }
		}

		/// <summary>
		/// Event handler of EllemexApplication.Startup
		/// </summary>
		/// <param name="sender">EllemexApplication</param>
		/// <param name="args">no arguments</param>
		private void StartupHandler(Object sender, StartupEventArgs args)
		{
			EllemexApplication theApp = EllemexApplication.Current;
			if (theApp == null)
			{
				Logger.Error("Cannot obtain instance of EllemexApplication");
				return;
			}
			// The culture is captured once and used both for the license start check and for
			// filling resources.
			CultureInfo ci = theApp.UICulture;

			WithLocalEllemexApplication(localEllemexApplication => {
                OnAppStart_Status licenseResponse;
                try
                {
                    licenseResponse =
                        localEllemexApplication.OnAppStart(
                        applicationId,
                        0,
                        0,
                        IntPtr.Zero,
                        ci);
                }
                catch (ArgumentOutOfRangeException e_)
                {
                    // assuming this exception indicates unsupported language
                    Logger.Error("Application's language is not supported by license", e_);
                    throw new FrameworkException("Application's language is not supported", e_);
                }
                catch (FatalErrorException e_)
                {
                    Logger.Error("Unexpected error in license communication", e_);
                    throw new ImmediateExitException("Unexpected error in license communication", e_);
                }

                // handle license exit-valued conditions
                switch (licenseResponse)
                {
                    case OnAppStart_Status.OS_Failure:
                        throw new ImmediateExitException("License doesn't allow application to start");
                    case OnAppStart_Status.OS_NoLanguage:
                        Logger.Warn("License doesn't allow the language", ci);
                        // should becovered by the exception above (ArgOutOfRange)
                        Logger.Error("This cannot happen (switched off in the license)");
                        throw new FrameworkException("Unsupported license response");
                }

                switch (licenseResponse)
                {
                    // exhaustion checked already
                    default: throw new FrameworkException("Unknown license response");

                    case OnAppStart_Status.OS_Success:
                        break;
                }
            });

			// there can be changes in license caused by server's update, recompute
			// necessary stuff
			ReadLicenseValues();

			// update help launcher with license's value, if any
			if (appName != null && helpLauncher == null)
			{
				helpLauncher =
					new HelpLauncher(applicationId, appName, cultureInfoHelper, sExplorer);
			}

			FillGlobalResources(ci);

			if (parameters.UseProductRegistration)
			{
				LoadProductRegistration();
			}

			if (parameters.UseUsageStatistics)
			{
				InitUsageStatistics();
			}

			// These handlers are attached only after a successful start, and ExitHandler detaches
			// them.
			theApp.UICultureChanged += LanguageChanged;
			theApp.FirstWindowShow  += FirstWindowShowHandler;
			theApp.LastWindowClose  += LastWindowCloseHandler;
		}

		/// <summary>
		/// Loads and shows product registration dialog
		/// </summary>
		private void LoadProductRegistration()
		{
			try
			{
				// The COM object is released when the using block ends, whether or not the dialog
				// is shown.
				using (ComAutoPtr<INOSMarketingRegistration> mkt
					   = new ComAutoPtr<INOSMarketingRegistration>(
						   new NOSMarketingRegistration()))
				{
					if (mkt.Pointer.ShouldDialogBeShown())
					{
						// An all-zero remotable handle is passed, so the dialog has no owner
						// window.
						_RemotableHandle hwnd = new _RemotableHandle();
						hwnd.fContext = 0;
						hwnd.u.hInproc = 0;
						hwnd.u.hRemote = 0;
						mkt.Pointer.ShowDialog(ref hwnd);
					}
				}
			}
			catch (COMException e_)
			{
				Logger.Error("Product registration communication failed", e_);
			}
		}

		/// <summary>
		/// Initializes usage statitics collection
		/// </summary>
		private void InitUsageStatistics()
		{
			try
			{
				usageCollector
					= new ComAutoPtr<INOSMarketingCollectApplicationInfo>
					(new NOSMarketingCollectApplicationInfo());
				// If this call fails the collector is released and nulled, so ExitHandler will not
				// report a close.
				usageCollector.Pointer.ApplicationWasStarted((uint) applicationId);
			}
			catch (COMException e_)
			{
				Logger.Error("Usage collector communication failed", e_);
				if (usageCollector != null)
				{
					usageCollector.Dispose();
					usageCollector = null;
				}
			}
		}

		/// <summary>
		/// Uninitializes usage statitics collection, should be followed by ui's quit
		/// </summary>
		private void DoneUsageStatistics()
		{
			try
			{
				// Callers must ensure usageCollector is not null; the finally block releases it
				// whether or not the report succeeded.
				usageCollector.Pointer.ApplicationWasClosed((uint) applicationId);
			}
			catch (COMException e_)
			{
				Logger.Error("Usage collector communication failed", e_);
			}
			finally
			{
				if (usageCollector != null)
				{
					usageCollector.Dispose();
					usageCollector = null;
				}
			}
		}

		/// <summary>
		/// Event handler for auxiliary EllemexApplication event
		/// </summary>
		/// <param name="sender">EllemexApplication</param>
		/// <param name="e">First window object</param>
		private void FirstWindowShowHandler(Object sender, FirstWindowShowEventArgs e)
		{
			Window window = e.FirstWindow;

			bool result = true;
			WithLocalEllemexApplication(localEllemexApplication => {
				IntPtr handle = new WindowInteropHelper(window).Handle;

				// The license may refuse to let the application continue once its main window is
				// shown; false becomes an immediate exit.
				result = NonBlocking.Invoke(()=>localEllemexApplication.OnShowMainWindow(handle));
			});

			if (!result)
			{
				throw new ImmediateExitException("License doesn't allow application to continue");
			}
		}

		/// <summary>
		/// Semi-auxiliary EllemexApplication event handler
		/// </summary>
		/// <param name="sender">EllemexApplication</param>
		/// <param name="e">Last window in the app</param>
		private void LastWindowCloseHandler(Object sender, LastWindowCloseEventArgs e)
		{
			Window window = e.LastWindow;
			WithLocalEllemexApplication(localEllemexApplication => {
				IntPtr handle = new WindowInteropHelper(window).Handle;
				NonBlocking.Invoke(()=>localEllemexApplication.OnCloseMainWindow(handle));
			});
		}

		/// <summary>
		/// Handler of UI culture changes
		/// </summary>
		/// <param name="sender">Owner of the event</param>
		/// <param name="e">Culture data</param>
		private void LanguageChanged(object sender, UICultureChangedEventArgs e)
		{
			SetLanguage(e.NewCulture);
		}

		/// <summary>
		/// Event handler for EllemexApplication.Exit
		/// </summary>
		/// <param name="sender">EllemexApplication</param>
		/// <param name="args">no arguments</param>
		private void ExitHandler(Object sender, ExitEventArgs args)
		{
			// A close is reported only when a start was reported successfully.
			if (usageCollector != null) 
			{
				DoneUsageStatistics();
			}
			EllemexApplication theApp = EllemexApplication.Current;
			if (theApp != null)
			{
				theApp.LastWindowClose -= LastWindowCloseHandler;
				theApp.FirstWindowShow -= FirstWindowShowHandler;
				theApp.UICultureChanged -= LanguageChanged;
			}

			// Runs last, after statistics and handler removal, so the license sees the exit once
			// everything else is done.
			WithLocalEllemexApplication(localEllemexApplication => {
                localEllemexApplication.OnAppExit();
            });
		}

		#region IApplicationPolicy members

        /// <summary>
        /// Gives access to knowledge about global resources (sort of)
        /// </summary>
		public ResourceDictionary GlobalDictionary { get; private set; }

        /// <summary>
        /// Helper method to fill global resource dictionary with pieces
        /// of information
        /// </summary>
        /// <param name="ci">UI language</param>
        /// <remarks>Not an event handler since it is called both from
        /// policy's desired language change request and EllemexApplication's
        /// UI language notification. Wouldn't know what is the culture in
        /// the one and only event handler
        /// </remarks>
		private void FillGlobalResources(CultureInfo ci)
		{
			ResourceDictionary target = GlobalDictionary;

            // The dictionary is cleared and rebuilt on each call so Add cannot fail on duplicate
            // keys after a language change.
            target.Clear();
			// Each getter that checks CheckLicenseCreated throws here if the policy is not
			// initialized.
			target.Add("Ellemex.Global.ApplicationId", GetApplicationId());
			target.Add("Ellemex.Global.ProductLine", GetProductLine());
			target.Add("Ellemex.Global.Generation", GetGeneration());
			target.Add("Ellemex.Global.Version", GetApplicationVersion());
			target.Add("Ellemex.Global.ProductName", GetProductName());
			target.Add("Ellemex.Global.ApplicationName", GetApplicationName());
			target.Add("Ellemex.Global.Copyright", GetCopyright(ci));
			target.Add("Ellemex.Global.CompanyAddress", GetCompanyAddress(ci));
			target.Add("Ellemex.Global.ApplicationDefinition", GetTrademarkDisclaimer(ci));
		}

		/// <summary>
		/// Returns application ID.
		/// </summary>
		/// <returns>Application ID</returns>
		public string GetApplicationId()
		{
			lock (stateLock)
			{
				CheckLicenseCreated();
				return ((int)applicationId).ToString(CultureInfo.InvariantCulture);
			}
		}

		/// <summary>
		/// Returns product line.
		/// </summary>
		/// <returns>Product line</returns>
		public string GetProductLine()
		{
			lock (stateLock)
			{
				CheckLicenseCreated();
				return productLine;
			}
		}

		/// <summary>
		/// Returns generation.
		/// </summary>
		/// <returns>Generation (11 or 12)</returns>
		public string GetGeneration()
		{
			lock (stateLock)
			{
				CheckLicenseCreated();
				// Constant for this policy regardless of the license.
				return "11";
			}
		}

		/// <summary>
		/// Returns application version.
		/// Resulting format will be <major>.<minor>.<buildnumber>.
		/// </summary>
		/// <returns>Application version</returns>
		public string GetApplicationVersion()
		{
			lock (stateLock)
			{
				CheckLicenseCreated();
				return appVersion;
			}
		}

		/// <summary>
		/// Returns the product name.
		/// Reads the license name.
		/// </summary>
		/// <returns>Product name</returns>
		public string GetProductName()
		{
			// Not locked or checked; returns null before Initialize has read license values.
			return productName;
		}

		/// <summary>
		/// Returns the application name.
		/// Reads the license app name.
		/// </summary>
		/// <returns>Application name</returns>
		public string GetApplicationName()
		{
			return appFullName;
		}

		/// <summary>
		/// Returns the current branding.
		/// Read values from license.
		/// </summary>
		/// <returns>Branding</returns>
		public Branding GetBranding()
		{
			return branding;
		}

		/// <summary>
		/// Returns the current application flavour.
		/// Read values from license.
		/// </summary>
		/// <returns>Application flavour</returns>
		public ApplicationFlavour GetFlavour()
		{
			return flavour;
		}

		/// <summary>
		/// Returns the copyright string.
		/// </summary>
		/// <param name="ci">Language of the copyright string</param>
		/// <returns>Copyright string (with the language version fallback)</returns>
		public string GetCopyright(CultureInfo ci)
		{
			// The culture argument is not passed on; the string comes from the company data
			// component as is.
			return GetCompanyRelatedData(EllemexCompanyStringID.ID_DataIndex_Copyright);
		}

		/// <summary>
		/// Returns the company address data.
		/// </summary>
		/// <param name="ci">Language of the company address</param>
		/// <returns>Company address (with the language version fallback)</returns>
		public string GetCompanyAddress(CultureInfo ci)
		{
			string rawCompanyAddress = GetCompanyRelatedData(EllemexCompanyStringID.ID_DataIndex_P_O_Box);

			// avoid setting things to non-empty
			if (!String.IsNullOrEmpty(rawCompanyAddress))
			{
				// replace any LF with space
				rawCompanyAddress = rawCompanyAddress.Replace("\n", " ");
			}
			return rawCompanyAddress;
		}

		/// <summary>
		/// Returns the application trademark disclaimer.
		/// </summary>
		/// <param name="ci">Language of the trademark disclaimer</param>
		/// <returns>Trademark disclaimer  (with the language version fallback)</returns>
		public string GetTrademarkDisclaimer(CultureInfo ci)
		{
			return GetCompanyRelatedData(EllemexCompanyStringID.ID_DataIndex_Trademarks);
		}

		/// <summary>
		/// Returns a company data string. Use it for data specified by the companyData
		/// component.
		/// </summary>
		/// <param name="id">ID of the string requested</param>
		/// <returns>Requested string's value</returns>
		private string GetCompanyRelatedData(EllemexCompanyStringID id)
		{
			CCompanyDataAdapter adapter = new CCompanyDataAdapter();

			return ((ICompanyData)adapter).GetCompanyRelatedString(id);
		}

		/// <summary>
		/// Returns URI of a weblink
		/// </summary>
		/// <param name="linkId">ID of the link</param>
		/// <param name="ci">Language culture desired for the URI</param>
		/// <returns>URI or null</returns>
		public Uri GetLicenseWeblink(int linkId, CultureInfo ci)
		{
			try
			{
				IWebLink adapter = 
					new CWebLinkAdapter((WebLinkId) linkId, ci);

				String url = null;
				try
				{
					// An unparsable URL is logged with the raw string and null is returned; any
					// other failure also gives null.
					if (adapter != null)
					{
						return new Uri(url = adapter.GetURL());
					}
				}
				catch (UriFormatException e)
				{
					Logger.Error("String returned by CWebLinkAdapter.GetURL() is not an URI",
						url, e);
				}
			}
			catch (Exception e)
			{
				Logger.Error("Unexpected exception", e);
			}

			return null;
		}

		/// <summary>
		/// Launches external help viewer for the application
		/// </summary>
		/// <param name="startCulture">Desired language, may fall back if unavailable</param>
		/// <returns>True on success</returns>
		public bool LaunchHelp(CultureInfo startCulture)
		{
			// False when no help launcher exists because no application name was available.
			return helpLauncher != null && helpLauncher.LaunchHelp(startCulture);
		}

		/// <summary>
		/// Checks if the application supports a specific language.
		/// </summary>
		/// <param name="culture">Language to test</param>
		/// <returns>True if the language is supported</returns>
		public bool IsLanguageAllowed(CultureInfo culture)
		{
			lock (stateLock)
			{
				CheckLicenseCreated();
				return applicationLicense.IsLanguageAllowed(culture);
			}
		}

		/// <summary>
		/// Checks if language is available to use, using fallback
		/// </summary>
		/// <param name="culture">Culture to check for</param>
		/// <returns>Culture that can be used or null</returns>
		public CultureInfo FindAvailableCulture(CultureInfo culture)
		{
			lock (stateLock)
			{
				CheckLicenseCreated();
				// Callers must accept null when no installed or allowed culture matches.
				return cultureInfoHelper.FindAvailableCulture(culture);
			}
		}

		/// <summary>
		/// Checks if language is available to use, using fallback
		/// </summary>
		/// <param name="culture">Culture to check for</param>
		/// <returns>Culture that can be used or null</returns>
		public CultureInfo FindAvailableCulture(string culture)
		{
			lock (stateLock)
			{
				CheckLicenseCreated();
				return cultureInfoHelper.FindAvailableCulture(culture);
			}
		}

		/// <summary>
		/// Sets the current UI language.
		/// </summary>
		/// <param name="culture">Language requested</param>
		/// <returns>True if requested language was installed and set</returns>
		private bool SetLanguage(CultureInfo culture)
		{
			lock (stateLock)
			{
				CheckLicenseCreated();
				
				// CheckLicenseCreated does not cover ellemexApplication, so it is checked
				// separately.
				if (ellemexApplication == null)
				{
					throw new FrameworkException("License destroyed prematurely");
				}

				bool result = ellemexApplication.SetAdvrCntrLanguage(culture);

				if (result)
				{
					// The installed language and resources are updated only when the license
					// accepts the language.
					appInstInfo.SetAppCurrentLanguage(culture.Name);

					FillGlobalResources(culture);
				}

				return result;
			}
		}

		/// <summary>
		/// Returns the current UI language.
		/// </summary>
		/// <returns>Current UI language</returns>
		public CultureInfo GetLanguage()
		{
			lock (stateLock)
			{
				CheckLicenseCreated();

				if (appInstInfo == null)
				{
					throw new FrameworkException("License destroyed prematurely");
				}

				try
				{
					// An unknown or invalid stored language name falls back to en-US instead of
					// failing.
					return new CultureInfo(appInstInfo.GetAppCurrentLanguage());
				}
				catch (ArgumentException)
				{
					// fallback to default
					return new CultureInfo("en-US");
				}
			}
		}

		/// <summary>
		/// Obtains underlying implementation object that corresponds to the requested object
		/// </summary>
		/// <param name="name">Symbolic name of the object requested</param>
		/// <returns>Corresponding underlying object</returns>
		public Object GetUnderlyingObject(String name)
		{
			switch (name) 
			{
				case "ApplicationLicense":
					return applicationLicense;

				case "EllemexApplication":
					return ellemexApplication;

				case "SolutionExplorer":
					return sExplorer;

				case "ApplicationInstallationInfo":
					return appInstInfo;

				case "UsageStatisticsCollector":
					// The raw COM interface is returned, not the wrapper; null when statistics are
					// off or failed.
					return usageCollector != null ? usageCollector.Pointer : null;

				default:
					return null;
			}
		}

		/// <summary>
		/// Ensures that an action will be run in a UI thread
		/// </summary>
		/// <param name="act">Action to run</param>
		/// <param name="d">Dispatcher to dispatch to, if neccessary</param>
		private static void EnsureThread(Action act, System.Windows.Threading.Dispatcher d)
		{
			// Runs inline on the UI thread; otherwise blocks until the dispatcher has run it, so
			// the caller sees the results.
			if (d.CheckAccess())
			{
				act();
			}
			else
			{
				d.Invoke(act);
			}
		}

		/// <summary>
		/// Returns main window handle by sticking to UI thread rules
		/// </summary>
		/// <returns>Main window handle, if any, zero otherwise</returns>
		private static IntPtr GetMainWindowHandle()
		{
			// Stays zero when there is no WPF application or no main window, and that zero is
			// passed on as the owner handle.
			IntPtr mainWindowHandle = IntPtr.Zero;

			Application app = Application.Current;
			Window mainWindow = null;
			if (app != null)
			{
				EnsureThread(()=>{
					mainWindow = app.MainWindow;
					if (mainWindow != null)
					{
						mainWindowHandle = new WindowInteropHelper(mainWindow).Handle;
					}
				}, app.Dispatcher);
			}

			return mainWindowHandle;
		}

		/// <summary>
		/// Starts another Ellemex application, checks if it is allowed/available for start using local ellemexApplication.
		/// </summary>
		/// <param name="eAppID">Application ID of the application to start</param>
		/// <param name="arguments">Command line arguments (may be null)</param>
		/// <returns>Whether the application was started or not</returns>
		public bool StartEllemexApplication(EllemexApplicationId eAppID, String arguments)
		{
			bool allowed = true;
			bool installed = true;

			WithLocalEllemexApplication(localEllemexApplication => {
				// Called outside the lock, unlike other callers of CheckLicenseCreated.
				CheckLicenseCreated();

				if (localEllemexApplication == null)
				{
					throw new FrameworkException("License already destroyed");
				}

				IntPtr mainWindowHandle = GetMainWindowHandle();
				// The license may show its own UI here, owned by the main window, and sets allowed
				// through the ref argument.
				installed = localEllemexApplication.CheckAndDisplayApplication(eAppID,
					mainWindowHandle, null,  null, 0,
					ref allowed);
			});

			// Both reasons are logged when both apply, and the caller only sees false.
			if (!allowed || !installed)
			{
				if (!allowed)
				{
					Logger.DebugFormat("Application with id {0} not allowed to run by license", eAppID);
				}
				if (!installed)
				{
					Logger.DebugFormat("Application with id {0} not installed", eAppID);
				}

				return false;
			}

			// If application can be run, get the path.
			String appPath = null;
			lock (stateLock)
			{
				if (sExplorer == null)
				{
					throw new FrameworkException("License destroyed in process");
				}

				try
				{
					// The license and Solution Explorer can disagree; that case returns false
					// instead of throwing.
					if (!sExplorer.IsInstalledApp((int)eAppID))
					{
						Logger.WarnFormat("application with ID {0} is not installed according to solution explorer, " +
							"although license reports it as installed", eAppID);
						return false;
					}

					SolutionExplorerCLI.ApplicationInstallationInfo aii = sExplorer[(int)eAppID];
					if (aii == null)
					{
						String errorMessage =
							String.Format("couldn't obtain ApplicationInstallationInfo for app id {0} from solution explorer", eAppID);
						Logger.Error(errorMessage);
						throw new FrameworkException(errorMessage);
					}
					appPath = aii.InstallationPath;
				}
				catch (SEGenericException e_)
				{
					Logger.Error("Communication to solution explorer failed", e_);
					throw new FrameworkException("cannot obtain install path from solution explorer", e_);
				}
			}

			if (appPath == null)
			{
				String message = String.Format("Cannot determine application's path for ID {0}", eAppID);
				Logger.Error(message);
				throw new FrameworkException(message);
			}
			// A registered path whose file is missing is logged and returns false rather than
			// throwing.
			if (!File.Exists(appPath))
			{
				Logger.ErrorFormat("File not found by path {1} (app ID {0})", eAppID, appPath);
				return false;
			}

			// setup process
			Process proc = new Process();
			proc.StartInfo.FileName = appPath;
			// Shell execute lets the path be opened by the shell rather than only as a direct
			// executable.
			proc.StartInfo.UseShellExecute = true;
			if (arguments != null)
			{
				proc.StartInfo.Arguments = arguments;
			}

			// start process
			try
			{
				// Start failures of type Win32Exception become false; other exceptions propagate
				// to the caller.
				proc.Start();
			}
			catch (Win32Exception e_)
			{
				// The process might fail on start and in that case, Start returns false
				Logger.Warn("Starting external application failed", e_);
				return false;
			}
			finally
			{
				proc.Dispose();
			}

			return true;
		}

		/// <summary>
		/// Check whether the license was initialized.
		/// Throw if uninitialized.
		/// Only called from another locked methods.
		/// </summary>
		private void CheckLicenseCreated()
		{
			// Both checks are needed: the flag shows Initialize completed, and the license field
			// becomes null after Uninitialize.
			if (!isInitialized)
			{
				throw new FrameworkException("License was not initialized");
			}

			if (applicationLicense == null)
			{
				throw new FrameworkException("License was not initialized successfully");
			}
		}
		#endregion
	
		#region Private member variables
		/// <summary>
		/// Stores application id the product group ID - one of those that are 
		/// distinguished by the last byte
		/// </summary>
		private EllemexApplicationId applicationId;
		private String productLine;
		private IApplicationLicense applicationLicense;
		/// <summary>
		/// Singular object representing access to the Ellemex application of interest
		/// </summary>
		private IEllemexApplication ellemexApplication;
		private String appName;
		private String appFullName;
		private String productName;
		private String appVersion;
		private Branding branding;
		private ApplicationFlavour flavour;
		/// <summary>
		/// Solution explorer instance
		/// </summary>
		private SolutionExplorerCLI.SolutionExplorer sExplorer;
		private SolutionExplorerCLI.ApplicationInstallationInfo appInstInfo;
		private CultureInfoHelper cultureInfoHelper;
		private ComAutoPtr<INOSMarketingCollectApplicationInfo> usageCollector;
		private HelpLauncher helpLauncher;
		private bool isInitialized;
		/// <summary>
		/// Shared lock object guarding all mutable state; it is created in the constructor and
		/// never replaced.
		/// </summary>
		private Object stateLock;

		#endregion

		#region Private static variables

		/// <summary>
		/// Mapping table for EnumBrandingId:Branding (they look so corresponding)
		/// </summary>
		private readonly static Dictionary<EnumBrandingId, Branding> brandingMap =
			new Dictionary<EnumBrandingId, Branding> {
				{ EnumBrandingId.branding_Corel, Branding.Branding_Corel },
				{ EnumBrandingId.branding_Staples, Branding.Branding_Staples },
				{ EnumBrandingId.branding_Ellemex, Branding.Branding_Ellemex },
				{ EnumBrandingId.branding_Ascom, Branding.Branding_Ascom },
				{ EnumBrandingId.branding_Unknown, Branding.Branding_Unknown },
			};
		/// <summary>
		/// Mapping table for EnumSubBrandId:ApplicationFlavour
		/// </summary>
		private readonly static Dictionary<EnumSubBrandId, ApplicationFlavour> flavourMap =
			new Dictionary<EnumSubBrandId, ApplicationFlavour> {
				{ EnumSubBrandId.subBrand_Standard, ApplicationFlavour.ApplicationFlavour_Standard },
				{ EnumSubBrandId.subBrand_Express, ApplicationFlavour.ApplicationFlavour_Express },
				{ EnumSubBrandId.subBrand_Premium, ApplicationFlavour.ApplicationFlavour_Premium },
				{ EnumSubBrandId.subBrand_Pro, ApplicationFlavour.ApplicationFlavour_Pro },
				{ EnumSubBrandId.subBrand_Unknown, ApplicationFlavour.ApplicationFlavour_Standard },
			};
		private Parameters parameters;
		#endregion
	}
}
