/*
 * Builds and parses locale names of the form language-script_region and picks, from a set of
 * candidates, the one that best fits a requested locale. Every PickLocale and PickLocaleIndex
 * overload funnels into ResolveLocale. The request comes from a LocaleDataProvider, from the
 * Platform system locale parts, or from explicit arguments. ResolveLocale parses each candidate
 * name with FromLocaleName and rates it with LocaleInfo.Match, so candidate names must use these
 * separators. Value-returning overloads map the winning index back to an element, or give
 * default(T) when nothing qualifies.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using AM.Android;


namespace AM
{
    public static class LocaleHelper
    {
        #region Constants

        /// <summary>
        /// Default threshold: a candidate must agree on language and script, with a script missing
        /// from the candidate counting as agreement, so a language-only rating is rejected.
        /// </summary>
        public const LocaleMatch LocaleMatchAtLeast = LocaleMatch.Script;

        public const char ScriptSeparator = '-';
        public const char RegionSeparator = '_';

        #endregion

        #region Manipulation

        /// <summary>
        /// Example: ("zh", "Hans", "CN") gives "zh-Hans_CN", and ("en", null, "US") gives "en_US".
        /// A null or empty part is left out together with its separator.
        /// </summary>
        public static string ToLocaleName(string language, string script = null, string region = null)
        {
            var sb = new System.Text.StringBuilder(language);
            if (!string.IsNullOrEmpty(script))
            {
                sb.Append(ScriptSeparator);
                sb.Append(script);
            }
            if (!string.IsNullOrEmpty(region))
            {
                sb.Append(RegionSeparator);
                sb.Append(region);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Splits at the first '-' and the first '_', treating a missing separator as sitting at
        /// the end. Trace for "zh-Hans_CN": scriptIndex 2 and regionIndex 7 give language "zh",
        /// script "Hans" (4 chars from index 3) and region "CN". For "en_US", scriptIndex becomes
        /// 5, which is not below 2, so script stays null. A null locale throws.
        /// </summary>
        public static LocaleInfo FromLocaleName(string locale)
        {
            var lang   = locale;
            string script = null;
            string region = null;

            var scriptIndex = locale.IndexOf(ScriptSeparator);
            var regionIndex = locale.IndexOf(RegionSeparator);
            if (scriptIndex >= 0 || regionIndex >= 0)
            {
                if (scriptIndex < 0)
                    scriptIndex = locale.Length;
                if (regionIndex < 0)
                    regionIndex = locale.Length;

                // The language ends at whichever separator comes first.
                lang = locale.Substring(0, Mathf.Min(scriptIndex, regionIndex));

                // A '-' that appears after the '_' does not start a script; it stays inside the
                // region text.
                if (scriptIndex < regionIndex)
                    script = locale.Substring(scriptIndex + 1, regionIndex - scriptIndex - 1);

                if (regionIndex < locale.Length)
                    region = locale.Substring(regionIndex + 1, locale.Length - regionIndex - 1);
            }

            return new LocaleInfo(lang, script, region);
        }

        public static T PickLocale<T>(IDictionary<string, T> locales, LocaleDataProvider localeResolver, LocaleMatch matchAtLeast = LocaleMatchAtLeast)
        {
            // A null provider falls back to the system locale.
            if (localeResolver == null)
                return PickLocale(locales, matchAtLeast);
            return PickLocale(
                locales,
                localeResolver.LanguageCode,
                localeResolver.ScriptCode,
                localeResolver.RegionCode,
                matchAtLeast);
        }

        public static T PickLocale<T>(IDictionary<string, T> locales, LocaleMatch matchAtLeast = LocaleMatchAtLeast)
        {
            return PickLocale(
                locales,
                Platform.SystemLocaleLanguage,
                Platform.SystemLocaleScript,
                Platform.SystemLocaleRegion,
                matchAtLeast);
        }

        public static T PickLocale<T>(IDictionary<string, T> locales, string language, string script = null, string region = null, LocaleMatch matchAtLeast = LocaleMatchAtLeast)
        {
            // Relies on Keys and Values enumerating in the same order, as they do for Dictionary,
            // so the key's index also locates its value.
            var index = ResolveLocale(locales.Keys, language, script, region, matchAtLeast);
            // The default(T) returned for no match cannot be told apart from a stored default
            // value.
            if (index < 0)
                return default(T);
            return locales.Values.ElementAt(index);
        }

        public static T PickLocale<T>(IEnumerable<T> locales, Func<T, string> selector, LocaleMatch matchAtLeast = LocaleMatchAtLeast)
        {
            return PickLocale(
                locales,
                selector,
                Platform.SystemLocaleLanguage,
                Platform.SystemLocaleScript,
                Platform.SystemLocaleRegion,
                matchAtLeast);
        }

        public static T PickLocale<T>(IEnumerable<T> locales, Func<T, string> selector, string language, string script = null, string region = null, LocaleMatch matchAtLeast = LocaleMatchAtLeast)
        {
            // The sequence is enumerated twice, by Select and then by ElementAt, so it must yield
            // the same items in the same order both times.
            var index = ResolveLocale(locales.Select(selector), language, script, region, matchAtLeast);
            if (index < 0)
                return default(T);
            return locales.ElementAt(index);
        }

        public static int PickLocaleIndex(IEnumerable<string> locales, LocaleMatch matchAtLeast = LocaleMatchAtLeast)
        {
            return PickLocaleIndex(
                locales,
                Platform.SystemLocaleLanguage,
                Platform.SystemLocaleScript,
                Platform.SystemLocaleRegion,
                matchAtLeast);
        }

        public static int PickLocaleIndex(IEnumerable<string> locales, string language, string script = null, string region = null, LocaleMatch matchAtLeast = LocaleMatchAtLeast)
        {
            return ResolveLocale(locales, language, script, region, matchAtLeast);
        }

        public static int PickLocaleIndex<T>(IEnumerable<T> locales, Func<T, string> selector, LocaleMatch matchAtLeast = LocaleMatchAtLeast)
        {
            return PickLocaleIndex(
                locales,
                selector,
                Platform.SystemLocaleLanguage,
                Platform.SystemLocaleScript,
                Platform.SystemLocaleRegion,
                matchAtLeast);
        }

        public static int PickLocaleIndex<T>(IEnumerable<T> locales, Func<T, string> selector, string language, string script = null, string region = null, LocaleMatch matchAtLeast = LocaleMatchAtLeast)
        {
            return ResolveLocale(locales.Select(selector), language, script, region, matchAtLeast);
        }

        #endregion

        #region Internal

        /// <summary>
        /// Returns the index of the best candidate, or -1 when the list is empty or no candidate
        /// reaches matchAtLeast. A part missing from a candidate counts as a match, but a part the
        /// candidate has and the request lacks does not. Example with the request zh/Hans/CN:
        /// "zh-Hant" rates Language and is skipped, while "zh-Hans" and a bare "zh" both rate
        /// Region.
        /// </summary>
        private static int ResolveLocale(IEnumerable<string> locales, string language, string script, string region, LocaleMatch matchAtLeast)
        {
            var info       = new LocaleInfo(language, script, region);
            var match      = LocaleMatch.None;
            var bestIndex  = -1;
            var localeIndex = -1;
            foreach (var locale in locales)
            {
                ++localeIndex;
                var localeInfo = FromLocaleName(locale);
                if (localeInfo.Match(info, true) < matchAtLeast)
                    continue;
                var localeMatch = localeInfo.Match(info, true);
                // The strict comparison keeps the earliest candidate among equal ratings.
                if (localeMatch > match)
                {
                    match     = localeMatch;
                    bestIndex = localeIndex;
                }
                // Region is what Match returns when every part agrees, so no later candidate can
                // do better and the scan stops at the first one.
                if (match == LocaleMatch.Region)
                    break;
            }
            return bestIndex;
        }

        #endregion
    }
}
