/*
 * A themed control that shows the thumbnail of a DesignResourceDefinition set through Resource.
 * The Uri is copied into the read-only Thumbnail property when Resource is set, whenever the
 * resource raises ThumbnailChanged, and whenever it raises StatusChanged. Replacing Resource moves
 * both event handlers from the old resource to the new one. Unloading clears bindings and
 * Resource, which detaches the handlers and empties Thumbnail.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using SellaNex.Composer.Common;
using SellaNex.Helpers;
using SellaNex.MVVM.ViewModel;

namespace SellaNex.Composer.Controls
{
    public class ResourceThumbnail : Control
    {
        #region Dependency properties

        #region Resource

        public static readonly DependencyProperty ResourceProperty =
            DependencyProperty.Register("Resource", typeof(DesignResourceDefinition), typeof(ResourceThumbnail),
                                        new FrameworkPropertyMetadata(null, OnResourceChanged));

        public DesignResourceDefinition Resource
        {
            get { return (DesignResourceDefinition)GetValue(ResourceProperty); }
            set { SetValue(ResourceProperty, value); }
        }

        private static void OnResourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var instance = (ResourceThumbnail)d;
            var oldResource = (DesignResourceDefinition)e.OldValue;
            var newResource = instance.Resource;
            instance.OnResourceChanged(oldResource, newResource);
        }

        /// <summary>
        /// Unhooks the old resource first so it can no longer push values. It then hooks the new
        /// one and copies its current Thumbnail at once, because no change event will report the
        /// value it already has. A null resource clears Thumbnail.
        /// </summary>
        protected virtual void OnResourceChanged(
            DesignResourceDefinition oldResource, DesignResourceDefinition newResource)
        {
            if (oldResource != null)
            {
                oldResource.StatusChanged -= OnResourceStatusChanged;
                oldResource.ThumbnailChanged -= OnResourceThumbnailChanged;
            }

            if (newResource != null)
            {
                // Forwards status change from the resource, because the latter may not raise a thumbnail change itself
                // (when the error state is changed for instance, while the thumbnail depends on this state regardless
                // of the resource itself).
                newResource.StatusChanged += OnResourceStatusChanged;
                newResource.ThumbnailChanged += OnResourceThumbnailChanged;
                SetThumbnail(newResource.Thumbnail);
            }
            else
            {
                SetThumbnail(null);
            }
        }

        #endregion

        #region Thumbnail

        /// <summary>
        /// The key is private, so only this class and subclasses, through SetThumbnail, can write
        /// Thumbnail; bindings can only read it.
        /// </summary>
        private static readonly DependencyPropertyKey ThumbnailPropertyKey =
            DependencyProperty.RegisterReadOnly("Thumbnail", typeof(Uri), typeof(ResourceThumbnail),
                                                new FrameworkPropertyMetadata(null, OnThumbnailChanged));

        public static readonly DependencyProperty ThumbnailProperty = ThumbnailPropertyKey.DependencyProperty;

        public Uri Thumbnail
        {
            get { return (Uri)GetValue(ThumbnailProperty); }
        }

        /// <summary>
        /// Single write path for Thumbnail; every thumbnail update in this class goes through here.
        /// </summary>
        protected void SetThumbnail(Uri value)
        {
            SetValue(ThumbnailPropertyKey, value);
        }

        private static void OnThumbnailChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var instance = (ResourceThumbnail)d;
            var oldThumbnail = (Uri)e.OldValue;
            var newThumbnail = instance.Thumbnail;
            instance.OnThumbnailChanged(oldThumbnail, newThumbnail);
        }

        protected virtual void OnThumbnailChanged(Uri oldThumbnail, Uri newThumbnail)
        {
        }

        #endregion

        #endregion

        static ResourceThumbnail()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ResourceThumbnail), new FrameworkPropertyMetadata(typeof(ResourceThumbnail)));
        }

        public ResourceThumbnail()
        {
            Unloaded += OnUnloaded;
        }

        #region Helpers

        /// <summary>
        /// Takes the new Uri straight from the event arguments instead of re-reading the resource.
        /// </summary>
        private void OnResourceThumbnailChanged(object sender, IFWPropertyChangedEventArgs<Uri> args)
        {
            SetThumbnail(args.NewValue);
        }

        private void OnResourceStatusChanged(object sender, IFWPropertyChangedEventArgs<ResourceDefinitionStatus> args)
        {
            // Re-reads the current Resource rather than the sender; after Resource has been
            // cleared this returns without touching Thumbnail.
            var resourceDef = Resource;
            if (resourceDef == null)
            {
                return;
            }

            SetThumbnail(resourceDef.Thumbnail);
        }

        #endregion

        private void OnUnloaded(object sender, RoutedEventArgs routedEventArgs)
        {
            // Runs once: the handler removes itself, and this code does not hook it again on a
            // later Loaded.
            Unloaded -= OnUnloaded;

            // Bindings are removed first so none can supply Resource again. Clearing Resource then
            // runs OnResourceChanged with null, which unhooks the resource events and sets
            // Thumbnail to null.
            BindingOperations.ClearAllBindings(this);

            this.ClearValue(ResourceProperty);
        }
    }
}
