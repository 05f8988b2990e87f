/*
 * Shows a paged document in the templated list PART_Pages, whose items come from a deferred
 * collection that wraps the domain component's Pages under its PagesLock. View-model events (page
 * commands, container relation, controls styling) and domain component events (source, loading,
 * pages, property changes) feed a shared set of Update methods. Those methods recompute button
 * enablement, navigation bar and scrolling flags, visual states and page visibility. Scroll
 * changes restart a 100 ms one-shot timer that later clears the scroll viewer's IsAnimating flag,
 * and they mark pages near the scrolled-to index visible. Derived classes supply the
 * scroll-offset-to-index mapping and the list sizing. InitializeTemplatePartsFromAssetViewVM does
 * nothing until AreTemplatePartsResolved is true.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using SellaNex.Assets.Attributes;
using SellaNex.Assets.Containers;
using SellaNex.Assets.Contracts;
using SellaNex.Assets.Medias.AssetViews;
using SellaNex.Assets.Medias.Contracts;
using SellaNex.Assets.Medias.Controls;
using SellaNex.Assets.ViewControls;
using SellaNex.Collections;
using SellaNex.Common;
using SellaNex.Controls.Features;
using SellaNex.Helpers;
using SellaNex.MVVM.ViewModel;
using SellaNex.Styles;
using SellaNex.Styles.Strato.Controls;
using SellaNex.SystemCore;
using SellaNex.Controls.ItemsCollections;
using SellaNex.Maths;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using System.Windows.Media;

namespace SellaNex.Assets.Medias.AssetViewControls
{
    /// <summary>
    /// Abstract class defining a document control
    /// </summary>
    [IFWViewControlDefinition(InterfaceType = typeof(IFWAbstractDocumentViewVM))]
    [TemplatePart(Name = "PART_Pages", Type = typeof(IFWListBox))]
    [TemplatePart(Name = "PART_PreviousBtn", Type = typeof(Button))]
    [TemplatePart(Name = "PART_NextBtn", Type = typeof(Button))]
    [TemplatePart(Name = "PART_ManipulationFeedback", Type = typeof(IIFWFeedbackProvider))]
    [TemplatePart(Name = "PART_ControlsBar", Type = typeof(SellaNex.Styles.Strato.Controls.IFWStratoButtonsBar))]
    [TemplateVisualState(Name = "PagesLoading", GroupName = "PagesProgressiveLoadingStates")]
    [TemplateVisualState(Name = "PagesLoaded", GroupName = "PagesProgressiveLoadingStates")]
    [TemplateVisualState(Name = "NavigationBarVisible", GroupName = "NavigationBarStates")]
    [TemplateVisualState(Name = "NavigationBarHidden", GroupName = "NavigationBarStates")]
    [TemplateVisualState(Name = "Manipulable", GroupName = "ManipulationStates")]
    [TemplateVisualState(Name = "NotManipulable", GroupName = "ManipulationStates")]
    [TemplateVisualState(Name = "ThumbsVisible", GroupName = "ThumbsStates")]
    [TemplateVisualState(Name = "ThumbsHidden", GroupName = "ThumbsStates")]
    public abstract class IFWAbstractDocumentViewControl : IFWAbstractAssetViewControl<IFWAbstractDocumentViewVM, IIFWDocumentContract>
    {
        /// <summary>
        /// Indicates that the user can scroll the document
        /// </summary>
        private static readonly DependencyPropertyKey IsScrollingEnabledPropertyKey = DependencyProperty.RegisterReadOnly("IsScrollingEnabled", typeof(bool), typeof(IFWAbstractDocumentViewControl), new FrameworkPropertyMetadata(false, OnIsScrollingEnabledChanged));

        /// <summary>
        /// Identifies the IsScrollingEnabled dependency property. 
        /// </summary>
        public static readonly DependencyProperty IsScrollingEnabledProperty = IsScrollingEnabledPropertyKey.DependencyProperty;

        /// <summary>
        /// Indicates whether the navigation bar is visible or not
        /// </summary>
        private static readonly DependencyPropertyKey IsNavigationBarVisiblePropertyKey = DependencyProperty.RegisterReadOnly("IsNavigationBarVisible", typeof(bool), typeof(IFWAbstractDocumentViewControl), new FrameworkPropertyMetadata(false, OnIsNavigationBarVisibleChanged));

        /// <summary>
        /// Identifies the IsNavigationBarVisible dependency property. 
        /// </summary>
        public static readonly DependencyProperty IsNavigationBarVisibleProperty = IsNavigationBarVisiblePropertyKey.DependencyProperty;

        /// <summary>
        /// Indicates whether the thumbs are visible or not
        /// </summary>
        private static readonly DependencyPropertyKey AreThumbsVisiblePropertyKey = DependencyProperty.RegisterReadOnly("AreThumbsVisible", typeof(bool), typeof(IFWAbstractDocumentViewControl), new FrameworkPropertyMetadata(false, OnAreThumbsVisibleChanged));

        /// <summary>
        /// Identifies the AreThumbsVisible dependency property. 
        /// </summary>
        public static readonly DependencyProperty AreThumbsVisibleProperty = AreThumbsVisiblePropertyKey.DependencyProperty;

        /// <summary>
        /// Size of a page
        /// </summary>
        private static readonly DependencyPropertyKey PageSizePropertyKey = DependencyProperty.RegisterReadOnly("PageSize", typeof(Size), typeof(IFWAbstractDocumentViewControl), new FrameworkPropertyMetadata(Size.Empty, OnPageSizeChanged));

        /// <summary>
        /// Size of a page
        /// </summary>
        public static readonly DependencyProperty PageSizeProperty = PageSizePropertyKey.DependencyProperty;

        /// <summary>
        /// Template parts set by GetTemplateParts and reset to null by ClearTemplateParts. Every
        /// use checks for null because a template may omit any part; only a missing PART_Pages is
        /// logged.
        /// </summary>
        protected IFWListBox m_refPARTPages;
        protected Button m_refPARTPreviousBtn;
        protected Button m_refPARTNextBtn;
        protected IIFWFeedbackProvider m_refPARTManipulationFeedback;
        protected IFWStratoButtonsBar m_refPARTControlsBar;

        /// <summary>
        /// The scroll viewer returned by IFWVisualHelper.FindDescendants once PART_Pages is loaded.
        /// Its ScrollChanged drives page visibility and its IsAnimating flag.
        /// </summary>
        protected IFWStratoScrollViewer m_refScrollViewer;
        /// <summary>
        /// One-shot 100 ms timer created in InitScrollViewer. Each scroll change stops and restarts
        /// it, so IsAnimating is cleared only after 100 ms with no further scroll change. Its
        /// Elapsed event is raised on a thread-pool thread, which is why the handler goes through
        /// the Dispatcher.
        /// </summary>
        private Timer m_refScrollTimer;

        /// <summary>
        /// Items source of PART_Pages, built by UpdatePages over DomainComponent.Pages and rebuilt
        /// when that collection instance changes. Its IsSynchronized flag gates the Previous/Next
        /// buttons and the view model's nominal state.
        /// </summary>
        protected IFWDeferredCollection<IIFWDocumentPageContract> m_lstDeferredPages;
        /// <summary>
        /// Zero-based index of the page last treated as current. OnPagesSelectionChanged compares
        /// it with SelectedIndex to decide which page events to raise, then copies SelectedIndex
        /// into it.
        /// </summary>
        protected int CurrentIndex;

        #region Default Document View Control

        #region IsScrollingEnabled

        /// <summary>
        /// Gets the IsScrollingEnabled property. This dependency property 
        /// indicates that the user can scroll the document.
        /// </summary>
        [Description("Gets the IsScrollingEnabled property. This dependency property indicates that the user can scroll the document.")]
        [Category("IFWDefaultDocumentViewControl Properties")]
        public bool IsScrollingEnabled
        {
            get { return (bool)GetValue(IsScrollingEnabledProperty); }
        }

        /// <summary>
        /// Provides a secure method for setting the IsScrollingEnabled property.  
        /// This dependency property indicates that the user can scroll the document.
        /// </summary>
        /// <param name="value">The new value for the property.</param>
        protected void SetIsScrollingEnabled(bool value)
        {
            // The property is registered read-only, so only code holding the private key can
            // change it. That code is UpdateManipulation.
            SetValue(IsScrollingEnabledPropertyKey, value);
        }

        /// <summary>
        /// Static change callback that forwards the old and current value to the virtual instance
        /// method, so derived controls can react by overriding it.
        /// </summary>
        private static void OnIsScrollingEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWAbstractDocumentViewControl target = (IFWAbstractDocumentViewControl)d;
            bool oldIsScrollingEnabled = (bool)e.OldValue;
            bool newIsScrollingEnabled = target.IsScrollingEnabled;
            target.OnIsScrollingEnabledChanged(oldIsScrollingEnabled, newIsScrollingEnabled);
        }

        #endregion

        #region IsNavigationBarVisible
        /// <summary>
        /// Gets the IsNavigationBarVisible property. This dependency property 
        /// indicates whether the navigation bar is visible or not.
        /// </summary>
        [Description("Gets the IsNavigationBarVisible property. This dependency property indicates whether the navigation bar is visible or not.")]
        [Category("IFWDefaultDocumentViewControl Properties")]
        public bool IsNavigationBarVisible
        {
            get { return (bool)GetValue(IsNavigationBarVisibleProperty); }
        }

        /// <summary>
        /// Provides a secure method for setting the IsNavigationBarVisible property.  
        /// This dependency property indicates whether the navigation bar is visible or not.
        /// </summary>
        /// <param name="value">The new value for the property.</param>
        protected void SetIsNavigationBarVisible(bool value)
        {
            // Written only by UpdateNavigationBarVisibility, which derives the value from the view
            // model, the page count and AreThumbsVisible.
            SetValue(IsNavigationBarVisiblePropertyKey, value);
        }

        /// <summary>
        /// Forwards to the virtual instance handler, which refreshes visual states and button
        /// enablement.
        /// </summary>
        private static void OnIsNavigationBarVisibleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWAbstractDocumentViewControl target = (IFWAbstractDocumentViewControl)d;
            bool oldIsNavigationBarVisible = (bool)e.OldValue;
            bool newIsNavigationBarVisible = target.IsNavigationBarVisible;
            target.OnIsNavigationBarVisibleChanged(oldIsNavigationBarVisible, newIsNavigationBarVisible);
        }

        #endregion

        #region AreThumbsVisible
        /// <summary>
        /// Gets the AreThumbsVisible property. This dependency property 
        /// indicates whether the thumbs are visible or not.
        /// </summary>
        [Description("Gets the AreThumbsVisible property. This dependency property indicates whether the thumbs are visible or not.")]
        [Category("IFWDefaultDocumentViewControl Properties")]
        public bool AreThumbsVisible
        {
            get { return (bool)GetValue(AreThumbsVisibleProperty); }
        }

        /// <summary>
        /// Provides a secure method for setting the AreThumbsVisible property.  
        /// This dependency property indicates whether the thumbs are visible or not.
        /// </summary>
        /// <param name="value">The new value for the property.</param>
        protected void SetAreThumbsVisible(bool value)
        {
            // No code shown here calls this setter. AreThumbsVisible therefore stays false unless
            // derived code sets it.
            SetValue(AreThumbsVisiblePropertyKey, value);
        }

        /// <summary>
        /// Forwards to the virtual instance handler, which recomputes the navigation bar because
        /// thumbs visibility is one of its conditions.
        /// </summary>
        private static void OnAreThumbsVisibleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWAbstractDocumentViewControl target = (IFWAbstractDocumentViewControl)d;
            bool oldAreThumbsVisible = (bool)e.OldValue;
            bool newAreThumbsVisible = target.AreThumbsVisible;
            target.OnAreThumbsVisibleChanged(oldAreThumbsVisible, newAreThumbsVisible);
        }
        #endregion

        #region PageSize
        /// <summary>
        /// Size of a page
        /// </summary>
        public Size PageSize
        {
            get { return (Size)GetValue(PageSizeProperty); }
        }

        /// <summary>
        /// Size of a page
        /// </summary>
        /// <param name="value">The new value for the property.</param>
        protected void SetPageSize(Size value)
        {
            // Called from OnRenderSizeChanged with the control's full actual size.
            SetValue(PageSizePropertyKey, value);
        }

        /// <summary>
        /// Forwards to the overridable OnPageSizeChanged, which is empty here.
        /// </summary>
        private static void OnPageSizeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWAbstractDocumentViewControl target = (IFWAbstractDocumentViewControl)d;
            Size oldPageSize = (Size)e.OldValue;
            Size newPageSize = target.PageSize;
            target.OnPageSizeChanged(oldPageSize, newPageSize);
        }

        /// <summary>
        /// Method called when PageSize is being changed
        /// </summary>
        /// <param name="oldPageSize">Old value of PageSize</param>
        /// <param name="newPageSize">New value of PageSize</param>
        protected virtual void OnPageSizeChanged(Size oldPageSize, Size newPageSize) { }
        #endregion
        #endregion

        #region Constructors

        /// <summary>
        /// Overriding the default style key for this abstract type makes the theme style keyed by
        /// it apply to derived controls that do not override the key themselves.
        /// </summary>
        static IFWAbstractDocumentViewControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(IFWAbstractDocumentViewControl), new FrameworkPropertyMetadata(typeof(IFWAbstractDocumentViewControl)));
        }

        /// <summary>
        /// The Loaded handler reapplies the visual states once the control joins the tree.
        /// </summary>
        public IFWAbstractDocumentViewControl()
        {
            Loaded += OnLoaded;
        }

        #endregion

        #region Public methods

        /// <summary>
        /// After the base template handling, refreshes button enablement and points PART_Pages at
        /// the deferred pages for the current domain component. It then sets visual states without
        /// transitions, so a freshly applied template shows its current state immediately.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            UpdateThumbsVisibility();
            UpdatePreviousNextStatus();
            UpdatePages(DomainComponent);
            UpdateVisualStates(false);
        }

        /// <summary>
        /// Detaches every handler from the replaced view model so it can no longer drive this
        /// control, then attaches the same handlers to the new one. It pushes the new view model's
        /// settings into the template parts and refreshes the states without transitions.
        /// </summary>
        protected override void OnTypedInterfaceChanged(IFWAbstractDocumentViewVM refOldValue, IFWAbstractDocumentViewVM refNewValue)
        {
            base.OnTypedInterfaceChanged(refOldValue, refNewValue);

            if (refOldValue != null)
            {
                refOldValue.NextPageCommand -= OnNextClick;
                refOldValue.PreviousPageCommand -= OnPreviousClick;
                refOldValue.FirstPageCommand -= OnFirstPageClick;
                refOldValue.LastPageCommand -= OnLastPageClick;
                refOldValue.GoToPageCommand -= OnChangePageRequest;
                refOldValue.ContainerContentRelationChanged -= OnContainerContentRelationChanged;
                refOldValue.ShowControlsChanged -= OnAssetViewVMShowControlsChanged;
                refOldValue.ControlsFillColorChanged -= OnAssetViewVMControlsFillColorChanged;
                refOldValue.ControlsOutlineColorChanged -= OnAssetViewVMControlsOutlineColorChanged;
                refOldValue.ControlsRadiusChanged -= OnAssetViewVMControlsRadiusChanged;
                refOldValue.ControlsFlatChanged -= OnAssetViewVMControlsFlatChanged;
                refOldValue.ControlsShadowChanged -= OnAssetViewVMControlsShadowChanged;
            }

            if (refNewValue != null)
            {
                refNewValue.NextPageCommand += OnNextClick;
                refNewValue.PreviousPageCommand += OnPreviousClick;
                refNewValue.FirstPageCommand += OnFirstPageClick;
                refNewValue.LastPageCommand += OnLastPageClick;
                refNewValue.GoToPageCommand += OnChangePageRequest;
                refNewValue.ContainerContentRelationChanged += OnContainerContentRelationChanged;
                refNewValue.ShowControlsChanged += OnAssetViewVMShowControlsChanged;
                refNewValue.ControlsFillColorChanged += OnAssetViewVMControlsFillColorChanged;
                refNewValue.ControlsOutlineColorChanged += OnAssetViewVMControlsOutlineColorChanged;
                refNewValue.ControlsRadiusChanged += OnAssetViewVMControlsRadiusChanged;
                refNewValue.ControlsFlatChanged += OnAssetViewVMControlsFlatChanged;
                refNewValue.ControlsShadowChanged += OnAssetViewVMControlsShadowChanged;
                InitializeTemplatePartsFromAssetViewVM(refNewValue);
            }

            UpdateThumbsVisibility();
            UpdatePreviousNextStatus();
            UpdateVisualStates(false);
        }

        /// <summary>
        /// Handlers on the old document are removed before the base call and added to the new one
        /// after it. Both PagesChanged (collection replaced) and CollectionChanged on the current
        /// Pages instance are watched, so replacement and in-place edits are both seen.
        /// </summary>
        protected override void OnDomainComponentChanged(IIFWDocumentContract refOldValue, IIFWDocumentContract refNewValue)
        {
            if (refOldValue != null)
            {
                refOldValue.SourceChanged -= OnDomainComponentSourceChanged;
                refOldValue.IsLoadingChanged -= OnDomainComponentIsLoadingChanged;
                refOldValue.PropertyChanged -= OnDomainComponentPropertyChanged;
                refOldValue.PagesChanged -= OnDomainComponentPagesChanged;

                // A document may have no Pages collection yet; in that case only the
                // document-level events were subscribed.
                if (refOldValue.Pages != null)
                {
                    refOldValue.Pages.CollectionChanged -= OnDomainComponentPagesCollectionChanged;
                }
            }

            base.OnDomainComponentChanged(refOldValue, refNewValue);

            if (refNewValue != null)
            {
                refNewValue.SourceChanged += OnDomainComponentSourceChanged;
                refNewValue.IsLoadingChanged += OnDomainComponentIsLoadingChanged;
                refNewValue.PropertyChanged += OnDomainComponentPropertyChanged;
                refNewValue.PagesChanged += OnDomainComponentPagesChanged;

                if (refNewValue.Pages != null)
                {
                    refNewValue.Pages.CollectionChanged += OnDomainComponentPagesCollectionChanged;
                }

                // Pushes view-model settings into the template parts. That method reads the
                // document from the view model, not from refNewValue.
                InitializeTemplatePartsFromAssetViewVM(TypedInterface);
            }

            UpdateThumbsVisibility();
            UpdatePreviousNextStatus();
            UpdateVisualStates(false);

            // Runs last so the pages list is rebuilt for the new document. With a null document
            // this disposes the deferred collection and leaves PART_Pages with a null ItemsSource.
            UpdatePages(refNewValue);
        }

        /// <summary>
        /// Method called when the rendering size has changed
        /// </summary>
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            // PageSize takes the whole rendered size of the control. The derived
            // UpdatePagesListSize is then called to resize the list for the current document.
            SetPageSize(new Size(ActualWidth, ActualHeight));
            UpdatePagesListSize(DomainComponent);
        }

        /// <summary>
        /// Method querying all template parts of this view control
        /// </summary>
        protected override void GetTemplateParts()
        {
            // Parts must have the declared types: a direct cast throws InvalidCastException on a
            // mismatch, while a missing part yields null.
            m_refPARTPages = (IFWListBox)GetTemplateChild("PART_Pages");
            m_refPARTPreviousBtn = (Button)GetTemplateChild("PART_PreviousBtn");
            m_refPARTNextBtn = (Button)GetTemplateChild("PART_NextBtn");
            m_refPARTManipulationFeedback = (IIFWFeedbackProvider)GetTemplateChild("PART_ManipulationFeedback");
            m_refPARTControlsBar = (IFWStratoButtonsBar)GetTemplateChild("PART_ControlsBar");

            // Only PART_Pages is reported, because it is the part the paging logic depends on. The
            // other parts are optional and null-checked at each use.
            if (m_refPARTPages == null)
            {
                IFWLoggerHelper.WriteWarningEntry(ServicesLocator, "PART_Pages not found in " + GetType().Name + " Template");
            }
        }

        protected override void ClearTemplateParts()
        {
            if (m_refPARTPages != null)
            {
                // Detaching ItemsSource releases the list from the deferred collection. The
                // collection itself stays owned by this control until UpdatePages replaces it or
                // Dispose releases it.
                m_refPARTPages.ItemsSource = null;
                m_refPARTPages = null;
            }
            m_refPARTPreviousBtn = null;
            m_refPARTNextBtn = null;
            m_refPARTManipulationFeedback = null;
            m_refPARTControlsBar = null;
        }

        protected override void InitializeTemplatePartsFromAssetViewVM(IFWAbstractDocumentViewVM refAssetViewVM)
        {
            // Does nothing until both a view model exists and the template parts are resolved.
            // Callers made earlier therefore have no effect, and OnApplyTemplate and the change
            // handlers call the Update methods again later.
            if (refAssetViewVM != null && AreTemplatePartsResolved)
            {
                // The list is sized for the document before its items are assigned, so the derived
                // sizing applies to the new items.
                UpdatePagesListSize(refAssetViewVM.DomainComponent);
                UpdatePages(refAssetViewVM.DomainComponent);
                UpdateNavigationBarVisibility(refAssetViewVM);
                UpdateManipulation(refAssetViewVM);
                UpdateControlsFillColor(refAssetViewVM.ControlsFillColor);
                UpdateControlsOutlineColor(refAssetViewVM.ControlsOutlineColor);
                UpdateControlsRadius(refAssetViewVM.ControlsRadius);
                UpdateControlsFlat(refAssetViewVM.ControlsFlat);
                UpdateControlsShadow(refAssetViewVM.ControlsShadow);
            }
        }

        /// <summary>
        /// Method called to measure the document content according to a constraint size
        /// </summary>
        /// <param name="refConstraintSize">Constraint size</param>
        /// <returns>Computed size needed</returns>
        protected override Size MeasureOverride(Size refConstraintSize)
        {
            // Starts from the constraint and, when the document reports a usable original size,
            // replaces it with that size scaled per axis by the ratio from
            // IFWVisualHelper.ComputeUniformRatio. Example: an 800x600 document with a returned
            // ratio of 0.5 by 0.5 measures as 400x300.
            Size measuredSize = new Size(refConstraintSize.Width, refConstraintSize.Height);

            double documentOriginWidth = 0.0f;
            double documentOriginHeight = 0.0f;

            // Scaling needs both a document and a view model, plus an original size other than
            // Size.Empty. Otherwise the measured size stays equal to the constraint.
            if (DomainComponent != null
                && TypedInterface != null
                && DomainComponent.OriginalSizeOfDocument != Size.Empty)
            {
                documentOriginWidth = DomainComponent.OriginalSizeOfDocument.Width;
                documentOriginHeight = DomainComponent.OriginalSizeOfDocument.Height;

                // A zero or negative original dimension skips scaling, leaving the constraint as
                // the measured size.
                if (IFWMathHelper.IsPositiveNumeric(documentOriginWidth) && IFWMathHelper.IsPositiveNumeric(documentOriginHeight))
                {
                    Size suggestedResizingRatio = IFWVisualHelper.ComputeUniformRatio(
                        new Size(documentOriginWidth, documentOriginHeight),
                        measuredSize);

                    measuredSize = new Size(
                        documentOriginWidth * suggestedResizingRatio.Width,
                        documentOriginHeight * suggestedResizingRatio.Height);
                }
            }

            // When IsValidNumeric rejects a measured dimension, it falls back to the document's
            // original dimension. That fallback is 0 when no usable original size was read.
            if (!IFWMathHelper.IsValidNumeric(measuredSize.Height))
            {
                measuredSize.Height = documentOriginHeight;
            }

            if (!IFWMathHelper.IsValidNumeric(measuredSize.Width))
            {
                measuredSize.Width = documentOriginWidth;
            }

            // Only the first visual child, the template root, is measured, and it receives the
            // computed size rather than the raw constraint.
            if (VisualChildrenCount > 0)
            {
                UIElement uiFirstChild = GetVisualChild(0) as UIElement;
                if (uiFirstChild != null)
                {
                    uiFirstChild.Measure(measuredSize);
                }
            }

            return measuredSize;
        }

        /// <summary>
        /// Method called to arrange an asset content
        /// </summary>
        /// <param name="arrangeBounds">Size to use for arranging the content</param>
        /// <returns>Computed size</returns>
        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            // The first child is arranged over the full bounds offered, whatever size
            // MeasureOverride returned, and those bounds are reported back unchanged.
            if (VisualChildrenCount > 0)
            {
                UIElement uiFirstChild = GetVisualChild(0) as UIElement;
                if (uiFirstChild != null)
                    uiFirstChild.Arrange(new Rect(0, 0, arrangeBounds.Width, arrangeBounds.Height));
            }

            return arrangeBounds;
        }
        #endregion

        #region Private methods and events

        /// <summary>
        /// Method called when a property of the DomainComponent changed
        /// </summary>
        /// <param name="sender">Object which send the event</param>
        /// <param name="e">Event arguments containing information about the last property changed</param>
        protected virtual void OnDomainComponentPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Property names are matched as strings. A new original size resizes the list and
            // invalidates measure, so MeasureOverride recomputes the scaled size; a new Pages
            // value rebuilds the deferred collection.
            if (e.PropertyName == "OriginalSizeOfDocument")
            {
                // The work is handed to InvokeOnUIThread at Normal priority instead of running
                // inline in the raising thread's handler.
                this.InvokeOnUIThread(delegate
                {
                    UpdatePagesListSize(DomainComponent);
                    InvalidateMeasure();
                }, DispatcherPriority.Normal);
            }
            else if (e.PropertyName == "Pages")
            {
                this.InvokeOnUIThread(delegate
                {
                    UpdatePages(DomainComponent);
                }, DispatcherPriority.Normal);
            }
        }

        /// <summary>
        /// Method when the IsLoading of the DomainComponent changed
        /// </summary>
        /// <param name="refSource">Object concern by the change</param>
        /// <param name="refArgs">Event arguments</param>
        protected void OnDomainComponentIsLoadingChanged(IFWTreeViewModel refSource, IFWTreeEventArgs refArgs)
        {
            // A change in loading status can change whether the deferred pages are synchronized
            // and non-empty. The view-model state and button enablement are therefore recomputed.
            this.InvokeOnUIThread(delegate
            {
                UpdateVisualStates(true);
                UpdatePreviousNextStatus();
            }, DispatcherPriority.Normal);
        }

        /// <summary>
        /// Method when the Source of the DomainComponent changed
        /// </summary>
        /// <param name="refSource">Object concern by the change</param>
        /// <param name="refArgs">Event arguments</param>
        protected void OnDomainComponentSourceChanged(IFWTreeViewModel refSource, IFWTreeEventArgs refArgs)
        {
            // On a new source, CurrentIndex is set to 0 before SelectedIndex.
            // OnPagesSelectionChanged then sees equal indices and raises no page-change or move
            // events for this reset.
            this.InvokeOnUIThread(delegate
            {
                UpdateVisualStates(true);
                UpdatePreviousNextStatus();
                if (DomainComponent != null && DomainComponent.Source != null && m_refPARTPages != null)
                {
                    CurrentIndex = 0;
                    m_refPARTPages.SelectedIndex = 0;
                }
            }, DispatcherPriority.Normal);
        }

        /// <summary>
        /// Method when the Pages of the DomainComponent changed
        /// </summary>
        /// <param name="sender">Object which send the event</param>
        /// <param name="args">Event arguments containing information about the last property changed</param>
        protected void OnDomainComponentPagesChanged(object sender, IFWPropertyChangedEventArgs<IFWObservableCollection<IIFWDocumentPageContract>> args)
        {
            // Moves the CollectionChanged subscription from the replaced collection to the new one
            // on the raising thread. Only the navigation bar and buttons are refreshed through
            // InvokeOnUIThread.
            if (args.OldValue != null)
            {
                args.OldValue.CollectionChanged -= OnDomainComponentPagesCollectionChanged;
            }

            if (args.NewValue != null)
            {
                args.NewValue.CollectionChanged += OnDomainComponentPagesCollectionChanged;
            }

            this.InvokeOnUIThread(delegate
            {
                UpdateNavigationBarVisibility(TypedInterface);
                UpdatePreviousNextStatus();
            }, DispatcherPriority.Normal);
        }

        /// <summary>
        /// Method when the Pages collection of the DomainComponent changed
        /// </summary>
        /// <param name="sender">Object which send the event</param>
        /// <param name="e">Event arguments containing information about the last property changed</param>
        protected void OnDomainComponentPagesCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // In-place edits can move the page count across the one-page threshold of the
            // navigation bar and change which neighbour exists. The list contents themselves
            // follow through the deferred collection.
            this.InvokeOnUIThread(delegate
            {
                UpdateNavigationBarVisibility(TypedInterface);
                UpdatePreviousNextStatus();
            }, DispatcherPriority.Normal);
        }

        /// <summary>
        /// Method when the ContainerContentRelation of the AssetViewVM changed
        /// </summary>
        /// <param name="sender">Object which send the event</param>
        /// <param name="args">Event arguments containing information about the last property changed</param>
        protected virtual void OnContainerContentRelationChanged(object sender, IFWPropertyChangedEventArgs<ContainerContentRelations> args)
        {
            // Container relation decides scrolling and navigation bar visibility, so both are
            // recomputed before the visual states. Unlike the document handlers, the view-model
            // handlers run directly on the raising thread.
            UpdateManipulation(TypedInterface);
            UpdateNavigationBarVisibility(TypedInterface);
            UpdateVisualStates(true);
        }

        /// <summary>
        /// Method when the ShowControls of the TypedInterface changed
        /// </summary>
        /// <param name="sender">Object which send the event</param>
        /// <param name="args">Event arguments containing information about the last property changed</param>
        protected virtual void OnAssetViewVMShowControlsChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            // ShowControls is the first condition of UpdateNavigationBarVisibility, so only the
            // navigation bar needs recomputing.
            UpdateNavigationBarVisibility(TypedInterface);
        }

        /// <summary>
        /// The styling handlers pass the view model's new value straight to the controls bar, which
        /// ignores it when that part is absent.
        /// </summary>
        private void OnAssetViewVMControlsFlatChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            UpdateControlsFlat(args.NewValue);
        }

        private void OnAssetViewVMControlsRadiusChanged(object sender, IFWPropertyChangedEventArgs<double> args)
        {
            UpdateControlsRadius(args.NewValue);
        }

        private void OnAssetViewVMControlsOutlineColorChanged(object sender, IFWPropertyChangedEventArgs<IFWColor> args)
        {
            UpdateControlsOutlineColor(args.NewValue);
        }

        private void OnAssetViewVMControlsFillColorChanged(object sender, IFWPropertyChangedEventArgs<IFWColor> args)
        {
            UpdateControlsFillColor(args.NewValue);
        }

        private void OnAssetViewVMControlsShadowChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            UpdateControlsShadow(args.NewValue);
        }

        /// <summary>
        /// Method called when this control is loaded
        /// </summary>
        /// <param name="sender">Object which send the event</param>
        /// <param name="e">Event arguments containing information</param>
        protected void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Reapplies visual states without transitions once the control is loaded, so the state
            // groups reflect the current flags.
            UpdateVisualStates(false);
        }

        /// <summary>
        /// While the deferred pages are out of sync, UpdatePreviousNextStatus disables both buttons
        /// and UpdateVisualStates switches the view model to its loading state.
        /// </summary>
        protected void OnDeferredPagesDesynchronized(object sender, EventArgs e)
        {
            this.InvokeOnUIThread(delegate
            {
                UpdatePreviousNextStatus();
                UpdateVisualStates(true);
            }, DispatcherPriority.Normal);
        }

        /// <summary>
        /// Once synchronized, buttons and state are restored. The visibility window is reapplied
        /// around CurrentIndex so pages near the current one are flagged after the reload.
        /// </summary>
        protected void OnDeferredPagesSynchronized(object sender, EventArgs e)
        {
            this.InvokeOnUIThread(delegate
            {
                UpdatePreviousNextStatus();
                UpdateVisualStates(true);
                UpdatePagesVisibility(CurrentIndex);
            }, DispatcherPriority.Normal);
        }

        /// <summary>
        /// No-op when the first page is already selected or nothing is selected (SelectedIndex -1).
        /// SelectedIndex is set before CurrentIndex, so the selection handler still sees the old
        /// index and raises its events.
        /// </summary>
        protected void OnFirstPageClick(object sender, EventArgs e)
        {
            if (m_refPARTPages != null && m_refPARTPages.SelectedIndex > 0)
            {
                m_refPARTPages.SelectedIndex = 0;
                CurrentIndex = 0;
            }
        }

        protected void OnLastPageClick(object sender, EventArgs e)
        {
            // With no items, Count - 1 is -1 and SelectedIndex can't be below it, so nothing
            // happens. Example: five items with index 2 selected selects index 4. IsAnimating is
            // then raised, and the scroll timer clears it after scrolling stops.
            if (m_refPARTPages != null && m_refPARTPages.SelectedIndex < m_refPARTPages.Items.Count - 1)
            {
                m_refPARTPages.SelectedIndex = m_refPARTPages.Items.Count - 1;
                CurrentIndex = m_refPARTPages.SelectedIndex;
                if (m_refScrollViewer != null)
                {
                    m_refScrollViewer.IsAnimating = true;
                }
            }
        }

        protected void OnPreviousClick(object sender, EventArgs e)
        {
            // Only decrements. OnPagesSelectionChanged then updates CurrentIndex, raises the page
            // events and refreshes the buttons.
            if (m_refPARTPages != null && m_refPARTPages.SelectedIndex > 0)
            {
                m_refPARTPages.SelectedIndex--;
            }
        }

        protected void OnNextClick(object sender, EventArgs e)
        {
            // Advances only while a later item exists. IsAnimating is raised outside that check,
            // so it is set whether or not the index moved.
            if (m_refPARTPages != null && m_refPARTPages.SelectedIndex < m_refPARTPages.Items.Count - 1)
            {
                m_refPARTPages.SelectedIndex++;
            }

            if (m_refScrollViewer != null)
            {
                m_refScrollViewer.IsAnimating = true;
            }
        }

        protected void OnChangePageRequest(object sender, EventArgs e)
        {
            if (m_refPARTPages != null)
            {
                // The request carries a one-based page number. PageNumber 3 becomes index 2 and is
                // applied only when the list holds at least three items; out-of-range numbers are
                // ignored. Event args of any other type make the cast throw InvalidCastException.
                int indexToTest = ((PageNumberEventArgs) e).PageNumber - 1;

                if (indexToTest >= 0 && indexToTest < m_refPARTPages.Items.Count)
                {
                    // Setting SelectedIndex first lets OnPagesSelectionChanged compare against the
                    // previous CurrentIndex before this method overwrites it.
                    m_refPARTPages.SelectedIndex = indexToTest;
                    CurrentIndex = indexToTest;
                    TypedInterface.RaisePageChanged(indexToTest + 1);
                }
            }
        }

        protected void OnThumbsButtonClicked(object sender, RoutedEventArgs e)
        {
            UpdateThumbsVisibility();
        }

        protected void OnPagesSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Buttons are refreshed on every selection change, including a change to SelectedIndex
            // -1, which raises no page events.
            UpdatePreviousNextStatus();

            // Example: CurrentIndex 2 and a new selection of 3 raise RaisePageChanged(4) and
            // RaiseMovedToNextPage, then set CurrentIndex to 3. With four deferred pages, index 3
            // is the last, so RaiseMovedToLastPage follows.
            if (m_refPARTPages.SelectedIndex >= 0 &&
                CurrentIndex != m_refPARTPages.SelectedIndex)
            {
                TypedInterface.RaisePageChanged(m_refPARTPages.SelectedIndex + 1);

                if (CurrentIndex < m_refPARTPages.SelectedIndex)
                {
                    TypedInterface.RaiseMovedToNextPage();
                }
                else if (CurrentIndex > m_refPARTPages.SelectedIndex)
                {
                    TypedInterface.RaiseMovedToPreviousPage();
                }

                CurrentIndex = m_refPARTPages.SelectedIndex;

                // The first-page check comes first, so with a single page only
                // RaiseMovedToFirstPage is raised. The last-page test counts deferred pages, not
                // list items.
                if (m_refPARTPages.SelectedIndex == 0)
                {
                    TypedInterface.RaiseMovedToFirstPage();
                }
                else if (m_refPARTPages.SelectedIndex == m_lstDeferredPages.Count - 1)
                {
                    TypedInterface.RaiseMovedToLastPage();
                }
            }
        }

        protected void OnScrollTimerElapsed(object sender, ElapsedEventArgs e)
        {
            if (m_refScrollViewer != null)
            {
                // The delegate is queued to the control's Dispatcher because this runs off the UI
                // thread. The viewer is checked again inside it because UnbindScrollViewer may
                // clear it before the delegate runs.
                Dispatcher.BeginInvoke(
                    (Action)delegate
                    {
                        if (m_refScrollViewer != null)
                        {
                            m_refScrollViewer.IsAnimating = false;
                            m_refScrollTimer.Stop();
                        }
                    });
            }
        }

        protected void OnScrollViewerScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (m_refScrollViewer != null)
            {
                // Stop followed by Start resets the 100 ms countdown. Continuous scrolling keeps
                // IsAnimating true, and it clears 100 ms after the last change.
                m_refScrollViewer.IsAnimating = true;
                m_refScrollTimer.Stop();
                m_refScrollTimer.Start();
            }

            // The derived class turns the scroll position into a page index. Pages within ten of
            // that index are then flagged visible.
            int newCurrentIndex = GetCurrentIndexFromScrollOffset(e);
            UpdatePagesVisibility(newCurrentIndex);
        }

        protected virtual void OnIsScrollingEnabledChanged(bool oldIsScrollingEnabled, bool newIsScrollingEnabled)
        {
            UpdateVisualStates(true);
            // Feedback is given only when scrolling becomes enabled and the feedback part exists.
            // Disabling it only updates the Manipulable/NotManipulable state.
            if (newIsScrollingEnabled && m_refPARTManipulationFeedback != null)
            {
                m_refPARTManipulationFeedback.DoFeedback(ServicesLocator);
            }
        }

        protected virtual void OnIsNavigationBarVisibleChanged(bool oldIsNavigationBarVisible, bool newIsNavigationBarVisible)
        {
            // A shown or hidden navigation bar changes its visual state, and the Previous/Next
            // buttons are re-evaluated with it.
            UpdateVisualStates(true);
            UpdatePreviousNextStatus();
        }

        protected virtual void OnAreThumbsVisibleChanged(bool oldAreThumbsVisible, bool newAreThumbsVisible)
        {
            // Thumbs visibility is one of the navigation bar conditions, so the bar is recomputed
            // before the states are applied.
            UpdateNavigationBarVisibility(TypedInterface);
            UpdateVisualStates(true);
        }

        /// <summary>
        /// Mirrors BindToTemplateParts handler for handler, then releases the scroll viewer and its
        /// timer.
        /// </summary>
        protected override void UnbindFromTemplateParts()
        {
            if (m_refPARTPreviousBtn != null)
            {
                m_refPARTPreviousBtn.Click -= OnPreviousClick;
            }

            if (m_refPARTNextBtn != null)
            {
                m_refPARTNextBtn.Click -= OnNextClick;
            }

            if (m_refPARTPages != null)
            {
                m_refPARTPages.SelectionChanged -= OnPagesSelectionChanged;
            }

            UnbindScrollViewer();
        }

        protected override void BindToTemplateParts()
        {
            if (m_refPARTPreviousBtn != null)
            {
                m_refPARTPreviousBtn.Click += OnPreviousClick;
            }

            if (m_refPARTNextBtn != null)
            {
                m_refPARTNextBtn.Click += OnNextClick;
            }

            if (m_refPARTPages != null)
            {
                m_refPARTPages.SelectionChanged += OnPagesSelectionChanged;

                // The scroll viewer is looked up in this control's visual tree, which needs the
                // list to be loaded. When the list is not loaded yet, the lookup waits for its
                // Loaded event.
                if (m_refPARTPages.IsLoaded)
                {
                    InitScrollViewer();
                }
                else
                {
                    m_refPARTPages.Loaded += OnPARTPagesLoaded;
                }
            }
        }

        protected void OnPARTPagesLoaded(object sender, RoutedEventArgs e)
        {
            // Returns early when the parts were cleared before the list finished loading. In that
            // case the subscription stays on the detached list.
            if (m_refPARTPages == null)
                return;

            // The handler removes itself, so the lookup runs once per binding.
            m_refPARTPages.Loaded -= OnPARTPagesLoaded;

            InitScrollViewer();

            // Gives the manipulation feedback when scrolling is already enabled at load time,
            // matching what OnIsScrollingEnabledChanged does when the flag turns on later.
            if (IsScrollingEnabled
                && m_refPARTManipulationFeedback != null)
            {
                m_refPARTManipulationFeedback.DoFeedback(ServicesLocator);
            }
        }

        protected virtual void InitScrollViewer()
        {
            // When no IFWStratoScrollViewer is found, no scroll handler or timer is set up.
            // Scroll-driven page visibility then never runs.
            m_refScrollViewer = IFWVisualHelper.FindDescendants<IFWStratoScrollViewer>(this);
            if (m_refScrollViewer != null)
            {
                m_refScrollViewer.ScrollChanged += OnScrollViewerScrollChanged;

                // A new timer is created on each initialization. With AutoReset false it fires
                // once per Start, and it stays stopped until the first scroll change.
                m_refScrollTimer = new Timer(100);
                m_refScrollTimer.Stop();
                m_refScrollTimer.AutoReset = false;
                m_refScrollTimer.Elapsed += OnScrollTimerElapsed;

                // Applies the visibility window around CurrentIndex right away, so nearby pages
                // are flagged before any scrolling happens.
                UpdatePagesVisibility(CurrentIndex);
            }
        }

        protected void UnbindScrollViewer()
        {
            if (m_refScrollViewer != null)
            {
                // Dropping the viewer makes any already-queued timer callback find null and do
                // nothing.
                m_refScrollViewer.ScrollChanged -= OnScrollViewerScrollChanged;
                m_refScrollViewer = null;
            }

            if (m_refScrollTimer != null)
            {
                // The timer is unhooked and stopped before its reference is dropped, so no further
                // Elapsed callback reaches this control through it.
                m_refScrollTimer.Elapsed -= OnScrollTimerElapsed;
                m_refScrollTimer.Stop();
                m_refScrollTimer = null;
            }
        }

        /// <summary>
        /// Method called to synchronize the button status for next and last buttons.
        /// </summary>
        protected void UpdatePreviousNextStatus()
        {
            // Buttons are enabled only while the list exists and the deferred pages are
            // synchronized; otherwise both are disabled. Example: five items with SelectedIndex 0
            // gives Previous off and Next on; SelectedIndex 4 gives Next off. SelectedIndex -1
            // leaves Previous off.
            if (m_refPARTPages != null && m_lstDeferredPages != null && m_lstDeferredPages.IsSynchronized)
            {
                if (m_refPARTPreviousBtn != null)
                {
                    m_refPARTPreviousBtn.IsEnabled = m_refPARTPages.SelectedIndex > 0;
                }
                if (m_refPARTNextBtn != null)
                {
                    m_refPARTNextBtn.IsEnabled = m_refPARTPages.SelectedIndex < m_refPARTPages.Items.Count - 1;
                }
            }
            else
            {
                if (m_refPARTPreviousBtn != null)
                {
                    m_refPARTPreviousBtn.IsEnabled = false;
                }
                if (m_refPARTNextBtn != null)
                {
                    m_refPARTNextBtn.IsEnabled = false;
                }
            }
        }

        protected virtual void UpdatePagesVisibility(int currentIndex)
        {
            if (DomainComponent == null)
                return;

            List<IIFWDocumentPageContract> lstCopyOfPages = null;
            // Pages are copied under PagesLock so the flags can be set without holding the lock
            // and without iterating a collection that another holder of the lock may change.
            lock (DomainComponent.PagesLock)
            {
                if (DomainComponent.Pages != null)
                    lstCopyOfPages = DomainComponent.Pages.ToList();
            }

            if (lstCopyOfPages != null)
            {
                foreach (IIFWDocumentPageContract refPage in lstCopyOfPages)
                {
                    // Both bounds are exclusive, giving a 19-wide window. With currentIndex 20,
                    // pages whose PageNumber is 11 through 29 become visible and all others are
                    // hidden.
                    if (refPage.PageNumber > currentIndex - 10 &&
                        refPage.PageNumber < currentIndex + 10)
                    {
                        refPage.IsVisible = true;
                    }
                    else
                    {
                        refPage.IsVisible = false;
                    }
                }
            }
        }

        /// <summary>
        /// Method called to update all pages of the document control
        /// </summary>
        /// <param name="refDomainComponent">Document domain</param>
        protected void UpdatePages(IIFWDocumentContract refDomainComponent)
        {
            // Does nothing without PART_Pages. The deferred collection is kept only while it still
            // wraps the same Pages instance as the given document; otherwise it is disposed and
            // unhooked.
            if (m_refPARTPages != null)
            {
                if (m_lstDeferredPages != null)
                {
                    if (refDomainComponent == null || refDomainComponent.Pages != m_lstDeferredPages.SourceCollection)
                    {
                        m_lstDeferredPages.Dispose();
                        m_lstDeferredPages.Synchronized -= OnDeferredPagesSynchronized;
                        m_lstDeferredPages.Desynchronized -= OnDeferredPagesDesynchronized;
                        m_lstDeferredPages = null;
                    }
                }

                // A new deferred collection is built only when the document has a Pages
                // collection. It uses this control's Dispatcher, the document's PagesLock and
                // Input priority, and its sync events feed buttons and states.
                if (m_lstDeferredPages == null && refDomainComponent != null && refDomainComponent.Pages != null)
                {
                    m_lstDeferredPages = new IFWDeferredCollection<IIFWDocumentPageContract>(Dispatcher,
                        refDomainComponent.Pages, refDomainComponent.PagesLock,
                        DispatcherPriority.Input, null, false);

                    m_lstDeferredPages.Synchronized += OnDeferredPagesSynchronized;
                    m_lstDeferredPages.Desynchronized += OnDeferredPagesDesynchronized;
                }

                // Assigned on every call, so the list shows null items when there is no document
                // or no pages.
                m_refPARTPages.ItemsSource = m_lstDeferredPages;
            }
        }

        /// <summary>
        /// Scrolling is enabled only for the Window and Desktop container relations. A null view
        /// model leaves the flag unchanged.
        /// </summary>
        private void UpdateManipulation(IFWAbstractDocumentViewVM refAssetViewVM)
        {
            if (refAssetViewVM != null)
            {
                if (refAssetViewVM.ContainerContentRelation == ContainerContentRelations.Window ||
                    refAssetViewVM.ContainerContentRelation == ContainerContentRelations.Desktop)
                {
                    SetIsScrollingEnabled(true);
                }
                else
                {
                    SetIsScrollingEnabled(false);
                }
            }
        }

        /// <summary>
        /// The bar is shown only when ShowControls is true, the relation is Window, Desktop or
        /// Library (or thumbs are visible), and the document has more than one page. Example: a
        /// two-page document in a Library relation with ShowControls shows it; a one-page document
        /// never does.
        /// </summary>
        private void UpdateNavigationBarVisibility(IFWAbstractDocumentViewVM refAssetViewVM)
        {
            // Without a view model the current flag is kept. A missing document or missing Pages
            // collection counts as zero pages.
            if (TypedInterface != null)
            {
                int iPagesCount = 0;
                if (DomainComponent != null && DomainComponent.Pages != null)
                {
                    iPagesCount = DomainComponent.Pages.Count;
                }

                if (TypedInterface.ShowControls &&
                   (TypedInterface.ContainerContentRelation == ContainerContentRelations.Window ||
                    TypedInterface.ContainerContentRelation == ContainerContentRelations.Desktop ||
                    TypedInterface.ContainerContentRelation == ContainerContentRelations.Library ||
                    AreThumbsVisible) &&
                    iPagesCount > 1)
                {
                    SetIsNavigationBarVisible(true);
                }
                else
                {
                    SetIsNavigationBarVisible(false);
                }
            }
        }

        protected void UpdateThumbsVisibility()
        {
        }

        protected void UpdateVisualStates(bool bUseTransition)
        {
            // The view model is put in its nominal state only when the deferred pages are
            // synchronized and non-empty; otherwise it is put in its loading state. This step is
            // skipped while either object is missing.
            if (m_lstDeferredPages != null && TypedInterface != null)
            {
                if (m_lstDeferredPages.IsSynchronized && m_lstDeferredPages.Count > 0)
                {
                    TypedInterface.SwitchStateToNominal();
                }
                else
                {
                    TypedInterface.SwitchStateToLoading();
                }
            }

            // Each of the three state groups is always set to one of its two states, so a call
            // fully reflects the current flags.
            if (IsScrollingEnabled)
            {
                VisualStateManager.GoToState(this, "Manipulable", bUseTransition);
            }
            else
            {
                VisualStateManager.GoToState(this, "NotManipulable", bUseTransition);
            }

            if (IsNavigationBarVisible)
            {
                VisualStateManager.GoToState(this, "NavigationBarVisible", bUseTransition);
            }
            else
            {
                VisualStateManager.GoToState(this, "NavigationBarHidden", bUseTransition);
            }

            if (AreThumbsVisible)
            {
                VisualStateManager.GoToState(this, "ThumbsVisible", bUseTransition);
            }
            else
            {
                VisualStateManager.GoToState(this, "ThumbsHidden", bUseTransition);
            }
        }

        protected void UpdateControlsFillColor(IFWColor color)
        {
            // Copies the alpha, red, green and blue channels into a WPF Color. A null colour
            // leaves the bar unchanged.
            if (m_refPARTControlsBar != null && color != null)
            {
                m_refPARTControlsBar.BackgroundColor = Color.FromArgb(color.A, color.R, color.G, color.B);
            }
        }

        protected void UpdateControlsOutlineColor(IFWColor color)
        {
            // Same channel copy as the fill colour, applied to the border.
            if (m_refPARTControlsBar != null && color != null)
            {
                m_refPARTControlsBar.BorderColor =  Color.FromArgb(color.A, color.R, color.G, color.B);
            }
        }

        protected void UpdateControlsRadius(double radius)
        {
            if (m_refPARTControlsBar != null)
            {
                m_refPARTControlsBar.CornerRadius = radius;
            }
        }

        protected void UpdateControlsFlat(bool ControlsFlat)
        {
            if (m_refPARTControlsBar != null)
            {
                // Flat mode hides both volume layers together; non-flat shows both.
                m_refPARTControlsBar.IsVolume1Visible = !ControlsFlat;
                m_refPARTControlsBar.IsVolume2Visible = !ControlsFlat;
            }
        }

        protected void UpdateControlsShadow(bool controlsShadow)
        {
            if (m_refPARTControlsBar != null)
            {
                m_refPARTControlsBar.IsShadowVisible = controlsShadow;
            }
        }

        /// <summary>
        /// Derived controls map a scroll change to the current zero-based page index, which
        /// OnScrollViewerScrollChanged passes to UpdatePagesVisibility.
        /// </summary>
        protected abstract int GetCurrentIndexFromScrollOffset(ScrollChangedEventArgs args);

        /// <summary>
        /// Derived controls size the pages list for the document. It is called on render size
        /// changes, on original document size changes and when view-model settings are pushed into
        /// the parts.
        /// </summary>
        protected abstract void UpdatePagesListSize(IIFWDocumentContract refDomainComponent);
        #endregion

        #region IIFWDatabound implementation

        /// <summary>
        /// Method indicating what to do when the view control must be destroyed.
        /// </summary>
        public override void Dispose()
        {
            // Detaches the constructor's Loaded handler and releases the deferred collection this
            // control owns before the base disposal runs.
            Loaded -= OnLoaded;

            if (m_lstDeferredPages != null)
            {
                m_lstDeferredPages.Dispose();
                m_lstDeferredPages.Synchronized -= OnDeferredPagesSynchronized;
                m_lstDeferredPages.Desynchronized -= OnDeferredPagesDesynchronized;
                m_lstDeferredPages = null;
            }

            base.Dispose();
        }
        #endregion
    }
}
