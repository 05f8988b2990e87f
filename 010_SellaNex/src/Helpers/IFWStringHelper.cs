/*
 * String utilities for three jobs: combining a typed accent mark with the next letter into one
 * accented character, collapsing runs of white space, and checking that text holds only letters
 * and digits, with optional separators. For accents, IsDiacriticChar tells whether a character is
 * one of the five marks. CombineDiacriticChar then looks up that mark with the following letter in
 * a fixed table, and falls back to the raw two characters when there is no entry.
 */
#region

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

#endregion

namespace SellaNex.Helpers

{
    public static class IFWStringHelper
    {
        #region Private variables

        /// <summary>
        /// The five marks accepted as accents, as plain keyboard characters: circumflex,
        /// apostrophe, backtick, diaeresis and tilde.
        /// </summary>
        private static char[] _diacriticChars =
        {
            '^', '\'', '`', '¨', '~'
        };

        /// <summary>
        /// Keyed by the letter, as a one-character string, and the mark. Lookups are
        /// case-sensitive, so only the listed upper and lower case letters combine. A letter with
        /// no entry for a mark, such as 'x' with '^', does not combine.
        /// </summary>
        private static readonly Dictionary<Tuple<string, char>, string> _dicoDiacritic = new Dictionary<Tuple<string, char>, string>
        {
            {new Tuple<string, char>("a", '^'), "â"},
            {new Tuple<string, char>("e", '^'), "ê"},
            {new Tuple<string, char>("i", '^'), "î"},
            {new Tuple<string, char>("o", '^'), "ô"},
            {new Tuple<string, char>("u", '^'), "û"},
            {new Tuple<string, char>("A", '^'), "Â"},
            {new Tuple<string, char>("E", '^'), "Ê"},
            {new Tuple<string, char>("I", '^'), "Î"},
            {new Tuple<string, char>("O", '^'), "Ô"},
            {new Tuple<string, char>("U", '^'), "Û"},
            {new Tuple<string, char>("a", '\''), "á"},
            {new Tuple<string, char>("e", '\''), "é"},
            {new Tuple<string, char>("i", '\''), "í"},
            {new Tuple<string, char>("o", '\''), "ó"},
            {new Tuple<string, char>("u", '\''), "ú"},
            {new Tuple<string, char>("y", '\''), "ý"},
            {new Tuple<string, char>("c", '\''), "ç"},
            {new Tuple<string, char>("A", '\''), "Á"},
            {new Tuple<string, char>("E", '\''), "É"},
            {new Tuple<string, char>("I", '\''), "Í"},
            {new Tuple<string, char>("O", '\''), "Ó"},
            {new Tuple<string, char>("U", '\''), "Ú"},
            {new Tuple<string, char>("Y", '\''), "Ý"},
            {new Tuple<string, char>("C", '\''), "Ç"},
            {new Tuple<string, char>("a", '`'), "à"},
            {new Tuple<string, char>("e", '`'), "è"},
            {new Tuple<string, char>("i", '`'), "ì"},
            {new Tuple<string, char>("o", '`'), "ò"},
            {new Tuple<string, char>("u", '`'), "ù"},
            {new Tuple<string, char>("A", '`'), "À"},
            {new Tuple<string, char>("E", '`'), "È"},
            {new Tuple<string, char>("I", '`'), "Ì"},
            {new Tuple<string, char>("O", '`'), "Ò"},
            {new Tuple<string, char>("U", '`'), "Ù"},
            {new Tuple<string, char>("a", '¨'), "ä"},
            {new Tuple<string, char>("e", '¨'), "ë"},
            {new Tuple<string, char>("i", '¨'), "ï"},
            {new Tuple<string, char>("o", '¨'), "ö"},
            {new Tuple<string, char>("u", '¨'), "ü"},
            {new Tuple<string, char>("y", '¨'), "ÿ"},
            {new Tuple<string, char>("A", '¨'), "Ä"},
            {new Tuple<string, char>("E", '¨'), "Ë"},
            {new Tuple<string, char>("I", '¨'), "Ï"},
            {new Tuple<string, char>("O", '¨'), "Ö"},
            {new Tuple<string, char>("U", '¨'), "Ü"},
            {new Tuple<string, char>("n", '~'), "ñ"},
            {new Tuple<string, char>("N", '~'), "Ñ"}
        };

        #endregion

        #region Public methods

        public static Boolean IsDiacriticChar(Char c)
        {
            return _diacriticChars.Contains(c);
        }

        /// <summary>
        /// String overload for input that arrives as text: anything other than exactly one
        /// character is not a mark, so "^^" gives false.
        /// </summary>
        public static Boolean IsDiacriticChar(String c)
        {
            if (c.Length != 1)
            {
                return false;
            }

            return _diacriticChars.Contains(c[0]);
        }

        /// <summary>
        /// Tuple equality compares both parts by value, so a freshly built key finds the matching
        /// table entry.
        /// </summary>
        public static String CombineDiacriticChar(char diacriticChar, String value)
        {
            var keytuple = new Tuple<string, char>(value, diacriticChar);
            string combineVal = null;

            // With no entry, the mark and the value are returned side by side: ('^', "x") gives
            // "^x", while ('^', "e") gives "ê".
            if (!_dicoDiacritic.TryGetValue(keytuple, out combineVal))
            {
                return diacriticChar + value;
            }

            return combineVal;
        }

        /// <summary>
        /// Extension method that trims both ends and reduces each inner run of white space to its
        /// first character; null or empty input gives an empty string, not null. Example: a leading
        /// space, then a, space, tab, space, b and a trailing space trims to a, space, tab, space,
        /// b. The loop keeps a and the first space, skips the tab and the second space, then keeps
        /// b, giving "a b".
        /// </summary>
        public static String TrimWhiteSpace(this String Value)
        {
            var stb = new StringBuilder();

            if (!String.IsNullOrEmpty(Value))
            {
                String trimmedString = Value.Trim();
                bool isPreviousWhiteSpace = false;

                for (int i = 0; i < trimmedString.Length; i++)
                {
                    // The flag keeps only the first white-space character of a run, so a run that
                    // starts with a tab stays a tab.
                    if (Char.IsWhiteSpace(trimmedString[i]))
                    {
                        if (!isPreviousWhiteSpace)
                        {
                            stb.Append(trimmedString[i]);
                            isPreviousWhiteSpace = true;
                        }
                    }
                    else
                    {
                        isPreviousWhiteSpace = false;
                        stb.Append(trimmedString[i]);
                    }
                }
            }

            return stb.ToString();
        }

        /// <summary>
        /// Check if a given string contain only alphanumeric characters (information on possible exceptions must be given)
        /// </summary>
        /// <param name="strOriginalValue">The string to check</param>
        /// <param name="bIncludeSpaces">Tell if spaces can be included in the alphanumeric sequence</param>
        /// <param name="bIncludeUnderscores">Tell if underscores can be included in the alphanumeric sequence</param>
        /// <param name="bIncludeHyphens">Tell if hyphens can be included in the alphanumeric sequence</param>
        /// <param name="bIncludePeriods">Tell if periods can be included in the alphanumeric sequence</param>
        /// <returns>True if the string contain only alphanumeric chars (including exceptions), false otherwise</returns>
        public static Boolean IsLanguageAlphaNumericSequence(String strOriginalValue,
         Boolean bIncludeSpaces = false, Boolean bIncludeUnderscores = false, Boolean bIncludeHyphens = false, Boolean bIncludePeriods = false)
        {
            // Null or empty counts as valid. Each allowed separator is removed before the
            // character check, and any step that leaves nothing also returns true, so "__" with
            // underscores allowed passes.
            String strVal = strOriginalValue;
            if (!String.IsNullOrEmpty(strVal))
            {
                // First we prepare the characters we must ignore
                if (bIncludeSpaces)
                {
                    // Only the space character is removed; tabs and other white space still fail
                    // the letter-or-digit test.
                    strVal = strVal.Replace(" ", String.Empty);
                }
                if (!String.IsNullOrEmpty(strVal))
                {
                    if (bIncludeUnderscores)
                    {
                        strVal = strVal.Replace("_", String.Empty);
                    }
                    if (!String.IsNullOrEmpty(strVal))
                    {
                        if (bIncludeHyphens)
                        {
                            strVal = strVal.Replace("-", String.Empty);
                        }
                        if (!String.IsNullOrEmpty(strVal))
                        {
                            if (bIncludePeriods)
                            {
                                strVal = strVal.Replace(".", String.Empty);

                            }

                            if (!String.IsNullOrEmpty(strVal))
                            {
                                // Now we check if each character is alphanumerical (instead of using a regex, which don't work for languages "a-zA-Z0-9" => the test would failed for an extended characters set)
                                for (int i = 0; i < strVal.Length; i++)
                                {
                                    Char cVal = strVal[i];

                                    // Char.IsLetterOrDigit accepts letters of any script. So "é-1"
                                    // passes with hyphens allowed, because it is checked as "é1",
                                    // and fails at '-' when hyphens are not allowed.
                                    if (!Char.IsLetterOrDigit(cVal))
                                    {
                                        return false;
                                    }
                                }

                                return true;
                            }
                            else
                                return true;
                        }
                        else
                            return true;
                    }
                    else
                        return true;
                }
                else
                    return true;
            }
            else
                return true;
        }

        /// <summary>
        /// Get the category of the char
        /// </summary>
        /// <param name="cChar">The char</param>
        public static UnicodeCategory GetUnicodeCategory(Char cChar)
        {
            // Straight pass-through to Char.GetUnicodeCategory: 'A' gives UppercaseLetter and '5'
            // gives DecimalDigitNumber.
            return Char.GetUnicodeCategory(cChar);
        }

        #endregion
    }
}
