using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using SellaNex.Assets.Collections;
using SellaNex.Assets.Common;
using SellaNex.Assets.Containers;
using SellaNex.Assets.Services;
using SellaNex.Events;
using SellaNex.MGRE.Gestures;
using SellaNex.MVVM.ViewModel;
using SellaNex.SystemCore;
using SellaNex.ServicesLocator.Interfaces;
using System.Windows.Input;
using SellaNex.Assets.Controls;
using SellaNex.Assets.Visuals;
using SellaNex.Base.Deferring;

namespace SellaNex.Assets.ViewControls
{
    /// <summary>
    /// Abstract base class defining the general behavior of a view control that intends to display collections of children view controls.
    /// </summary>
    /// <typeparam name="T">
    /// The generic type of the collection view interface managed by this view control instance.
    /// </typeparam>
    public abstract class IFWAbstractCollectionViewControl<T>
           : IFWAbstractViewControl<T>, IIFWContainableViewControl
         where T : IFWCollectionViewVM
    {
        #region Constants

        /// <summary>
        /// Provides the default loading image used by default when no ItemLoadingImage property is specified in the current 
        /// IFWCollectionViewVM associated with this collection view control.
        /// </summary>
        public static Uri DEFAULT_ITEM_LOADING_IMAGE = new Uri("pack://application:,,,/SellaNexAssets031;Component/Resources/Bitmaps/black.png");

        /// <summary>
        /// Provides the default loading opacity used by default when no ItemLoadingImage property is specified in the current 
        /// IFWCollectionViewVM associated with this collection view control.
        /// </summary>
        public static double DEFAULT_ITEM_LOADING_OPACITY = 0.2;
        #endregion

        #region Members

        /// <summary>
        /// Provides the BitmapImage used by this view control instance as the loading representation for each containerized items.
        /// It is built from the ItemLoadingImage property of the Collection property current value.
        /// </summary>
        protected BitmapImage m_refItemLoadingBitmapImage = null;

        /// <summary>
        /// Built once in the constructor from the same pack URI as DEFAULT_ITEM_LOADING_IMAGE; used
        /// only when no custom loading image could be built from the Collection's CollectionView.
        /// </summary>
        protected BitmapImage m_refDefaultItemLoadingBitmapImage = null;
        #endregion

        #region For Multitouch Gesture

        /// <summary>
        /// Provides a map matching MultitouchGestureActivate.Name and their associated MultitouchGestureBinding and CommandBinding.
        /// </summary>
        protected Dictionary<string, Tuple<MultitouchGestureBinding, CommandBinding>> m_mapGestureToBindings;

        #endregion

        #region Abstract methods

        /// <summary>
        /// Sets up the CollectionControls collection for the current Collection.
        /// </summary>
        protected abstract void PrepareCollectionControls();

        /// <summary>
        /// Initializes the virtualization properties related to the current Collection.
        /// </summary>
        protected abstract void InitializeCollectionVirtualizationProperties();

        /// <summary>
        /// Responds to the UpdateControlForItemRequested event raised by the IFWCollectionVM.
        /// </summary>
        /// <param name="sender">
        /// The sender of the event.
        /// </param>
        /// <param name="args">
        /// The arguments raised with the event.
        /// </param>
        protected abstract void OnUpdateControlForItemRequested(object sender, IFWGenericEventArgs<IFWCollectionRealizedItemVM> args);
        #endregion

        #region Properties

        #region Collection

        /// <summary>
        /// Provides a read-only access to the Collection property. This dependency property indicates the Collection items provider 
        /// being displayed by this view control.
        /// </summary>
        /// <remarks>
        /// Note that many of the dependency properties within this particular WPF view control instance are based off values defined 
        /// into the VM source.
        /// | It means that most of the time, the fields defined in the base pl_root.CollectionView VisualObject do not change 
        /// | after the first initialization pass. 
        /// </remarks>
        /// <example>
        /// The <see cref="Interface" /> property is not an exception to this rule. After the very first pass of the view control, you 
        /// should consider the VM as totally read-only, even if in fact it is still binded to the MVVM events collection.
        /// </example>
        [Description("Gets the Collection property. This dependency property indicates the Collection items provider being displayed by this view control.")]
        [Category("IFWAbstractViewControl Properties")]
        public IFWCollectionVM Collection
        {
            get { return (IFWCollectionVM)GetValue(CollectionProperty); }
        }

        /// <summary>
        /// Provides an internal access to the Collection property. This dependency property indicates the Collection items provider 
        /// being displayed by this view control.
        /// </summary>
        /// <param name="value">
        /// The value to set.
        /// </param>
        /// <remarks>
        /// Note that many of the dependency properties within this particular WPF view control instance are based off values defined 
        /// into the VM source.
        /// | It means that most of the time, the fields defined in the base pl_root.CollectionView VisualObject do not change 
        /// | after the first initialization pass. 
        /// </remarks>
        /// <example>
        /// The <see cref="Interface" /> property is not an exception to this rule. After the very first pass of the view control, you 
        /// should consider the VM as totally read-only, even if in fact it is still binded to the MVVM events collection.
        /// </example>
        protected void SetCollection(IFWCollectionVM value)
        {
            SetValue(CollectionPropertyKey, value);
        }

        /// <summary>
        /// Registered read-only, so only this class and its subclasses can assign Collection,
        /// through SetCollection and the key; the change callback drives all rebinding of
        /// collection events.
        /// </summary>
        static readonly DependencyPropertyKey CollectionPropertyKey = DependencyProperty.RegisterReadOnly("Collection", typeof(IFWCollectionVM), typeof(IFWAbstractCollectionViewControl<T>), new System.Windows.FrameworkPropertyMetadata(null, OnCollectionChanged));
        static readonly public DependencyProperty CollectionProperty = CollectionPropertyKey.DependencyProperty;

        /// <summary>
        /// Occurs when the Collection dependency property value has changed. 
        /// This row is a pure convenient, because dependency properties already have their internal support for property changed events.
        /// </summary>
        private static void OnCollectionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The cast assumes the property is only ever set on an
            // IFWAbstractCollectionViewControl<T>, which the owner type of the registration
            // guarantees.
            IFWAbstractCollectionViewControl<T> refCreature = (IFWAbstractCollectionViewControl<T>)d;
            IFWCollectionVM refOldValue = (IFWCollectionVM)e.OldValue;
            // The new value is read back from the property rather than from e.NewValue; within the
            // callback both hold the same reference.
            IFWCollectionVM refNewValue = refCreature.Collection;

            refCreature.OnCollectionChanged(refOldValue, refNewValue);
        }
        #endregion

        #region CollectionControls

        /// <summary>
        /// Provides a read-only access to the CollectionControlss property. This dependency property indicates the list being used 
        /// to handle the containers.
        /// Bind it in the template.
        /// </summary>
        [Description("Gets the CollectionControlss property. This dependency property indicates the list being used to handle the containers. Bind it in template.")]
        [Category("IFWCollectionRendererView Properties")]
        public IFWObservableCollection<Control> CollectionControls
        {
            get { return (IFWObservableCollection<Control>)GetValue(CollectionControlsProperty); }
        }

        /// <summary>
        /// Provides a read-only access to the CollectionControls property. This dependency property indicates the list being used 
        /// to handle the containers.
        /// Bind it in the template.
        /// </summary>
        /// <param name="value">
        /// The value to set.
        /// </param>
        protected void SetCollectionControls(IFWObservableCollection<Control> value)
        {
            SetValue(CollectionControlsPropertyKey, value);
        }

        /// <summary>
        /// Read-only for the same reason as Collection: external code binds to CollectionControls
        /// in the template but cannot replace it, so every replacement goes through
        /// SetCollectionControls and raises CollectionControlsChanged.
        /// </summary>
        static readonly DependencyPropertyKey CollectionControlsPropertyKey = DependencyProperty.RegisterReadOnly("CollectionControls", typeof(IFWObservableCollection<Control>), typeof(IFWAbstractCollectionViewControl<T>), new System.Windows.FrameworkPropertyMetadata(null, OnCollectionControlsChanged));
        static readonly public DependencyProperty CollectionControlsProperty = CollectionControlsPropertyKey.DependencyProperty;

        /// <summary>
        /// Occurs when the CollectionControls dependency property value has changed. 
        /// This row is a pure convenient, because dependency properties already have their internal support for property changed events.
        /// </summary>
        private static void OnCollectionControlsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWAbstractCollectionViewControl<T> refCreature = (IFWAbstractCollectionViewControl<T>)d;
            IFWObservableCollection<Control> refOldValue = (IFWObservableCollection<Control>)e.OldValue;
            IFWObservableCollection<Control> refNewValue = refCreature.CollectionControls;

            refCreature.OnCollectionControlsChanged(refOldValue, refNewValue);
        }

        /// <summary>
        /// Occurs when the CollectionControls property has changed.
        /// </summary>
        public event EventHandler<IFWGenericEventArgs<IFWObservableCollection<Control>, IFWObservableCollection<Control>>> CollectionControlsChanged;

        /// <summary>
        /// Raises the CollectionControlsChanged event.
        /// </summary>
        /// <param name="refFirstArgument">
        /// The first argument to pass along to the event.
        /// </param>
        /// <param name="refSecondArgument">
        /// The second argument to pass along to the event.
        /// </param>
        protected void RaiseCollectionControlsChanged(IFWObservableCollection<Control> refFirstArgument, IFWObservableCollection<Control> refSecondArgument)
        {
            // The handler is read twice, so a subscriber removed between the null check and the
            // call on another thread could leave a null delegate; this is only sound while
            // subscription stays on the UI thread.
            if (this.CollectionControlsChanged != null) this.CollectionControlsChanged(this, new IFWGenericEventArgs<IFWObservableCollection<Control>, IFWObservableCollection<Control>>(refFirstArgument, refSecondArgument));
        }
        #endregion

        #region DefaultItemLoadingOpacity
        /// <summary>
        /// Opacity applied to the loading placeholder only when the default image is used; a custom
        /// ItemLoadingImage is shown at full opacity.
        /// </summary>
        public double DefaultItemLoadingOpacity
        {
            get { return (double)GetValue(DefaultItemLoadingOpacityProperty); }
            set { SetValue(DefaultItemLoadingOpacityProperty, value); }
        }

        /// <summary>
        /// Defaults to DEFAULT_ITEM_LOADING_OPACITY, read once when the static field initializer
        /// runs, so later changes to that static field do not change the registered default.
        /// </summary>
        public static readonly DependencyProperty DefaultItemLoadingOpacityProperty =
                DependencyProperty.Register("DefaultItemLoadingOpacity",
                typeof(double),
                typeof(IFWAbstractCollectionViewControl<T>),
                new System.Windows.FrameworkPropertyMetadata(DEFAULT_ITEM_LOADING_OPACITY));
        #endregion

        #region ItemLoadingStretch
        /// <summary>
        /// Stretch mode given to the Image inside each loading placeholder; read when the
        /// placeholder is created, so changing it later does not update placeholders already shown.
        /// </summary>
        public Stretch ItemLoadingStretch
        {
            get { return (Stretch)GetValue(ItemLoadingStretchProperty); }
            set { SetValue(ItemLoadingStretchProperty, value); }
        }

        /// <summary>
        /// Defines how should the Loading item display.
        /// Default is Uniform
        /// </summary>
        public static readonly DependencyProperty ItemLoadingStretchProperty =
                DependencyProperty.Register("ItemLoadingStretch",
                    typeof(Stretch),
                    typeof(IFWAbstractCollectionViewControl<T>),
                    new System.Windows.FrameworkPropertyMetadata(Stretch.Uniform));
        #endregion

        #region ForceTransparentBackground
        /// <summary>
        /// When true, OnRender paints a transparent rectangle over the full control so empty
        /// regions still hit-test and receive touch input.
        /// </summary>
        public bool ForceTransparentBackground
        {
            get { return (bool)GetValue(ForceTransparentBackgroundProperty); }
            set { SetValue(ForceTransparentBackgroundProperty, value); }
        }

        /// <summary>
        /// AffectsRender makes a change re-run OnRender, so toggling the flag adds or removes the
        /// transparent hit-test surface immediately.
        /// </summary>
        public static readonly DependencyProperty ForceTransparentBackgroundProperty =
                DependencyProperty.Register("ForceTransparentBackground",
                    typeof(bool),
                    typeof(IFWAbstractCollectionViewControl<T>),
                    new System.Windows.FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender));
        #endregion

        #endregion


        #region Constructors
        /// <summary>
        /// Initializes a new instance of the type <see cref="IFWAbstractCollectionViewControl<T>"/> with default values.
        /// </summary>
        protected IFWAbstractCollectionViewControl()
        {
            // Subscribed here and removed in Dispose; the handler is virtual and empty by default
            // so subclasses can react to visibility.
            IsVisibleChanged += OnIsVisibleChanged;

            // Built before any Collection is assigned so CreateControlForLoadingItem always has a
            // fallback image.
            CreateDefaultLoadingBitmapImage();
        }
        #endregion

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            if (ForceTransparentBackground)
            {
                // A Transparent brush, unlike a null one, makes the area hit-testable; the
                // rectangle follows ActualWidth and ActualHeight at render time.
                drawingContext.DrawRectangle(Brushes.Transparent, null, new Rect(0, 0, ActualWidth, ActualHeight));
            }
        }

        /// <summary>
        	/// Overrides the OnApplyTemplate method.
        	/// </summary>
        	/// <remarks>
        	/// This method is called 
        	/// - each time a new visual tree is loaded for the current control type
        	/// - one time directly after the control is instanciated
        	/// </remarks>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Refreshes the loading state once template parts exist; PrepareCollectionControls
            // calls it again after each collection rebuild.
            UpdateLoadingState();
        }

        /// <summary>
        /// Handles the TypedInterfaceChanged event.
        /// </summary>
        /// <param name="refOldValue">
        /// The previous value associated with the event.
        /// </param>
        /// <param name="refNewValue">
        /// The new value associated with the event.
        /// </param>
        protected override void OnTypedInterfaceChanged(T refOldValue, T refNewValue)
        {
            if (refOldValue != null)
            {
                // Detached before the new interface is attached so one control never listens to
                // two interfaces at once.
                refOldValue.ContainerContentRelationChanged -= OnContainerContentRelationChanged;
            }

            // Clearing first forces OnCollectionChanged to run even when the new interface exposes
            // the same Collection instance, so controls are always rebuilt for the new interface.
            SetCollection(null);
            if (refNewValue != null)
            {
                SetCollection(refNewValue.Collection);
            }

            // Runs after Collection is set, so base handling already sees the new Collection.
            base.OnTypedInterfaceChanged(refOldValue, refNewValue);

            if (refNewValue != null)
            {
                refNewValue.ContainerContentRelationChanged += OnContainerContentRelationChanged;
            }
        }

        /// <summary>
        /// Called when the view model's containment relation changes.
        /// </summary>
        protected virtual void OnContainerContentRelationChanged(object sender, IFWPropertyChangedEventArgs<ContainerContentRelations> args)
        {
        }

        /// <summary>
        /// Occurs when the Collection dependency property value has changed. 
        /// This row is a pure convenient, because dependency properties already have their internal support for property changed events.
        /// </summary>
        protected virtual void OnCollectionChanged(IFWCollectionVM refOldValue, IFWCollectionVM refNewValue)
        {
            if (refOldValue != null)
            {
                // Unsubscribe everything from the old collection before RemoveReference, so no
                // handler fires into this control after it releases its reference.
                refOldValue.UpdateControlForItemRequested -= OnUpdateControlForItemRequested;

                if (refOldValue.CollectionView != null)
                    UnbindFromCollectionViewEvents(refOldValue.CollectionView);

                // Removed unconditionally because it was only added when CollectionView was null;
                // removing a handler that was never added has no effect.
                refOldValue.CollectionViewChanged -= OnCollectionViewChanged;

                refOldValue.RemoveReference();
            }

            if (refNewValue != null)
            {
                // Paired with RemoveReference on the old value; each collection assigned here
                // holds exactly one reference from this control until replaced.
                refNewValue.AddReference();

                // When the CollectionView does not exist yet, wait for CollectionViewChanged and
                // bind then; in that case the loading image built below stays null until the view
                // arrives.
                if (refNewValue.CollectionView != null)
                    BindToCollectionViewEvents(refNewValue.CollectionView);
                else
                    refNewValue.CollectionViewChanged += OnCollectionViewChanged;

                // Must run before controls are rebuilt below so the first loading placeholders use
                // the new collection's image.
                CreateItemLoadingBitmapImage();

                refNewValue.UpdateControlForItemRequested += OnUpdateControlForItemRequested;

            }

            // Old controls are released before new ones are prepared; this also runs when the new
            // value is null, leaving CollectionControls empty.
            CleanUpCollectionControls();
            PrepareCollectionControls();

            InitializeCollectionVirtualizationProperties();
        }

        /// <summary>
        /// Creates a loading image for this instance based of the pl_root.CollectionView.ItemLoadingImage contained inside the 
        /// interface VM.
        /// </summary>
        protected void CreateItemLoadingBitmapImage()
        {
            // Reset first so a collection without ItemLoadingImage falls back to the default image
            // instead of keeping the previous collection's one.
            m_refItemLoadingBitmapImage = null;

            if (Collection != null
                && Collection.CollectionView != null
                && !String.IsNullOrEmpty(Collection.CollectionView.ItemLoadingImage))
            {
                m_refItemLoadingBitmapImage = new BitmapImage();
                m_refItemLoadingBitmapImage.BeginInit();
                // OnLoad reads the whole file during EndInit, which Freeze requires; without it
                // Freeze would fail on a still-downloading image.
                m_refItemLoadingBitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                // RelativeOrAbsolute accepts both pack URIs and relative paths; a malformed string
                // throws UriFormatException here.
                m_refItemLoadingBitmapImage.UriSource = new Uri(Collection.CollectionView.ItemLoadingImage, UriKind.RelativeOrAbsolute);
                m_refItemLoadingBitmapImage.EndInit();
                // Frozen so one bitmap can be shared by every placeholder and used across threads
                // without copies.
                m_refItemLoadingBitmapImage.Freeze();
            }
        }
        /// <summary>
        /// Creates the default loading image used when no ItemLoadingImage is specified.
        /// </summary>       
        protected void CreateDefaultLoadingBitmapImage()
        {
            m_refDefaultItemLoadingBitmapImage = new BitmapImage();
            m_refDefaultItemLoadingBitmapImage.BeginInit();
            m_refDefaultItemLoadingBitmapImage.CacheOption = BitmapCacheOption.OnLoad;
            m_refDefaultItemLoadingBitmapImage.UriSource = new Uri("pack://application:,,,/SellaNexAssets031;Component/Resources/Bitmaps/black.png", UriKind.RelativeOrAbsolute);
            m_refDefaultItemLoadingBitmapImage.EndInit();
            m_refDefaultItemLoadingBitmapImage.Freeze();
        }

        /// <summary>
        /// Handles a change of the CollectionControls property by raising the CollectionControlsChanged event.
        /// </summary>
        protected virtual void OnCollectionControlsChanged(IFWObservableCollection<Control> refOldValue, IFWObservableCollection<Control> refNewValue)
        {
            RaiseCollectionControlsChanged(refOldValue, refNewValue);
        }

        /// <summary>
        /// Handles a change of the Collection.CollectionView by rebinding its events and updating the loading image.
        /// </summary>
        protected virtual void OnCollectionViewChanged(object sender, IFWPropertyChangedEventArgs<IFWCollectionViewVM> args)
        {
            // Both calls accept null, so a view appearing for the first time or disappearing is
            // handled the same way.
            UnbindFromCollectionViewEvents(args.OldValue);
            BindToCollectionViewEvents(args.NewValue);

            // Update loading bitmap
            CreateItemLoadingBitmapImage();
        }

        /// <summary>
        /// Binds to the Collection.CollectionView events. Default implementation only bind for the ItemLoadingImage event.
        /// </summary>
        /// <param name="refCollectionViewVM">
        /// The collection view VM to which to bind.
        /// </param>
        protected virtual void BindToCollectionViewEvents(IFWCollectionViewVM refCollectionViewVM)
        {
            if (refCollectionViewVM != null)
            {
                refCollectionViewVM.ItemLoadingImageChanged += OnCollectionViewVMItemLoadingImageChanged;
            }
        }

        /// <summary>
        /// Unbinds from the Collection.CollectionView events. Default implementation only unbind for the ItemLoadingImage event.
        /// </summary>
        /// <param name="refCollectionViewVM">
        /// The collection view VM to which to unbind.
        /// </param>
        protected virtual void UnbindFromCollectionViewEvents(IFWCollectionViewVM refCollectionViewVM)
        {
            if (refCollectionViewVM != null)
            {
                refCollectionViewVM.ItemLoadingImageChanged -= OnCollectionViewVMItemLoadingImageChanged;
            }
        }

        /// <summary>
        /// Handles the event raised when the ItemLoadingImage of the Collection.CollectionView has changed.
        /// </summary>
        /// <param name="sender">
        /// The sender of the event.
        /// </param>
        /// <param name="args">
        /// The arguments of the event.
        /// </param>
        protected virtual void OnCollectionViewVMItemLoadingImageChanged(object sender, IFWPropertyChangedEventArgs<string> args)
        {
            CreateItemLoadingBitmapImage();
        }

        /// <summary>
        /// Creates the container control with appropriate size for a specified item.
        /// </summary>
        /// <param name="refSource">
        /// The source collection item.
        /// </param>
        /// <returns>
        /// The newly created control.
        /// </returns>
        protected IIFWContainerControl CreateControlForLoadedCollectionItem(IFWCollectionRealizedItemVM refSource)
        {
            // Null means no control: disposed items and items without a Visual are skipped, so
            // callers must accept a null result.
            if (refSource.HasBeenDisposed || refSource.Visual == null) 
                return null;

            if (Collection != null)
                refSource.Visual.Priority = IFWDispatcherPriority.DecreasePriority(Collection.Priority);

            refSource.Visual.CurrentRendererContext = "WPF 2D";

            IIFWViewControlsLibrary refViewControlLibrary = this.ServicesLocator.Resolve<IIFWViewControlsLibrary>();
            // The library may return null when no WPF 2D view control exists for the interface;
            // the assignments below are then skipped and null is returned.
            IIFWContainerControl refControl = (IIFWContainerControl)refViewControlLibrary.CreateViewControl(refSource.Visual.ContainerInterface, "WPF 2D");

            if (refControl != null)
            {
                refControl.Interface = refSource.Visual.ContainerInterface;
                refControl.ContainerInterface = refSource.Visual.ContainerInterface;

                // The created control shares this control's ServicesLocator so its own resolves
                // reach the same services.
                refControl.ServicesLocator = this.ServicesLocator;
            }

            return refControl;
        }

        /// <summary>
        /// Creates the control for a Loading item.
        /// </summary>
        /// <returns>
        /// The newly created control.
        /// </returns>
        public virtual Control CreateControlForLoadingItem()
        {
            ContentControl refControl = new ContentControl();

            // With ShowItemLoadingImage false, or no collection or view, the placeholder is an
            // empty ContentControl that still takes a slot in the collection.
            if (Collection != null && Collection.CollectionView != null &&  Collection.CollectionView.ShowItemLoadingImage)
            {
                BitmapImage refBitmapImage = m_refItemLoadingBitmapImage;
                if (refBitmapImage == null)
                {
                    refBitmapImage = m_refDefaultItemLoadingBitmapImage;
                    // The dimmed opacity applies only to the default image; for example with the
                    // default 0.2 the black placeholder shows at 20 percent.
                    refControl.Opacity = DefaultItemLoadingOpacity;
                }

                refControl.Content = new Image
                {
                    Source = refBitmapImage,
                    Stretch = ItemLoadingStretch
                };
            }

            return refControl;
        }

        /// <summary>
        /// Cleans up an element that was existing in the CollectionControls collection.
        /// </summary>
        /// <param name="refElement">
        /// The element to clean up.
        /// </param>
        protected void CleanupCollectionControl(Control refElement)
        {
            // Subclass hook runs before release so it still sees the control in its live state.
            HandleCollectionControlRemoved(refElement);

            if (refElement is IIFWContainerControl)
            {
                var refContainerControl = ((IIFWContainerControl)refElement);

                // Only container controls came from the view-controls library, so only they are
                // handed back; loading placeholders are simply dropped.
                this.ServicesLocator.Resolve<IIFWViewControlsLibrary>().ReleaseViewControl(refContainerControl);
            }
        }

        /// <summary>
        /// Handle a collection control that was just created.
        /// </summary>
        /// <param name="refControl">
        /// The created collection control.
        /// </param>
        protected virtual void HandleCollectionControlCreated(Control refControl)
        {

        }

        /// <summary>
        /// Handle a collection control that is about to be removed.
        /// </summary>
        /// <param name="refControl">
        /// The control to remove.
        /// </param>
        protected virtual void HandleCollectionControlRemoved(Control refControl)
        {

        }

        /// <summary>
        /// Cleans up controls in CollectionControls collection.
        /// </summary>
        protected virtual void CleanUpCollectionControls()
        {
            if (CollectionControls != null)
            {
                // Setting null raises CollectionControlsChanged with the old list, letting
                // listeners detach from it.
                SetCollectionControls(null);
            }
        }

        /// <summary>
        /// Occurs when the visibility of this control is changed.
        /// </summary>
        /// <param name="sender">
        /// The object that raises the event.
        /// </param>
        /// <param name="e">
        /// <see cref="DependencyPropertyChangedEventArgs" /> that contain the event data.
        /// </param>
        protected virtual void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {

        }
        #region Overrides of IFWAbstractViewControl

        /// <summary>
        /// Releases all the resources used by this view control.
        /// </summary>
        public override void Dispose()
        {

            // Controls are released before the base dispose, which may tear down the
            // ServicesLocator used to release them.
            CleanUpCollectionControls();

            IsVisibleChanged -= OnIsVisibleChanged;

            m_refItemLoadingBitmapImage = null;
            m_refDefaultItemLoadingBitmapImage = null;

            base.Dispose();
        }
        #endregion
    }
}
