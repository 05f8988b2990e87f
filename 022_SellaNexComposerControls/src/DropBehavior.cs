/*
 * Makes a bound element a drop target and relays WPF drag events to an IDragAndDropManager
 * resolved from the ServicesLocator property. The manager is looked up on attach and again
 * whenever the locator changes, and it is cleared on detach; every relay is skipped while it is
 * null. A drop stores any dropped file paths, announces the drop, lets the inherited handler run,
 * then resets the shared data and reports completion.
 */
using System.Collections.Generic;
using System.Windows;
using SellaNex.Behaviors;
using SellaNex.Composer.Contracts.Services;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Composer.Controls
{
    public class DropBehavior : IFWDropBehavior
    {
        public static readonly DependencyProperty ServicesLocatorProperty =
            DependencyProperty.Register("ServicesLocator", typeof(IIFWServicesLocator), typeof(DropBehavior),
                new FrameworkPropertyMetadata(null, OnServicesLocatorChanged));

        /// <summary>
        /// Null before the first resolve, after detach, or while the locator lacks the service;
        /// each override checks it before use.
        /// </summary>
        private IDragAndDropManager m_refDragAndDropManager;

        public IIFWServicesLocator ServicesLocator
        {
            get { return (IIFWServicesLocator)GetValue(ServicesLocatorProperty); }
            set { SetValue(ServicesLocatorProperty, value); }
        }

        /// <summary>
        /// A view binds the locator, which may arrive after the behavior is attached, so the
        /// manager is resolved again when it changes.
        /// </summary>
        private static void OnServicesLocatorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var refBehavior = (DropBehavior)d;
            if (refBehavior.ServicesLocator != null && refBehavior.ServicesLocator.HasService<IDragAndDropManager>())
            {
                refBehavior.m_refDragAndDropManager = refBehavior.ServicesLocator.Resolve<IDragAndDropManager>();
            }
        }

        protected override void OnAttached()
        {
            base.OnAttached();

            // Needed when a detach has cleared the manager while the locator stayed the same,
            // since no change callback fires in that case.
            if(ServicesLocator != null && ServicesLocator.HasService<IDragAndDropManager>())
            {
                m_refDragAndDropManager = ServicesLocator.Resolve<IDragAndDropManager>();
            }
        }

        protected override void OnDetaching()
        {
            // Cleared so a detached behavior no longer relays events to the manager.
            m_refDragAndDropManager = null;

            base.OnDetaching();
        }


        protected override void OnDrop(object sender, DragEventArgs args)
        {
            //we can drag files from explorer
            if (args.Data.GetDataPresent(DataFormats.FileDrop))
            {
                // The as-cast yields null when the payload is not a string array. A null or empty
                // array leaves the stored data untouched.
                var refDroppedFiles = args.Data.GetData(DataFormats.FileDrop) as string[];
                if (refDroppedFiles != null && refDroppedFiles.Length > 0)
                {
                    if (m_refDragAndDropManager != null)
                    {
                        // The paths are copied into a new list that replaces whatever the drag
                        // source stored; two dropped files give a two-item list.
                        m_refDragAndDropManager.SetDraggedData(new List<string>(refDroppedFiles));
                    }
                    
                }
            }

            if (m_refDragAndDropManager != null)
            {
                // Raised before base.OnDrop and before the reset below, so listeners can still
                // read the stored data.
                m_refDragAndDropManager.RaiseItemDropped(args.OriginalSource);
            }

            base.OnDrop(sender, args);

            if (m_refDragAndDropManager != null)
            {
                // Reset follows the base handler and ends the drag the same way for internal drags
                // and for file drops.
                m_refDragAndDropManager.ResetData();
                m_refDragAndDropManager.RaiseDragCompleted();
            }
        }

        protected override void OnDragEnter(object sender, DragEventArgs args)
        {
            base.OnDragEnter(sender, args);

            if (m_refDragAndDropManager != null)
            {
                // Set on every entry, before the entered notification, so listeners read it as
                // true.
                m_refDragAndDropManager.AllowDrop = true;
                m_refDragAndDropManager.RaiseDragEntered(args.OriginalSource);
            }
        }

        protected override void OnDragOver(object sender, DragEventArgs args)
        {
            base.OnDragOver(sender, args);

            if (m_refDragAndDropManager != null)
            {
                // The full event args are passed here, while the other relays pass only
                // OriginalSource.
                m_refDragAndDropManager.RaiseDragMovedOver(args);
            }
        }

        protected override void OnDragLeave(object sender, DragEventArgs args)
        {
            base.OnDragLeave(sender, args);

            if (m_refDragAndDropManager != null)
            {
                m_refDragAndDropManager.RaiseDragLeft(args.OriginalSource);
            }
        }
    }
}
