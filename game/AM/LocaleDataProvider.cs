/*
 * Abstract Unity asset that supplies the language, script and region codes used for locale
 * selection.
 */
using UnityEngine;


namespace AM
{
    public abstract class LocaleDataProvider : ScriptableObject
    {
        #region Properties

        public abstract string LanguageCode { get; }
        public abstract string ScriptCode { get; }
        public abstract string RegionCode { get; }

        #endregion
    }
}
