/*
 * Adorner controller for a collection element that places a non-interactive thumb, styled from
 * s_refCollectionGuidanceAddStyle, on a central anchor. The thumb is active only while the element
 * is selected and its collection model has no providers. A double-click on the move mask zone is
 * passed to the collection manager as an edition request, after the current input has been
 * dispatched. The constructor attaches that double-click handler and Dispose removes it, both
 * guarded by the same null check on the move mask zone, so the two must stay paired.
 */
namespace SellaNex.Composer.Extension.DotNet
{
    using System.Windows;
    using Scene.Plugin.Composer.Manipulation;
    using Scene.Plugin.Composer.Manipulation.Managers;
    using System.Windows.Controls;
    using Scene.Plugin.Composer.Controls;
    using System;
    using System.Windows.Input;
    public class CollectionAdornerController : ContainerAdornerController
    {
        private const string Collection_PROPERTY_NAME = "Collection";
        private bool m_bMouseMoved;
        private bool m_bMouseDown;
        private Point ref_MouseDownPosition;
        private FrameworkElement m_refZoneContent;
        protected AdornerAnchorPosition m_refCenterAnchorPositionDescription;
        protected ThumbDescription m_refCollectionThumbDescription;
        private bool m_bFirstClick = true;

        #region Constructors, Initialization

        // ------------------------------------------------------------------
        // Constructor
        // ------------------------------------------------------------------
        public CollectionAdornerController(VisualManipulator refManipulator)
            : base(refManipulator, true)
        {
            // The anchor is registered before the thumb below is built, because the
            // ThumbDescription is positioned from it.
            m_refCenterAnchorPositionDescription = new AdornerAnchorPosition(0.5, 0.5, 0, 0);
            this.AnchorPositions.Add(m_refCenterAnchorPositionDescription);

            if (m_refMoveMaskZoneDescription != null)
            {
                // Add design specific event handlers
                (m_refMoveMaskZoneDescription.ZoneContent as Control).MouseDoubleClick += this.OnMouseDoubleClick;
            }

            // The control is not hit-test visible, so clicks and double-clicks over it still reach
            // the move mask zone beneath.
            Control refCollectionGuidanceAddControl = new Control();
            refCollectionGuidanceAddControl.Style = s_refCollectionGuidanceAddStyle;
            refCollectionGuidanceAddControl.IsHitTestVisible = false;

            m_refCollectionThumbDescription = new ThumbDescription(refCollectionGuidanceAddControl, m_refCenterAnchorPositionDescription, false);
            this.Components.Add(m_refCollectionThumbDescription);

            // Runs once the thumb exists, so its initial IsActive reflects the current selection
            // and provider count.
            UpdateComponentsStatus();
        }

        #endregion

        #region UI events handler

        private void OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // BeginInvoke queues the request on the zone's dispatcher, so it runs after the
            // double-click event has finished routing rather than during it.
            m_refMoveMaskZoneDescription.ZoneContent.Dispatcher.BeginInvoke(new System.Action(() =>
                {
                    if (this.Manipulator != null && (this.Manipulator as ICollectionManipulator).CollectionManager != null)
                    {
                        (Manipulator as ICollectionManipulator).CollectionManager.RaiseEditionRequested();
                    }
                }));
        }

        #endregion 

        #region Core Methods

        protected override void UpdateComponentsStatus()
        {
            base.UpdateComponentsStatus();
            // The thumb field is null for any call that arrives before the constructor assigns it,
            // and the check skips the thumb in that case.
            if (m_refCollectionThumbDescription != null)
            {
                if (this.IsSelected
                    && (this.Manipulator as ICollectionManipulator).CollectionManager != null
                    && (this.Manipulator as ICollectionManipulator).CollectionManager.Model != null
                    && (this.Manipulator as ICollectionManipulator).CollectionManager.Model.Providers != null)
                {
                    // Example: a selected element with Providers.Count 0 gets an active thumb, and
                    // Count 3 makes it inactive. An unselected element, or a null manager, model
                    // or provider list, always gives inactive.
                    m_refCollectionThumbDescription.IsActive = (this.Manipulator as ICollectionManipulator).CollectionManager.Model.Providers.Count == 0;
                }
                else
                {
                    m_refCollectionThumbDescription.IsActive = false;
                }
            }
        }

        public override void Dispose()
        {
            // Detached before base.Dispose, under the same null check the constructor used.
            if (m_refMoveMaskZoneDescription != null)
            {
                // Remove design specific event handlers
                (m_refMoveMaskZoneDescription.ZoneContent as Control).MouseDoubleClick -= this.OnMouseDoubleClick;
            }
            base.Dispose();
        }


        #endregion
    }
}
