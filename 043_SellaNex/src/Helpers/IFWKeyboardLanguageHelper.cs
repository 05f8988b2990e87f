/*
 * Loads jQuery keyboard layout scripts embedded in the assembly, cuts the object literal out of
 * each script and parses it into a JObject. SaveKeyboardLayoutsByLanguage builds a one-time index
 * from the codes in each layout's "lang" array to the layouts that list them. The Local case uses
 * that index to match the current culture. GetFlowDirection reads a layout's "rtl" flag and caches
 * the answer per enum value. Both caches are static and filled lazily, and
 * GetKeyboardLayoutByLanguage needs the index to exist first.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Globalization;
using System.ComponentModel;

using Newtonsoft.Json.Linq;

using SellaNex.Common;
using SellaNex.SystemCore;

namespace SellaNex.Helpers
{
    public static class IFWKeyboardLanguageHelper
    {
        #region Fields

        /// <summary>
        /// Maps each language code, exactly as written in a layout's "lang" array, to every layout
        /// listing it, in enum value order; it stays null until SaveKeyboardLayoutsByLanguage runs.
        /// </summary>
        private static Dictionary<string, List<JObject>> s_dicKeyboardLayoutsByLanguage;
        /// <summary>
        /// Per-enum cache of flow directions, including the default value stored when a layout has
        /// no usable "rtl" flag.
        /// </summary>
        private static Dictionary<IFWKeyboardLanguage, IFWFlowDirection> s_dicFlowDirectionByLanguage;

        #endregion

        #region Public methods

        /// <summary>
        /// Save the keyboard's JSON structure for each language available in a dictionnary (speed improvement).
        /// </summary>
        public static void SaveKeyboardLayoutsByLanguage()
        {
            // The index is built only once; later calls return immediately.
            if (s_dicKeyboardLayoutsByLanguage != null)
                return;

            s_dicKeyboardLayoutsByLanguage = new Dictionary<string, List<JObject>>();
            // Enum.GetValues yields values sorted by their underlying number, which fixes the
            // order of layouts within each list and so which one GetKeyboardLayoutByLanguage
            // returns.
            var refAvailableKeyboardLanguages = Enum.GetValues(typeof(IFWKeyboardLanguage)).Cast<IFWKeyboardLanguage>().ToList();

            for (int i = 0; i < refAvailableKeyboardLanguages.Count; i++)
            {
                IFWKeyboardLanguage refKeyboardLanguage = refAvailableKeyboardLanguages[i];
                // Local and Undefined have no script of their own; they resolve to other layouts,
                // and Local would itself need this index.
                if (refKeyboardLanguage == IFWKeyboardLanguage.Local || refKeyboardLanguage == IFWKeyboardLanguage.Undefined)
                    continue;

                JObject refKeyboardJsonLayout = GetJsonObjectFromKeyboardLanguage(refKeyboardLanguage);

                // Layouts that are missing or fail to parse come back null and are left out of the
                // index.
                if (refKeyboardJsonLayout != null)
                {
                    List<string> strISSOLanguages = GetLanguagesFromJsonObject(refKeyboardJsonLayout);

                    // A layout listing several codes, e.g. ["fr", "fr-fr"], is added under each of
                    // them, so one layout can appear in several lists.
                    for (int j = 0; j < strISSOLanguages.Count; j++)
                    {
                        string strISSOLanguage = strISSOLanguages[j];

                        List<JObject> refKeyboardJsonLayouts;
                        if (!s_dicKeyboardLayoutsByLanguage.TryGetValue(strISSOLanguage, out refKeyboardJsonLayouts))
                        {
                            refKeyboardJsonLayouts = new List<JObject>();
                            s_dicKeyboardLayoutsByLanguage.Add(strISSOLanguage, refKeyboardJsonLayouts);
                        }
                        refKeyboardJsonLayouts.Add(refKeyboardJsonLayout);
                    }
                }
            }
        }

        /// <summary>
        /// Return the keyboard's JSON sructure from the keyboard's language ISO.
        /// </summary>
        /// <param name="strISOLanguage">The keyboard's ISO language</param>
        /// <returns>The keyboard's JSON sructure if exists, otherwise null.</returns>
        public static JObject GetKeyboardLayoutByLanguage(string strISOLanguage)
        {
            List<JObject> refKeyboardJsonLayouts = null;
            // Throws if called before SaveKeyboardLayoutsByLanguage, since the index is still
            // null; the lookup is case-sensitive.
            if (s_dicKeyboardLayoutsByLanguage.TryGetValue(strISOLanguage, out refKeyboardJsonLayouts)
                && refKeyboardJsonLayouts.Count > 0)
                return refKeyboardJsonLayouts[0];

            return null;
        }

        /// <summary>
        /// Gets the ISO languages listed in the keyboard's language JSON structure (the 2 standards are supported - ISO 639-1 and BCP 47).
        /// </summary>
        /// <param name="jsonKeyboardLanguage">The keyboard's JSON structure</param>
        /// <returns>The ISO languages listed in the keyboard's JSON structure</returns>
        public static List<string> GetLanguagesFromJsonObject(JObject jsonKeyboardLanguage)
        {
            // A missing "lang" key or a non-array value yields an empty list rather than null.
            JArray languages = jsonKeyboardLanguage["lang"] as JArray;
            List<string> listISOLanguages = new List<string>();

            if (languages != null)
            {
                for (int i = 0; i < languages.Count; i++)
                {
                    JToken refLanguageToken = languages[i];
                    // Each token is cast to string, so codes keep their original spelling and
                    // case.
                    listISOLanguages.Add((string)refLanguageToken);
                }
            }
            return listISOLanguages;
        }

        /// <summary>
        /// Gets the keyboard flow direction from the keyboard language enum
        /// </summary>
        /// <param name="refKeyboardLanguage">The keyboard's language enum</param>
        /// <returns>The corresponding flow direction</returns>
        public static IFWFlowDirection GetFlowDirection(IFWKeyboardLanguage refKeyboardLanguage)
        {
            IFWFlowDirection refFlowDirection = default(IFWFlowDirection);

            // A cached entry, even the default one, short-circuits loading the script again.
            if (s_dicFlowDirectionByLanguage != null && 
                s_dicFlowDirectionByLanguage.TryGetValue(refKeyboardLanguage, out refFlowDirection))
                return refFlowDirection;

            JObject jsonKeyboardLanguage = GetJsonObjectFromKeyboardLanguage(refKeyboardLanguage);
            if (jsonKeyboardLanguage != null)
            {
                JValue valueRTL = jsonKeyboardLanguage["rtl"] as JValue;
                // Only a real JSON boolean counts; a missing key or another type keeps the default
                // direction.
                if (valueRTL != null && valueRTL.Value is bool)
                {
                    bool isRTL = (bool)valueRTL.Value;
                    refFlowDirection = isRTL ? IFWFlowDirection.RightToLeft : IFWFlowDirection.LeftToRight;
                }
            }

            if (s_dicFlowDirectionByLanguage == null)
                s_dicFlowDirectionByLanguage = new Dictionary<IFWKeyboardLanguage, IFWFlowDirection>();

            // The result is cached even when the layout failed to load; for Local this pins the
            // direction chosen by the culture at the first call.
            s_dicFlowDirectionByLanguage.Add(refKeyboardLanguage, refFlowDirection);
            return refFlowDirection;
        }

        /// <summary>
        /// Load a keyboard language JS file and convert its inner structure into a JSON object
        /// (jQuery.keyboard.layouts['English'] = {...}).
        /// </summary>
        /// <returns>The associated JSON object if the input keyboard's language exists, otherwise null</returns>
        public static JObject GetJsonObjectFromKeyboardLanguage(IFWKeyboardLanguage refKeyboardLanguage)
        {
            try
            {
                if (refKeyboardLanguage == IFWKeyboardLanguage.Local)
                {
                    // Builds the code index on first use so the culture can be matched against it.
                    SaveKeyboardLayoutsByLanguage();

                    // First tries the two-letter code, e.g. "fr" for the culture fr-CA.
                    string strCurrentISOLanguage = CultureInfo.CurrentCulture.TwoLetterISOLanguageName;
                    string strCurrentBCP47Language = CultureInfo.CurrentCulture.IetfLanguageTag;

                    JObject refKeyboardLayoutByISOLanguage = GetKeyboardLayoutByLanguage(strCurrentISOLanguage);
                    if (refKeyboardLayoutByISOLanguage != null)
                        return refKeyboardLayoutByISOLanguage;

                    // Then tries the full tag lowercased, e.g. "fr-CA" becomes "fr-ca"; this
                    // matches only if a layout lists it in lowercase.
                    JObject refKeyboardLayoutByBCP47Language = GetKeyboardLayoutByLanguage(strCurrentBCP47Language.ToLowerInvariant());
                    if (refKeyboardLayoutByBCP47Language != null)
                        return refKeyboardLayoutByBCP47Language;

                    //If there's no matching, return the english keyboard
                    return GetJsonObjectFromKeyboardLanguage(IFWKeyboardLanguage.USInternational);
                }
                else if (refKeyboardLanguage == IFWKeyboardLanguage.Undefined)
                {
                    //If the keyboard language is not set yet, return the english keyboard
                    return GetJsonObjectFromKeyboardLanguage(IFWKeyboardLanguage.USInternational);
                }

                // The enum's Description gives both the script file name and the name used in the
                // layouts assignment.
                DescriptionAttribute refLanguageName = IFWReflection.GetEnumAttribute<DescriptionAttribute>(refKeyboardLanguage);
                if (refLanguageName == null || string.IsNullOrEmpty(refLanguageName.Description))
                    return null;

                string strLanguageName = refLanguageName.Description;

                string refResource = IFWResourceHelper.GetEmbeddedResource("Keyboard/Languages/" + strLanguageName + ".js", "SellaNex");
                if (refResource == null)
                {
                    Console.WriteLine("[WARNING] Keyboard language '" + strLanguageName + "' doesn't exist!");
                    return null;
                }

                //Search single quotes jQuery structure
                string strJQuerySearch = "jQuery.keyboard.layouts['" + strLanguageName + "'] = {";
                // LastIndexOf picks the final assignment if the script contains more than one.
                int iJsonBeginIndex = refResource.LastIndexOf(strJQuerySearch);

                if (iJsonBeginIndex == -1)
                {
                    //Search double quotes jQuery structure
                    strJQuerySearch = "jQuery.keyboard.layouts[\"" + strLanguageName + "\"] = {";
                    iJsonBeginIndex = refResource.LastIndexOf(strJQuerySearch);

                    if (iJsonBeginIndex == -1)
                        return null;
                }
                // The search text ends with '{', so stepping back one character starts the
                // substring at that brace; e.g. with a match at index 10 and a search length of
                // 40, copying starts at 49.
                string strJson = refResource.Substring(iJsonBeginIndex + strJQuerySearch.Length - 1);//-1 for replacing the removed '{' character

                string strJQueryEnd = "};";
                // The object is taken to end at the first "};" after the opening brace.
                iJsonBeginIndex = strJson.IndexOf(strJQueryEnd);
                if (iJsonBeginIndex == -1)
                    return null;

                // Length minus one keeps the closing brace and drops the semicolon: for "{a:1};"
                // the index is 4, and 4 + 2 - 1 gives "{a:1}".
                strJson = strJson.Substring(0, iJsonBeginIndex + strJQueryEnd.Length - 1);

                // Json.NET accepts the unquoted and single-quoted property names common in script
                // object literals.
                return JObject.Parse(strJson);
            }
            catch (Exception refException)
            {
                // Any failure, such as a parse error, is written to the console and the method
                // returns null.
                Console.WriteLine(refException);
            }
            return null;
        }

        #endregion
    }
}
