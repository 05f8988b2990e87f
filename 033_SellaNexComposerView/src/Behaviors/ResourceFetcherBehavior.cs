/*
 * Copies selected resources from a source element into the attached element's own Resources, one
 * entry per key in ResourceKeys. UpdateResources does the copy. It runs when the behavior
 * attaches, each time the target is Loaded, and whenever SourceElement changes. It does nothing
 * until ResourceKeys, SourceElement and the target are all present. Editing ResourceKeys has no
 * callback, so new keys take effect only at the next of these triggers.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Interactivity;

namespace SellaNex.Composer.View.Behaviors
{
    /// <summary>
    /// The ResourceFetcherBehavior allows to fetch resources from another FrameworkElement. 
    /// The source element has to be set before or after the attach to the target element, it also supports run time change.
    /// The selected resource list is specified by the List of strings named ResourceKeys.
    /// </summary>
    public class ResourceFetcherBehavior : Behavior<FrameworkElement>
    {
        public static readonly DependencyProperty SourceElementProperty = DependencyProperty.Register(
            "SourceElement", typeof (FrameworkElement), typeof (ResourceFetcherBehavior),
            new FrameworkPropertyMetadata(null, OnSourceElementChanged));

        public FrameworkElement SourceElement
        {
            get { return (FrameworkElement)GetValue(SourceElementProperty); }
            set { SetValue(SourceElementProperty, value); }
        }

        private static void OnSourceElementChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var behavior = ((ResourceFetcherBehavior)d);
            var oldValue = (FrameworkElement)e.OldValue;
            var newValue = behavior.SourceElement;
            behavior.OnSourceElementChanged(oldValue, newValue);
        }

        protected virtual void OnSourceElementChanged(FrameworkElement oldSourceElement, FrameworkElement newSourceElement)
        {
            UpdateResources();
        }


        /// <summary>
        /// The default metadata value is a single list shared by every instance, which is why the
        /// constructor replaces it with a per-instance list.
        /// </summary>
        public static readonly DependencyProperty ResourceKeysProperty = DependencyProperty.Register(
            "ResourceKeys", typeof(List<string>), typeof(ResourceFetcherBehavior),
            new FrameworkPropertyMetadata(new List<string>()));

        public List<string> ResourceKeys
        {
            get { return (List<string>)GetValue(ResourceKeysProperty); }
            set { SetValue(ResourceKeysProperty, value); }
        }

        public ResourceFetcherBehavior()
        {
            // Without this, adding keys in XAML would add them to the shared default list and leak
            // them into every other ResourceFetcherBehavior.
            SetValue(ResourceKeysProperty, new List<string>());
        }


        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.Loaded += OnAssociatedObjectLoaded;
            UpdateResources();
        }

        protected override void OnDetaching()
        {
            AssociatedObject.Loaded -= OnAssociatedObjectLoaded;
            base.OnDetaching();
        }


        #region Events


        /// <summary>
        /// Loaded can fire again, for example after the element re-enters the tree, and each time
        /// it refreshes the copies.
        /// </summary>
        private void OnAssociatedObjectLoaded(object sender, RoutedEventArgs args)
        {
            UpdateResources();
        }

        private void UpdateResources()
        {
            if (ResourceKeys != null && SourceElement != null && AssociatedObject != null)
            {
                foreach (string key in ResourceKeys)
                {
                    // The existing entry is removed first so that Add does not fail on a duplicate
                    // key. If the source no longer resolves the key, the entry is left absent
                    // instead of stale.
                    if (AssociatedObject.Resources.Contains(key))
                    {
                        AssociatedObject.Resources.Remove(key);
                    }

                    // TryFindResource searches the source's resource chain, not only its own
                    // dictionary, and returns null when nothing is found.
                    object newResource = SourceElement.TryFindResource(key);
                    if (newResource != null)
                    {
                        AssociatedObject.Resources.Add(key, newResource);
                    }
                }
            }
        }
        #endregion
    }
}
