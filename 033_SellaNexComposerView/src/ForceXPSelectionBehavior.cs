/*
 * Checks a ToggleButton whenever the RecentProjectItem in its DataContext raises
 * ForceXPSelectionEvent, which lets the view model select that button. The item is captured once
 * at attach time, and the behavior detaches itself when the button unloads, which unsubscribes it
 * from the item.
 */
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Interactivity;
using SellaNex.Events;
using SellaNex.Presentation.Common.Services.Dialogs;

namespace SellaNex.Composer.View
{
    public class ForceXPSelectionBehavior : Behavior<ToggleButton>
    {
        protected RecentProjectItem ExperienceItem;

        #region Overridden Methods
        protected override void OnAttached()
        {
            base.OnAttached();

            // The DataContext is read only here, so a DataContext that is set or changed after
            // attach is not observed and no subscription is made.
            if (AssociatedObject != null
                && AssociatedObject.DataContext is RecentProjectItem)
            {
                ExperienceItem = AssociatedObject.DataContext as RecentProjectItem;
                ExperienceItem.ForceXPSelectionEvent += ForceButtonChecked;
            }

            AssociatedObject.Unloaded += OnAssociatedObjectUnloaded;
        }


        protected override void OnDetaching()
        {
            if (ExperienceItem != null)
            {
                ExperienceItem.ForceXPSelectionEvent -= ForceButtonChecked;
                ExperienceItem = null;
            }

            base.OnDetaching();
        }

        #endregion

        #region Private Helpers
        private void OnAssociatedObjectUnloaded(object sender, RoutedEventArgs routedEventArgs)
        {
            // Unhooked first, while AssociatedObject is still set; Detach then runs OnDetaching.
            AssociatedObject.Unloaded -= OnAssociatedObjectUnloaded;
            Detach();
        }

        private void ForceButtonChecked(object sender, IFWGenericEventArgs<object> e)
        {

            if (AssociatedObject != null)
            {
                AssociatedObject.IsChecked = true;
            }
        }
        #endregion
    }
}
