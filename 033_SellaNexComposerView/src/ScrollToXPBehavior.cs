/*
 * Scrolls a ListView to an item when the StartupPanelVM in its DataContext raises ScrollToXPEvent
 * with that item as its parameter. The view model is captured only once at attach time and is
 * unsubscribed on detach.
 */
using System.Collections;
using System.Windows.Controls;
using System.Windows.Interactivity;
using SellaNex.Events;
using SellaNex.Presentation.Common.Services.Dialogs;

namespace SellaNex.Composer.View
{
    public class ScrollToXPBehavior : Behavior<ListView>
    {
        protected StartupPanelVM StartupPanel;

        #region Overriden Methods
        protected override void OnAttached()
        {
            base.OnAttached();

            if (AssociatedObject != null && AssociatedObject.DataContext is StartupPanelVM)
            {
                StartupPanel = AssociatedObject.DataContext as StartupPanelVM;
                StartupPanel.ScrollToXPEvent += ScrollToXP;
            }
        }

        protected override void OnDetaching()
        {
            if (StartupPanel != null)
            {
                StartupPanel.ScrollToXPEvent -= ScrollToXP;
            }

            base.OnDetaching();
        }
        #endregion

        #region Private Methods
        private void ScrollToXP(object sender, IFWGenericEventArgs<object> e)
        {
            if (e.Param != null && AssociatedObject != null && AssociatedObject.Items != null)
            {
                // Items are matched by reference equality on object, so the parameter must be the
                // same instance as the list item, not an equal copy.
                foreach (object item in AssociatedObject.Items)
                    if (item == e.Param)
                        AssociatedObject.ScrollIntoView(item);
            }
        }
        #endregion
    }
}
