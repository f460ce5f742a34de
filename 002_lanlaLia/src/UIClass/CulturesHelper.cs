/*
 * Handles the UI language and culture-aware date and time strings. A fixed table pairs culture
 * codes with native display names. Cultures the system can resolve from that table are cached in a
 * static list. Switching language merges a Language/lan.<name>.xaml resource dictionary and stores
 * the choice in the DefaultCulture setting. The constructor and Init run the same one-time setup:
 * resolve the cultures, then apply the saved culture. ChangeCulture loads dictionaries from the
 * application's components. LoadCultureByString only reorders dictionaries already merged into the
 * application resources.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Windows;

using System.Globalization;

namespace lanlaLia.UIClass
{
    public class CulturesHelper
    {
        /// <summary>
        /// A static guard shared by the constructor and Init, so discovery and the initial
        /// ChangeCulture happen once per process. It is set only after that first ChangeCulture.
        /// </summary>
        private static bool _isFoundInstalledCultures = false;

        // lan folder must have the same item
        private static List<Tuple<string, string>> lang = new List<Tuple<string, string>>()
        {
            Tuple.Create("en-US", "English"),
            Tuple.Create("zh-TW", "繁體中文"),
            Tuple.Create("zh-CN", "简体中文"),
            Tuple.Create("fr-FR", "Français"),
            Tuple.Create("de-DE", "Deutsch"),
            Tuple.Create("it-IT", "Italiano"),
            Tuple.Create("es-ES", "Español"),
            Tuple.Create("pt-PT", "Português"),
            Tuple.Create("ja-JP", "日本語"),
            Tuple.Create("ko-KR", "한국어"),
            Tuple.Create("nl-NL", "Nederlands"),
            Tuple.Create("pl-PL", "Polski"),
            Tuple.Create("ru-RU", "Русский"),
            Tuple.Create("cs-CZ", "Čeština"),
            Tuple.Create("tr-TR", "Türkçe"),
            Tuple.Create("el-GR", "ελληνικά"),
            Tuple.Create("hu-HU", "Magyar"),
            Tuple.Create("nb-NO", "Norsk"),
            Tuple.Create("da-DK", "Dansk"),
            Tuple.Create("fi-FI", "Suomi"),
            Tuple.Create("sv-SE", "Svenska"),
            Tuple.Create("vi-VN", "Tiếng Việt"),
            Tuple.Create("ar-EG", "عربي"),
            Tuple.Create("fa-IR", "فارسی"),
            Tuple.Create("ro-RO", "Română")
        };

        /// <summary>
        /// Filled only by the constructor or Init. Until one of them runs, ChangeCulture finds no
        /// match and does nothing.
        /// </summary>
        private static List<CultureInfo> _supportedCultures = new List<CultureInfo>();

        /// <summary>
        /// Returns the display names (Item2) in table order, not the culture codes. getCulture maps
        /// a display name back to its culture.
        /// </summary>
        public static List<string> SupportedCultures
        {
            get
            {
                return lang.Select(p => p.Item2).ToList();
            }
        }

        public CulturesHelper()
        {
            if (!_isFoundInstalledCultures)
            {
                foreach (string str in lang.Select(p => p.Item1).ToList())
                {
                    try
                    {
                        // Names the system does not know make GetCultureInfo throw
                        // ArgumentException. Those names are skipped, so the list holds only
                        // resolvable cultures.
                        CultureInfo tryCul = CultureInfo.GetCultureInfo(str);
                        if (tryCul != null)
                            _supportedCultures.Add(tryCul);
                    }
                    catch (ArgumentException)
                    {

                    }
                }

                if (_supportedCultures.Count > 0 && Properties.Settings.Default.DefaultCulture != null)
                {
                    // The saved setting is itself a CultureInfo. It is matched against the list
                    // with CultureInfo equality inside ChangeCulture.
                    ChangeCulture(Properties.Settings.Default.DefaultCulture);
                }

                _isFoundInstalledCultures = true;
            }
        }

        public static void Init()
        {
            if (!_isFoundInstalledCultures)
            {
                foreach (string str in lang.Select(p => p.Item1).ToList())
                {
                    try
                    {
                        CultureInfo tryCul = CultureInfo.GetCultureInfo(str);
                        if (tryCul != null)
                            _supportedCultures.Add(tryCul);
                    }
                    catch (ArgumentException)
                    {

                    }
                }

                if (_supportedCultures.Count > 0 && Properties.Settings.Default.DefaultCulture != null)
                {
                    ChangeCulture(Properties.Settings.Default.DefaultCulture);
                }

                _isFoundInstalledCultures = true;
            }
        }
        // language loader
        public static void ChangeCulture(CultureInfo culture)
        {
            // A culture outside the resolved list is ignored silently: nothing is merged and
            // nothing is saved.
            if (_supportedCultures.Contains(culture))
            {
                ResourceDictionary dictionary = null;
                try
                {
                    // The name goes straight into the path, for example fr-FR becomes
                    // Language/lan.fr-FR.xaml. If that file cannot be loaded, the en-US file is
                    // used instead, but the requested culture is still saved.
                    dictionary = Application.LoadComponent(new Uri(@"Language/lan." + culture.Name + ".xaml", UriKind.Relative)) as ResourceDictionary;
                }
                catch
                {
                    dictionary = Application.LoadComponent(new Uri(@"Language/lan.en-US.xaml", UriKind.Relative)) as ResourceDictionary;
                }

                // The dictionary is appended to the main window's resources on every call, so they
                // accumulate. WPF gives later merged dictionaries precedence, so the newest one
                // wins.
                Application.Current.MainWindow.Resources.MergedDictionaries.Add(dictionary);

                Properties.Settings.Default.DefaultCulture = culture;
                Properties.Settings.Default.Save();
            }
        }

        /// <summary>
        /// Maps a native display name such as "Deutsch" back to its CultureInfo. Init is not run
        /// on the startup path, so a culture missing from the startup list is looked up directly.
        /// </summary>
        public static CultureInfo getCulture(string fullname)
        {
            // An unknown display name makes Find return null, so the Item1 access throws.
            string pname = lang.Find(p => (p.Item2 == fullname)).Item1;
            // Prefers the instance already resolved at startup. Otherwise it asks GetCultureInfo
            // directly, which throws for unknown codes.
            CultureInfo result = _supportedCultures.Find(p => p.Name == pname) ?? CultureInfo.GetCultureInfo(pname);

            return result;
        }

        public static string getCultureFullName(string shortname)
        {
            // An unknown code likewise makes Find return null and the Item2 access throw.
            return lang.Find(p => (p.Item1 == shortname)).Item2;
        }

        public static void LoadCultureByString(string culture)
        {
            var existingResourceDict = new List<ResourceDictionary>();
            // Copies the collection because AddResource removes and re-adds entries in the
            // original.
            foreach (var rd in Application.Current.Resources.MergedDictionaries)
            {
                existingResourceDict.Add(rd);
            }

            // The default enUS language file:
            string enCulture = "Language/lan.en-US.xaml";
            
            // And this is what the resource file will probably look like:
            string requestedCulture = $"Language/lan.{culture}.xaml";

            // Seek for the en-US and the requested culture in the merged dictionaries.
            var existedResEN = existingResourceDict.LastOrDefault(d => d.Source.OriginalString.Equals(enCulture));
            // Candidates are matched by the exact Source string. Only dictionaries already merged
            // into the application resources are considered; nothing is loaded here.
            var existedResDefault = existingResourceDict.FirstOrDefault(d => d.Source.OriginalString.Equals(requestedCulture));

            // if requested culture file is not here,merge back existEN
            if (existedResDefault == null)
            {
                // When the requested culture has no dictionary, en-US stands in for it.
                existedResDefault = existedResEN;
            }

            // If neither dictionary is merged, nothing changes and nothing is saved.
            if (existedResDefault != null)
            {
                // en-US is moved to the end first and the requested dictionary after it. The
                // requested keys therefore win, while en-US still supplies any key the requested
                // file lacks.
                if (existedResEN != null)
                    AddResource(existedResEN);
                AddResource(existedResDefault);

                // Runs after the dictionaries have been reordered, so a name CultureInfo rejects
                // throws here with the resources already changed.
                CultureInfo ci = new CultureInfo(culture);
                Properties.Settings.Default.DefaultCulture = ci;
                Properties.Settings.Default.Save();
            }
        }

        private static void AddResource(ResourceDictionary resourceDictionary)
        {
            // Remove followed by Add moves the dictionary to the end, which gives it top
            // precedence. Removing an absent item does nothing.
            Application.Current.Resources.MergedDictionaries.Remove(resourceDictionary);
            Application.Current.Resources.MergedDictionaries.Add(resourceDictionary);

            // Skipped when no main window exists yet; the application-level copy still applies.
            if (Application.Current.MainWindow != null)
            {
                Application.Current.MainWindow.Resources.MergedDictionaries.Remove(resourceDictionary);
                Application.Current.MainWindow.Resources.MergedDictionaries.Add(resourceDictionary);
            }

        }

        /// <summary>
        /// Builds a time-only string. The pattern is formatted with the current culture, but the
        /// AM/PM marker comes from the invariant culture. For example, 14:05:09 with a 12-hour
        /// clock and seconds gives "02:05:09 PM".
        /// </summary>
        public static string GetLocalTimeFormat(DateTime dt, bool isShowTwentyFour, bool hasSec, bool hasMillisecond = false)
        {
            CultureInfo culture = null;
            try
            {
                culture = CultureInfo.CurrentCulture;
            }
            catch (Exception)
            {
                culture = new CultureInfo("en-US");
            }

            string dateStr = "";
            string hour = isShowTwentyFour ? "HH" : "hh";
            string min = ":mm";
            string sec = hasSec ? hasMillisecond ? ":ss.fff" : ":ss" : "";
            // Only non-empty for the 12-hour clock, and it always carries a leading space.
            string meridiem = isShowTwentyFour ? "" : dt.ToString(" tt", CultureInfo.InvariantCulture);

            dateStr += dt.ToString(hour + min + sec) + meridiem;

            return dateStr;
        }

        /// <summary>
        /// The date comes from the current culture's short date pattern. Time pieces are appended
        /// only when hasTime is true, and the marker uses the same invariant "tt" as
        /// GetLocalTimeFormat.
        /// </summary>
        public static string GetLocalDateTimeFormat(DateTime dt, bool hasTime = true, bool isShowTwentyFour = true, bool hasSec = true, bool hasMillisecond = false)
        {
            CultureInfo culture = null;
            try
            {
                culture = CultureInfo.CurrentCulture;
            }
            catch (Exception)
            {
                culture = new CultureInfo("en-US");
            }

            string dateStr = "";
            // The null check turns a missing pattern into an empty format string.
            dateStr = dt.ToString(culture.DateTimeFormat.ShortDatePattern == null ? "" : culture.DateTimeFormat.ShortDatePattern);

            string hour = hasTime ? isShowTwentyFour ? " HH" : " hh" : "";
            string min = hasTime ? ":mm" : "";
            string sec = hasTime & hasSec ? hasMillisecond ? ":ss.fff" : ":ss" : "";
            string meridiem = isShowTwentyFour ? "" : dt.ToString(" tt", CultureInfo.InvariantCulture);

            // The AM/PM marker is also appended only inside this branch, so a date-only result
            // never carries it.
            if (hasTime)
            {
                dateStr += dt.ToString(hour + min + sec) + meridiem;
            }

            return dateStr;
        }

        public static string GetLocalDateTimeFileNameFormat(DateTime dt, string newSeparator = "_")
        {
            string strSavePath = "";

            // The call is date-only, so the result is just the short date with its separators
            // swapped. For example, with the pattern M/d/yyyy and "/" as separator, the output
            // keeps the same order joined by "_".
            string strNoSeparateNow = GetLocalDateTimeFormat(dt, hasTime: false, false, false, false);

            strSavePath = strNoSeparateNow.Replace(CultureInfo.CurrentCulture.DateTimeFormat.DateSeparator, newSeparator);

            return strSavePath;
        }

        public static string GetLocalDateTimeFileNameFormat(DateTime dt, bool hasTime, bool isShowTwentyFour, bool hasSec, bool hasMillisecond, string newSeparator = "_")
        {
            string strSavePath = "";

            string strNoSeparateNow = GetLocalDateTimeFormat(dt, hasTime, isShowTwentyFour, hasSec, hasMillisecond);

            strSavePath = strNoSeparateNow.Replace(CultureInfo.CurrentCulture.DateTimeFormat.DateSeparator, newSeparator);
            // Strips spaces and colons from the time part, leaving the date followed by bare
            // digits such as 140509 for 14:05:09.
            strSavePath = strSavePath.Replace(" ", "");
            strSavePath = strSavePath.Replace(":", "");

            return strSavePath;
        }

        /// <summary>
        /// Narrows the short date pattern by deleting the year, month or day specifiers and tidying
        /// the separators left behind.
        /// </summary>
        public static string GetLocalScheduleDateTimeFormat(DateTime dt, bool hasYear, bool hasMonth, bool hasDay)
        {
            CultureInfo culture = null;
            try
            {
                culture = CultureInfo.CurrentCulture;
            }
            catch (Exception)
            {
                culture = new CultureInfo("en-US");
            }

            string dateStr = "";
            string shortDatePattern = culture.DateTimeFormat.ShortDatePattern;

            if (!hasYear) shortDatePattern = shortDatePattern.Replace("y", "");
            if (!hasMonth) shortDatePattern = shortDatePattern.Replace("M","");
            if (!hasDay) shortDatePattern = shortDatePattern.Replace("d","");

            // Collapses doubled separators left by a removal. For example, M/d/yyyy without the
            // day becomes M//yyyy, then M/yyyy.
            shortDatePattern = shortDatePattern.Replace(culture.DateTimeFormat.DateSeparator + culture.DateTimeFormat.DateSeparator, culture.DateTimeFormat.DateSeparator);

            // Leading and trailing separators are trimmed one character at a time. If all three
            // flags are false, the pattern ends up empty and the trailing Substring throws.
            if (shortDatePattern.Substring(0,1) == culture.DateTimeFormat.DateSeparator)
                shortDatePattern = shortDatePattern.Remove(0, 1);

            if (shortDatePattern.Substring(shortDatePattern.Length - 1, 1) == culture.DateTimeFormat.DateSeparator)
                shortDatePattern = shortDatePattern.Remove(shortDatePattern.Length - 1, 1);

            // A one-letter format such as "M" would be read as a standard format specifier, so "%"
            // forces the custom meaning. With only the month kept from M/d/yyyy, "%M" gives the
            // bare month number.
            dateStr = dt.ToString(shortDatePattern.Length == 1 ? "%" + shortDatePattern : shortDatePattern);

            return dateStr;
        }
    }
}
