/*
 * Splits a culture name such as "en-US" into a language code and a region code, caches both with
 * the name in static fields, and answers language, region and culture questions by comparing
 * against that cache. The static constructor seeds the cache from the current thread's UI culture.
 * SetCulture replaces the cache and, through SetCurrentCulture and GetCultureInfo, sets the
 * thread's UI culture and region info. Region checks then choose the audiometric and hearing-test
 * standards and the default fitting prescription: the USA, Canada and Mexico form one group, and
 * India has its own hearing-test standard.
 */
using Common.Interfaces.Core.Hit;
using Common.Interfaces.Enums;
using System;
using System.Globalization;
using System.Linq;
using System.Threading;

#nullable disable
namespace Common.SuiteTools
{
  public static class CultureProps
  {
    /// <summary>
    /// Region code that ParseRegion returns when it cannot read one, and the value that IsNeutral
    /// and IsWorld test against.
    /// </summary>
    private const string NeutralRegion = "001";
    private static string m_cultureName;
    private static string m_languageCode;
    private static string m_regionCode;
    /// <summary>
    /// Stays null until SetCulture switches to a specific (non-neutral) culture, because the static
    /// constructor does not assign it.
    /// </summary>
    private static RegionInfo m_regionInfo;

    /// <summary>
    /// Seeds the cache from the UI culture of whichever thread first touches the class. For
    /// example, "en-US" gives language "en" and region "US", and the invariant culture's empty name
    /// gives language "en" and region "".
    /// </summary>
    static CultureProps()
    {
      CultureProps.m_cultureName = Thread.CurrentThread.CurrentUICulture.Name;
      CultureProps.m_languageCode = CultureProps.ParseLanguage(CultureProps.m_cultureName);
      CultureProps.m_regionCode = CultureProps.ParseRegion(CultureProps.m_cultureName);
    }

    public static void SetCulture(string culture)
    {
      // Returns without doing anything when the requested name already equals the thread's UI
      // culture name, compared case-sensitively, so the cached codes are left as they are.
      if (!(Thread.CurrentThread.CurrentUICulture.Name != culture))
        return;
      // The codes are parsed from the requested string before SetCurrentCulture resolves it, so
      // they keep the requested parts even when GetCultureInfo falls back to the language alone or
      // to "en".
      CultureProps.m_cultureName = culture;
      CultureProps.m_languageCode = CultureProps.ParseLanguage(CultureProps.m_cultureName);
      CultureProps.m_regionCode = CultureProps.ParseRegion(CultureProps.m_cultureName);
      CultureProps.SetCurrentCulture(culture);
    }

    /// <summary>
    /// True when the cached region is empty, as for the invariant culture, or is "001"; ParseRegion
    /// returns "001" for a language-only name such as "fr".
    /// </summary>
    public static bool IsNeutral
    {
      get
    {
        if(!string.IsNullOrEmpty(CultureProps.m_regionCode))
        {
            return CultureProps.IsRegion(CultureProps.NeutralRegion);
        }

        return true;
    }
}
    /// <summary>
    /// Reads the live thread UI culture rather than the cached name, so it can differ from
    /// CultureCode if the thread's culture is changed elsewhere.
    /// </summary>
    public static CultureInfo CultureInfo => CultureInfo.CurrentUICulture;

    public static RegionInfo RegionInfo => CultureProps.m_regionInfo;

    public static string CultureCode => CultureProps.m_cultureName;

    public static string LanguageCode => CultureProps.m_languageCode;

    public static string RegionCode => CultureProps.m_regionCode;

    public static bool IsCulture(string cultureCode)
    {
      return CultureProps.IsEqual(CultureProps.CultureCode, cultureCode);
    }

    /// <summary>
    /// Every part that the argument contains must match the cache, and a missing part is not
    /// checked. With "en-US" cached, "en" and "US" give true, while "GB" and "en-GB" give false;
    /// null gives false.
    /// </summary>
    public static bool HasCulture(string cultureCode)
    {
      return cultureCode != null && (!CultureProps.HasRegion(cultureCode) || CultureProps.IsRegion(cultureCode)) && (!CultureProps.HasLanguage(cultureCode) || CultureProps.IsLanguage(cultureCode));
    }

    public static bool IsLanguage(string languageCode)
    {
      return CultureProps.IsEqual(CultureProps.LanguageCode, CultureProps.ParseLanguage(languageCode));
    }

    public static bool IsRegion(string regionCode)
    {
      return CultureProps.IsEqual(CultureProps.RegionCode, CultureProps.ParseRegion(regionCode));
    }

    /// <summary>
    /// A single segment counts as a language only if it contains a lowercase letter, so "en" is a
    /// language, "GB" and "001" are not, and any hyphenated name has both a language and a region.
    /// </summary>
    public static bool HasLanguage(string cultureCode)
    {
      if (cultureCode == null)
        return false;
      string[] cultureParts = cultureCode.Split(new char[1]
      {
        '-'
      });
      return cultureParts.Length > 1 || cultureParts[0].Any(c => char.IsLower(c));
    }

    /// <summary>
    /// This is the mirror of HasLanguage: a single segment with no lowercase letter, such as "US"
    /// or "001", counts as a region.
    /// </summary>
    public static bool HasRegion(string cultureCode)
    {
      if (cultureCode == null)
        return false;
      string[] cultureParts = cultureCode.Split(new char[1]
      {
        '-'
      });
      return cultureParts.Length > 1 || !cultureParts[0].Any(c => char.IsLower(c));
    }

    /// <summary>
    /// "en-US" gives "en", "de" gives "de", and "US" or null gives defaultLanguage, or "en" when no
    /// default is passed.
    /// </summary>
    public static string ParseLanguage(string cultureCode, string defaultLanguage = null)
    {
      if (cultureCode == null)
        return defaultLanguage ?? "en";
      string[] cultureParts = cultureCode.Split(new char[1]{ '-' });

      return cultureParts.Length <= 1 ? (!cultureParts[0].Any(c => char.IsLower(c)) ? defaultLanguage ?? "en" : cultureParts[0]) : cultureParts[0];
    }

    /// <summary>
    /// "en-US" gives "US" and "US" gives "US", while "fr" or null gives defaultRegion, or "001"
    /// when no default is passed. A lowercase "us" is read as a language, so IsRegion("us")
    /// compares against "001".
    /// </summary>
    public static string ParseRegion(string cultureCode, string defaultRegion = null)
    {
      if (cultureCode == null)
        return defaultRegion ?? CultureProps.NeutralRegion;
        string[] cultureParts = cultureCode.Split(new char[1]
      {
        '-'
      });

      // Only the second hyphen segment is taken, so "sr-Latn-RS" yields "Latn".
      return cultureParts.Length <= 1 ? (cultureParts[0].Any(c => char.IsLower(c)) ? defaultRegion ?? CultureProps.NeutralRegion : cultureParts[0]) : cultureParts[1];
    }

    /// <summary>
    /// A null or empty region returns the culture code unchanged; otherwise the two are joined as
    /// "de" + "-" + "CH".
    /// </summary>
    public static string MakeCulture(string cultureCode, string regionCode)
    {
      if (string.IsNullOrEmpty(regionCode))
        return cultureCode;
      return cultureCode + "-" + regionCode;
    }

    /// <summary>
    /// Builds the name from the two-letter ISO codes, for example "de" and "DE" give "de-DE", or
    /// just "de" when regionInfo is null.
    /// </summary>
    public static string MakeCulture(CultureInfo cultureInfo, RegionInfo regionInfo)
    {
      string twoLetterIsoLanguageName = cultureInfo.TwoLetterISOLanguageName;
      string regionSuffix;
      if (regionInfo == null)
        regionSuffix = "";
      else
        regionSuffix = "-" + regionInfo.TwoLetterISORegionName;
      return twoLetterIsoLanguageName + regionSuffix;
    }

    public static bool IsEnglish => CultureProps.IsLanguage("en");

    public static bool IsSpanish => CultureProps.IsLanguage("es");

    public static bool IsFrench => CultureProps.IsLanguage("fr");

    public static bool IsGerman => CultureProps.IsLanguage("de");

    public static bool IsItalian => CultureProps.IsLanguage("it");

    public static bool IsDutch => CultureProps.IsLanguage("nl");

    public static bool IsChinese => CultureProps.IsLanguage("zh");

    public static bool IsJapanse => CultureProps.IsLanguage("ja");

    public static bool IsHebrew => CultureProps.IsLanguage("he");

    public static bool IsTurkish => CultureProps.IsLanguage("tr");

    /// <summary>
    /// True for the world region "001", which is also the cached region after a language-only
    /// culture is set.
    /// </summary>
    public static bool IsWorld => CultureProps.IsRegion(CultureProps.NeutralRegion);

    public static bool IsUSA => CultureProps.IsRegion("US");

    public static bool IsEurope => CultureProps.IsRegion("105");

    public static bool IsEngland => CultureProps.IsRegion("GB");

    /// <summary>
    /// True when the cached region is either GB or IE.
    /// </summary>
    public static bool IsUK => CultureProps.IsRegion("GB") || CultureProps.IsRegion("IE");

    public static bool IsGermany => CultureProps.IsRegion("DE");

    public static bool IsCanada => CultureProps.IsRegion("CA");

    public static bool IsMexico => CultureProps.IsRegion("MX");

    public static bool IsAustralia => CultureProps.IsRegion("AU");

    public static bool IsNetherlands => CultureProps.IsRegion("NL");

    public static bool IsHolland => CultureProps.IsNetherlands;

    public static bool IsIsrael => CultureProps.IsRegion("IL");

    public static bool IsTurkey => CultureProps.IsRegion("TR");

    public static bool IsIndia => CultureProps.IsRegion("IN");

    /// <summary>
    /// Groups the three regions that use ANSI for both AudStandard and HitStandard.
    /// </summary>
    public static bool IsANSII
    {
      get
      {
        return CultureProps.IsUSA || CultureProps.IsCanada || CultureProps.IsMexico;
      }
    }

    public static bool IsIEC => !CultureProps.IsANSII;

    public static bool IsBIS => CultureProps.IsIndia;

    public static AudStandard AudStandard
    {
      get
      {
        // IEC applies to every region outside US, Canada and Mexico.
        return !CultureProps.IsANSII ? AudStandard.IEC : AudStandard.ANSI;
      }
    }

    /// <summary>
    /// The ANSI regions are checked first, then India gets BIS and every other region gets IEC.
    /// </summary>
    public static HitStandard HitStandard
    {
      get
      {
        if (CultureProps.IsANSII)
          return HitStandard.ANSI;
        return CultureProps.IsIndia ? HitStandard.BIS : HitStandard.IEC;
      }
    }

    /// <summary>
    /// Only the US region selects NalNl1; Canada and Mexico, although ANSI regions, get the other
    /// prescription.
    /// </summary>
    public static FittingPrescriptionType FittingPrescriptionType
    {
      get
      {
        return CultureProps.IsUSA ? FittingPrescriptionType.NalNl1 : FittingPrescriptionType.PHONAK_TARGET;
      }
    }

    /// <summary>
    /// The culture's default prescription; the caller checks that the test supports it.
    /// </summary>
    public static FittingPrescriptionType GetFittingPrescriptionType(TestId testId)
    {
      return CultureProps.FittingPrescriptionType;
    }

    public static bool IsRightToLeft => CultureProps.IsHebrew;

    /// <summary>
    /// Tries the full name, then its language part, then "en"; for example, if "pt-ZZ" is rejected
    /// the result is the "pt" culture. The result is null only if even "en" is rejected.
    /// </summary>
    public static CultureInfo GetCultureInfo(string culture)
    {
      CultureInfo cultureInfo = CultureProps.TryGetCultureInfo(culture);
      if (cultureInfo != null)
        return cultureInfo;
      cultureInfo = CultureProps.TryGetCultureInfo(CultureProps.ParseLanguage(culture));
      if (cultureInfo != null)
        return cultureInfo;
      return CultureProps.TryGetCultureInfo("en");
    }

    /// <summary>
    /// GetCultureInfo can substitute a fallback culture, so the culture actually applied may not
    /// match the requested name.
    /// </summary>
    private static void SetCurrentCulture(string culture)
    {
      CultureInfo cultureInfo = CultureProps.GetCultureInfo(culture);
      if (cultureInfo == null)
        return;
      Thread.CurrentThread.CurrentUICulture = cultureInfo;
      // A region can only be built from a specific culture; a neutral one such as "fr" has no
      // region, so RegionInfo becomes null.
      if (!cultureInfo.IsNeutralCulture)
        CultureProps.m_regionInfo = new RegionInfo(CultureProps.CultureInfo.TextInfo.CultureName);
      else
        CultureProps.m_regionInfo = null;
    }

    /// <summary>
    /// Any exception from CultureInfo.GetCultureInfo, such as an unknown name, is swallowed and
    /// reported as null so that the caller can try the next fallback.
    /// </summary>
    private static CultureInfo TryGetCultureInfo(string culture)
    {
      try
      {
        return CultureInfo.GetCultureInfo(culture);
      }
      catch
      {
      }
      return null;
    }

    private static bool IsEqual(string s1, string s2)
    {
      // Ordinal and case-insensitive, so "us" equals "US", and two nulls compare equal.
      return string.Compare(s1, s2, StringComparison.OrdinalIgnoreCase) == 0;
    }

    private static bool IsEqual(string s1, string[] ss)
    {
      foreach (string s2 in ss)
      {
        if (CultureProps.IsEqual(s1, s2))
          return true;
      }
      return false;
    }
  }
}
