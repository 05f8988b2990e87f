#region NameSpaces

using System.Windows;
using System.Windows.Controls;


using SellaNex.Maths;
using SellaNex.Helpers;
using SellaNex.Attributes;

using SellaNex.Assets.Attributes;
using SellaNex.Assets.Collections.CollectionViews;
using SellaNex.Assets.Collections.CollectionViewControls.Controls;

#endregion

namespace SellaNex.Assets.Collections.CollectionViewControls
{
    /// <summary>
    /// Circular carousel view: only tracks scroll start and completion to tell the view model about
    /// moves, reaching the last item and scrolling; it does not take focus.
    /// </summary>
    [IFWViewControlDefinition(InterfaceType = typeof(IFWCircularPanelCollectionViewVM))]
    public class IFWCircularPanelCollectionViewControl : IFWAbstractWithoutFocusCollectionViewControl<IFWCircularPanelCollectionViewVM>
    {
        #region Contructors

        /// <summary>
        /// Static IFWCircularPanelCollectionViewControl constructor.
        /// This constructor overrides the DefaultStyleKeyProperty property 
        /// to adapt the control lookup in the resources of the application.
        /// </summary>
        static IFWCircularPanelCollectionViewControl()
        {
            // Without this override the control would keep the base class style key and not pick
            // up its own template from the application resources.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(IFWCircularPanelCollectionViewControl), new FrameworkPropertyMetadata(typeof(IFWCircularPanelCollectionViewControl)));
        }

        /// <summary>
        /// Default IFWCircularPanelCollectionViewControl constructor
        /// </summary>
        public IFWCircularPanelCollectionViewControl()
        {
            //Adding routed-event adapted handlers

            //Scroll events adding
            AddHandler(IFWCircularScrollViewer.ScrollStartedEvent, new RoutedEventHandler(OnScrollViewerScrollStarted));
            // Registered with AddHandler so the routed events bubbling up from any nested
            // IFWCircularScrollViewer in the template reach this control.
            AddHandler(IFWCircularScrollViewer.ScrollCompletedEvent, new RoutedEventHandler(OnScrollViewerScrollCompleted));
        }

        #endregion
        #region Event Methods

        /// <summary>
        /// Event method whose rule is to process the scroll viewer scrolling start
        /// </summary>
        /// <param name="source">Event source</param>
        /// <param name="e">Adapted routed-event argument</param>
        public void OnScrollViewerScrollStarted(object source, RoutedEventArgs e)
        {
            //Gets the source of the event
            //We directly consider that it has to be a IFWCircularScrollViewer
            var circularScrollViewer = e.OriginalSource as IFWCircularScrollViewer;

            //Guard against a null circularScrollViewer
            //The event source has to be a IFWCircularScrollViewer
            if (circularScrollViewer != null)
            {
                //Store the offset property of the scroll viewer just before the scroll starts
                m_prevScrollOffset = circularScrollViewer.Offset;
            }
        }

        /// <summary>
        /// Event method whose rule is to process the scroll viewer scrolling completion
        /// </summary>
        /// <param name="source">Event source</param>
        /// <param name="e">Adapted routed-event argument</param>
        public void OnScrollViewerScrollCompleted(object source, RoutedEventArgs e)
        {
            //Gets the source of the event
            //We directly consider that it has to be a IFWCircularScrollViewer
            var circularScrollViewer = e.OriginalSource as IFWCircularScrollViewer;

            //Guard against a null circularScrollViewer
            //The event source has to be a IFWCircularScrollViewer
            //Guard against unknown TypedInterface
            //IFWCircularPanelCollectionViewControl needs to be a IFWWithoutFocusCollectionViewVM to raise forward/backward moving events
            //Guard against a null collection
            if (circularScrollViewer != null && TypedInterface != null)
            {
                //Test whether the scroll viewer just moved or not
                //In case of moving : 1) Check if we reach the list last page, 2) Raise the corresponding moving event
                if (!IFWMathHelper.Equal(m_prevScrollOffset, circularScrollViewer.Offset))
                {
                    //The ScrollViewer has detected that the scrolling has finished
                    //However, the circular control needs adjustments, the offset might
                    //be higher than the Extent, which needs to be fixed
                    //Triggered events affect the offset adjustment

                    //Pass through panel item index changed renotification
                    TypedInterface.RaiseScrolled();

                    //Test Extent reached
                    if (circularScrollViewer.Offset >= circularScrollViewer.Extent && m_prevScrollOffset < circularScrollViewer.Extent)
                    {
                        //Raise LastItemReached collection dynamic visual behavior event
                        TypedInterface.RaiseLastItemReached();
                    }

                    //Test whether the moving is in forward or backward direction
                    if (circularScrollViewer.Offset > m_prevScrollOffset)
                    {
                        // An offset greater than the one stored at scroll start counts as forward;
                        // equal offsets never reach here because of the equality test above.
                        TypedInterface.RaiseMovedForward();
                    }
                    else
                    {
                        // Any smaller offset counts as backward, including a wrap-around of the
                        // circular viewer that lowers the offset.
                        TypedInterface.RaiseMovedBackward();
                    }

                    // Storing the new offset here means the next completion compares against this
                    // position even if no ScrollStarted event arrives in between.
                    m_prevScrollOffset = circularScrollViewer.Offset;
                }
            }
        }

        #endregion
        #region Override Methods

        /// <summary>
        /// Method whose rule is to get and store the template parts
        /// </summary>
        protected override void InitializeInternalPanel()
        {
            // Stores the result of FindDescendants on this control; no other member shown here
            // reads this field.
            m_refInternalCircularScrollViewer = IFWVisualHelper.FindDescendants<IFWCircularScrollViewer>(this);
        }

        /// <summary>
        /// Method whose rule is to update capture thief properties to authorize or unauthorize the event handling by the control
        /// </summary>
        protected override void UpdateCaptureThiefProperties()
        {
        }

        /// <summary>
        /// Method whose rule is to initialize control handled collection properties (for instance, virtualized loaded item count)
        /// </summary>
        protected override void InitializeCollectionVirtualizationProperties()
        {
            //Guard against a null collection
            if (Collection != null)
            {
                //Be able to determine the way to virtualize the collection
                Collection.FirstRealizedItemIndex = 0;
                // The value -1 is used by every view in these files that does not restrict
                // realization, together with a first index of 0.
                Collection.MaxRealizedItemsCount = -1;

                //Collection can now be virtualized
                Collection.HasBeenInitializedByView = true;
            }
        }

        /// <summary>
        /// Method whose rule is to cyclic scroll visual backward (typed interface)
        /// associated to this control typed interface.
        /// </summary>
        public override void Backward()
        {
            //Guard against null
            if (m_refPARTList is IFWCircularItemsControl && TypedInterface != null)
            {
                ((IFWCircularItemsControl)m_refPARTList).Backward(TypedInterface.ScrollBy);
            }
        }

        /// <summary>
        /// Method whose rule is to cyclic scroll visual forward (typed interface)
        /// associated to this control typed interface.
        /// </summary>
        public override void Forward()
        {
            //Guard against null
            if (m_refPARTList is IFWCircularItemsControl && TypedInterface != null)
            {
                ((IFWCircularItemsControl)m_refPARTList).Forward(TypedInterface.ScrollBy);
            }
        }

        /// <summary>
        /// Method whose rule is to ensure direct scroll visual of a DataTemplate defined item.
        /// Given item is scrolled to the view center, considering its index.
        /// </summary>
        /// <param name="nIndex">Item index to scroll to the scroll viewer center</param>
        public override void ScrollTo(int nIndex)
        {
            // The index passed on is one less than the one received, so the items control gets
            // nIndex - 1; callers must keep that offset in mind.
            if (m_refPARTList is IFWCircularItemsControl)
            {
                ((IFWCircularItemsControl)m_refPARTList).ScrollTo(nIndex - 1);
            }
        }

        #endregion
        #region Properties

        /// <summary>
        /// The carousel reports that it does not loop, whatever the circular scrolling of its items
        /// control does.
        /// </summary>
        public override bool IsLoop
        {
            get { return false; }
        }

        #endregion
        #region Internal Properties

        protected IFWCircularScrollViewer m_refInternalCircularScrollViewer;
        /// <summary>
        /// Holds the offset seen at the last scroll start or at the last completed move; it starts
        /// at 0.
        /// </summary>
        protected double m_prevScrollOffset;

        #endregion
    }
}
