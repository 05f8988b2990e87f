#pragma warning disable 67

using System.ComponentModel.Composition;
using SellaNex.Assets.Contracts.Medias;
using SellaNex.Assets.Features.AssetViews;
using SellaNex.Maths;
using SellaNex.Common;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.SystemCore;
using SellaNex.Assets;
using SellaNex.Attributes;
using SellaNex.Assets.Attributes;
using SellaNex.Assets.AssetViews;

namespace SellaNex.Assets.Medias.AssetViews
{
    public partial class IFWExperienceStyleAssetViewVM : IFWAssetViewVM<IIFWExperienceStyleAssetContract>, IIFWControlsBarAssetView, IIFWAnnotateConfigurableAssetView, IIFWToolAssetView
    {
        #region Properties

        #region IIFWToolAssetView Members

        /// <summary>
        /// Gets or sets the IsToolActivated.
        /// </summary>
        public bool IsToolActivated
        {
            get
            {
                return m_refIsToolActivated;
            }
            set
            {
                var refOldValue = m_refIsToolActivated;
                // The setters in this class run in a fixed order: validate, store, run the Handle
                // hook, send NotifyPropertyChanged, then raise the typed event. Because the field
                // is stored first, the hook and both notifications all read the new value. A false
                // result from the Validate method stops the whole sequence, so nothing is stored
                // or raised.
                if (ValidateIsToolActivatedChange(refOldValue, value))
                {
                    m_refIsToolActivated = value;
                    // This hook runs before any listener hears of the change. An override can
                    // therefore set up state that PropertyChanged and IsToolActivatedChanged
                    // handlers will rely on.
                    HandleIsToolActivatedChanged(refOldValue, m_refIsToolActivated);
                    NotifyPropertyChanged("IsToolActivated");
                    RaiseIsToolActivatedChanged(refOldValue, m_refIsToolActivated);
                }
            }
        }

        /// <summary>
        /// Occurs when [IsToolActivated changed].
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> IsToolActivatedChanged;

        /// <summary>
        /// Raises the <see cref="IsToolActivatedChanged"/> event.
        /// </summary>
        protected void RaiseIsToolActivatedChanged(bool refOldValue, bool refNewValue)
        {
            // Each Raise method checks for null because the event has no handlers until someone
            // subscribes. Without the check, raising with no subscribers would throw a
            // NullReferenceException.
            if (IsToolActivatedChanged != null)
            {
                IsToolActivatedChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Validates a IsToolActivated change. Default behavior is if (OldValue != Value).
        /// </summary>
        protected virtual bool ValidateIsToolActivatedChange(bool refOldValue, bool refRequestedValue)
        {
            // Setting the current value again is a no-op, so listeners never get an event where
            // the old and new values are the same. An override that returns true for equal values
            // would raise events with no real change.
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Handles the IsToolActivated changed.
        /// </summary>
        protected virtual void HandleIsToolActivatedChanged(bool refOldValue, bool refNewValue)
        {
        }

        #endregion
        /// <summary>
        /// Gets or sets the AnnotationVeilColor.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Drawing mode mask", IsBrowsable = true, Category = "Tools", SubCategory = "Drawing tools", Description = "Indicates mask color when drawing mode is on")]
        public IFWColor AnnotationVeilColor
        {
            get
            {
                return m_refAnnotationVeilColor;
            }
            set
            {
                var refOldValue = m_refAnnotationVeilColor;
                // Whether an equal color counts as a change depends on how IFWColor defines !=.
                // Two distinct instances with the same channels may or may not pass this check.
                if (ValidateAnnotationVeilColorChange(refOldValue, value))
                {
                    m_refAnnotationVeilColor = value;
                    HandleAnnotationVeilColorChanged(refOldValue, m_refAnnotationVeilColor);
                    NotifyPropertyChanged("AnnotationVeilColor");
                    RaiseAnnotationVeilColorChanged(refOldValue, m_refAnnotationVeilColor);
                }
            }
        }

        /// <summary>
        /// Occurs when [AnnotationVeilColor changed].
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWColor> AnnotationVeilColorChanged;

        /// <summary>
        /// Raises the <see cref="AnnotationVeilColorChanged"/> event.
        /// </summary>
        protected void RaiseAnnotationVeilColorChanged(IFWColor refOldValue, IFWColor refNewValue)
        {
            if (AnnotationVeilColorChanged != null)
            {
                AnnotationVeilColorChanged(this, new IFWPropertyChangedEventArgs<IFWColor>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Validates a AnnotationVeilColor change. Default behavior is if (OldValue != Value).
        /// </summary>
        protected virtual bool ValidateAnnotationVeilColorChange(IFWColor refOldValue, IFWColor refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Handles the AnnotationVeilColor changed.
        /// </summary>
        protected virtual void HandleAnnotationVeilColorChanged(IFWColor refOldValue, IFWColor refNewValue)
        {
        }

        #region IIFWAnnotateConfigurableAssetView Members

        /// <summary>
        /// Gets or sets the AnnotationConfiguration.
        /// </summary>
        public IFWAssetAnnotationConfiguration AnnotationConfiguration
        {
            get
            {
                return m_refAnnotationConfiguration;
            }
            // The setter is protected, so only this class or a subclass can swap the
            // configuration. Bindings and the composer can read it but cannot replace it.
            protected set
            {
                var refOldValue = m_refAnnotationConfiguration;
                // This check also protects the reference counts. Assigning the same instance again
                // is rejected here, so Handle never releases and re-adds the same object.
                if (ValidateAnnotationConfigurationChange(refOldValue, value))
                {
                    m_refAnnotationConfiguration = value;
                    // The reference counts change before any listener is told. A handler that
                    // reads AnnotationConfiguration will find the new instance already holding its
                    // reference.
                    HandleAnnotationConfigurationChanged(refOldValue, m_refAnnotationConfiguration);
                    NotifyPropertyChanged("AnnotationConfiguration");
                    RaiseAnnotationConfigurationChanged(refOldValue, m_refAnnotationConfiguration);
                }
            }
        }

        /// <summary>
        /// Occurs when [AnnotationConfiguration changed].
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWAssetAnnotationConfiguration> AnnotationConfigurationChanged;

        /// <summary>
        /// Raises the <see cref="AnnotationConfigurationChanged"/> event.
        /// </summary>
        protected void RaiseAnnotationConfigurationChanged(IFWAssetAnnotationConfiguration refOldValue, IFWAssetAnnotationConfiguration refNewValue)
        {
            if (AnnotationConfigurationChanged != null)
            {
                AnnotationConfigurationChanged(this, new IFWPropertyChangedEventArgs<IFWAssetAnnotationConfiguration>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Validates a AnnotationConfiguration change. Default behavior is if (OldValue != Value).
        /// </summary>
        protected virtual bool ValidateAnnotationConfigurationChange(IFWAssetAnnotationConfiguration refOldValue, IFWAssetAnnotationConfiguration refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }


        /// <summary>
        /// Handles the AnnotationConfiguration changed.
        /// </summary>
        protected virtual void HandleAnnotationConfigurationChanged(IFWAssetAnnotationConfiguration refOldValue, IFWAssetAnnotationConfiguration refNewValue)
        {
            // The view model owns one reference to whichever configuration it holds. The old
            // instance gives up that reference before the new one takes its own. A null on either
            // side is skipped, so assigning the first configuration, or clearing to null, touches
            // only one counter.
            if (refOldValue != null)
            {
                // An override that skips base.HandleAnnotationConfigurationChanged drops this
                // bookkeeping. The old instance keeps an extra reference and the new one never
                // gets one.
                refOldValue.RemoveReference();
            }

            if (refNewValue != null)
            {
                refNewValue.AddReference();
            }
        }

        #region Events

        /// <summary>
        /// Occurs when [DrawingModeActivated].
        /// </summary>
        public event IFWTreeEventHandler DrawingModeActivated
        {
            add
            {
                // This event keeps no delegate field. Handlers are registered against
                // DrawingModeActivatedTreeEvent through the tree event mechanism, so removal must
                // go through the same path.
                AddTreeEventHandler(DrawingModeActivatedTreeEvent, value);
            }
            remove
            {
                RemoveTreeEventHandler(DrawingModeActivatedTreeEvent, value);
            }
        }

        /// <summary>
        /// Raises the <see cref="DrawingModeActivated"/> event.
        /// </summary>
        protected void RaiseDrawingModeActivated()
        {
            // The event is raised through the tree with this view model as the source. It does not
            // call a local delegate, so subscribers elsewhere in the tree can receive it.
            RaiseEvent(new IFWTreeEventArgs(DrawingModeActivatedTreeEvent, this));
        }

        /// <summary>
        /// Occurs when [DrawingModeDeactivated].
        /// </summary>
        public event IFWTreeEventHandler DrawingModeDeactivated
        {
            add
            {
                AddTreeEventHandler(DrawingModeDeactivatedTreeEvent, value);
            }
            remove
            {
                RemoveTreeEventHandler(DrawingModeDeactivatedTreeEvent, value);
            }
        }

        /// <summary>
        /// Raises the <see cref="DrawingModeDeactivated"/> event.
        /// </summary>
        protected void RaiseDrawingModeDeactivated()
        {
            RaiseEvent(new IFWTreeEventArgs(DrawingModeDeactivatedTreeEvent, this));
        }

        #endregion

        [IFWComposer(Category = "Drawing", SubCategory = "Drawing", Family = " ", DisplayedName = "Turn Drawing Mode on", Description = "Turn Drawing Mode on.", IsBrowsable = true)]
        [IFWViewModelInterfaceMethod(Description = "Turn Drawing Mode on.")]
        public void TurnDrawingModeOn()
        {
            // Each drawing command does nothing when no configuration is set. The call returns
            // with no error and no event, so a command issued before a configuration is assigned
            // is lost.
            if (AnnotationConfiguration != null)
            {
                AnnotationConfiguration.TurnDrawingModeOn();
            }
        }

        [IFWComposer(Category = "Drawing", SubCategory = "Drawing", Family = " ", DisplayedName = "Turn Drawing Mode off", Description = "Turn Drawing Mode off.", IsBrowsable = true)]
        [IFWViewModelInterfaceMethod(Description = "Turn Drawing Mode off.")]
        public void TurnDrawingModeOff()
        {
            if (AnnotationConfiguration != null)
            {
                AnnotationConfiguration.TurnDrawingModeOff();
            }
        }

        [IFWComposer(Category = "Drawing", SubCategory = "Erase", Family = " ", DisplayedName = "Erase all drawings", Description = "Erase all drawings.", IsBrowsable = true)]
        [IFWViewModelInterfaceMethod(Description = "Erase all drawings.")]
        public void EraseAll()
        {
            if (AnnotationConfiguration != null)
            {
                AnnotationConfiguration.EraseAll();
            }
        }

        [IFWComposer(Category = "Drawing", SubCategory = "Erase", Family = " ", DisplayedName = "Turn Erase Mode on", Description = "Turn Erase Mode on.", IsBrowsable = true)]
        [IFWViewModelInterfaceMethod(Description = "Turn erase mode on.")]
        public void TurnEraseModeOn()
        {
            if (AnnotationConfiguration != null)
            {
                AnnotationConfiguration.TurnEraseModeOn();
            }
        }

        [IFWComposer(Category = "Drawing", SubCategory = "Erase", Family = " ", DisplayedName = "Turn Erase Mode off", Description = "Turn Erase Mode off.", IsBrowsable = true)]
        [IFWViewModelInterfaceMethod(Description = "Turn erase mode off.")]
        public void TurnEraseModeOff()
        {
            if (AnnotationConfiguration != null)
            {
                AnnotationConfiguration.TurnEraseModeOff();
            }
        }

        [IFWComposer(Category = "Drawing", SubCategory = "Drawing", Family = " ", DisplayedName = "Change stroke", Description = "Change the width and color of the active pen", IsBrowsable = true)]
        [IFWViewModelInterfaceMethod(Description = "Change stroke.")]
        public void ChangeStroke([IFWComposer(DisplayedName = "Stroke index"), IFWViewModelInterfaceMethodArgument(Description = "Stroke index", DefaultValue = 0)]
        int nStrokeIndex, [IFWComposer(DisplayedName = "Stroke color index"), IFWViewModelInterfaceMethodArgument(Description = "Stroke color index", DefaultValue = 0)]
        int nStrokeColorIndex)
        {
            if (AnnotationConfiguration != null)
            {
                AnnotationConfiguration.ChangeStroke(nStrokeIndex, nStrokeColorIndex);
            }
        }

        #endregion

        #region IIFWControlsBarAssetView Members


        #region ControlsFlat
        /// <summary>
        /// Gets or sets the ControlsFlat.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(Category = "Controls", SubCategory = "Controls style", DisplayedName = "Flat", IsBrowsable = true)]
        public bool ControlsFlat
        {
            get
            {
                return m_refControlsFlat;
            }
            set
            {
                var refOldValue = m_refControlsFlat;
                // The control-bar setters compare values inline and have no Validate or Handle
                // hook. A subclass cannot veto or react to these changes before listeners are
                // told; it can only subscribe to the events.
                if (m_refControlsFlat != value)
                {
                    m_refControlsFlat = value;
                    NotifyPropertyChanged("ControlsFlat");
                    RaiseControlsFlatChanged(refOldValue, m_refControlsFlat);
                }

            }
        }

        /// <summary>
        /// Occurs when <see cref="ControlsFlat"/> changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> ControlsFlatChanged;

        /// <summary>
        /// Raises the <see cref="ControlsFlatChanged"/> event.
        /// </summary>
        protected void RaiseControlsFlatChanged(bool refOldValue, bool refNewValue)
        {
            if (ControlsFlatChanged != null)
            {
                ControlsFlatChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }
        #endregion

        #region ControlsShadow
        /// <summary>
        /// Gets or sets the ControlsShadow.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(Category = "Controls", SubCategory = "Controls style", DisplayedName = "Shadow", IsBrowsable = true)]
        public bool ControlsShadow
        {
            get
            {
                return m_refControlsShadow;
            }
            set
            {
                var refOldValue = m_refControlsShadow;
                // The order is the same as the other setters: the field is stored before
                // PropertyChanged and ControlsShadowChanged, so handlers read the new value.
                if (m_refControlsShadow != value)
                {
                    m_refControlsShadow = value;
                    NotifyPropertyChanged("ControlsShadow");
                    RaiseControlsShadowChanged(refOldValue, m_refControlsShadow);
                }

            }
        }

        /// <summary>
        /// Occurs when <see cref="ControlsShadow"/> changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> ControlsShadowChanged;

        /// <summary>
        /// Raises the <see cref="ControlsShadowChanged"/> event.
        /// </summary>
        protected void RaiseControlsShadowChanged(bool refOldValue, bool refNewValue)
        {
            if (ControlsShadowChanged != null)
            {
                ControlsShadowChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }
        #endregion

        #region ControlsRadius
        /// <summary>
        /// Gets or sets the border radius.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(Category = "Controls", SubCategory = "Controls style", DisplayedName = "Radius", IsBrowsable = true)]
        [IFWComposerRangeConstraint(Min = 0, Max = 60, Precision = 1)]
        public double ControlsRadius
        {
            get
            {
                return m_refControlsRadius;
            }
            set
            {
                // The old value is captured before the assignment so the changed event can report
                // both values. For example, going from 4 to 12 raises an event with old value 4
                // and new value 12.
                var tempOldValue = m_refControlsRadius;
                // The radius is compared with IFWMathHelper.Equal rather than ==. This keeps a
                // double that differs only by floating-point rounding from counting as a change
                // and raising events.
                if (!IFWMathHelper.Equal(m_refControlsRadius, value))
                {
                    m_refControlsRadius = value;
                    NotifyPropertyChanged("ControlsRadius");
                    RaiseControlsRadiusChanged(tempOldValue, m_refControlsRadius);
                }
            }
        }

        /// <summary>
        /// Occurs when [ControlsRadius changed].
        /// </summary>
        public event IFWPropertyChangedEventHandler<double> ControlsRadiusChanged;

        /// <summary>
        /// Raises the <see cref="ControlsRadiusChanged"/> event.
        /// </summary>
        protected void RaiseControlsRadiusChanged(double refOldValue, double refNewValue)
        {
            if (ControlsRadiusChanged != null)
            {
                ControlsRadiusChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }

        #endregion

        #region ControlsFillColor
        /// <summary>
        /// Gets or sets the fill color.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(Category = "Controls", SubCategory = "Controls style", DisplayedName = "Fill color", IsBrowsable = true)]
        public IFWColor ControlsFillColor
        {
            get
            {
                return m_refControlsFillColor;
            }
            set
            {
                var refOldValue = m_refControlsFillColor;
                // The fill and outline colors use the IFWColor != operator directly. Whether two
                // equal-looking colors count as a change depends on that operator.
                if (m_refControlsFillColor != value)
                {
                    m_refControlsFillColor = value;
                    NotifyPropertyChanged("ControlsFillColor");
                    RaiseControlsFillColorChanged(refOldValue, m_refControlsFillColor);
                }
            }
        }

        /// <summary>
        /// Occurs when [ControlsFillColor changed].
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWColor> ControlsFillColorChanged;

        /// <summary>
        /// Raises the <see cref="ControlsFillColorChanged"/> event.
        /// </summary>
        protected void RaiseControlsFillColorChanged(IFWColor refOldValue, IFWColor refNewValue)
        {
            if (ControlsFillColorChanged != null)
            {
                ControlsFillColorChanged(this, new IFWPropertyChangedEventArgs<IFWColor>(refOldValue, refNewValue));
            }
        }

        #endregion

        #region ControlsOutlineColor
        /// <summary>
        /// Gets or sets the outline color.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(Category = "Controls", SubCategory = "Controls style", DisplayedName = "Outline color", IsBrowsable = true)]
        public IFWColor ControlsOutlineColor
        {
            get
            {
                return m_refControlsOutlineColor;
            }
            set
            {
                var refOldValue = m_refControlsOutlineColor;
                if (m_refControlsOutlineColor != value)
                {
                    m_refControlsOutlineColor = value;
                    NotifyPropertyChanged("ControlsOutlineColor");
                    RaiseControlsOutlineColorChanged(refOldValue, m_refControlsOutlineColor);
                }
            }
        }

        /// <summary>
        /// Occurs when [ControlsOutlineColor changed].
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWColor> ControlsOutlineColorChanged;

        /// <summary>
        /// Raises the <see cref="ControlsOutlineColorChanged"/> event.
        /// </summary>
        protected void RaiseControlsOutlineColorChanged(IFWColor refOldValue, IFWColor refNewValue)
        {
            if (ControlsOutlineColorChanged != null)
            {
                ControlsOutlineColorChanged(this, new IFWPropertyChangedEventArgs<IFWColor>(refOldValue, refNewValue));
            }
        }
        #endregion
        #endregion

        #endregion
    }
}
