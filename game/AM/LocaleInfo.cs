/*
 * Holds a locale's language, script and region and rates how closely it fits another locale. The
 * parts are checked in order from language down to region.
 */
using System;


namespace AM
{
    public class LocaleInfo
    {
        #region Constructor

        public LocaleInfo(string language, string script = null, string region = null)
        {
            Language = language;
            Script   = script;
            Region   = region;
        }

        #endregion

        #region Properties

        public string Language { get; private set; }
        public string Script   { get; private set; }
        public string Region   { get; private set; }

        #endregion

        #region Manipulation

        /// <summary>
        /// Returns the level of the last part that agreed: a language mismatch gives None, a script
        /// mismatch gives Language, and a region mismatch gives Script. Comparisons are ordinal and
        /// ignore case, so "en" fits "EN".
        /// </summary>
        public LocaleMatch Match(LocaleInfo other, bool missingAsMatch = false)
        {
            if (string.Compare(Language, other.Language, StringComparison.OrdinalIgnoreCase) != 0)
                return LocaleMatch.None;

            if (!MatchPart(Script, other.Script, missingAsMatch))
                return LocaleMatch.Language;

            if (!MatchPart(Region, other.Region, missingAsMatch))
                return LocaleMatch.Script;

            return LocaleMatch.Region;
        }

        public override string ToString()
        {
            // Writes the parts in the language-script_region form, e.g. Language "pt" with Region
            // "BR" gives "pt_BR".
            return LocaleHelper.ToLocaleName(Language, Script, Region);
        }

        #endregion

        #region Internal

        /// <summary>
        /// The check is one-sided: an empty part on this side yields missingAsMatch, while a part
        /// empty only on the other side is a mismatch.
        /// </summary>
        private static bool MatchPart(string src, string other, bool missingAsMatch)
        {
            if (string.IsNullOrEmpty(src))
                return missingAsMatch;
            if (string.IsNullOrEmpty(other))
                return false;
            return string.Compare(src, other, StringComparison.OrdinalIgnoreCase) == 0;
        }

        #endregion
    }
}
