/*
 * Swaps the application's language resource dictionaries and reads localized strings by enum tag.
 * LoadCultureByString rebuilds the current dictionary list from a fixed original set, placing the
 * target culture after the default culture. Get looks up a tag's string in the application
 * resources, and IsValid checks that every tag resolves. The extension methods give the same
 * lookups in fluent form.
 */
using Serilog;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;

namespace OMSGateway.Model.Utility
{
    internal class LangRescHelper
    {
        private List<ResourceDictionary> _original { get; set; }

        /// <summary>
        /// Keeping the full set means every reset starts from the same list, whatever culture is
        /// loaded now.
        /// </summary>
        internal LangRescHelper(List<ResourceDictionary> original)
        {
            _original = original;
        }

        /// <summary>
        /// Reset to the input culture + one deep of the original culture
        /// </summary>
        /// <param name="curr"></param>
        /// <param name="targetCulture"></param>
        internal void ResetCulture(Collection<ResourceDictionary> curr, string targetCulture)
        {
            // en-US is the fallback culture placed below the target.
            LoadCultureByString(_original, curr, "en-US", targetCulture);
        }

        /// <summary>
        /// Reset to the culture + one deep of the culture of ResourceDictionarys
        /// </summary>
        /// <param name="ori"></param>
        /// <param name="curr"></param>
        /// <param name="defaultCulture"></param>
        /// <param name="targetCulture"></param>
        internal static void LoadCultureByString(List<ResourceDictionary> ori, Collection<ResourceDictionary> curr, string defaultCulture, string targetCulture)
        {
            //get target culture
            List<ResourceDictionary> another = new List<ResourceDictionary>();
            List<ResourceDictionary> curDefault = new List<ResourceDictionary>();
            // Cleared first, so curr ends with exactly the dictionaries of ori, only reordered.
            curr.Clear();
            foreach (ResourceDictionary dic in ori)
            {
                // Matching is by substring of the source path, for example target "ja-JP" matches
                // ".../lan.ja-JP.xaml". If the target equals the default, this branch takes those
                // files. Files for any other culture stay in the first group.
                if (dic.Source.OriginalString.Contains("lan." + targetCulture + ".xaml"))
                {
                    another.Add(dic);
                }
                else if (dic.Source.OriginalString.Contains("lan." + defaultCulture + ".xaml"))
                {
                    curDefault.Add(dic);
                }
                else
                {
                    curr.Add(dic);
                }
            }

            // When curr is a MergedDictionaries collection, WPF resolves a key from the last
            // dictionary that defines it. The target's strings therefore override en-US, and en-US
            // fills keys the target lacks.
            foreach (ResourceDictionary dic in curDefault)
            {
                curr.Add(dic);
            }

            foreach (ResourceDictionary dic in another)
            {
                curr.Add(dic);
            }
        }

        /// <summary>
        /// Check the res if all right! 
        /// (you should also check the one with params!)
        /// </summary>
        /// <returns></returns>
        internal static bool IsValid(out List<string> failedTags)
        {
            // Fills failedTags with each tag of both enums whose text is missing, not a string, or
            // empty. Returns true only when none failed.
            failedTags = new List<string>();

            LangRescTag[] arr = (LangRescTag[])Enum.GetValues(typeof(LangRescTag));
            foreach (LangRescTag tag in arr)
            {
                if (Get(tag) == null || string.IsNullOrEmpty(Get(tag)))
                {
                    failedTags.Add(tag.ToString());
                }
            }

            LangRescTagSuffix[] arr2 = (LangRescTagSuffix[])Enum.GetValues(typeof(LangRescTagSuffix));
            foreach (LangRescTagSuffix tag in arr2)
            {
                if (Get(tag) == null || string.IsNullOrEmpty(Get(tag)))
                {
                    failedTags.Add(tag.ToString());
                }
            }

            if (failedTags.Count > 0) { return false; }
            return true;
        }

        internal static string Get(LangRescTag name)
        {
            string key = name.ToString();

            // TryFindResource returns null when the key is absent, and "as string" gives null for
            // a non-string resource.
            string res = Application.Current.TryFindResource(key) as string;
            return res;
        }

        internal static string Get(LangRescTagSuffix tagWithOneParam)
        {
            string key = tagWithOneParam.ToString();
            string res = Application.Current.TryFindResource(key) as string;
            return res;
        }

        internal static string CusConcat(LangRescTag oneParam, LangRescTagSuffix tag)
        {
            // A missing part concatenates as empty; for example, a missing tag leaves only a space
            // and the suffix text.
            return (Get(oneParam) + " " + Get(tag));
        }
    }

    internal static class LangRescTagWithOneExtensions
    {
        /// <summary>
        /// Lets the call be written on the suffix while the tag text still comes first in the
        /// result.
        /// </summary>
        internal static string CusConcatBy(this LangRescTagSuffix tag, LangRescTag oneParam)
        {
            return LangRescHelper.CusConcat(oneParam, tag);
        }
    }

    internal static class LangRescTagExtensions
    {
        internal static string GetCustomStr(this LangRescTag tag)
        {
            return LangRescHelper.Get(tag);
        }
    }
}
