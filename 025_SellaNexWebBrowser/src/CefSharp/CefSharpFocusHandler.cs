/*
 * Implements CefSharp's IFocusHandler with empty notification callbacks; OnSetFocus returns true
 * for every focus source, which CefSharp treats as cancelling the browser's attempt to take focus.
 */
using CefSharp;

namespace SellaNex.WebBrowser.CefSharp
{
    /// <summary>
    /// Implements IFocusHandler for KeyboardHandling
    /// </summary>
    public class CefSharpFocusHandler : IFocusHandler
    {
        #region IFocusHandler Members

        #region OnGotFocus
        public void OnGotFocus()
        {
        }
        #endregion

        #region OnSetFocus
        public bool OnSetFocus(CefFocusSource source)
        {
            return true;
        }
        #endregion

        #region OnTakeFocus
        public void OnTakeFocus(bool next)
        {
        }
        #endregion

        #endregion
    }
}
