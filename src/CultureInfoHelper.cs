/*
 * Maps three-letter language codes and LCIDs to cultures and picks a culture the application can
 * use. A static constructor fills four shared tables from one ordered list of calls: code to LCID,
 * LCID to code, LCID to fallback LCID, and LCIDs in registration order. Each instance adds the
 * installed cultures parsed from its constructor argument and a caller-supplied predicate;
 * IsLanguageGood treats a culture as usable only when it is in the tables, installed and allowed.
 * FindAvailableCulture takes a code, a culture name or a CultureInfo; when the request is not
 * usable, GetAlternateCulture tries a same-language entry, then the fallback chain, then en-US.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using Ellemex.Framework.Toolkit;

namespace Ellemex.Framework.Policy
{
    internal class CultureInfoHelper
    {
        /// <summary>
        /// Reverse of LangCode2LCID, read only by GetNameFromLCID; keys are LCIDs, values the
        /// upper-cased codes.
        /// </summary>
        private static Dictionary<int, string> LCID2LangCode;
        /// <summary>
        /// Keys are stored upper-cased, so lookups must upper-case their input first, as every
        /// caller here does.
        /// </summary>
        private static Dictionary<string, int> LangCode2LCID;
        /// <summary>
        /// Each supported LCID maps to the LCID tried next; its key set is also what
        /// IsLanguageSupported(int) checks.
        /// </summary>
        private static Dictionary<int, int> Fallbacks;
        /// <summary>
        /// LCIDs in the order ProcessCode was called, so earlier entries win when
        /// GetAlternateCulture looks for a same-language substitute.
        /// </summary>
        private static List<int> SupportedLanguagesWithPrio;

        /// <summary>
        /// The call order matters: it sets SupportedLanguagesWithPrio, so the first entry for a
        /// language, such as ENU for English, is the preferred substitute for its unlisted
        /// variants.
        /// </summary>
        private static void ProcessLanguageCodes()
        {
            //first key corresponds to the main key of fallback dictionary
            ProcessCode(0x0409, 0x0409, "ENU");    //   (LCID: 1033)    ENGLISH - UNITED STATES
            ProcessCode(0x0809, 0x0409, "ENG");    //   (LCID: 2057)    ENGLISH - UNITED KINGDOM                                                    
            ProcessCode(0x1009, 0x0409, "ENC");    //   (LCID: 4105)    ENGLISH - CANADA                                                                       
            ProcessCode(0x0C09, 0x0409, "ENA");    //   (LCID: 3081)    ENGLISH – AUSTRALIA
            ProcessCode(0x0422, 0x0409, "UKR");    //   (LCID: 1058)    UKRAINIAN
            ProcessCode(0x0411, 0x0409, "JPN");    //   (LCID: 1041)    JAPANESE
            ProcessCode(0x0419, 0x0409, "RUS");    //   (LCID: 1049)    RUSSIAN
            ProcessCode(0x0407, 0x0409, "DEU");    //   (LCID: 1031)    GERMAN - GERMANY

            ProcessCode(0x040C, 0x0409, "FRA");    //   (LCID: 1036)    FRENCH - FRANCE
            // Chains can be longer than one step: FRC goes to FRA, then FRA goes to ENU.
            ProcessCode(0x0C0C, 0x040C, "FRC");    //   (LCID: 3084)    FRENCH - CANADA                                                                                 
            ProcessCode(0x0410, 0x0409, "ITA");    //   (LCID: 1040)    ITALIAN - ITALY                                                              
            ProcessCode(0x0416, 0x0409, "PTB");    //   (LCID: 1046)    PORTUGUESE - BRAZIL                                                                        
            ProcessCode(0x0816, 0x0416, "PTG");    //   (LCID: 2070)    PORTUGUESE - PORTUGAL                                                                       
            ProcessCode(0x0406, 0x0409, "DAN");    //   (LCID: 1030)    DANISH                                                                                     
            ProcessCode(0x0413, 0x0409, "NLD");    //   (LCID: 1043)    DUTCH - THE NETHERLANDS + BELGIUM                                                                            
            ProcessCode(0x0404, 0x0409, "CHT");    //   (LCID: 1028)    CHINESE (Traditional) - Taiwan/China with Simplified Chinese script             
            ProcessCode(0x0804, 0x0404, "CHS");    //   (LCID: 2052)    CHINESE (Simplified)  - China with Simplified Chinese script 
            ProcessCode(0x0C04, 0x0404, "ZHH");    //   (LCID: 3076)    CHINESE - HONG KONG                                                
            ProcessCode(0x1004, 0x0404, "ZHI");    //   (LCID: 4100)    CHINESE - SINGAPORE                                              
            ProcessCode(0x1404, 0x0404, "ZHM");    //   (LCID: 5124)    CHINESE - MACAO S.A.R.                                               

            ProcessCode(0x040B, 0x0409, "FIN");    //   (LCID: 1035)    FINNISH                                                                             
            ProcessCode(0x040E, 0x0409, "HUN");    //   (LCID: 1038)    HUNGARIAN                                                                            
            ProcessCode(0x0415, 0x0409, "PLK");    //   (LCID: 1045)    POLISH (POLAND)                                                                             
            ProcessCode(0x041D, 0x0409, "SVE");    //   (LCID: 1053)    SWEDISH (SWEDEN) 

            ProcessCode(0x0414, 0x0409, "NOR");    //   (LCID: 1044)    NORWEGIAN (BOKMAL)
            ProcessCode(0x0405, 0x0409, "CSY");    //   (LCID: 1029)    CZECH (Czech Republic)
            ProcessCode(0x0412, 0x0409, "KOR");    //   (LCID: 1042)    KOREAN

            ProcessCode(0x041B, 0x0409, "SKY");    //   (LCID: 1051)    SLOVAK (Slovakia)
            ProcessCode(0x0424, 0x0409, "SLV");    //   (LCID: 1060)    SLOVENIAN

            ProcessCode(0x0408, 0x0409, "ELL");    //   (LCID: 1032)    GREEK (Greece)
            ProcessCode(0x041F, 0x0409, "TRK");    //   (LCID: 1055)    TURKISH (Turkey)
            ProcessCode(0x041E, 0x0409, "THA");    //   (LCID: 1054)    THAI (Thailand)
            ProcessCode(0x0C0A, 0x0409, "ESN");    //   (LCID: 3082)    SPANISH - SPAIN

            // The Spanish variants all point at ESN, which points at ENU, so a two-step chain ends
            // in English.
            ProcessCode(0x040A, 0x0C0A, "ESP");    //   (LCID: 1034)    SPANISH - SPAIN - TRADITIONAL SORT
            ProcessCode(0x2C0A, 0x0C0A, "ESS");    //   (LCID: 11274)   SPANISH - SPAIN - INTERNATIONAL SORT

            ProcessCode(0x400A, 0x0C0A, "ESB");    //   (LCID: 16394)   SPANISH - BOLIVIA
            ProcessCode(0x340A, 0x0C0A, "ESL");    //   (LCID: 13322)   SPANISH - CHILE
            ProcessCode(0x240A, 0x0C0A, "ESO");    //   (LCID: 9226)    SPANISH - COLOMBIA
            ProcessCode(0x140A, 0x0C0A, "ESC");    //   (LCID: 5130)    SPANISH - COSTA RICA
            ProcessCode(0x1C0A, 0x0C0A, "ESD");    //   (LCID: 7178)    SPANISH - DOMINICAN REPUBLIC
            ProcessCode(0x300A, 0x0C0A, "ESF");    //   (LCID: 12298)   SPANISH - ECUADOR
            ProcessCode(0x440A, 0x0C0A, "ESE");    //   (LCID: 17418)   SPANISH - EL SALVADOR
            ProcessCode(0x100A, 0x0C0A, "ESG");    //   (LCID: 4106)    SPANISH - GUATEMALA
            ProcessCode(0x480A, 0x0C0A, "ESH");    //   (LCID: 18442)   SPANISH - HONDURAS
            ProcessCode(0x080A, 0x0C0A, "ESM");    //   (LCID: 2058)    SPANISH - MEXICO
            ProcessCode(0x4C0A, 0x0C0A, "ESI");    //   (LCID: 19466)   SPANISH - NICARAGUA
            ProcessCode(0x180A, 0x0C0A, "ESA");    //   (LCID: 6154)    SPANISH - PANAMA
            ProcessCode(0x3C0A, 0x0C0A, "ESZ");    //   (LCID: 15370)   SPANISH – PARAGUAY
            ProcessCode(0x280A, 0x0C0A, "ESR");    //   (LCID: 10250)   SPANISH - PERU
            ProcessCode(0x500A, 0x0C0A, "ESU");    //   (LCID: 20490)   SPANISH - PUERTO RICO
            ProcessCode(0x380A, 0x0C0A, "ESY");    //   (LCID: 14346)   SPANISH - URUGUAY
            ProcessCode(0x200A, 0x0C0A, "ESV");    //   (LCID: 8202)    SPANISH - VENEZUELA

            ProcessCode(0x0403, 0x0C0A, "CAT");    //   (LCID: 1027)    CATALAN (SPAIN)
            ProcessCode(0x041A, 0x0409, "HRV");    //   (LCID: 1050)    CROATIAN (CROATIA)        

            ProcessCode(0x0401, 0x0409, "ARA");    //   (LCID: 1025)    ARABIC - SAUDI ARABIA
            ProcessCode(0x1401, 0x0401, "ARG");    //   (LCID: 5121)    ARABIC - ALGERIA
            ProcessCode(0x3C01, 0x0401, "ARH");    //   (LCID: 15361)   ARABIC - BAHRAIN
            ProcessCode(0x0C01, 0x0401, "ARE");    //   (LCID: 3073)    ARABIC - EGYPT
            ProcessCode(0x0801, 0x0401, "ARI");    //   (LCID: 2049)    ARABIC - IRAQ
            ProcessCode(0x2C01, 0x0401, "ARJ");    //   (LCID: 11265)   ARABIC - JORDAN
            ProcessCode(0x3401, 0x0401, "ARK");    //   (LCID: 13313)   ARABIC - KUWAIT
            ProcessCode(0x3001, 0x0401, "ARB");    //   (LCID: 12289)   ARABIC - LEBANON
            ProcessCode(0x1001, 0x0401, "ARL");    //   (LCID: 4097)    ARABIC - LIBYA
            ProcessCode(0x1801, 0x0401, "ARM");    //   (LCID: 6145)    ARABIC - MOROCCO
            ProcessCode(0x2001, 0x0401, "ARO");    //   (LCID: 8193)    ARABIC - OMAN
            ProcessCode(0x4001, 0x0401, "ARQ");    //   (LCID: 16385)   ARABIC - QATAR
            ProcessCode(0x2801, 0x0401, "ARS");    //   (LCID: 10241)   ARABIC - SYRIA
            ProcessCode(0x1C01, 0x0401, "ART");    //   (LCID: 7169)    ARABIC - TUNISIA
            ProcessCode(0x3801, 0x0401, "ARU");    //   (LCID: 14337)   ARABIC - U.A.E.
            ProcessCode(0x2401, 0x0401, "ARY");    //   (LCID: 9217)    ARABIC – YEMEN
            ProcessCode(0x040D, 0x0409, "HEB");    //   (LCID: 1037)    HEBREW (ISRAEL)               

            ProcessCode(0x0421, 0x0409, "IND");    //   (LCID: 1057)    INDONESIAN (INDONESIA)
            ProcessCode(0x043E, 0x0409, "MSL");    //   (LCID: 1086)    MALAY       (MALAYSIA)

        }

        /// <summary>
        /// Dictionary.Add throws on a duplicate key, so repeating a code or LCID in the list makes
        /// the static constructor fail and the type unusable.
        /// </summary>
        private static void ProcessCode(int lcid, int fallback, string tla)
        {
            string s = tla.ToUpperInvariant();
            LangCode2LCID.Add(s, lcid);
            LCID2LangCode.Add(lcid, s);
            Fallbacks.Add(lcid, fallback);
            SupportedLanguagesWithPrio.Add(lcid);
        }



        static CultureInfoHelper()
        {
            LCID2LangCode = new Dictionary<int, string>();
            LangCode2LCID = new Dictionary<string, int>();
            Fallbacks = new Dictionary<int, int>();
            SupportedLanguagesWithPrio = new List<int>();

            // Assigned before the tables are filled; GetDefaultCulture and the last step of
            // GetAlternateCulture rely on it.
            defaultCulture = new CultureInfo("en-US");

            ProcessLanguageCodes();
        }
        
        private static CultureInfo defaultCulture;
        public CultureInfoHelper(string[] installedLanguages, Predicate<CultureInfo> checkAllowedLanguage)
        {
            // Names that CultureInfo rejects become null and are dropped. The query is deferred,
            // so each later Count or Contains runs the Select again and builds new CultureInfo
            // objects.
            InstalledLanguages = installedLanguages.Select(s => CreateFromQualifiedName(s)).Where(ci => ci != null);
            // Throws when none of the given names parse, including an empty array.
            if (InstalledLanguages.Count() == 0)
                throw new FrameworkException("No languages installed for the application");
            CheckAllowedLanguage = checkAllowedLanguage;
        }

        /// <summary>
        /// Returns null instead of throwing when the runtime rejects the name, so callers can
        /// filter bad names.
        /// </summary>
        public static CultureInfo CreateFromQualifiedName(string name)
        {
            try
            {
                return new CultureInfo(name);
            }
            catch (ArgumentException)
            {
                return null;
            }
        }

        /// <summary>
        /// Case-insensitive: "deu" is upper-cased to "DEU", found as 0x0407 and returned as that
        /// culture; unknown codes give null.
        /// </summary>
        public static CultureInfo CreateFrom3LetterWindowsName(string name)
        {
            string s = name.ToUpperInvariant();
            if (LangCode2LCID.ContainsKey(s))
                return new CultureInfo(LangCode2LCID[s]);
            return null;
        }

        public bool IsLanguageSupported(string name)
        {
            string s = name.ToUpperInvariant();
            return LangCode2LCID.ContainsKey(s);
        }

        public bool IsLanguageSupported(CultureInfo ci)
        {
            return IsLanguageSupported(ci.LCID);
        }

        /// <summary>
        /// Same set as the code table, because ProcessCode fills both together.
        /// </summary>
        public bool IsLanguageSupported(int lcid)
        {
			return Fallbacks.ContainsKey(lcid);
        }

        public bool IsLanguageInstalled(string name)
        {
            CultureInfo ci = CreateFrom3LetterWindowsName(name);
            // An unknown code gives a null culture, and the installed list never holds null, so
            // the result is false.
            return IsLanguageInstalled(ci);
        }

        public bool IsLanguageInstalled(CultureInfo ci)
        {
            // Compares by CultureInfo equality, so two separately built objects for the same
            // culture match.
            return InstalledLanguages.Contains(ci);
        }

        public bool IsLanguageInstalled(int lcid)
        {
            return IsLanguageInstalled(new CultureInfo(lcid));
        }

        private IEnumerable<CultureInfo> InstalledLanguages;

        public bool IsLanguageAllowed(string name)
        {
            string s = name.ToUpperInvariant();
            // The && keeps the indexer from running for an unknown code, which would otherwise
            // throw KeyNotFoundException.
            return IsLanguageSupported(s) && IsLanguageAllowed(LangCode2LCID[s]);
        }

        public bool IsLanguageAllowed(CultureInfo ci)
        {
            // Delegates entirely to the predicate passed to the constructor.
            return CheckAllowedLanguage(ci);
        }

        public bool IsLanguageAllowed(int lcid)
        {
            return IsLanguageAllowed(new CultureInfo(lcid));
        }

        public static string GetNameFromLCID(int lcid)
        {
            if (LCID2LangCode.ContainsKey(lcid))
                return LCID2LangCode[lcid];
            return null;
        }

        
        private Predicate<CultureInfo> CheckAllowedLanguage;
        
        /// <summary>
        /// Table lookups run first, so the caller's predicate only sees cultures that are supported
        /// and installed.
        /// </summary>
        private bool IsLanguageGood(CultureInfo ci)
        {
            return IsLanguageSupported(ci) && IsLanguageInstalled(ci) && IsLanguageAllowed(ci);
        }

        /// <summary>
        /// A null request yields the default culture, which itself is null when en-US is not
        /// usable.
        /// </summary>
        public CultureInfo FindAvailableCulture(CultureInfo ci)
        {
            if (ci == null)
            {
                //this shouldn't happen
                return GetDefaultCulture();
            }
            else
            {
                if (IsLanguageGood(ci))
                {
                    return ci;
                }
                else
                {
                    return GetAlternateCulture(ci);
                }
            }
        }

        /// <summary>
        /// Returns a culture other than the one asked for: a same-language entry, a fallback, or
        /// en-US, or null when the request was en-US itself.
        /// </summary>
        public CultureInfo GetAlternateCulture(CultureInfo ci)
        {
            if (ci == null)
            {
                return null;
            }

            CultureInfo ci_alt = ci;

            int lcid_alt;
			// Only for cultures absent from the tables; e.g. de-AT is not listed, its language
			// "de" matches DEU (0x0407) first, so de-DE becomes the candidate.
			if (!Fallbacks.ContainsKey(ci_alt.LCID))
			{
				string langname = ci_alt.TwoLetterISOLanguageName;
				foreach (int k in SupportedLanguagesWithPrio)
				{
					// An LCID that cannot be built is skipped and the scan continues with the next
					// entry.
					try
					{
					CultureInfo ci_k = new CultureInfo(k);
					if (ci_k.TwoLetterISOLanguageName != langname)
						continue;
					if (IsLanguageSupported(ci_k))
					{
						ci_alt = ci_k; //this sublanguage is supported
						break;
					}
				}
					catch
					{
					}
				}
			}
			// When no same-language entry was found, ci_alt is still the request and this check is
			// skipped because the LCIDs match.
			if (ci_alt.LCID != ci.LCID && IsLanguageGood(ci_alt))
            {
                return ci_alt;
            }
            lcid_alt = ci_alt.LCID;
            // At most one step per table entry, which stops the walk once it reaches the
            // self-referencing 0x0409. Example: es-MX (0x080A) tries 0x0C0A, then 0x0409, then
            // repeats 0x0409 until the count runs out.
            for (int i = Fallbacks.Keys.Count; i > 0; i--)
            {
                // An unlisted culture with no same-language match lands here on the first step,
                // logs, and goes straight to the default.
                if (!Fallbacks.ContainsKey(lcid_alt))
                {
                    Logger.ErrorFormat("Fallback table broken, lcid {0} without successor", lcid_alt);
                    break;
                }
                else
                {
                    lcid_alt = Fallbacks[lcid_alt];
                    try
                    {
                        ci_alt = new CultureInfo(lcid_alt);
                    }
                    catch
                    {
                        Logger.ErrorFormat("Cannot construct language, lcid {0}", lcid_alt);
                        // The walk continues from the already advanced lcid_alt even though this
                        // candidate is skipped.
                        ci_alt = null;
                    }
                    // Candidates equal to the request are never returned, since the request
                    // already failed IsLanguageGood.
                    if (ci_alt != null && ci_alt.LCID != ci.LCID && IsLanguageGood(ci_alt))
                    {
                        return ci_alt;
                    }
                }
            }

            //check default culture
            if (defaultCulture.LCID != ci.LCID)
            {
                // Returned without an IsLanguageGood check, unlike GetDefaultCulture.
                return defaultCulture;
            }
            return null;
        }

        /// <summary>
        /// Tries the name as a three-letter code first, then as a culture name; names CultureInfo
        /// rejects end at GetDefaultCulture.
        /// </summary>
        public CultureInfo FindAvailableCulture(string name)
        {

			//empty name is allowed
            CultureInfo ci = CreateFrom3LetterWindowsName(name);
            if (ci != null)
                return FindAvailableCulture(ci);
            try
            {
                return FindAvailableCulture(new CultureInfo(name));
            }
            catch (ArgumentException)
            {
			}
			return GetDefaultCulture();
        }

        public CultureInfo GetDefaultCulture()
        {
            if (IsLanguageGood(defaultCulture))
            {
                return defaultCulture;
            }
            return null;
        }
    }
}
