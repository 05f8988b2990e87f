/*
 * Carries the key value and the IgnoreDiacritic flag with a SendKey event; the constructor sets
 * both, and only this class or subclasses can change them.
 */
using System.Windows;

namespace SellaNex.Controls.Common
{
    public class IFWSendKeyRoutedEventArgs : RoutedEventArgs
    {
        #region Properties

        public string InputKeyValue { get; protected set; }
        public bool IgnoreDiacritic { get; protected set; }

        #endregion

        #region Constructor

        public IFWSendKeyRoutedEventArgs(string inputValue, bool ignoreDiacritic)
        {
            InputKeyValue = inputValue;
            IgnoreDiacritic = ignoreDiacritic;
        }
        #endregion Constructor
    }
}
