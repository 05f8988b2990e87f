using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Interactivity;
using SellaNex.Composer.ViewModel;
using System.Windows.Media;
using SellaNex.Controls.Helpers.Image;
using SellaNex.Helpers;
using System.Collections;
using System.IO;
using SellaNex.IO;
using SellaNex.Assets.Medias.AssetViewControls;
using SellaNex.Events;

namespace SellaNex.Composer.View.Behaviors
{
    /// <summary>
    /// Behavior who intercept taking snapshot event of representative asset and launches the replacement of this asset by its style snapshot.
    /// </summary>
    public class TakeRepresentativeStyleSequenceSnapshotBehavior : Behavior<FrameworkElement>
    {
        #region Privates Methods

        /// <summary>
        /// Method to link this behavior with marked control when this control is loaded.
        /// </summary>
        /// <param name="sender">Object who fires the Load event.</param>
        /// <param name="e">Load event arguments.</param>
        protected void OnAssociatedObjectLoaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribing first makes sure a later Loaded event cannot call Attach again and add
            // a second handler for the snapshot event.
            AssociatedObject.Loaded -= OnAssociatedObjectLoaded;
            Attach();
        }

        /// <summary>
        /// Method called when the event to take snapshot are fired by the view model.
        /// It permits to know in which folder we must save snapshot and to give to the view model
        /// this path of snapshot. Moreover it launches the snapshot operation for this control.
        /// </summary>
        /// <param name="sender">Object who has fired the event.</param>
        /// <param name="e">Event arguments who content path to save snapshot in param.</param>
        protected void OnTakeSnapshotEvent(object sender, IFWGenericEventArgs<String> e)
        {
            // The search is lazy and restarts the visual tree walk on every enumeration; Count()
            // and foreach each walk the tree once.
            IEnumerable<IFWExperienceStyleAssetViewControl> styleAssetsForSnapshot = FindVisualChildren<IFWExperienceStyleAssetViewControl>(AssociatedObject);
            Dictionary<UIElement, Tuple<double, double>> uiElementsForSnapshot = new Dictionary<UIElement, Tuple<double, double>>();

            //Find all uiElement to add to the snapshot
            if (styleAssetsForSnapshot != null && styleAssetsForSnapshot.Count() > 0)
            {
                foreach (var item in styleAssetsForSnapshot)
                {
                    if (item.m_refPARTCloseButton != null && item.m_refPARTCloseButton.IsVisible && !uiElementsForSnapshot.ContainsKey(item.m_refPARTCloseButton))
                    {
                        // Each element is paired with a fixed width and height (38 by 42 for the
                        // close button) used for its place in the snapshot; writing by key keeps
                        // one entry per element.
                        uiElementsForSnapshot[item.m_refPARTCloseButton] = new Tuple<double, double>(38d, 42d);
                    }

                    // An element shared by several style controls is only added once, because the
                    // ContainsKey check skips duplicates.
                    if (item.m_refPARTNavigationControlsBar != null && item.m_refPARTNavigationControlsBar.IsVisible && !uiElementsForSnapshot.ContainsKey(item.m_refPARTNavigationControlsBar))
                    {
                        uiElementsForSnapshot[item.m_refPARTNavigationControlsBar] = new Tuple<double, double>(116d, 42d);
                    }
                }
            }

            // Nothing is deleted or written when no visible element was found or the path is null
            // or empty, so an earlier snapshot stays in place.
            if (uiElementsForSnapshot.Count > 0 && !String.IsNullOrEmpty(e.Param))
            {
                if (File.Exists(e.Param))
                {
                    try
                    {
                        // The previous snapshot is sent to the recycle bin rather than deleted
                        // outright, so it can still be recovered.
                        IFWFileHelper.MoveFileToRecycleBin(e.Param);
                    }
                    catch (Exception ex)
                    {
                        IFWLoggerHelper.WriteErrorEntry(null, "Could not remove previous snapshot. " + ex.Message, SellaNex.ServicesLocator.Interfaces.Logger.IFWLogPriority.High);
                    }
                }

                // The PNG is written even when moving the old file failed; the earlier failure is
                // only logged, so what happens with an existing file is left to
                // SaveUIElementListAsPNG.
                IFWScreenshotMaker.SaveUIElementListAsPNG(uiElementsForSnapshot, e.Param, Stretch.Uniform);
                // The path was just overwritten, so the image manager is told to reload it;
                // otherwise a cached image of the previous snapshot could still be shown.
                IFWImagesManager.Singleton.ForceRefreshImage(new Uri(e.Param));
            }
        }
        #endregion

        #region Override Methods

        /// <summary>
        /// Called after the behavior is attached to an AssociatedObject.
        /// </summary>
        protected override void OnAttached()
        {
            base.OnAttached();
            // When the element is already loaded, Loaded may not be raised again, so the handler
            // is attached right away.
            if (AssociatedObject.IsLoaded)
            {
                Attach();
            }
            else
            {
                AssociatedObject.Loaded += OnAssociatedObjectLoaded;
            }
        }

        /// <summary>
        /// Called when the behavior is being detached from its AssociatedObject, but before it has actually occurred.
        /// </summary>
        protected override void OnDetaching()
        {
            // This unsubscribes only from the current DataContext; if it changed after Attach, the
            // handler stays on the earlier view model.
            if (AssociatedObject.DataContext is StyleWindowVM)
            {
                (AssociatedObject.DataContext as StyleWindowVM).TakeSnapshotEvent -= OnTakeSnapshotEvent;
            }

            base.OnDetaching();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Link this control with StyleWindowVM to intercept this event.
        /// </summary>
        public void Attach()
        {
            // Any DataContext other than StyleWindowVM, including null, leaves the behavior with
            // no subscription.
            if (AssociatedObject.DataContext is StyleWindowVM)
            {
                (AssociatedObject.DataContext as StyleWindowVM).TakeSnapshotEvent += OnTakeSnapshotEvent;
            }
        }

        /// <summary>
        /// Iterator yield all children of specified type for specified DependancyObject.
        /// OBS : we find the first IFWExperienceStyleAssetViewControl collection in the marked AssociatedObject. Normal behavior because
        /// it's impossible to create two IFWExperienceStyleAssetViewControl at the same time.
        /// </summary>
        /// <typeparam name="T">Type of control we are looking for.</typeparam>
        /// <param name="depObj">DependancyObject where to find datas.</param>
        /// <returns>IEnumerable of required type to return.</returns>
        public static IEnumerable<T> FindVisualChildren<T>(DependencyObject depObj)
            where T : IFWExperienceStyleAssetViewControl
        {
            if (depObj != null)
            {
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(depObj, i);
                    // A match is returned first, and the search then continues inside it, so
                    // nested matches come after their parent in depth-first order.
                    if (child != null && child is T)
                    {
                        yield return (T)child;
                    }

                    foreach (T childOfChild in FindVisualChildren<T>(child))
                    {
                        yield return childOfChild;
                    }
                }
            }
        }
        #endregion


    }
}
