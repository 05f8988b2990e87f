using SellaNex.Common;
using System;
using SellaNex.Assets.Common;
using SellaNex.Assets.Features.AssetViews;
using SellaNex.Assets.Containers;
using SellaNex.Assets.Contracts.Medias;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.Attributes;
using SellaNex.Assets.Attributes;
using SellaNex.Assets.AssetViews;
using SellaNex.Assets.Annotations;
using SellaNex.Assets.Libraries;


namespace SellaNex.Assets.Medias.AssetViews
{
    public partial class IFWExperienceStyleAssetViewVM : IFWAssetViewVM<IIFWExperienceStyleAssetContract>, IIFWControlsBarAssetView, IIFWAnnotateConfigurableAssetView, IIFWToolAssetView
    {
        #region Properties
        /// <summary>
        /// Preset stroke used as the first entry of AvailableStrokes. The image is loaded by pack
        /// URI from the IFWControls assembly, so that assembly must be available at run time.
        /// </summary>
        private IFWStrokeInfo m_refPenStroke = new IFWStrokeInfo(5, 5, 1.0, "pack://application:,,,/IFWControls;Component/Resources/Bitmaps/Annotations/pt1.png", false);
        /// <summary>
        /// Second preset in AvailableStrokes.
        /// </summary>
        private IFWStrokeInfo m_refHighlighterStroke = new IFWStrokeInfo(12, 12, 0.7, "pack://application:,,,/IFWControls;Component/Resources/Bitmaps/Annotations/pt2.png", true);
        /// <summary>
        /// Third preset in AvailableStrokes.
        /// </summary>
        private IFWStrokeInfo m_refBrushLightStroke = new IFWStrokeInfo(20, 20, 0.7, "pack://application:,,,/IFWControls;Component/Resources/Bitmaps/Annotations/pt3.png", true);
        /// <summary>
        /// Fourth preset in AvailableStrokes, the largest of the four sizes.
        /// </summary>
        private IFWStrokeInfo m_refBrushLargeStroke = new IFWStrokeInfo(30, 30, 0.7, "pack://application:,,,/IFWControls;Component/Resources/Bitmaps/Annotations/pt4.png", true);
        #endregion

        #region Fields
        protected bool m_refShowContainerButtons = true;
        protected double m_refToolButtonsRadius = 5.0;
        /// <summary>
        /// Colours are ARGB hex strings. 7F is alpha 127 of 255, so these are black at about 50%
        /// opacity.
        /// </summary>
        protected IFWColor m_refToolButtonsFillColor = new IFWColor("#7F000000");
        protected IFWColor m_refToolButtonsOutlineColor = new IFWColor("#7F000000");
        /// <summary>
        /// B2 is alpha 178 of 255, about 70% opacity.
        /// </summary>
        protected IFWColor m_refToolButtonsActivatedColor = new IFWColor("#B2DEDEDE");
        protected IFWColor m_refToolButtonsPressedColor = new IFWColor("#7F000000");
        protected bool m_refShowToolButtons = true;
        protected bool m_refShowDrawingLabel = true;
        /// <summary>
        /// The labels default to the shared constants in IFWAnnotationConfiguration, so every view
        /// that keeps the default shows the same text.
        /// </summary>
        protected string m_refDrawingLabel = IFWAnnotationConfiguration.DRAWING_LABEL;
        protected string m_refEraseAllLabel = IFWAnnotationConfiguration.ERASE_ALL_LABEL;
        protected IFWColor m_refStrokeColor = new IFWColor("#FF000000");
        protected double m_refStrokeWidth = 1.0;
        protected IFWInkEditingMode m_refEditingMode = IFWInkEditingMode.Ink;
        /// <summary>
        /// 40 is alpha 64 of 255, white at about 25% opacity.
        /// </summary>
        protected IFWColor m_refAnnotationVeilColor = new IFWColor("#40FFFFFF");

        protected double m_refControlsRadius = 10.0;
        /// <summary>
        /// 99 is alpha 153 of 255, black at 60% opacity.
        /// </summary>
        protected IFWColor m_refControlsFillColor = new IFWColor("#99000000");
        protected IFWColor m_refControlsOutlineColor = new IFWColor("#FF000000");
        protected IFWColor m_refTrackingBarFontColor = new IFWColor("#FFFFFFFF");
        protected bool m_refShowControls = true;
        protected bool m_refShowControlsButtons = true;
        /// <summary>
        /// FF alpha makes the simulated background fully opaque by default.
        /// </summary>
        protected IFWColor m_refSimulatedBackgroundColor = new IFWColor("#FFE8E8E8");
        protected bool m_refAreButtonsChecked = true;
        #endregion

        #region Constructors

        public IFWExperienceStyleAssetViewVM()
            : base()
        {
            // Views of this type start with the tool activated.
            IsToolActivated = true;
            // These four presets are the only strokes offered for annotation on this view, in this
            // order.
            AnnotationConfiguration = new IFWAssetAnnotationConfiguration(this, true)
            {
                AvailableStrokes = new IFWStrokeInfoCollection()
                {
                    m_refPenStroke,
                    m_refHighlighterStroke,
                    m_refBrushLightStroke,
                    m_refBrushLargeStroke
                }
            };

            // Passing null applies the colours with no container, so the tool buttons have defined
            // colours before any container is attached.
            UpdateColorsForBinding(null);
        }

        #endregion

        #region PropertyChangedEvents

        public event IFWPropertyChangedEventHandler<Uri> RefreshButtonIconChanged;

        protected void RaiseRefreshButtonIconChanged(Uri refOldValue, Uri refNewValue)
        {
            // Handlers are checked for null before invoking, so raising with no subscribers is a
            // no-op.
            if (RefreshButtonIconChanged != null)
            {
                RefreshButtonIconChanged(this, new IFWPropertyChangedEventArgs<Uri>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateRefreshButtonIconChange(Uri refOldValue, Uri refRequestedValue)
        {
            // System.Uri overloads ==, so an equal URI in a new instance counts as no change, and
            // so does null replacing null. Either way nothing is stored or raised.
            return (refOldValue != refRequestedValue);
        }

        protected virtual void HandleRefreshButtonIconChanged(Uri refOldValue, Uri refNewValue)
        {
        }

        /// <summary>
        /// IsBrowsable = true and the Iconography role list this property with the Controls icons
        /// in the composer.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposerAttribute(Description = "Indicates stop loading button icon", DisplayedName = "Stop loading",
            Category = "Controls", Role = SellaNex.SystemCore.Reflection.IFWComposerResourceRole.Iconography, IsBrowsable = true)]
        public Uri StopLoadingButtonIcon
        {
            get { return m_refStopLoadingButtonIcon; }
            set
            {
                Uri refOldValue = m_refStopLoadingButtonIcon;
                // Validate, then store, then Handle, then notify, then raise. Overrides of Handle
                // see the new field value before bindings refresh, and typed subscribers get both
                // the old and new values last.
                if (this.ValidateStopLoadingButtonIconChange(refOldValue, value))
                {
                    m_refStopLoadingButtonIcon = value;
                    this.HandleStopLoadingButtonIconChanged(refOldValue, m_refStopLoadingButtonIcon);
                    this.NotifyPropertyChanged("StopLoadingButtonIcon");
                    this.RaiseStopLoadingButtonIconChanged(refOldValue, m_refStopLoadingButtonIcon);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<Uri> StopLoadingButtonIconChanged;

        protected void RaiseStopLoadingButtonIconChanged(Uri refOldValue, Uri refNewValue)
        {
            if (StopLoadingButtonIconChanged != null)
            {
                StopLoadingButtonIconChanged(this, new IFWPropertyChangedEventArgs<Uri>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateStopLoadingButtonIconChange(Uri refOldValue, Uri refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }

        protected virtual void HandleStopLoadingButtonIconChanged(Uri refOldValue, Uri refNewValue)
        {
        }

        [IFWViewModelInterfaceProperty]
        [IFWComposerAttribute(Description = "Indicates navigation icon", DisplayedName = "Navigation",
            Category = "Controls", Role = SellaNex.SystemCore.Reflection.IFWComposerResourceRole.Iconography, IsBrowsable = true)]
        public Uri NavigationIcon
        {
            get { return m_refNavigationIcon; }
            set
            {
                Uri refOldValue = m_refNavigationIcon;
                if (this.ValidateNavigationIconChange(refOldValue, value))
                {
                    m_refNavigationIcon = value;
                    this.HandleNavigationIconChanged(refOldValue, m_refNavigationIcon);
                    this.NotifyPropertyChanged("NavigationIcon");
                    this.RaiseNavigationIconChanged(refOldValue, m_refNavigationIcon);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<Uri> NavigationIconChanged;

        protected void RaiseNavigationIconChanged(Uri refOldValue, Uri refNewValue)
        {
            if (NavigationIconChanged != null)
            {
                NavigationIconChanged(this, new IFWPropertyChangedEventArgs<Uri>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateNavigationIconChange(Uri refOldValue, Uri refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }

        protected virtual void HandleNavigationIconChanged(Uri refOldValue, Uri refNewValue)
        {
        }

        [IFWViewModelInterfaceProperty]
        [IFWComposerAttribute(Description = "Indicates reset button icon", DisplayedName = "Reset 3D",
            Category = "Controls", Role = SellaNex.SystemCore.Reflection.IFWComposerResourceRole.Iconography, IsBrowsable = true)]
        public Uri ResetButtonIcon
        {
            get { return m_refResetButtonIcon; }
            set
            {
                Uri refOldValue = m_refResetButtonIcon;
                if (this.ValidateResetButtonIconChange(refOldValue, value))
                {
                    m_refResetButtonIcon = value;
                    this.HandleResetButtonIconChanged(refOldValue, m_refResetButtonIcon);
                    this.NotifyPropertyChanged("ResetButtonIcon");
                    this.RaiseResetButtonIconChanged(refOldValue, m_refResetButtonIcon);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<Uri> ResetButtonIconChanged;

        protected void RaiseResetButtonIconChanged(Uri refOldValue, Uri refNewValue)
        {
            if (ResetButtonIconChanged != null)
            {
                ResetButtonIconChanged(this, new IFWPropertyChangedEventArgs<Uri>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateResetButtonIconChange(Uri refOldValue, Uri refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }

        protected virtual void HandleResetButtonIconChanged(Uri refOldValue, Uri refNewValue)
        {
        }

        [IFWViewModelInterfaceProperty]
        [IFWComposerAttribute(DisplayedName = "Show controls", IsBrowsable = true, Category = "Controls")]
        public bool ShowControls
        {
            get
            {
                return m_refShowControls;
            }
            set
            {
                bool refOldValue = m_refShowControls;
                // Unlike the icon properties, this setter has no overridable Validate or Handle
                // hook. Setting the current value is a no-op and raises nothing.
                if (m_refShowControls != value)
                {
                    m_refShowControls = value;
                    this.NotifyPropertyChanged("ShowControls");
                    this.RaiseShowControlsChanged(refOldValue, m_refShowControls);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<bool> ShowControlsChanged;

        protected void RaiseShowControlsChanged(bool refOldValue, bool refNewValue)
        {
            if (ShowControlsChanged != null)
            {
                ShowControlsChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// IsBrowsable = false keeps this flag out of the composer, so it changes only through code
        /// or bindings.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposerAttribute(DisplayedName = "Show control buttons", IsBrowsable = false)]
        public bool ShowControlsButtons
        {
            get
            {
                return m_refShowControlsButtons;
            }
            set
            {
                bool refOldValue = m_refShowControlsButtons;
                if (m_refShowControlsButtons != value)
                {
                    m_refShowControlsButtons = value;
                    this.NotifyPropertyChanged("ShowControlsButtons");
                    this.RaiseShowControlsButtonsChanged(refOldValue, m_refShowControlsButtons);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<bool> ShowControlsButtonsChanged;

        protected void RaiseShowControlsButtonsChanged(bool refOldValue, bool refNewValue)
        {
            if (ShowControlsButtonsChanged != null)
            {
                ShowControlsButtonsChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        [IFWViewModelInterfaceProperty]
        [IFWComposerAttribute(DisplayedName = "Simulate background color", IsBrowsable = true, Category = "Appearance", SubCategory = "Background color")]
        public IFWColor SimulatedBackgroundColor
        {
            get
            {
                return m_refSimulatedBackgroundColor;
            }
            set
            {
                IFWColor refOldValue = m_refSimulatedBackgroundColor;
                // Assigning a colour equal to the current one, by IFWColor's != operator, raises
                // neither PropertyChanged nor SimulatedBackgroundColorChanged.
                if (m_refSimulatedBackgroundColor != value)
                {
                    m_refSimulatedBackgroundColor = value;
                    this.NotifyPropertyChanged("SimulatedBackgroundColor");
                    this.RaiseSimulatedBackgroundColorChanged(refOldValue, m_refSimulatedBackgroundColor);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<IFWColor> SimulatedBackgroundColorChanged;

        protected void RaiseSimulatedBackgroundColorChanged(IFWColor refOldValue, IFWColor refNewValue)
        {
            if (SimulatedBackgroundColorChanged != null)
            {
                SimulatedBackgroundColorChanged(this, new IFWPropertyChangedEventArgs<IFWColor>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Also hidden from the composer. It is still raised as a view model interface property.
        /// </summary>
        [IFWComposerAttribute(DisplayedName = "Are buttons checked", IsBrowsable = false)]
        [IFWViewModelInterfaceProperty]
        public bool AreButtonsChecked
        {
            get
            {
                return m_refAreButtonsChecked;
            }
            set
            {
                bool refOldValue = m_refAreButtonsChecked;
                // This flag defaults to true, so buttons start checked unless a setter changes it.
                if (m_refAreButtonsChecked != value)
                {
                    m_refAreButtonsChecked = value;
                    this.NotifyPropertyChanged("AreButtonsChecked");
                    this.RaiseAreButtonsCheckedChanged(refOldValue, m_refAreButtonsChecked);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<bool> AreButtonsCheckedChanged;

        protected void RaiseAreButtonsCheckedChanged(bool refOldValue, bool refNewValue)
        {
            if (AreButtonsCheckedChanged != null)
            {
                AreButtonsCheckedChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }
        #endregion
        #region Containers
        private void OnContainerInterfaceChanged(object sender, IFWPropertyChangedEventArgs<IFWContainerVM> args)
        {
            // The old container is detached before the new one is attached, so a replaced
            // container stops driving this view's button colours and is not left holding handlers
            // that point back to this view model.
            if(args.OldValue is IFWPinnableScatterViewContainerVM)
            {
                (args.OldValue as IFWPinnableScatterViewContainerVM).DisplayButtonsFillColorChanged -= new IFWPropertyChangedEventHandler<IFWColor>(OnContainerVMDisplayButtonsFillColorChanged);
                (args.OldValue as IFWPinnableScatterViewContainerVM).DisplayButtonsOutlineColorChanged -= new IFWPropertyChangedEventHandler<IFWColor>(OnContainerVMDisplayButtonsOutlineColorChanged);
                (args.OldValue as IFWPinnableScatterViewContainerVM).DisplayButtonsPressedColorChanged -= new IFWPropertyChangedEventHandler<IFWColor>(OnContainerVMDisplayButtonsPressedColorChanged);
                (args.OldValue as IFWPinnableScatterViewContainerVM).DisplayButtonsCheckedColorChanged -= new IFWPropertyChangedEventHandler<IFWColor>(OnContainerVMDisplayButtonsCheckedColorChanged);
            }
            // Only IFWPinnableScatterViewContainerVM raises the button colour events. With any
            // other container, or null, nothing is subscribed and the colours stay as they were
            // last set.
            if(args.NewValue is IFWPinnableScatterViewContainerVM)
            {
                (args.NewValue as IFWPinnableScatterViewContainerVM).DisplayButtonsFillColorChanged += new IFWPropertyChangedEventHandler<IFWColor>(OnContainerVMDisplayButtonsFillColorChanged);
                (args.NewValue as IFWPinnableScatterViewContainerVM).DisplayButtonsOutlineColorChanged += new IFWPropertyChangedEventHandler<IFWColor>(OnContainerVMDisplayButtonsOutlineColorChanged);
                (args.NewValue as IFWPinnableScatterViewContainerVM).DisplayButtonsPressedColorChanged += new IFWPropertyChangedEventHandler<IFWColor>(OnContainerVMDisplayButtonsPressedColorChanged);
                (args.NewValue as IFWPinnableScatterViewContainerVM).DisplayButtonsCheckedColorChanged += new IFWPropertyChangedEventHandler<IFWColor>(OnContainerVMDisplayButtonsCheckedColorChanged);
                // The subscriptions only report later changes, so the new container's current
                // colours are applied once here when it is attached.
                UpdateColorsForBinding(args.NewValue as IFWPinnableScatterViewContainerVM);
            }
        }

        private void OnContainerVMDisplayButtonsOutlineColorChanged(object sender, IFWPropertyChangedEventArgs<IFWColor> args)
        {
            // The sender is cast with 'as'. A sender of another type arrives as null, which takes
            // the same path as the constructor's call.
            UpdateColorsForBinding(sender as SellaNex.Assets.Containers.IFWPinnableScatterViewContainerVM);
        }

        private void OnContainerVMDisplayButtonsFillColorChanged(object sender, IFWPropertyChangedEventArgs<IFWColor> args)
        {
            UpdateColorsForBinding(sender as SellaNex.Assets.Containers.IFWPinnableScatterViewContainerVM);
        }

        #endregion
    }
}
