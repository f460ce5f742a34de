/*
 * Holds a fixed list of language tags paired with native display names, and answers whether a
 * culture or a tag is in it.
 */
using System.Collections.Generic;
using System.Linq;
using System.Globalization;

namespace Mivatix.Utility.Model
{
    public class CultureHelper
    {
        /// <summary>
        /// Shared by all instances; its order is the order in which SupportedLangNames returns the
        /// names.
        /// </summary>
        private static List<(string tag, string name)> Langs = new List<(string tag, string name)>()
        {
            ("en-US", "English"),
            ("zh-TW", "繁體中文"),
            ("zh-CN", "简体中文"),
            ("fr-FR", "Français"),
            ("de-DE", "Deutsch"),
            ("it-IT", "Italiano"),
            ("es-ES", "Español"),
            ("pt-PT", "Português"),
            ("ja-JP", "日本語"),
            ("ko-KR", "한국어"),
            ("nl-NL", "Nederlands"),
            ("pl-PL", "Polski"),
            ("ru-RU", "Русский"),
            ("cs-CZ", "Čeština"),
            ("tr-TR", "Türkçe"),
            ("el-GR", "ελληνικά"),
            ("hu-HU", "Magyar"),
            ("nb-NO", "Norsk"),
            ("da-DK", "Dansk"),
            ("fi-FI", "Suomi"),
            ("sv-SE", "Svenska"),
            ("vi-VN", "Tiếng Việt"),
            ("ar-EG", "عربي"),
            ("fa-IR", "فارسی"),
            ("ro-RO", "Română")
        };

        private List<CultureInfo> SupportedCultures = new List<CultureInfo>();
        public List<string> SupportedLangNames => Langs.Select(p => p.name).ToList();

        public CultureHelper()
        {
            // Each tag is turned into a CultureInfo. A tag the runtime cannot resolve throws and
            // is dropped, so SupportedCultures may be shorter than Langs.
            SupportedCultures = Langs.Select(p => p.tag).Select(name =>
            {
                try
                {
                    return CultureInfo.GetCultureInfo(name);
                }
                catch
                {
                    return null;
                }

            }).Where(p => p != null).ToList();
        }

        public bool IsSupported(CultureInfo ci)
        {
            // Uses CultureInfo.Equals, so an equal culture object created elsewhere also matches.
            return SupportedCultures.Contains(ci);
        }

        public bool IsSupported(string tag)
        {
            // Checks the raw tag list with an exact, case-sensitive match, so "zh-tw" fails. A tag
            // dropped from SupportedCultures still passes here.
            return Langs.Select(p => p.tag).Contains(tag);
        }
    }
}
