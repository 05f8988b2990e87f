/*
 * Watches a target element and every UIElement in its visual tree, and reverts or reacts to
 * runtime changes of appearance and layout properties. Setting Target disposes every notifier and
 * image handler from the previous target, then subscribes to the new tree; Dispose clears Target
 * so the same teardown runs. While IsActive is true, the handlers do four things. A Visibility
 * change away from Visible is reverted, and an Opacity decrease is undone. A shrink of ActualWidth
 * or ActualHeight pins the element to its old size. A change to RenderTransform, Clip,
 * OpacityMask, Effect, Margin or an Image's Source, or an image's SourceUpdated event, logs an
 * error and shuts the application down. The tree is walked only when Target is set, so elements
 * added later are not watched.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using SellaNex.Helpers;
using SellaNex.Notifiers;
using SellaNex.ServicesLocator.Interfaces.Logger;

namespace SellaNex.Controls.Common
{
    public class IFWPreventSnoopToHide : IDisposable
    {
        #region Constructor

        public IFWPreventSnoopToHide()
        {
        }

        #endregion

        #region Properties

        /// <summary>
        /// Assigning a different element tears down the old watchers before observing the new tree.
        /// Assigning the same reference does nothing, so re-scanning a changed tree needs Target
        /// set to null and back.
        /// </summary>
        public UIElement Target
        {
            get { return m_refTarget; }
            set
            {
                if (m_refTarget != value)
                {
                    UIElement refOldValue = m_refTarget;
                    m_refTarget = value;
                    HandleTargetChanged(refOldValue, m_refTarget);
                }
            }
        }

        /// <summary>
        /// Only gates the callbacks. Notifiers stay subscribed while it is false, so changes made
        /// then are neither reverted nor acted on, and setting it back to true does not restore
        /// them.
        /// </summary>
        public bool IsActive
        {
            get { return m_refIsActive; }
            set
            {
                if (m_refIsActive != value)
                {
                    m_refIsActive = value;
                }
            }
        }

        #endregion

        #region Private members

        /// <summary>
        /// Holds every notifier created for the current target so HandleTargetChanged can dispose
        /// them all. Images are tracked separately because their SourceUpdated handler is a plain
        /// event subscription rather than a notifier.
        /// </summary>
        List<IFWPropertyChangeNotifier> m_lstPropertyChangeNotifiers = new List<IFWPropertyChangeNotifier>();
        List<Image> m_lstImageDescendants = new List<Image>();

        protected UIElement m_refTarget;
        protected bool m_refIsActive = true;

        #endregion

        #region Callbacks

        private void OnValueChanged_Visibility(object sender, IFWValueChangedEventArgs e)
        {
            if (IsActive)
            {
                Visibility oldValue = (Visibility)e.OldValue;
                Visibility newValue = (Visibility)e.NewValue;

                // Only a change away from Visible is reverted; switching between Hidden and
                // Collapsed is let through. Assigning Visible raises a second change whose old
                // value is not Visible, so the handler does not loop.
                if (oldValue == Visibility.Visible)
                {
                    UIElement uiChanged = sender as UIElement;
                    if (uiChanged != null)
                    {
                        uiChanged.Visibility = Visibility.Visible;
                    }
                }
            }
        }

        private void OnValueChanged_Opacity(object sender, IFWValueChangedEventArgs e)
        {
            if (IsActive)
            {
                Double oldValue = (Double)e.OldValue;
                Double newValue = (Double)e.NewValue;

                // Only decreases are undone; for example, 1.0 to 0.2 is set back to 1.0. The
                // reassignment itself raises an increase, which this check ignores.
                if (oldValue > newValue)
                {
                    UIElement uiChanged = sender as UIElement;
                    if (uiChanged != null)
                    {
                        uiChanged.Opacity = oldValue;
                    }
                }
            }
        }

        /// <summary>
        /// Reacts to the image's SourceUpdated routed event. Any such event while active logs a
        /// high-priority error and ends the application, whatever value was transferred.
        /// </summary>
        private void OnImageSourceUpdated(object sender, DataTransferEventArgs args)
        {
            if (!IsActive)
                return;

            IFWLoggerHelper.WriteErrorEntry(null, "Unauthorized changes of an image source has been detected. Application will shutdown !", IFWLogPriority.High);
            Application.Current.Shutdown();

        }

        private void OnValueChanged_ActualWidth(object sender, IFWValueChangedEventArgs e)
        {
            if (!IsActive)
                return;

            double oldValue = (Double)e.OldValue;
            double newValue = (Double)e.NewValue;

            // A shrink, for example ActualWidth going from 200 to 50, sets MinWidth, MaxWidth and
            // Width all to 200, pinning the element so layout can no longer make it narrower.
            // Growth is not reacted to.
            if (oldValue > newValue)
            {
                FrameworkElement uiChanged = sender as FrameworkElement;

                if (uiChanged != null)
                {
                    uiChanged.MinWidth = oldValue;
                    uiChanged.MaxWidth = oldValue;
                    uiChanged.Width = oldValue;
                }
            }
        }

        private void OnValueChanged_ActualHeight(object sender, IFWValueChangedEventArgs e)
        {
            if (!IsActive)
                return;

            double oldValue = (Double)e.OldValue;
            double newValue = (Double)e.NewValue;

            // Same pinning as for width, applied to MinHeight, MaxHeight and Height.
            if (oldValue > newValue)
            {
                FrameworkElement uiChanged = sender as FrameworkElement;

                if (uiChanged != null)
                {
                    uiChanged.MinHeight = oldValue;
                    uiChanged.MaxHeight = oldValue;
                    uiChanged.Height = oldValue;
                }
            }
        }

        /// <summary>
        /// Shared by every watched property that has no value to revert to. Any change at all while
        /// IsActive is true logs a high-priority error and shuts down, whichever code made the
        /// change.
        /// </summary>
        private void OnValueChanged_UnmanagedProperties(object sender, IFWValueChangedEventArgs e)
        {
            if (!IsActive)
                return;

            IFWLoggerHelper.WriteErrorEntry(null, "Unauthorized changes of an UI property has been detected. Application will shutdown !", IFWLogPriority.High);
            Application.Current.Shutdown();


        }

        #endregion

        #region Private methods

        protected void HandleTargetChanged(UIElement refOldValue, UIElement refNewValue)
        {
            // Old watchers are disposed and both lists cleared before new ones are created, so the
            // lists only ever describe the current target.
            if (refOldValue != null)
            {
                // Remove here all change notifiers
                foreach (var uiElementPropertyChangeNotifier in m_lstPropertyChangeNotifiers)
                    uiElementPropertyChangeNotifier.Dispose();
                m_lstPropertyChangeNotifiers.Clear();

                // Remove all Image source updated callbacks
                foreach (var image in m_lstImageDescendants)
                    image.SourceUpdated -= OnImageSourceUpdated;
                m_lstImageDescendants.Clear();

                GC.Collect();
            }

            if (refNewValue != null)
            {
                RecursiveObserveChangesOnVisibilityAndOpacity(refNewValue);
            }
            
        }

        /// <summary>
        /// Depth-first walk of the visual tree. A child that is not a UIElement is not observed,
        /// and neither is anything below it.
        /// </summary>
        private void RecursiveObserveChangesOnVisibilityAndOpacity(UIElement refUIElement)
        {
            ObserveChangesOnVisibilityAndOpacity(refUIElement);

            int nChildCount = VisualTreeHelper.GetChildrenCount(refUIElement);
            for (int i = 0; i < nChildCount; i++)
            {
                var refChildElement = VisualTreeHelper.GetChild(refUIElement, i) as UIElement;
                if (refChildElement != null)
                    RecursiveObserveChangesOnVisibilityAndOpacity(refChildElement);
            }
        }

        /// <summary>
        /// Each element gets eight notifiers, plus one for Margin if it is a FrameworkElement, plus
        /// one for Source and a SourceUpdated handler if it is an Image.
        /// </summary>
        private void ObserveChangesOnVisibilityAndOpacity(UIElement refUIElement)
        {
            var refPropertyChangeNotifierVisibility = new IFWPropertyChangeNotifier(refUIElement, "Visibility");
            refPropertyChangeNotifierVisibility.ValueChanged += OnValueChanged_Visibility;
            m_lstPropertyChangeNotifiers.Add(refPropertyChangeNotifierVisibility);

            var refPropertyChangeNotifierOpacity = new IFWPropertyChangeNotifier(refUIElement, "Opacity");
            refPropertyChangeNotifierOpacity.ValueChanged += OnValueChanged_Opacity;
            m_lstPropertyChangeNotifiers.Add(refPropertyChangeNotifierOpacity);

            // ActualWidth and ActualHeight are read-only layout results, so a shrink is countered
            // by writing Width and its Min and Max bounds instead.
            var refPropertyChangeNotifierActualWidth = new IFWPropertyChangeNotifier(refUIElement, "ActualWidth");
            refPropertyChangeNotifierActualWidth.ValueChanged += OnValueChanged_ActualWidth;
            var refPropertyChangeNotifierActualHeight = new IFWPropertyChangeNotifier(refUIElement, "ActualHeight");
            refPropertyChangeNotifierActualHeight.ValueChanged += OnValueChanged_ActualHeight;

            m_lstPropertyChangeNotifiers.Add(refPropertyChangeNotifierActualWidth);
            m_lstPropertyChangeNotifiers.Add(refPropertyChangeNotifierActualHeight); 

            // Create an UIElement change notifier for every monitored change
            var refPropertyChangeNotifierRenderTransform = new IFWPropertyChangeNotifier(refUIElement, "RenderTransform");
            refPropertyChangeNotifierRenderTransform.ValueChanged += OnValueChanged_UnmanagedProperties;
            m_lstPropertyChangeNotifiers.Add(refPropertyChangeNotifierRenderTransform);

            var refPropertyChangeNotifierClip = new IFWPropertyChangeNotifier(refUIElement, "Clip");
            refPropertyChangeNotifierClip.ValueChanged += OnValueChanged_UnmanagedProperties;
            m_lstPropertyChangeNotifiers.Add(refPropertyChangeNotifierClip);

            var refPropertyChangeNotifierOpacityMask = new IFWPropertyChangeNotifier(refUIElement, "OpacityMask");
            refPropertyChangeNotifierOpacityMask.ValueChanged += OnValueChanged_UnmanagedProperties;
            m_lstPropertyChangeNotifiers.Add(refPropertyChangeNotifierOpacityMask);

            var refPropertyChangeNotifierEffect = new IFWPropertyChangeNotifier(refUIElement, "Effect");
            refPropertyChangeNotifierEffect.ValueChanged += OnValueChanged_UnmanagedProperties;
            m_lstPropertyChangeNotifiers.Add(refPropertyChangeNotifierEffect);

            var frameworkElement = refUIElement as FrameworkElement;
            if (null != frameworkElement)
            {
                var refPropertyChangeNotifierMargin = new IFWPropertyChangeNotifier(frameworkElement, "Margin");
                refPropertyChangeNotifierMargin.ValueChanged += OnValueChanged_UnmanagedProperties;
                m_lstPropertyChangeNotifiers.Add(refPropertyChangeNotifierMargin);
            }

            var imageCtrl = refUIElement as Image;
            if (null != imageCtrl)
            {
                // The subscription makes the image hold a reference to this object;
                // m_lstImageDescendants lets HandleTargetChanged detach it later.
                imageCtrl.SourceUpdated += OnImageSourceUpdated;
                m_lstImageDescendants.Add(imageCtrl);

                var refPropertyChangeNotifierSource = new IFWPropertyChangeNotifier(imageCtrl, "Source");
                refPropertyChangeNotifierSource.ValueChanged += OnValueChanged_UnmanagedProperties;
                m_lstPropertyChangeNotifiers.Add(refPropertyChangeNotifierSource);
            }
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Setting Target to null runs the same teardown as switching targets, disposing all
        /// notifiers and image handlers.
        /// </summary>
        public void Dispose()
        {
            Target = null;
        }

        #endregion
    }
}
