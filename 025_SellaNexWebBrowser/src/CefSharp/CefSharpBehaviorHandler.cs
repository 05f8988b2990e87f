using SellaNex.Helpers;
using System;
using System.IO.Compression;
using System.Linq;
using System.Windows.Threading;

namespace SellaNex.WebBrowser.CefSharp
{
    /// <summary>
    /// CefSharpBehaviorHandler
    /// </summary>
    public class CefSharpBehaviorHandler
    {
        #region Public events

        /// <summary>
        /// Occurs when the browser is scrolled.
        /// </summary>
        public event EventHandler Scrolled;

        /// <summary>
        /// Raises Scrolled with empty arguments and does nothing when no one is subscribed.
        /// </summary>
        public void NotifyScroll()
        {
            if (Scrolled != null)
            {
                Scrolled(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Occurs when the link is clicked (when the "AllowPopups" property is set to false and target="_blank")
        /// </summary>
        public event LinkClickedEventHandler LinkClicked;

        /// <summary>
        /// Raises LinkClicked with only the URL set, so IsTargetBlank stays false here. The handler
        /// takes the arguments alone, with no sender.
        /// </summary>
        public void NotifyLinkClicked(string url)
        {
            if (LinkClicked != null)
            {
                LinkClicked(new LinkClickedEventArgs { TargetUrl = url });
            }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public CefSharpBehaviorHandler(CefSharpEngine engine)
        {
            _engine = engine;
        }

        #endregion

        #region Internal methods

        /// <summary>
        /// Shows the keyboard for input and textarea targets in any letter case, but not for
        /// checkbox inputs. A null or blank target type is ignored.
        /// </summary>
        public void FocusIn(string targetType, string inputType)
        {
            // Only for input and textarea use virtual keyboard
            if (!String.IsNullOrWhiteSpace(targetType) && InputTypes.Contains(targetType.ToLowerInvariant()))
            {
                // form validation causes a focus out focus in to all input elements
                if (String.Equals(targetType, "input", StringComparison.OrdinalIgnoreCase) && String.Equals(inputType, "checkbox", StringComparison.OrdinalIgnoreCase))
                {
                    // Do not process checkbox inputs
                    return;
                }
                // Cancels a hide that FocusOut scheduled under the same per-instance name. A focus
                // out followed quickly by a focus in then leaves the keyboard shown.
                IFWNamedTask.CancelNamedTask("CefHideKeyboard_" + GetHashCode());
                _engine.ShowKeyboard();
            }
        }

        /// <summary>
        /// Schedules the hide after a delay of 100 instead of hiding at once. The name includes
        /// this instance's hash code, so FocusIn on the same handler can cancel it.
        /// </summary>
        public void FocusOut(string targetType, string inputType)
        {
            // Only for input and textarea use virtual keyboard
            if (!String.IsNullOrWhiteSpace(targetType) && InputTypes.Contains(targetType.ToLowerInvariant()))
            {
                // Delay hiding to avoid keyboard to fade while focusing out and in, in a row!
                IFWNamedTask.AddNamedTask("CefHideKeyboard_" + GetHashCode(), 100, 
                    () => { _engine.HideKeyboard(); });
            }
        }
        #endregion

        #region Private variables & const

        private CefSharpEngine _engine;
        /// <summary>
        /// Matched against the lower-cased target type.
        /// </summary>
        private static readonly string[] InputTypes = { "input", "textarea" };

        #endregion
    }
}
