/*
 * Turns IsMajPressed off after an input key is clicked, unless the Maj key is still held by touch.
 * In that case a flag is set, and the Maj key's later loss of touch capture turns IsMajPressed
 * off. Both the Maj key and the view model are looked up on Loaded, so clicks before then change
 * nothing.
 */
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interactivity;
using SellaNex.Controls.Common;
using SellaNex.Controls.Common.Enums;
using SellaNex.Helpers;

namespace SellaNex.Assets.Inputs
{
    public class ReleasedShiftKeyBehavior : Behavior<IFWKeyboard>
    {
        IIFWKeyboardSystemButtonViewModel m_refKeyboardVM;
        IFWKeyboardSystemToggleButton m_refMajKey;
        bool m_bIsLongPressMajKey;

        protected override void OnAttached()
        {
            base.OnAttached();
            // Passing true means clicks already marked handled by the buttons still reach this
            // handler.
            AssociatedObject.AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(OnInputKeyClick), true);
            AssociatedObject.Loaded += OnAssociatedObject_Loaded;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            AssociatedObject.RemoveHandler(ButtonBase.ClickEvent, new RoutedEventHandler(OnInputKeyClick));
            AssociatedObject.Loaded -= OnAssociatedObject_Loaded;
            if (m_refMajKey != null)
                m_refMajKey.RemoveHandler(UIElement.LostTouchCaptureEvent, new System.EventHandler<TouchEventArgs>(On_MajKey_LostTouchCapture));
        }

        void OnInputKeyClick(object sender, RoutedEventArgs e)
        {
            if (e.OriginalSource is IFWKeyboardInputButton && m_refMajKey != null)
            {
                // Anything other than a MajS or MajL key with no captured touches falls to the
                // else branch, which defers the release.
                if ((m_refMajKey.ButtonType == IFWKeyboardSystemKey.MajS || m_refMajKey.ButtonType == IFWKeyboardSystemKey.MajL) && !m_refMajKey.AreAnyTouchesCaptured)
                {
                    if (m_refKeyboardVM != null)
                        m_refKeyboardVM.IsMajPressed = false;
                }
                else
                {
                    m_bIsLongPressMajKey = true;
                }
            }
        }

        void OnAssociatedObject_Loaded(object sender, RoutedEventArgs e)
        {
            // If no toggle button is found, m_refMajKey stays null and later clicks are ignored.
            m_refMajKey = IFWVisualHelper.FindDescendants<IFWKeyboardSystemToggleButton>(AssociatedObject);
            if (m_refMajKey != null)
            {
                m_refMajKey.AddHandler(UIElement.LostTouchCaptureEvent, new System.EventHandler<TouchEventArgs>(On_MajKey_LostTouchCapture), true);
            }
            // DataContext is read only once here, so a later DataContext change is not picked up.
            m_refKeyboardVM = AssociatedObject.DataContext as IIFWKeyboardSystemButtonViewModel;
        }

        void On_MajKey_LostTouchCapture(object sender, TouchEventArgs e)
        {
            // The flag is cleared only here, so a deferred release waits for the touch capture to
            // end.
            if (m_refKeyboardVM != null && m_bIsLongPressMajKey)
            {
                m_refKeyboardVM.IsMajPressed = false;
                m_bIsLongPressMajKey = false;
            }
        }
    }
}
