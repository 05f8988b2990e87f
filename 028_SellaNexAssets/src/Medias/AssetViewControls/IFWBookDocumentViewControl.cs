/*
 * Displays a paged document as a flippable book in a templated WPF control, linking a book view
 * model and a document contract to the template's book, buttons, slider, controls bar and cover.
 * Pages reach the book through a deferred collection built from the contract's page list and lock.
 * The collection's Synchronized and Desynchronized events, like the contract's loading, source and
 * property events, are queued on the UI thread and refresh the previous/next buttons, the view
 * model's loading or nominal state and page visibility. View model commands and template button
 * clicks turn pages in the book, and the book's PageTurned event flows back as page-changed and
 * moved-to notifications on the view model. Appearance settings are pushed into the parts when the
 * template or view model is initialized and again on each matching change event, while three
 * read-only dependency properties drive the Manipulation and NavigationBar visual states.
 */
namespace SellaNex.Assets.Medias.AssetViewControls
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Threading;

    using SellaNex.Assets.AssetViews;
    using SellaNex.Assets.Attributes;
    using SellaNex.Assets.Common;
    using SellaNex.Assets.Containers;
    using SellaNex.Assets.Contracts;
    using SellaNex.Assets.Features;
    using SellaNex.Assets.Medias.AssetViews;
    using SellaNex.Assets.Medias.Contracts;
    using SellaNex.Assets.ViewControls;
    using SellaNex.Behaviors;
    using SellaNex.Collections;
    using SellaNex.Common;
    using SellaNex.Controls.Features;
    using SellaNex.Controls.ItemsCollections;
    using SellaNex.Events;
    using SellaNex.Helpers;
    using SellaNex.MVVM.ViewModel;
    using SellaNex.MVVM.ViewModel.TreeViewModel;
    using SellaNex.Styles.Strato.Controls;
    using ServicesLocator.Interfaces.Logger;

    /// <summary>
    /// The template supplies these named parts. GetTemplateParts fetches each one by name with a
    /// direct cast, so a part of the wrong type throws, while a missing part leaves its field null.
    /// Every update method checks for null parts, but the page-turn and command handlers expect the
    /// book to be present.
    /// </summary>
    [TemplatePart(Name = "PART_Book", Type = typeof(IFWBook))]
    [TemplatePart(Name = "PART_PreviousBtn", Type = typeof(Button))]
    [TemplatePart(Name = "PART_NextBtn", Type = typeof(Button))]
    [TemplatePart(Name = "PART_ControlsBar", Type = typeof(IFWStratoButtonsBar))]
    [TemplatePart(Name = "PART_Slider", Type = typeof(Slider))]
    [TemplatePart(Name = "PART_Cover", Type = typeof(Grid))]
    [TemplatePart(Name = "PART_ManipulationFeedback", Type = typeof(IIFWFeedbackProvider))]
    [IFWViewControlDefinitionAttribute(InterfaceType = typeof(IFWBookDocumentViewVM))]
    [TemplateVisualState(GroupName = "ThumbsStates", Name = "ThumbsVisible")]
    [TemplateVisualState(GroupName = "ThumbsStates", Name = "ThumbsHidden")]
    [TemplateVisualState(GroupName = "SliderStates", Name = "SliderVisible")]
    [TemplateVisualState(GroupName = "SliderStates", Name = "SliderHidden")]
    [TemplateVisualState(GroupName = "ManipulationStates", Name = "NotManipulable")]
    [TemplateVisualState(GroupName = "ManipulationStates", Name = "Manipulable")]
    [TemplateVisualState(GroupName = "NavigationBarStates", Name = "NavigationBarVisible")]
    [TemplateVisualState(GroupName = "NavigationBarStates", Name = "NavigationBarHidden")]
    public class IFWBookDocumentViewControl : IFWAbstractAssetViewControl<IFWBookDocumentViewVM, IIFWDocumentContract>
    {
        #region Dependency properties

        /// <summary>
        /// IsFlickingEnabled Dependency Property
        /// </summary>
        private static readonly DependencyPropertyKey IsFlickingEnabledPropertyKey =
                DependencyProperty.RegisterReadOnly("IsFlickingEnabled", typeof(bool), typeof(IFWBookDocumentViewControl), new FrameworkPropertyMetadata(false, OnIsFlickingEnabledChanged));

        /// <summary>
        /// Identifies the IsFlickingEnabled Dependency Property.
        /// </summary>        
        public static readonly DependencyProperty IsFlickingEnabledProperty = IsFlickingEnabledPropertyKey.DependencyProperty;

        /// <summary>
        /// IsNavigationBarVisible Dependency Property
        /// </summary>
        private static readonly DependencyPropertyKey IsNavigationBarVisiblePropertyKey =
                DependencyProperty.RegisterReadOnly("IsNavigationBarVisible", typeof(bool), typeof(IFWBookDocumentViewControl), new FrameworkPropertyMetadata(false, OnIsNavigationBarVisibleChanged));

        /// <summary>
        /// Identifies the IsNavigationBarVisible Dependency Property.
        /// </summary>        
        public static readonly DependencyProperty IsNavigationBarVisibleProperty = IsNavigationBarVisiblePropertyKey.DependencyProperty;

        /// <summary>
        /// AreThumbsVisible Dependency Property
        /// </summary>
        private static readonly DependencyPropertyKey AreThumbsVisiblePropertyKey =
                DependencyProperty.RegisterReadOnly("AreThumbsVisible", typeof(bool), typeof(IFWBookDocumentViewControl), new FrameworkPropertyMetadata(false, OnAreThumbsVisibleChanged));

        /// <summary>
        /// Identifies the AreThumbsVisible Dependency Property.
        /// </summary>        
        public static readonly DependencyProperty AreThumbsVisibleProperty = AreThumbsVisiblePropertyKey.DependencyProperty;
        #endregion Dependency properties

        /// <summary>
        /// The book part: set in GetTemplateParts, disposed and cleared in ClearTemplateParts, and
        /// given the deferred page collection as its ItemsSource in UpdatePages.
        /// </summary>
        protected IFWBook m_refPARTBook;
        protected Button m_refPARTPreviousBtn;
        protected Button m_refPARTNextBtn;
        protected IIFWFeedbackProvider m_refPARTManipulationFeedback;
        protected Slider m_refPARTSlider;
        /// <summary>
        /// Wraps the contract's Pages list and is the book's items source. While it is null or not
        /// synchronized, UpdatePreviousNextStatus keeps both buttons disabled. While it is not
        /// synchronized or is empty, UpdateVisualStates switches the view model to loading.
        /// </summary>
        protected IFWDeferredCollection<IIFWDocumentPageContract> m_lstDeferredPages;
        protected IFWStratoButtonsBar m_refPARTControlsBar;
        /// <summary>
        /// Only the direct children of this grid that are IFWStratoFrame receive the cover style
        /// settings.
        /// </summary>
        protected Grid m_refPARTCover;

        /// <summary>
        /// Base margin unit around the book. UpdateMargins uses it unchanged for top and bottom and
        /// scales it by the spread's aspect ratio for left and right.
        /// </summary>
        protected double s_dBookMargin = 9.5;

        /// <summary>
        /// In this class it is set only from UpdateManipulation: false for a nested container
        /// relation and true for any other relation. UpdateVisualStates maps it to the Manipulable
        /// or NotManipulable state.
        /// </summary>
        [Description("Gets the IsFlickingEnabled property. This dependency property indicates that the user can flick the document.")]
        [Category("IFWBookDocumentViewControl Properties")]
        public bool IsFlickingEnabled
        {
            get
            {
                return (bool)GetValue(IsFlickingEnabledProperty);
            }
        }

        protected void SetIsFlickingEnabled(bool value)
        {
            SetValue(IsFlickingEnabledPropertyKey, value);
        }

        /// <summary>
        /// Shared static callback that forwards to the virtual instance handler. The new value is
        /// read back from the property, which equals the value just set.
        /// </summary>
        private static void OnIsFlickingEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWBookDocumentViewControl castedD = (IFWBookDocumentViewControl)d;
            bool oldValue = (bool)e.OldValue;
            bool newValue = castedD.IsFlickingEnabled;

            castedD.OnIsFlickingEnabledChanged(oldValue, newValue);
        }

        /// <summary>
        /// Computed by UpdateNavigationBarVisibility. UpdateVisualStates maps it to the
        /// NavigationBarVisible or NavigationBarHidden state.
        /// </summary>
        [Description("Gets the IsNavigationBarVisible property. This dependency property indicates whether the navigation bar is visible or not.")]
        [Category("IFWBookDocumentViewControl Properties")]
        public bool IsNavigationBarVisible
        {
            get
            {
                return (bool)GetValue(IsNavigationBarVisibleProperty);
            }
        }

        protected void SetIsNavigationBarVisible(bool value)
        {
            SetValue(IsNavigationBarVisiblePropertyKey, value);
        }

        private static void OnIsNavigationBarVisibleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWBookDocumentViewControl castedD = (IFWBookDocumentViewControl)d;
            bool oldValue = (bool)e.OldValue;
            bool newValue = castedD.IsNavigationBarVisible;

            castedD.OnIsNavigationBarVisibleChanged(oldValue, newValue);
        }

        /// <summary>
        /// One of the conditions that can show the navigation bar. This class only reads it, and
        /// its change handler recomputes the bar.
        /// </summary>
        [Description("Gets the AreThumbsVisible property. This dependency property indicates whether the thumbs are visible or not.")]
        [Category("IFWBookDocumentViewControl Properties")]
        public bool AreThumbsVisible
        {
            get
            {
                return (bool)GetValue(AreThumbsVisibleProperty);
            }
        }

        protected void SetAreThumbsVisible(bool value)
        {
            SetValue(AreThumbsVisiblePropertyKey, value);
        }

        private static void OnAreThumbsVisibleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWBookDocumentViewControl castedD = (IFWBookDocumentViewControl)d;
            bool oldValue = (bool)e.OldValue;
            bool newValue = castedD.AreThumbsVisible;

            castedD.OnAreThumbsVisibleChanged(oldValue, newValue);
        }

        /// <summary>
        /// Refreshes the manipulation visual state. When flicking becomes enabled, it also asks the
        /// manipulation feedback part, if present, to play its feedback through the service
        /// locator.
        /// </summary>
        protected virtual void OnIsFlickingEnabledChanged(bool oldIsFlickingEnabled, bool newIsFlickinEnabled)
        {
            this.UpdateVisualStates(this.DomainComponent, true);

            if (newIsFlickinEnabled)
            {
                if (m_refPARTManipulationFeedback != null)
                {
                    m_refPARTManipulationFeedback.DoFeedback(ServicesLocator);
                }
            }
        }

        protected virtual void OnIsNavigationBarVisibleChanged(bool oldIsNavigationBarVisible, bool newIsNavigationBarVisible)
        {
            // Here only the visual states depend on this value.
            this.UpdateVisualStates(this.DomainComponent, true);
        }

        /// <summary>
        /// The bar's visibility depends on this value, so the bar is recomputed before
        /// UpdateVisualStates reads IsNavigationBarVisible.
        /// </summary>
        protected virtual void OnAreThumbsVisibleChanged(bool oldAreThumbsVisible, bool newAreThumbsVisible)
        {
            this.UpdateNavigationBarVisibility(this.TypedInterface);
            this.UpdateVisualStates(this.DomainComponent, true);
        }

        /// <summary>
        /// Initializes the <see cref="IFWBookDocumentViewControl"/> class.
        /// </summary>
        static IFWBookDocumentViewControl()
        {
            // Makes the theme style keyed by this type apply to the control instead of the base
            // class style.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(IFWBookDocumentViewControl), new FrameworkPropertyMetadata(typeof(IFWBookDocumentViewControl)));
        }

        public IFWBookDocumentViewControl()
        {
            // Unhooked again in Dispose.
            this.Loaded += OnLoaded;
        }

        /// <summary>
        /// Runs after a template is applied. Absent parts stay null, and only a missing book is
        /// logged, as a medium-priority warning.
        /// </summary>
        protected override void GetTemplateParts()
        {
            m_refPARTBook = (IFWBook)GetTemplateChild("PART_Book");
            m_refPARTCover = (Grid)GetTemplateChild("PART_Cover");

            m_refPARTPreviousBtn = (Button)GetTemplateChild("PART_PreviousBtn");
            m_refPARTNextBtn = (Button)GetTemplateChild("PART_NextBtn");
            m_refPARTManipulationFeedback = (IIFWFeedbackProvider)GetTemplateChild("PART_ManipulationFeedback");

            m_refPARTSlider = (Slider)GetTemplateChild("PART_Slider");
            m_refPARTControlsBar = (IFWStratoButtonsBar)GetTemplateChild("PART_ControlsBar");

            if (m_refPARTBook == null)
            {
                IFWLoggerHelper.WriteWarningEntry(this.ServicesLocator, "PART_Pages not found in " + this.GetType().Name + " Template", IFWLogPriority.Medium);
            }
        }

        /// <summary>
        /// The book is the one part disposed here. The button and feedback references are only
        /// cleared before the next template supplies new ones.
        /// </summary>
        protected override void ClearTemplateParts()
        {
            if (m_refPARTBook != null)
            {
                m_refPARTBook.Dispose();
                m_refPARTBook = null;
            }

            m_refPARTPreviousBtn = null;
            m_refPARTNextBtn = null;
            m_refPARTManipulationFeedback = null;
            m_refPARTControlsBar = null;
        }

        /// <summary>
        /// Moves every view model subscription from the old model to the new one after the base
        /// class has handled the change, then pushes the new model's settings into the parts. The
        /// unsubscribe list must mirror the subscribe list exactly, or the old model keeps a
        /// reference to this control and keeps driving it.
        /// </summary>
        protected override void OnTypedInterfaceChanged(IFWBookDocumentViewVM refOldValue, IFWBookDocumentViewVM refNewValue)
        {
            base.OnTypedInterfaceChanged(refOldValue, refNewValue);

            if (refOldValue != null)
            {
                refOldValue.NextPageCommand -= OnNextPageCommand;
                refOldValue.PreviousPageCommand -= OnPreviousPageCommand;
                refOldValue.FirstPageCommand -= OnFirstPageClick;
                refOldValue.LastPageCommand -= OnLastPageClick;
                refOldValue.GoToPageCommand -= OnChangePageRequest;

                refOldValue.ContainerContentRelationChanged -= OnContainerContentRelationChanged;
                refOldValue.ReadingDirectionChanged -= OnTypedInterfaceReadingDirectionChanged;
                refOldValue.ShowPageNumbersChanged -= OnTypedInterfaceShowPageNumbersChanged;
                refOldValue.ShowControlsChanged -= OnAssetViewVMShowControlsChanged;
                refOldValue.ControlsFillColorChanged -= OnAssetViewVMControlsFillColorChanged;
                refOldValue.ControlsOutlineColorChanged -= OnAssetViewVMControlsOutlineColorChanged;
                refOldValue.ControlsRadiusChanged -= OnAssetViewVMControlsRadiusChanged;
                refOldValue.ControlsFlatChanged -= OnAssetViewVMControlsFlatChanged;
                refOldValue.ControlsShadowChanged -= OnAssetViewVMControlsShadowChanged;
                refOldValue.ShowBookCoverChanged -= OnTypedInterfaceShowBookCoverChanged;
                refOldValue.BookCoverFlatChanged -= OnTypedInterfaceBookCoverFlatChanged;
                refOldValue.BookCoverRadiusChanged -= OnTypedInterfaceBookCoverRadiusChanged;
                refOldValue.BookCoverFillColorChanged -= OnTypedInterfaceBookCoverFillColorChanged;
                refOldValue.BookCoverOutlineColorChanged -= OnTypedInterfaceBookCoverOutlineColorChanged;
            }

            if (refNewValue != null)
            {
                refNewValue.NextPageCommand += OnNextPageCommand;
                refNewValue.PreviousPageCommand += OnPreviousPageCommand;
                refNewValue.FirstPageCommand += OnFirstPageClick;
                refNewValue.LastPageCommand += OnLastPageClick;
                refNewValue.GoToPageCommand += OnChangePageRequest;

                refNewValue.ContainerContentRelationChanged += OnContainerContentRelationChanged;
                refNewValue.ReadingDirectionChanged += OnTypedInterfaceReadingDirectionChanged;
                refNewValue.ShowPageNumbersChanged += OnTypedInterfaceShowPageNumbersChanged;
                refNewValue.ShowControlsChanged += OnAssetViewVMShowControlsChanged;
                refNewValue.ControlsFillColorChanged += OnAssetViewVMControlsFillColorChanged;
                refNewValue.ControlsOutlineColorChanged += OnAssetViewVMControlsOutlineColorChanged;
                refNewValue.ControlsRadiusChanged += OnAssetViewVMControlsRadiusChanged;
                refNewValue.ControlsFlatChanged += OnAssetViewVMControlsFlatChanged;
                refNewValue.ControlsShadowChanged += OnAssetViewVMControlsShadowChanged;
                refNewValue.ShowBookCoverChanged += OnTypedInterfaceShowBookCoverChanged;
                refNewValue.BookCoverFlatChanged += OnTypedInterfaceBookCoverFlatChanged;
                refNewValue.BookCoverRadiusChanged += OnTypedInterfaceBookCoverRadiusChanged;
                refNewValue.BookCoverFillColorChanged += OnTypedInterfaceBookCoverFillColorChanged;
                refNewValue.BookCoverOutlineColorChanged += OnTypedInterfaceBookCoverOutlineColorChanged;
            }

            // Runs even for a null view model, so the manipulation, bar and button states are
            // still recomputed.
            this.InitializeTemplatePartsFromAssetViewVM(refNewValue);
        }

        /// <summary>
        /// Unhooks the old contract before the base class switches the component, and hooks the new
        /// one after it. The Pages CollectionChanged hook is taken only if Pages exists at that
        /// moment.
        /// </summary>
        protected override void OnDomainComponentChanged(IIFWDocumentContract refOldValue, IIFWDocumentContract refNewValue)
        {
            if (refOldValue != null)
            {
                refOldValue.SourceChanged -= OnDomainComponentSourceChanged;
                refOldValue.IsLoadingChanged -= OnDomainComponentIsLoadingChanged;
                refOldValue.PropertyChanged -= OnDomainComponentPropertyChanged;

                if (refOldValue.Pages != null)
                {
                    refOldValue.Pages.CollectionChanged -= OnBookPagesCollectionChanged;
                }
            }

            base.OnDomainComponentChanged(refOldValue, refNewValue);

            if (refNewValue != null)
            {
                refNewValue.SourceChanged += OnDomainComponentSourceChanged;
                refNewValue.IsLoadingChanged += OnDomainComponentIsLoadingChanged;
                refNewValue.PropertyChanged += OnDomainComponentPropertyChanged;

                if (refNewValue.Pages != null)
                {
                    refNewValue.Pages.CollectionChanged += OnBookPagesCollectionChanged;
                }
            }

            // Re-initialization builds the deferred pages from the view model's component.
            // UpdatePages then runs with refNewValue itself, so the book's items come from the
            // contract passed in here.
            this.InitializeTemplatePartsFromAssetViewVM(this.TypedInterface);
            this.UpdatePages(refNewValue);


            this.UpdatePagesVisibility();
        }

        /// <summary>
        /// Taps on an element inside the book are kept from the base tap recognition. Taps go to
        /// the base class when they land elsewhere, when there is no book, or when the element is
        /// not a FrameworkElement.
        /// </summary>
        protected override void ManageTapRecognition(IInputElement refCapturedElement, Point localPosition, Point screenPosition)
        {
            var castedElement = refCapturedElement as FrameworkElement;

            if (castedElement == null || m_refPARTBook == null)
            {
                base.ManageTapRecognition(refCapturedElement, localPosition, screenPosition);
                return;
            }

            // The common ancestor is the book itself only when the element is the book or lies
            // inside it.
            var ancestor = m_refPARTBook.FindCommonVisualAncestor(castedElement);

            if (ancestor != m_refPARTBook)
            {
                base.ManageTapRecognition(refCapturedElement, localPosition, screenPosition);
            }
        }

        /// <summary>
        /// Gives the template root the whole arrange rectangle and reports the full size back, with
        /// no further layout logic.
        /// </summary>
        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            if (this.VisualChildrenCount > 0)
            {
                UIElement visualChild = GetVisualChild(0) as UIElement;

                if (visualChild != null)
                {
                    visualChild.Arrange(new Rect(0, 0, arrangeBounds.Width, arrangeBounds.Height));
                }
            }

            return arrangeBounds;

        }

        #region Base AbstractViewControl Overrides

#region Handlers

        /// <summary>
        /// These events can arrive from another thread, so the work is queued on the UI thread at
        /// Normal priority. A new reference size recalculates the page size and margins, then
        /// remeasures. A replaced Pages list rebuilds the deferred collection, then refreshes page
        /// visibility and the buttons.
        /// </summary>
        private void OnDomainComponentPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "OriginalSizeOfDocument")
            {
                this.InvokeOnUIThread(
                    () =>
                    {
                        this.UpdatePagesSizes(this.DomainComponent);
                        this.UpdateMargins(this.DomainComponent);
                        this.InvalidateMeasure();
                    }
                , DispatcherPriority.Normal);
            }
            else if (e.PropertyName == "Pages")
            {
                this.InvokeOnUIThread(
                    () =>
                    {
                        this.UpdatePages(this.DomainComponent);
                        this.UpdatePagesVisibility();
                        this.UpdatePreviousNextStatus();
                    }
                , DispatcherPriority.Normal);
            }
        }

        /// <summary>
        /// A change inside the page list refreshes only the buttons and page visibility. The
        /// deferred collection is not rebuilt here.
        /// </summary>
        private void OnBookPagesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            this.InvokeOnUIThread(
                    () =>
                    {
                        this.UpdatePreviousNextStatus();
                        this.UpdatePagesVisibility();
                    }
                , DispatcherPriority.Normal);
        }

        /// <summary>
        /// A loading change refreshes the states, the slider range and page visibility on the UI
        /// thread.
        /// </summary>
        private void OnDomainComponentIsLoadingChanged(IFWTreeViewModel refSource, IFWTreeEventArgs refArgs)
        {
            this.InvokeOnUIThread(
                    () =>
                    {
                        this.UpdateVisualStates(this.DomainComponent, true);
                        this.UpdateSlider();
                        this.UpdatePagesVisibility();
                    }
                , DispatcherPriority.Normal);
        }

        /// <summary>
        /// When the document has a source, the book jumps back to its first page. A null source
        /// only updates the states.
        /// </summary>
        private void OnDomainComponentSourceChanged(IFWTreeViewModel refSource, IFWTreeEventArgs refArgs)
        {
            this.InvokeOnUIThread(
                    () =>
                    {
                        this.UpdateVisualStates(this.DomainComponent, true);

                        if (this.DomainComponent != null && this.DomainComponent.Source != null && m_refPARTBook != null)
                        {
                            m_refPARTBook.NavigateToPage(0, false);
                        }
                    }
                , DispatcherPriority.Normal);
        }

        /// <summary>
        /// Runs on the raising thread without UI marshalling. Manipulation is updated first because
        /// it sets IsFlickingEnabled, then the bar, whose rule depends on the relation, and finally
        /// the visual states, which read both.
        /// </summary>
        private void OnContainerContentRelationChanged(object sender, IFWPropertyChangedEventArgs<ContainerContentRelations> args)
        {
            this.UpdateManipulation(this.TypedInterface);
            this.UpdateNavigationBarVisibility(this.TypedInterface);
            this.UpdateVisualStates(this.DomainComponent, true);
        }

        /// <summary>
        /// The book's reading flag is set only for the two known directions, while the slider is
        /// mirrored for any direction other than left to right. The buttons are recomputed because
        /// previous and next swap their checks with the direction.
        /// </summary>
        private void OnTypedInterfaceReadingDirectionChanged(object sender, IFWPropertyChangedEventArgs<IFWReadingDirection> args)
        {
            if (m_refPARTBook != null)
            {
                switch (args.NewValue)
                {
                    case (IFWReadingDirection.LeftToRight):
                        {
                            m_refPARTBook.IsReadingFromRightToLeft = false;
                            break;
                        }
                    case (IFWReadingDirection.RightToLeft):
                        {
                            m_refPARTBook.IsReadingFromRightToLeft = true;
                            break;
                        }
                }

                this.UpdatePreviousNextStatus();
            }

            if (m_refPARTSlider != null)
            {
                // A horizontal scale of -1 mirrors the slider about its center, which is the
                // origin set in InitializeTemplatePartsFromAssetViewVM, so the slider runs right
                // to left.
                m_refPARTSlider.RenderTransform = args.NewValue == IFWReadingDirection.LeftToRight ? new ScaleTransform(1, 1) : new ScaleTransform(-1, 1);
            }
        }

        private void OnTypedInterfaceShowPageNumbersChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            if (m_refPARTBook != null)
            {
                m_refPARTBook.DisplayPageNumbers = args.NewValue;
            }
        }


        /// <summary>
        /// The cover and controls style handlers forward the new value to the same Update methods
        /// that initialization uses, so both paths style the parts the same way.
        /// </summary>
        private void OnTypedInterfaceShowBookCoverChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            UpdateBookCoverVisibility(args.NewValue);
        }

        private void OnTypedInterfaceBookCoverFlatChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            this.UpdateCoverFlat(args.NewValue);
        }

        private void OnTypedInterfaceBookCoverRadiusChanged(object sender, IFWPropertyChangedEventArgs<double> args)
        {
            this.UpdateCoverRadius(args.NewValue);
        }

        private void OnTypedInterfaceBookCoverOutlineColorChanged(object sender, IFWPropertyChangedEventArgs<IFWColor> args)
        {
            this.UpdateCoverOutlineColor(args.NewValue);
        }

        private void OnTypedInterfaceBookCoverFillColorChanged(object sender, IFWPropertyChangedEventArgs<IFWColor> args)
        {
            this.UpdateCoverFillColor(args.NewValue);
        }

        /// <summary>
        /// Protected virtual, unlike the other style handlers. The base version only recomputes the
        /// bar, which requires ShowControls.
        /// </summary>
        protected virtual void OnAssetViewVMShowControlsChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            this.UpdateNavigationBarVisibility(this.TypedInterface);
        }

        private void OnAssetViewVMControlsFlatChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            this.UpdateControlsFlat(args.NewValue);
        }

        private void OnAssetViewVMControlsRadiusChanged(object sender, IFWPropertyChangedEventArgs<double> args)
        {
            this.UpdateControlsRadius(args.NewValue);
        }

        private void OnAssetViewVMControlsOutlineColorChanged(object sender, IFWPropertyChangedEventArgs<IFWColor> args)
        {
            this.UpdateControlsOutlineColor(args.NewValue);
        }

        private void OnAssetViewVMControlsFillColorChanged(object sender, IFWPropertyChangedEventArgs<IFWColor> args)
        {
            this.UpdateControlsFillColor(args.NewValue);
        }

        private void OnAssetViewVMControlsShadowChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            this.UpdateControlsShadow(args.NewValue);
        }

        /// <summary>
        /// Applies the states without transitions when the control first loads.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            this.UpdateVisualStates(this.DomainComponent, false);
        }

        /// <summary>
        /// Losing synchronization disables both buttons and, through UpdateVisualStates, switches
        /// the view model to loading.
        /// </summary>
        private void OnDeferredPagesDesynchronized(object sender, EventArgs e)
        {
            this.InvokeOnUIThread(
                    () =>
                    {
                        this.UpdatePreviousNextStatus();
                        this.UpdateVisualStates(this.DomainComponent, true);
                    }
                , DispatcherPriority.Normal);
        }

        /// <summary>
        /// Once synchronized, the buttons reflect the current sheet, the view model returns to
        /// nominal if there are pages, and every page is marked visible.
        /// </summary>
        private void OnDeferredPagesSynchronized(object sender, EventArgs e)
        {
            this.InvokeOnUIThread(
                    () =>
                    {
                        this.UpdatePreviousNextStatus();
                        this.UpdateVisualStates(this.DomainComponent, true);
                        this.UpdatePagesVisibility();
                    }
                , DispatcherPriority.Normal);
        }

        /// <summary>
        /// Envoie un événement de changement de page au TypedInterface
        /// </summary>
        private void OnBookPageTurned(object sender, IFWGenericRoutedEventArgs<int> e)
        {
            // The slider still holds the previous sheet index, so it is read before UpdateSlider
            // overwrites it. Without a slider, the current index is used, so neither the forward
            // nor the backward event follows.
            int iOldPageIndex = this.m_refPARTSlider != null ? (int)this.m_refPARTSlider.Value : this.m_refPARTBook.CurrentSheetIndex;

            this.UpdateSlider();

            // The slider shown during a drag or a command turn is hidden once the turn has
            // finished.
            VisualStateManager.GoToState(this, "SliderHidden", true);
            this.UpdatePreviousNextStatus();

            // Sheet s shows pages 2s and 2s+1. For example, sheet 3 shows pages 6 and 7, while
            // sheet 0 reports only page 1 because the check below requires the left number to be
            // above 0.
            int iLeftPageNumber = this.m_refPARTBook.CurrentSheetIndex * 2;
            int iRightPageNumber = (this.m_refPARTBook.CurrentSheetIndex * 2) + 1;

            // On WPF object model, right page of a double sided page number 0 is null
            if (iLeftPageNumber > 0 && iLeftPageNumber <= this.DomainComponent.Pages.Count)
            {
                this.TypedInterface.RaisePageChanged(iLeftPageNumber);
            }

            // With 7 pages, sheet 3 raises pages 6 and 7, while sheet 4 would raise nothing
            // because 8 and 9 exceed the count.
            if (iRightPageNumber <= this.DomainComponent.Pages.Count)
            {
                this.TypedInterface.RaisePageChanged(iRightPageNumber);
            }

            // Only the direction is reported, as one event per turn, even when the index jumps
            // several sheets.
            if (iOldPageIndex < this.m_refPARTBook.CurrentSheetIndex)
            {
                // We have gone one page forward
                this.TypedInterface.RaiseMovedToNextPage();
            }
            else if (iOldPageIndex > this.m_refPARTBook.CurrentSheetIndex)
            {
                // We have gone one page backward
                this.TypedInterface.RaiseMovedToPreviousPage();
            }

            // The first-page check wins at sheet 0. Otherwise the last sheet is the deferred count
            // / 2 with integer division, so 7 pages end at sheet 3 and 8 pages at sheet 4, which
            // shows page 8 alone. This step relies on the deferred collection being set.
            if (this.m_refPARTBook.CurrentSheetIndex == 0)
            {
                // We are at first page
                this.TypedInterface.RaiseMovedToFirstPage();
            }
            else if (this.m_refPARTBook.CurrentSheetIndex == m_lstDeferredPages.Count / 2)
            {
                this.TypedInterface.RaiseMovedToLastPage();
            }
        }

        /// <summary>
        /// Gère l'événement de relâchement du bouton gauche de la souris ou de fin de tap sur le livre
        /// </summary>
        private void OnBookPageDropped(object sender, RoutedEventArgs e)
        {
            // Realigns the slider with the sheet the book settled on, then hides it.
            this.UpdateSlider();
            VisualStateManager.GoToState(this, "SliderHidden", true);
        }

        /// <summary>
        /// Gère l'événement de début de manipulation du livre
        /// </summary>
        private void OnBookDraggingStarted(object sender, RoutedEventArgs e)
        {
            // The slider stays shown for the whole drag and is hidden again by PageDropped or
            // PageTurned.
            VisualStateManager.GoToState(this, "SliderVisible", true);
        }

        /// <summary>
        /// Called when the user ask to go to previous page
        /// </summary>
        private void OnPreviousPageCommand(object sender, EventArgs e)
        {
            // Previous maps to the left page in left-to-right reading and to the right page in
            // right-to-left reading. Any other direction turns nothing but still shows the slider.
            if (this.TypedInterface.ReadingDirection == IFWReadingDirection.LeftToRight)
            {
                m_refPARTBook.TurnLeftPage();
            }
            else if (this.TypedInterface.ReadingDirection == IFWReadingDirection.RightToLeft)
            {
                m_refPARTBook.TurnRightPage();
            }

            VisualStateManager.GoToState(this, "SliderVisible", true);
        }

        /// <summary>
        /// Called when the user ask to go to next page
        /// </summary>
        private void OnNextPageCommand(object sender, EventArgs e)
        {
            // The mirror of the previous command: next turns the right page in left-to-right
            // reading and the left page in right-to-left reading.
            if (this.TypedInterface.ReadingDirection == IFWReadingDirection.LeftToRight)
            {
                m_refPARTBook.TurnRightPage();
            }
            else if (this.TypedInterface.ReadingDirection == IFWReadingDirection.RightToLeft)
            {
                m_refPARTBook.TurnLeftPage();
            }

            VisualStateManager.GoToState(this, "SliderVisible", true);
        }

        /// <summary>
        /// Called when the user ask to go to the previous page
        /// </summary>
        private void OnPreviousClick(object sender, EventArgs e)
        {
            // The template buttons turn the book by physical side and ignore the reading
            // direction, unlike the view model commands.
            m_refPARTBook.TurnLeftPage();
            VisualStateManager.GoToState(this, "SliderVisible", true);
        }

        /// <summary>
        /// Called when the user ask to go to the next page
        /// </summary>
        private void OnNextClick(object sender, EventArgs e)
        {
            m_refPARTBook.TurnRightPage();
            VisualStateManager.GoToState(this, "SliderVisible", true);
        }

        /// <summary>
        /// Called when the user ask to go to the first page
        /// </summary>
        private void OnFirstPageClick(object sender, EventArgs e)
        {
            // Page numbers are one-based here: 1 becomes index 0 in OnChangePageRequest.
            OnChangePageRequest(sender, new PageNumberEventArgs(1));
        }

        /// <summary>
        /// Called when the user ask to go to the last page
        /// </summary>
        private void OnLastPageClick(object sender, EventArgs e)
        {
            // The last page number is the deferred page count. With no collection, 0 is passed,
            // which becomes index -1 and is ignored.
            OnChangePageRequest(sender, new PageNumberEventArgs(this.m_lstDeferredPages != null ? this.m_lstDeferredPages.Count : 0));
        }

        /// <summary>
        /// Called when the user ask to go to given page
        /// </summary>
        protected void OnChangePageRequest(object sender, EventArgs e)
        {
            if (m_refPARTBook != null && m_lstDeferredPages != null)
            {
                var goTo = ((PageNumberEventArgs)e).PageNumber - 1;

                if (goTo >= 0 && goTo < m_lstDeferredPages.Count)
                {
                    this.m_refPARTBook.NavigateToPage(goTo, true);
                }
            }
        }

#endregion

        /// <summary>
        /// Called when template is loaded (or reloaded)
        /// </summary>
        /// <param name="refAssetViewVM"></param>
        protected override void InitializeTemplatePartsFromAssetViewVM(IFWBookDocumentViewVM refAssetViewVM)
        {
            if (refAssetViewVM != null)
            {
                this.UpdatePages(refAssetViewVM.DomainComponent);
                this.UpdatePagesSizes(refAssetViewVM.DomainComponent);
                this.UpdateMargins(refAssetViewVM.DomainComponent);
                this.UpdateVisualStates(refAssetViewVM.DomainComponent, false);

                if (m_refPARTBook != null)
                {
                    m_refPARTBook.DisplayPageNumbers = refAssetViewVM.ShowPageNumbers;
                    // Any direction other than left to right is treated as right to left here.
                    m_refPARTBook.IsReadingFromRightToLeft = !(refAssetViewVM.ReadingDirection == IFWReadingDirection.LeftToRight);
                }

                if (m_refPARTSlider != null)
                {
                    // Centering the origin makes the -1 scale mirror the slider in place instead
                    // of flipping it across its left edge.
                    m_refPARTSlider.RenderTransformOrigin = new Point(0.5, 0.5);
                    m_refPARTSlider.RenderTransform = refAssetViewVM.ReadingDirection == IFWReadingDirection.LeftToRight ? new ScaleTransform(1, 1) : new ScaleTransform(-1, 1);
                }

                this.UpdateControlsFillColor(refAssetViewVM.ControlsFillColor);
                this.UpdateControlsOutlineColor(refAssetViewVM.ControlsOutlineColor);
                this.UpdateControlsRadius(refAssetViewVM.ControlsRadius);
                this.UpdateControlsFlat(refAssetViewVM.ControlsFlat);
                this.UpdateControlsShadow(refAssetViewVM.ControlsShadow);
                this.UpdateBookCoverVisibility(refAssetViewVM.ShowBookCover);
                this.UpdateCoverFlat(refAssetViewVM.BookCoverFlat);
                this.UpdateCoverRadius(refAssetViewVM.BookCoverRadius);
                this.UpdateCoverFillColor(refAssetViewVM.BookCoverFillColor);
                this.UpdateCoverOutlineColor(refAssetViewVM.BookCoverOutlineColor);
            }

            // These also run for a null model. Manipulation and the bar keep their values, and the
            // buttons are disabled unless the deferred pages are synchronized.
            this.UpdateManipulation(refAssetViewVM);
            this.UpdateNavigationBarVisibility(refAssetViewVM);
            this.UpdateThumbsVisibility();
            this.UpdatePreviousNextStatus();
        }


        /// <summary>
        /// Must remove exactly the handlers BindToTemplateParts adds, so parts from an old template
        /// stop calling into this control.
        /// </summary>
        protected override void UnbindFromTemplateParts()
        {
            if (m_refPARTBook != null)
            {
                m_refPARTBook.PageTurned -= OnBookPageTurned;
                m_refPARTBook.PageDropped -= OnBookPageDropped;
                m_refPARTBook.DraggingStarted -= OnBookDraggingStarted;
            }

            if (m_refPARTPreviousBtn != null)
            {
                m_refPARTPreviousBtn.Click -= OnPreviousClick;
            }

            if (m_refPARTNextBtn != null)
            {
                m_refPARTNextBtn.Click -= OnNextClick;
            }
        }

        protected override void BindToTemplateParts()
        {
            if (m_refPARTBook != null)
            {
                m_refPARTBook.PageTurned += OnBookPageTurned;
                m_refPARTBook.PageDropped += OnBookPageDropped;
                m_refPARTBook.DraggingStarted += OnBookDraggingStarted;
            }

            if (m_refPARTPreviousBtn != null)
            {
                m_refPARTPreviousBtn.Click += OnPreviousClick;
            }

            if (m_refPARTNextBtn != null)
            {
                m_refPARTNextBtn.Click += OnNextClick;
            }
        }

        #endregion Base AbstractViewControl Overrides

        #region Update functions

        /// <summary>
        /// Sets Maximum to half the page count as a double (3.5 for 7 pages, 4 for 8) and makes the
        /// value follow the book's current sheet. Without a contract or pages, nothing changes.
        /// </summary>
        private void UpdateSlider()
        {
            if (this.DomainComponent == null || this.DomainComponent.Pages == null)
            {
                return;
            }

            if (m_refPARTSlider != null)
            {
                m_refPARTSlider.Minimum = 0;
                m_refPARTSlider.Maximum = this.DomainComponent.Pages.Count / 2d;

                if (m_refPARTBook != null)
                {
                    m_refPARTSlider.Value = m_refPARTBook.CurrentSheetIndex;
                }
            }
        }

        /// <summary>
        /// Size.Empty means no reference size is known, so the book keeps its previous one.
        /// </summary>
        protected void UpdatePagesSizes(IIFWDocumentContract refDomainComponent)
        {
            if (refDomainComponent != null && refDomainComponent.OriginalSizeOfDocument != Size.Empty && m_refPARTBook != null)
            {
                m_refPARTBook.ReferencePageSize = refDomainComponent.OriginalSizeOfDocument;
            }
        }

        protected void UpdateMargins(IIFWDocumentContract refDomainComponent)
        {
            if (refDomainComponent != null && refDomainComponent.OriginalSizeOfDocument != Size.Empty && m_refPARTBook != null)
            {
                // The ratio is the width of a two-page spread over its height. Pages of 600 by 800
                // give 1.5, so the left and right margins are 14.25 and the top and bottom margins
                // 9.5.
                double width = refDomainComponent.OriginalSizeOfDocument.Width * 2 / refDomainComponent.OriginalSizeOfDocument.Height;
                m_refPARTBook.Margin = new Thickness(s_dBookMargin * width, s_dBookMargin, s_dBookMargin * width, s_dBookMargin);

                if (m_refPARTSlider != null)
                {
                    // The slider sits 8 units further in than the book on each side and 63 above
                    // the bottom. With a ratio of 1.5, that is 22.25 on the left and right.
                    m_refPARTSlider.Margin = new Thickness(s_dBookMargin * width + 8, 0, s_dBookMargin * width + 8, 63);
                }
            }
        }

        /// <summary>
        /// The old collection is disposed and unhooked when the contract is gone or its Pages is
        /// another list. A new collection is then built whenever Pages exists and is set as the
        /// book's items source, which becomes null when there are no pages. Without a book, nothing
        /// is built.
        /// </summary>
        protected void UpdatePages(IIFWDocumentContract refDomainComponent)
        {
            if (m_refPARTBook != null)
            {
                // Disposes the old collection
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

                // Creates the new collection if needed
                if (refDomainComponent != null && refDomainComponent.Pages != null)
                {
                    // Built with the control's Dispatcher, the contract's PagesLock and Input
                    // priority. Its Synchronized and Desynchronized events drive the button and
                    // state updates.
                    m_lstDeferredPages = new IFWDeferredCollection<IIFWDocumentPageContract>(this.Dispatcher, refDomainComponent.Pages, refDomainComponent.PagesLock, DispatcherPriority.Input);
                    m_lstDeferredPages.Synchronized += OnDeferredPagesSynchronized;
                    m_lstDeferredPages.Desynchronized += OnDeferredPagesDesynchronized;
                }

                // Affects the collection to the Book
                m_refPARTBook.ItemsSource = m_lstDeferredPages;
            }
        }

        /// <summary>
        /// Copies the list under PagesLock so the loop that sets IsVisible works on a snapshot
        /// rather than the shared list, then marks every page visible. It is virtual, so subclasses
        /// can replace the rule.
        /// </summary>
        protected virtual void UpdatePagesVisibility()
        {
            if (this.DomainComponent == null)
            {
                return;
            }

            List<IIFWDocumentPageContract> lstFullPages = null;

            lock (this.DomainComponent.PagesLock)
            {
                if (this.DomainComponent.Pages != null)
                {
                    lstFullPages = this.DomainComponent.Pages.ToList<IIFWDocumentPageContract>();
                }
            }

            if (lstFullPages != null)
            {
                foreach (var page in lstFullPages)
                {
                    page.IsVisible = true;
                }
            }
        }

        /// <summary>
        /// Only a nested relation disables the book and flicking; every other relation enables
        /// both. With no view model or no book, the state is left unchanged.
        /// </summary>
        private void UpdateManipulation(IFWBookDocumentViewVM refAssetViewVM)
        {
            if (refAssetViewVM != null && this.m_refPARTBook != null)
            {
                if (refAssetViewVM.ContainerContentRelation == ContainerContentRelations.Nested)
                {
                    this.m_refPARTBook.IsEnabled = false;
                    this.SetIsFlickingEnabled(false);
                }
                else
                {
                    this.m_refPARTBook.IsEnabled = true;
                    this.SetIsFlickingEnabled(true);
                }
            }
        }

        /// <summary>
        /// The bar shows only when controls are enabled and either the container is focused,
        /// selected or multi-selected, or thumbs are visible. With controls off it is hidden, and
        /// with no view model it keeps its last value.
        /// </summary>
        private void UpdateNavigationBarVisibility(IFWBookDocumentViewVM refAssetViewVM)
        {
            if (refAssetViewVM != null)
            {
                if (refAssetViewVM.ShowControls)
                {
                    if ((refAssetViewVM.ContainerContentRelation == ContainerContentRelations.Focused) ||
                        (refAssetViewVM.ContainerContentRelation == ContainerContentRelations.Selected) ||
                        (refAssetViewVM.ContainerContentRelation == ContainerContentRelations.MultiSelected) ||
                        this.AreThumbsVisible)
                    {
                        this.SetIsNavigationBarVisible(true);
                        return;
                    }
                }

                this.SetIsNavigationBarVisible(false);
            }
        }

        protected void UpdateThumbsVisibility()
        {
        }

        /// <summary>
        /// Needs a book and a synchronized deferred collection; otherwise both buttons are
        /// disabled. With n items, forward stays enabled while the sheet is below (n + 1) / 2: 7
        /// items give 4, so sheets 0 to 3. Right-to-left reading swaps the two checks between the
        /// buttons, and with no view model nothing changes.
        /// </summary>
        protected void UpdatePreviousNextStatus()
        {
            if (m_refPARTBook != null && m_lstDeferredPages != null && m_lstDeferredPages.IsSynchronized)
            {
                if (this.TypedInterface != null)
                {
                    if (this.TypedInterface.ReadingDirection == IFWReadingDirection.LeftToRight)
                    {
                        if (m_refPARTPreviousBtn != null)
                        {
                            m_refPARTPreviousBtn.IsEnabled = m_refPARTBook.CurrentSheetIndex > 0;
                        }

                        if (m_refPARTNextBtn != null)
                        {
                            m_refPARTNextBtn.IsEnabled = m_refPARTBook.CurrentSheetIndex < (m_refPARTBook.Items.Count + 1) / 2;
                        }
                    }
                    else
                    {
                        if (m_refPARTPreviousBtn != null)
                        {
                            m_refPARTPreviousBtn.IsEnabled = m_refPARTBook.CurrentSheetIndex < (m_refPARTBook.Items.Count + 1) / 2;
                        }

                        if (m_refPARTNextBtn != null)
                        {
                            m_refPARTNextBtn.IsEnabled = m_refPARTBook.CurrentSheetIndex > 0;
                        }
                    }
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

        /// <summary>
        /// The view model goes to nominal only when the deferred pages are synchronized and not
        /// empty, otherwise to loading. This step is skipped when there is no collection or no view
        /// model. The manipulation and bar visual states always follow the two dependency
        /// properties.
        /// </summary>
        protected void UpdateVisualStates(IIFWDocumentContract refDomainComponent, bool bUseTransition)
        {
            if (m_lstDeferredPages != null && this.TypedInterface != null)
            {
                if (m_lstDeferredPages.IsSynchronized && (m_lstDeferredPages.Count > 0))
                {
                    this.TypedInterface.SwitchStateToNominal();
                }
                else
                {
                    this.TypedInterface.SwitchStateToLoading();
                }
            }

            VisualStateManager.GoToState(this, this.IsFlickingEnabled ? "Manipulable" : "NotManipulable", bUseTransition);
            VisualStateManager.GoToState(this, this.IsNavigationBarVisible ? "NavigationBarVisible" : "NavigationBarHidden", bUseTransition);
        }

        /// <summary>
        /// Converts the color channel by channel to a WPF Color. A null color or a missing bar
        /// leaves the bar unchanged.
        /// </summary>
        protected void UpdateControlsFillColor(IFWColor color)
        {
            if (this.m_refPARTControlsBar != null && color != null)
            {
                this.m_refPARTControlsBar.BackgroundColor = Color.FromArgb(color.A, color.R, color.G, color.B);
            }
        }

        protected void UpdateControlsOutlineColor(IFWColor color)
        {
            if (this.m_refPARTControlsBar != null && color != null)
            {
                this.m_refPARTControlsBar.BorderColor = Color.FromArgb(color.A, color.R, color.G, color.B);
            }
        }

        protected void UpdateControlsRadius(double dRadius)
        {
            if (this.m_refPARTControlsBar != null)
            {
                this.m_refPARTControlsBar.CornerRadius = dRadius;
            }
        }

        /// <summary>
        /// A flat setting hides both volume layers; a non-flat setting shows them.
        /// </summary>
        protected void UpdateControlsFlat(bool bControlsFlat)
        {
            if (this.m_refPARTControlsBar != null)
            {
                this.m_refPARTControlsBar.IsVolume1Visible = !bControlsFlat;
                this.m_refPARTControlsBar.IsVolume2Visible = !bControlsFlat;
            }
        }

        protected void UpdateControlsShadow(bool bControlsShadow)
        {
            if (this.m_refPARTControlsBar != null)
            {
                this.m_refPARTControlsBar.IsShadowVisible = bControlsShadow;
            }
        }

        private void UpdateBookCoverVisibility(bool isVisible)
        {
            if (this.m_refPARTCover != null)
            {
                // Collapsed rather than Hidden, so a hidden cover takes no layout space.
                this.m_refPARTCover.Visibility = isVisible ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Only direct IFWStratoFrame children of the cover grid are styled; other children and
        /// nested frames are left alone.
        /// </summary>
        protected void UpdateCoverFlat(bool bCoverFlat)
        {
            if (this.m_refPARTCover != null)
            {
                foreach (var child in m_refPARTCover.Children)
                {
                    var stratoFrame = child as IFWStratoFrame;
                    if (stratoFrame != null)
                    {
                        stratoFrame.IsVolume1Visible = !bCoverFlat;
                        stratoFrame.IsVolume2Visible = !bCoverFlat;
                    }
                }
            }
        }

        /// <summary>
        /// Sets the same corner radius on each direct frame child.
        /// </summary>
        private void UpdateCoverRadius(double p)
        {
            if (this.m_refPARTCover != null)
            {
                foreach (var child in m_refPARTCover.Children)
                {
                    var stratoFrame = child as IFWStratoFrame;
                    if (stratoFrame != null)
                    {
                        stratoFrame.CornerRadius = p;
                    }
                }
            }
        }

        /// <summary>
        /// A null color is ignored, so the frames keep their current border.
        /// </summary>
        private void UpdateCoverOutlineColor(IFWColor iFWColor)
        {
            if (iFWColor == null)
            {
                return;
            }
            if (this.m_refPARTCover != null)
            {
                foreach (var child in m_refPARTCover.Children)
                {
                    var stratoFrame = child as IFWStratoFrame;
                    if (stratoFrame != null)
                    {
                        stratoFrame.BorderColor = Color.FromArgb(iFWColor.A, iFWColor.R, iFWColor.G, iFWColor.B);
                    }
                }
            }
        }

        /// <summary>
        /// Same pattern as the outline: a null color is ignored, and each direct frame child gets
        /// the converted color as its widget color.
        /// </summary>
        private void UpdateCoverFillColor(IFWColor iFWColor)
        {
            if (iFWColor == null)
            {
                return;
            }
            if (this.m_refPARTCover != null)
            {
                foreach (var child in m_refPARTCover.Children)
                {
                    var stratoFrame = child as IFWStratoFrame;
                    if (stratoFrame != null)
                    {
                        stratoFrame.WidgetColor = Color.FromArgb(iFWColor.A, iFWColor.R, iFWColor.G, iFWColor.B);
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Releases the Loaded hook and the deferred pages before the base class disposes.
        /// </summary>
        public override void Dispose()
        {
            this.Loaded -= OnLoaded;

            // Disposed and unhooked the same way UpdatePages handles a replaced source.
            if (m_lstDeferredPages != null)
            {
                m_lstDeferredPages.Dispose();
                m_lstDeferredPages.Synchronized -= OnDeferredPagesSynchronized;
                m_lstDeferredPages.Desynchronized -= OnDeferredPagesDesynchronized;
                m_lstDeferredPages = null;
            }

            base.Dispose();
        }

    }
}
