using System; 
using SellaNex.Events; 
using System.Windows; 

using SellaNex.Assets.Attributes; 
using SellaNex.Assets.Visuals; 
using SellaNex.Helpers; 

using SellaNex.Assets.Collections.CollectionViews; 
using SellaNex.Assets.Containers.Containers.Timeline; 

using SellaNex.Commands; 
using SellaNex.Common;

using SellaNex.Controls.ItemsCollections.Timeline; 
using SellaNex.Controls.Common;



namespace SellaNex.Assets.Collections.CollectionViewControls
{
    /// <summary>
    /// A Timeline CollectionView control
    /// </summary>
    [IFWViewControlDefinition(InterfaceType = typeof(IFWTimelineCollectionViewVM))]
    [TemplatePart(Name = "PART_Timeline", Type = typeof(IFWTimeline))]
    public class IFWTimelineCollectionViewControl : IFWAbstractViewportCollectionViewControl<IFWTimelineCollectionViewVM, IFWTimelineViewport>
    {
        #region Non-static fields

        #region Internal controls

        /// <summary>
        /// The Timeline
        /// </summary>
        protected IFWTimeline m_refPARTTimeline;

        #endregion //Internal controls

        #endregion //Non-static fields

        #region Construction / Destruction

        /// <summary>
        /// Initializes the static members of the class <see cref="IFWTimelineCollectionViewControl"/>
        /// </summary>
        static IFWTimelineCollectionViewControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(IFWTimelineCollectionViewControl), new FrameworkPropertyMetadata(typeof(IFWTimelineCollectionViewControl)));
        }

        #endregion //Construction / Destruction

        /// <summary>
        /// Update the bounds states.
        /// </summary>
        protected override void UpdateCaptureThiefProperties()
        {
            if (m_refInternalScrollViewer == null || TypedInterface == null)
            {
                return;
            }

            // Lets a parent viewport take the touch capture from the scroll viewer, so gestures
            // along the main viewport axis reach the parent.
            IFWCaptureThief.SetAllowsParentToStealCapture(m_refInternalScrollViewer, true);
            IFWCaptureThief.SetParentStealCaptureOrientation(m_refInternalScrollViewer, IFWOrientation.None);
        }

        /// <summary>
        /// Gets the template parts of the control.
        /// </summary>
        protected override void GetTemplateParts()
        {
            base.GetTemplateParts();

            m_refPARTTimeline = GetTemplateChild("PART_Timeline") as IFWTimeline;
        }

        /// <summary>
        /// Clears the template parts of the control.
        /// </summary>
        protected override void ClearTemplateParts()
        {
            base.ClearTemplateParts();

            // The timeline is disposed only after the base has cleared its parts.
            if (m_refPARTTimeline != null)
            {
                m_refPARTTimeline.Dispose();
                m_refPARTTimeline = null;
            }
        }

        /// <summary>
        /// Binds the template parts of the control.
        /// </summary>
        protected override void BindToTemplateParts()
        {
            base.BindToTemplateParts();

            if (m_refPARTTimeline != null)
            {
                m_refPARTTimeline.IsScrollingChanged += OnPartTimelineIsScrollingChanged;
            }
        }

        /// <summary>
        /// Unbinds the template parts of the control.
        /// </summary>
        protected override void UnbindFromTemplateParts()
        {
            // Unsubscribes before the base unbinds, mirroring the order used when binding.
            if (m_refPARTTimeline != null)
            {
                m_refPARTTimeline.IsScrollingChanged -= OnPartTimelineIsScrollingChanged;
            }

            base.UnbindFromTemplateParts();
        }

        /// <summary>
        /// Scrolls to a visual.
        /// </summary>
        /// <param name="strVisualName">The visual's name.</param>
        public override void ScrollToVisual(string strVisualName)
        {
            if (Collection == null || TypedInterface == null)
            {
                return;
            }

            IFWContainableVisualVM refVisual = Collection.GetVisualByName(strVisualName);

            if (refVisual == null)
            {
                IFWLoggerHelper.WriteErrorEntry(this.ServicesLocator, @"ScrollToVisual: can't perform this action because there is no visual called '" + strVisualName + @"' in the collection '" + this.Collection.Name + @"' !");
                return;
            }

            ScrollToVisual(refVisual);
        }

        /// <summary>
        /// Scrolls to a visual.
        /// </summary>
        /// <param name="refVisual">The visual.</param>
        public override void ScrollToVisual(IFWVisualVM refVisual)
        {
            // Only visuals held by a timeline container have a date, so anything else is ignored.
            if (!(refVisual is IFWContainableVisualVM))
            {
                return;
            }

            IFWTimeLineContainerVM refTimelineContainer = (refVisual as IFWContainableVisualVM).ContainerInterface as IFWTimeLineContainerVM;

            if (refTimelineContainer != null)
            {
                // Centres on the item's start date rather than the visual itself.
                TypedInterface.CenterOnDate(refTimelineContainer.ItemStartDate);
            }
        }

        /// <summary>
        /// Binds the viewport.
        /// </summary>
        /// <param name="refViewport">The viewport.</param>
        protected override void BindToViewport(IFWTimelineViewport refViewport)
        {
            if (refViewport == null)
            {
                return;
            }

            refViewport.CenterOnDateRequested += OnViewportCenterOnDateRequested;
        }

        /// <summary>
        /// Unbinds the viewport.
        /// </summary>
        /// <param name="refViewport">The viewport.</param>
        protected override void UnbindFromViewport(IFWTimelineViewport refViewport)
        {
            if (refViewport == null)
            {
                return;
            }

            refViewport.CenterOnDateRequested -= OnViewportCenterOnDateRequested;
        }

        /// <summary>
        /// Called when the scrolling state of the timeline changes.
        /// </summary>
        /// <param name="sender">The object where the event handler is attached.</param>
        /// <param name="args">Event data</param>
        protected virtual void OnPartTimelineIsScrollingChanged(object sender, RoutedEventArgs args)
        {
            // Raises Scrolled only when scrolling has stopped, not on every change.
            if (m_refPARTTimeline != null && !m_refPARTTimeline.IsScrolling)
            {
                this.TypedInterface.RaiseScrolled();
            }

            args.Handled = true;
        }

        /// <summary>
        /// Called when asked to center on date.
        /// </summary>
        /// <param name="sender">The object where the event handler is attached.</param>
        /// <param name="args">Event data</param>
        protected virtual void OnViewportCenterOnDateRequested(object sender, IFWGenericEventArgs<DateTime> args)
        {
            // The viewport request becomes a timeline command with inertia on, so the move to the
            // date is animated rather than instant.
            IFWCommandHelper.RaiseCommand(IFWTimeline.CenterOnDateCommand, new IFWTimelineCenterCommandParameter { TargetedDate = args.Param, UseInertia = true }, null, m_refPARTTimeline);
        }
    }
}
