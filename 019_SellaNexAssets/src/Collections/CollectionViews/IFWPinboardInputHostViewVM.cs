/*
 * Turns a scatter-view collection view into a host for text input: each accepted request context
 * is wrapped in a new input visual, which is shown inside one floating scatter container that a
 * single provider adds to the view's collection. Control runs from HandleInputRequest into the
 * RequestContext setter, then HandleRequestContextChanged, then the CurrentInputVisual setter,
 * then HandleCurrentInputVisualChanged. That last step creates the container and provider the
 * first time and then calls ShowInputHostContainer. UpdateInputContainerForInputVisual recomputes
 * the container's size and position from the location, the scale factor and the visual's desired
 * size whenever one of them changes. The flag m_bHasToShowInputHostContainer holds a show request
 * back until a desired size is known. The StopEdition flags decide whether closing the container
 * ends the editing session. Dispose releases the container reference and removes the provider from
 * the collection it was added to.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SellaNex.Assets.Common;
using SellaNex.Assets.Containers;
using SellaNex.Attributes;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.Attributes;
using System.Windows;
using SellaNex.Assets.Visuals;
using SellaNex.Animations;
using SellaNex.Animations.Tweening;
using SellaNex.Assets.Collections.CollectionViews;
using SellaNex.Assets.Inputs;
using SellaNex.Assets.Inputs.EventArgs;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.Maths;
using SellaNex.Assets.Attributes;
using SellaNex.Assets.Containers.ContainerFamilies;
using SellaNex.Helpers;
using System.Collections.ObjectModel;
using SellaNex.Common;
using System.Windows.Controls;
using SellaNex.SystemCore;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.ServicesLocator.Interfaces.Logger;

namespace SellaNex.Assets.Collections.CollectionViews
{
    /// <summary>
    /// Registers the view under the collection-view name "PinboardInputHost" for the scatter-view
    /// container family, and keeps it out of the composer's browsable list.
    /// </summary>
    [IFWCollectionViewDefinition(Name = "PinboardInputHost", ContainerFamilyType = typeof (IIFWScatterViewContainerFamily))]
    [IFWComposer(DisplayedName = "PinboardInputHost", IsBrowsable = false)]
    public class IFWPinboardInputHostViewVM : IFWScatterViewCollectionViewVM, IIFWInputHost
    {
        #region Protected Attributes

        /// <summary>
        /// Guards HandleInputRequest against re-entry while the RequestContext assignment is still
        /// running. A nested request in that window is answered true but not applied.
        /// </summary>
        protected bool m_bIsHandlingInputRequest;
        /// <summary>
        /// Set when a show was asked for before the container existed or before the input view
        /// reported a desired size. OnInputViewDesiredSizeChanged consumes it, and
        /// HideInputHostContainer clears it.
        /// </summary>
        protected bool m_bHasToShowInputHostContainer;

        /// <summary>
        /// Holds the last position computed from the view-model settings. While the container still
        /// sits exactly there, the position is recomputed on each update; once the user drags it
        /// elsewhere, the dragged position is kept.
        /// </summary>
        protected Point? m_refInputHostInitialPosition;
        /// <summary>
        /// Created on the first non-null input visual and reused for every later one. It is given
        /// one reference on creation, and Dispose releases that reference.
        /// </summary>
        public IFWSimpleScatterViewContainerVM m_refInputHostContainer;
        /// <summary>
        /// Added to the collection's providers only once. After that only its Visual is swapped, so
        /// the collection never holds more than this one provider for input.
        /// </summary>
        protected IFWVisualCollectionItemProviderVM m_refProvider;
        /// <summary>
        /// Keeps the provider collection the provider was added to, so that Dispose removes it from
        /// that same collection.
        /// </summary>
        protected IFWObservableCollection<IFWCollectionItemProviderVM> m_refCollectionProviders;

        /// <summary>
        /// True only while OnInputHostContainerHidden calls StopEdition. If that call leads
        /// synchronously to RequestContext being cleared, HandleRequestContextChanged then skips
        /// calling StopEdition on the same source a second time.
        /// </summary>
        protected bool m_refIgnoreStopEditionOnRequestContextChanged;
        /// <summary>
        /// Set by HideInputHostContainer just before it hides the container, so the Hidden handler
        /// can tell a programmatic hide from the user closing the container, and reset by that
        /// handler.
        /// </summary>
        protected bool m_refStopEditionGarde;
        #endregion

        #region Interface IIFWInputHost

        /// <summary>
        /// Horizontal center for the input container; NaN means unset. Every setter in this region
        /// follows the same order: validate, store, run the Handle hook, then notify bindings and
        /// raise the typed event. Listeners therefore see the container already updated.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = "Indicates center, x coordinate", DisplayedName = "Center, x coordinate", Category = "Text input keyboard", IsBrowsable = true)]
        public double InputLocationX
        {
            get
            {
                return m_refInputLocationX;
            }
            set
            {
                // The old value is captured before assignment so that the hook and the event both
                // receive the previous and the new value.
                double yOldValue = m_refInputLocationX;

                if (ValidateInputLocationXChange(yOldValue, value))
                {
                    m_refInputLocationX = value;

                    HandleInputLocationXChanged(yOldValue, m_refInputLocationX);
                    NotifyPropertyChanged("InputLocationX");
                    RaiseInputLocationXChanged(yOldValue, m_refInputLocationX);
                }
            }
        }

        /// <summary>
        /// Raised after NotifyPropertyChanged and carries both the old and the new coordinate.
        /// </summary>
        public event IFWPropertyChangedEventHandler<double> InputLocationXChanged;

        protected void RaiseInputLocationXChanged(double refOldValue, double refNewValue)
        {
            if (InputLocationXChanged != null)
            {
                InputLocationXChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }


        /// <summary>
        /// Rejects a value that IFWMathHelper.Equal considers equal to the current one, so no
        /// redundant repositioning or notification happens.
        /// </summary>
        protected virtual bool ValidateInputLocationXChange(double refOldValue, double refRequestedValue)
        {
            return !IFWMathHelper.Equal(refOldValue, refRequestedValue);
        }

        /// <summary>
        /// Passes forcePositionFromVM as true, so a new coordinate overrides a position the user
        /// dragged to. When no input view exists, the desired size is null and the container keeps
        /// its current size. When no container exists yet, the update returns at once.
        /// </summary>
        protected virtual void HandleInputLocationXChanged(double refOldValue, double refNewValue)
        {
            IFWSize yDesiredSize = null;

            if (CurrentInputVisual != null && CurrentInputVisual.InputView != null)
            {
                yDesiredSize = CurrentInputVisual.InputView.DesiredSize;
            }

            UpdateInputContainerForInputVisual(m_refInputHostContainer, yDesiredSize, null, true);
        }

        /// <summary>
        /// NaN means no explicit location. The container is then created at the view's center, and
        /// UpdateInputContainerForInputVisual falls back to the horizontal middle.
        /// </summary>
        protected double m_refInputLocationX = Double.NaN;

        /// <summary>
        /// Vertical center for the input container, with the same validate, handle, notify and
        /// raise order as InputLocationX.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = "Indicates center, y coordinate", DisplayedName = "Center, y coordinate", Category = "Text input keyboard", IsBrowsable = true)]
        public double InputLocationY
        {
            get
            {
                return m_refInputLocationY;
            }
            set
            {
                double yOldValue = m_refInputLocationY;

                if (ValidateInputLocationYChange(yOldValue, value))
                {
                    m_refInputLocationY = value;

                    HandleInputLocationYChanged(yOldValue, m_refInputLocationY);
                    NotifyPropertyChanged("InputLocationY");
                    RaiseInputLocationYChanged(yOldValue, m_refInputLocationY);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<double> InputLocationYChanged;

        protected void RaiseInputLocationYChanged(double refOldValue, double refNewValue)
        {
            if (InputLocationYChanged != null)
            {
                InputLocationYChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }


        protected virtual bool ValidateInputLocationYChange(double refOldValue, double refRequestedValue)
        {
            return !IFWMathHelper.Equal(refOldValue, refRequestedValue);
        }

        /// <summary>
        /// Forces a repositioning from view-model values in the same way as the X handler.
        /// </summary>
        protected virtual void HandleInputLocationYChanged(double refOldValue, double refNewValue)
        {
            IFWSize yDesiredSize = null;

            if (CurrentInputVisual != null && CurrentInputVisual.InputView != null)
            {
                yDesiredSize = CurrentInputVisual.InputView.DesiredSize;
            }

            UpdateInputContainerForInputVisual(m_refInputHostContainer, yDesiredSize, null, true);
        }

        /// <summary>
        /// While this is NaN, the default vertical position is the bottom edge: ActualHeight minus
        /// half the container height.
        /// </summary>
        protected double m_refInputLocationY = Double.NaN;

        /// <summary>
        /// Multiplies the input view's desired size to give the container's size. The 0 to 10 range
        /// applies to the composer editor; the setter itself checks only for equality. For example,
        /// a desired size of 400 x 200 at scale 1.5 gives a 600 x 300 container.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = "Indicates the scale factor for input control", DisplayedName = "Scale factor", Category = "Text input keyboard", IsBrowsable = true)]
        [IFWComposerRangeConstraint(Min = 0, Max = 10, Precision = 0.1)]
        public double ScaleFactorInputControl
        {
            get
            {
                return m_refScaleFactorInputControl;
            }
            set
            {
                double yOldValue = m_refScaleFactorInputControl;

                if (ValidateScaleFactorInputControlChange(yOldValue, value))
                {
                    m_refScaleFactorInputControl = value;

                    HandleScaleFactorInputControlChanged(yOldValue, m_refScaleFactorInputControl);
                    NotifyPropertyChanged("ScaleFactorInputControl");
                    RaiseScaleFactorInputControlChanged(yOldValue, m_refScaleFactorInputControl);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<double> ScaleFactorInputControlChanged;

        protected void RaiseScaleFactorInputControlChanged(double refOldValue, double refNewValue)
        {
            if (ScaleFactorInputControlChanged != null)
            {
                ScaleFactorInputControlChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }


        protected virtual bool ValidateScaleFactorInputControlChange(double refOldValue, double refRequestedValue)
        {
            return !IFWMathHelper.Equal(refOldValue, refRequestedValue);
        }

        /// <summary>
        /// Also forces repositioning, because a new height changes the half-height used for the
        /// default bottom-edge position.
        /// </summary>
        protected virtual void HandleScaleFactorInputControlChanged(double refOldValue, double refNewValue)
        {
            IFWSize yDesiredSize = null;

            if (CurrentInputVisual != null && CurrentInputVisual.InputView != null)
            {
                yDesiredSize = CurrentInputVisual.InputView.DesiredSize;
            }

            UpdateInputContainerForInputVisual(m_refInputHostContainer, yDesiredSize, null, true);
        }

        protected double m_refScaleFactorInputControl = 1;

        /// <summary>
        /// The hook below is empty. The value reaches the container when it is created and at each
        /// later UpdateInputContainerForInputVisual call, so a change shows on the next update
        /// rather than at once.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = "Indicates if input control can be rotated", DisplayedName = "Allow rotate", Category = "Text input keyboard", IsBrowsable = true)]
        public bool AllowRotateInputControl
        {
            get
            {
                return m_refAllowRotateInputControl;
            }
            set
            {
                bool yOldValue = m_refAllowRotateInputControl;

                if (ValidateAllowRotateInputControlChange(yOldValue, value))
                {
                    m_refAllowRotateInputControl = value;

                    HandleAllowRotateInputControlChanged(yOldValue, m_refAllowRotateInputControl);
                    NotifyPropertyChanged("AllowRotateInputControl");
                    RaiseAllowRotateInputControlChanged(yOldValue, m_refAllowRotateInputControl);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<bool> AllowRotateInputControlChanged;

        protected void RaiseAllowRotateInputControlChanged(bool refOldValue, bool refNewValue)
        {
            if (AllowRotateInputControlChanged != null)
            {
                AllowRotateInputControlChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }


        protected virtual bool ValidateAllowRotateInputControlChange(bool refOldValue, bool refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        protected virtual void HandleAllowRotateInputControlChanged(bool refOldValue, bool refNewValue)
        {
        }

        /// <summary>
        /// Defaults to false, so the container cannot be rotated unless this is enabled.
        /// </summary>
        protected bool m_refAllowRotateInputControl;

        /// <summary>
        /// Copied to the container's AllowTranslate at creation and at each update; changing it
        /// alone does not touch an existing container.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = "Indicates if input control can be moved", DisplayedName = "Allow move", Category = "Text input keyboard", IsBrowsable = true)]
        public bool AllowMoveInputControl
        {
            get
            {
                return m_refAllowMoveInputControl;
            }
            set
            {
                bool yOldValue = m_refAllowMoveInputControl;

                if (ValidateAllowMoveInputControlChange(yOldValue, value))
                {
                    m_refAllowMoveInputControl = value;

                    HandleAllowMoveInputControlChanged(yOldValue, m_refAllowMoveInputControl);
                    NotifyPropertyChanged("AllowMoveInputControl");
                    RaiseAllowMoveInputControlChanged(yOldValue, m_refAllowMoveInputControl);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<bool> AllowMoveInputControlChanged;

        protected void RaiseAllowMoveInputControlChanged(bool refOldValue, bool refNewValue)
        {
            if (AllowMoveInputControlChanged != null)
            {
                AllowMoveInputControlChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }


        protected virtual bool ValidateAllowMoveInputControlChange(bool refOldValue, bool refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        protected virtual void HandleAllowMoveInputControlChanged(bool refOldValue, bool refNewValue)
        {
        }

        protected bool m_refAllowMoveInputControl;

        /// <summary>
        /// Copied to the container's ShowCloseButton. Closing the container by that button goes
        /// through OnInputHostContainerHidden and ends the editing session.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = "Indicates if input control can be closed", DisplayedName = "Allow close", Category = "Text input keyboard", IsBrowsable = true)]
        public bool AllowCloseInputControl
        {
            get
            {
                return m_refAllowCloseInputControl;
            }
            set
            {
                bool yOldValue = m_refAllowCloseInputControl;

                if (ValidateAllowCloseInputControlChange(yOldValue, value))
                {
                    m_refAllowCloseInputControl = value;

                    HandleAllowCloseInputControlChanged(yOldValue, m_refAllowCloseInputControl);
                    NotifyPropertyChanged("AllowCloseInputControl");
                    RaiseAllowCloseInputControlChanged(yOldValue, m_refAllowCloseInputControl);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<bool> AllowCloseInputControlChanged;

        protected void RaiseAllowCloseInputControlChanged(bool refOldValue, bool refNewValue)
        {
            if (AllowCloseInputControlChanged != null)
            {
                AllowCloseInputControlChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }


        protected virtual bool ValidateAllowCloseInputControlChange(bool refOldValue, bool refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        protected virtual void HandleAllowCloseInputControlChanged(bool refOldValue, bool refNewValue)
        {
        }

        protected bool m_refAllowCloseInputControl;

        /// <summary>
        /// Virtual so derived hosts can change how the color is stored. Accepted values are pushed
        /// to the container at once when it exists, or applied when it is created.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Background color", IsBrowsable = true, Category = "Text input keyboard", SubCategory = "Style")]
        public virtual IFWColor InputBackgroundColor
        {
            get
            {
                return m_refInputBackgroundColor;
            }
            set
            {
                IFWColor yOldValue = m_refInputBackgroundColor;

                if (ValidateInputBackgroundColorChange(yOldValue, value))
                {
                    m_refInputBackgroundColor = value;

                    HandleInputBackgroundColorChanged(yOldValue, m_refInputBackgroundColor);
                    NotifyPropertyChanged("InputBackgroundColor");
                    RaiseInputBackgroundColorChanged(yOldValue, m_refInputBackgroundColor);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<IFWColor> InputBackgroundColorChanged;

        protected void RaiseInputBackgroundColorChanged(IFWColor refOldValue, IFWColor refNewValue)
        {
            if (InputBackgroundColorChanged != null)
            {
                InputBackgroundColorChanged(this, new IFWPropertyChangedEventArgs<IFWColor>(refOldValue, refNewValue));
            }
        }


        /// <summary>
        /// Delegates to ValidateColorChange, using the label that appears in the log message.
        /// </summary>
        protected virtual bool ValidateInputBackgroundColorChange(IFWColor refOldValue, IFWColor refRequestedValue)
        {
            return ValidateColorChange(refOldValue, refRequestedValue, "Background color");
        }

        /// <summary>
        /// Rejects null silently and rejects a value whose string form does not match
        /// IFWColor.ColorRegex, logging a high-priority debug entry. It does not compare with the
        /// old value, so assigning an equal color still runs the hook and raises both
        /// notifications.
        /// </summary>
        protected bool ValidateColorChange(IFWColor refOldValue, IFWColor refRequestedValue, string strPropertyName)
        {
            if (refRequestedValue == null)
            {
                return false;
            }

            if (!IFWColor.ColorRegex.IsMatch(refRequestedValue.ToString()))
            {
                IFWLoggerHelper.WriteDebugEntry(ServicesLocator, strPropertyName + " is not within the interval [#00000000, #FFFFFFFF]", IFWLogPriority.High);
                return false;
            }

            return true;
        }

        /// <summary>
        /// When no container exists yet, nothing is lost: the container copies InputBackgroundColor
        /// when it is first created.
        /// </summary>
        protected virtual void HandleInputBackgroundColorChanged(IFWColor refOldValue, IFWColor refNewValue)
        {
            if (m_refInputHostContainer != null)
            {
                m_refInputHostContainer.BackgroundColor = refNewValue;
            }
        }

        protected IFWColor m_refInputBackgroundColor = new IFWColor("#33000000");

        /// <summary>
        /// Chooses the show and hide animation length: 0.5 when true, 0 when false, passed as the
        /// duration argument to the container's Show and Hide.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = "Indicates if we show/hide input with animation", DisplayedName = "Show/Hide with animation", Category = "Text input keyboard", IsBrowsable = true)]
        public bool InputShowHideWithAnimation
        {
            get
            {
                return m_refInputShowHideWithAnimation;
            }
            set
            {
                bool yOldValue = m_refInputShowHideWithAnimation;

                if (ValidateInputShowHideWithAnimationChange(yOldValue, value))
                {
                    m_refInputShowHideWithAnimation = value;

                    HandleInputShowHideWithAnimationChanged(yOldValue, m_refInputShowHideWithAnimation);
                    NotifyPropertyChanged("InputShowHideWithAnimation");
                    RaiseInputShowHideWithAnimationChanged(yOldValue, m_refInputShowHideWithAnimation);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<bool> InputShowHideWithAnimationChanged;

        protected void RaiseInputShowHideWithAnimationChanged(bool refOldValue, bool refNewValue)
        {
            if (InputShowHideWithAnimationChanged != null)
            {
                InputShowHideWithAnimationChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }


        protected virtual bool ValidateInputShowHideWithAnimationChange(bool refOldValue, bool refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        protected virtual void HandleInputShowHideWithAnimationChanged(bool refOldValue, bool refNewValue)
        {
        }

        protected bool m_refInputShowHideWithAnimation = true;

        /// <summary>
        /// When true, the user's IsInputVisible decides visibility: automatic hides are skipped
        /// while the input is meant to be visible, and automatic shows are skipped while it is not.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = "Indicates if the user manages himself the input visibility", DisplayedName = "Manually change visibility", Category = "Text input keyboard", IsBrowsable = false)]
        public bool ManuallyChangeInputVisibility
        {
            get
            {
                return m_refManuallyChangeInputVisibility;
            }
            set
            {
                bool yOldValue = m_refManuallyChangeInputVisibility;

                if (ValidateManuallyChangeInputVisibilityChange(yOldValue, value))
                {
                    m_refManuallyChangeInputVisibility = value;

                    HandleManuallyChangeInputVisibilityChanged(yOldValue, m_refManuallyChangeInputVisibility);
                    NotifyPropertyChanged("ManuallyChangeInputVisibility");
                    RaiseManuallyChangeInputVisibilityChanged(yOldValue, m_refManuallyChangeInputVisibility);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<bool> ManuallyChangeInputVisibilityChanged;

        protected void RaiseManuallyChangeInputVisibilityChanged(bool refOldValue, bool refNewValue)
        {
            if (ManuallyChangeInputVisibilityChanged != null)
            {
                ManuallyChangeInputVisibilityChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }


        protected virtual bool ValidateManuallyChangeInputVisibilityChange(bool refOldValue, bool refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Reapplies visibility from IsInputVisible. When manual mode is being turned off, the call
        /// does nothing.
        /// </summary>
        protected virtual void HandleManuallyChangeInputVisibilityChanged(bool refOldValue, bool refNewValue)
        {
            ManageManuallyChangeInputVisibility();
        }

        protected bool m_refManuallyChangeInputVisibility = false;

        /// <summary>
        /// Read by ShowInputHostContainer, HideInputHostContainer and
        /// ManageManuallyChangeInputVisibility. Its own hook is empty, so changing only this value
        /// does not show or hide the container until one of those runs.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = "Indicates if the input is visible or not, only if ManuallyChangeInputVisibility is activated", DisplayedName = "Is visible", Category = "Text input keyboard", IsBrowsable = false)]
        public bool IsInputVisible
        {
            get
            {
                return m_refIsInputVisible;
            }
            set
            {
                bool yOldValue = m_refIsInputVisible;

                if (ValidateIsInputVisibleChange(yOldValue, value))
                {
                    m_refIsInputVisible = value;

                    HandleIsInputVisibleChanged(yOldValue, m_refIsInputVisible);
                    NotifyPropertyChanged("IsInputVisible");
                    RaiseIsInputVisibleChanged(yOldValue, m_refIsInputVisible);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<bool> IsInputVisibleChanged;

        protected void RaiseIsInputVisibleChanged(bool refOldValue, bool refNewValue)
        {
            if (IsInputVisibleChanged != null)
            {
                IsInputVisibleChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }


        protected virtual bool ValidateIsInputVisibleChange(bool refOldValue, bool refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        protected virtual void HandleIsInputVisibleChanged(bool refOldValue, bool refNewValue)
        {
        }

        protected bool m_refIsInputVisible;

        /// <summary>
        /// Usually set through HandleInputRequest, and cleared when the current source raises
        /// InputReleased. The change check compares references, so assigning the same context again
        /// does nothing.
        /// </summary>
        public IFWInputRequestContext RequestContext
        {
            get
            {
                return m_refRequestContext;
            }
            set
            {
                IFWInputRequestContext yOldValue = m_refRequestContext;

                if (ValidateRequestContextChange(yOldValue, value))
                {
                    m_refRequestContext = value;

                    HandleRequestContextChanged(yOldValue, m_refRequestContext);
                    NotifyPropertyChanged("RequestContext");
                    RaiseRequestContextChanged(yOldValue, m_refRequestContext);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<IFWInputRequestContext> RequestContextChanged;

        protected void RaiseRequestContextChanged(IFWInputRequestContext refOldValue, IFWInputRequestContext refNewValue)
        {
            if (RequestContextChanged != null)
            {
                RequestContextChanged(this, new IFWPropertyChangedEventArgs<IFWInputRequestContext>(refOldValue, refNewValue));
            }
        }


        protected virtual bool ValidateRequestContextChange(IFWInputRequestContext refOldValue, IFWInputRequestContext refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Detaches from the old source first and, unless the ignore flag is set, ends its editing.
        /// A new input visual is then built for every non-null context, even one whose source has
        /// not changed. A null context clears CurrentInputVisual, which hides the container.
        /// </summary>
        protected virtual void HandleRequestContextChanged(IFWInputRequestContext refOldValue, IFWInputRequestContext refNewValue)
        {
            if (refOldValue != null && refOldValue.RequestSource != null)
            {
                refOldValue.RequestSource.InputReleased -= OnRequestorSourceInputReleased;

                if (!m_refIgnoreStopEditionOnRequestContextChanged)
                {
                    refOldValue.RequestSource.StopEdition();
                }
            }

            if (refNewValue != null)
            {
                // The visual is created here; its InputView is read afterwards in
                // HandleCurrentInputVisualChanged to track desired-size changes.
                IFWInputVisualVM yCurrentInputVisual = new IFWInputVisualVM(ServicesLocator)
                {
                    Context = refNewValue
                };

                // A context without a source gets no InputReleased subscription, so it can only be
                // cleared by assigning RequestContext directly.
                if (refNewValue.RequestSource != null)
                {
                    refNewValue.RequestSource.InputReleased += OnRequestorSourceInputReleased;
                }

                CurrentInputVisual = yCurrentInputVisual;
            }
            else
            {
                CurrentInputVisual = null;
            }
        }

        protected IFWInputRequestContext m_refRequestContext;

        /// <summary>
        /// Only this class and derived classes can set it. Assigning it drives the reference
        /// counting and the container's content.
        /// </summary>
        public IFWInputVisualVM CurrentInputVisual
        {
            get
            {
                return m_refCurrentInputVisual;
            }
            protected set
            {
                IFWInputVisualVM yOldValue = m_refCurrentInputVisual;

                if (m_refCurrentInputVisual != value)
                {
                    m_refCurrentInputVisual = value;

                    HandleCurrentInputVisualChanged(yOldValue, m_refCurrentInputVisual);
                    NotifyPropertyChanged("CurrentInputVisual");
                    RaiseCurrentInputVisualChanged(yOldValue, m_refCurrentInputVisual);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<IFWInputVisualVM> CurrentInputVisualChanged;

        protected void RaiseCurrentInputVisualChanged(IFWInputVisualVM refOldValue, IFWInputVisualVM refNewValue)
        {
            if (CurrentInputVisualChanged != null)
            {
                CurrentInputVisualChanged(this, new IFWPropertyChangedEventArgs<IFWInputVisualVM>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Unhooks and releases the old visual before taking a reference on the new one. The
        /// container is hidden only when the new value is null, so switching from one visual to
        /// another keeps it on screen. On the first visual, the container and the provider are
        /// created, and then a show is attempted.
        /// </summary>
        protected virtual void HandleCurrentInputVisualChanged(IFWInputVisualVM refOldValue, IFWInputVisualVM refNewValue)
        {
            if (refOldValue != null)
            {
                if (refOldValue.InputView != null)
                {
                    refOldValue.InputView.DesiredSizeChanged -= OnInputViewDesiredSizeChanged;
                }

                // Pairs with the AddReference below, so each visual holds exactly one reference
                // from this host while it is current.
                refOldValue.RemoveReference();
                if (refNewValue == null)
                {
                    HideInputHostContainer();
                }
            }

            if (refNewValue != null)
            {
                refNewValue.AddReference();

                if (refNewValue.InputView != null)
                {
                    refNewValue.InputView.DesiredSizeChanged += OnInputViewDesiredSizeChanged;
                }

                if (m_refInputHostContainer == null)
                {
                    // Starts hidden, with no resize, and with the rotate, move and close settings
                    // and the background taken from the current host properties.
                    // ShowInputHostContainer later reveals it.
                    m_refInputHostContainer = new IFWSimpleScatterViewContainerVM();
                    m_refInputHostContainer.AddReference();

                    // Ajout du ServicesLocator
                    m_refInputHostContainer.ServicesLocator = ServicesLocator;

                    m_refInputHostContainer.IsVisible = false;
                    m_refInputHostContainer.AllowResize = false;
                    m_refInputHostContainer.AllowRotate = AllowRotateInputControl;
                    m_refInputHostContainer.AllowTranslate = AllowMoveInputControl;
                    m_refInputHostContainer.ShowCloseButton = AllowCloseInputControl;
                    m_refInputHostContainer.ShowMaximizeButton = false;
                    m_refInputHostContainer.ShowMaximizeButton = false;
                    m_refInputHostContainer.Orientation = 0;
                    m_refInputHostContainer.BackgroundColor = InputBackgroundColor;

                    // Without explicit coordinates, the container starts at the view's center. The
                    // following UpdateInputContainerForInputVisual call moves it to the
                    // bottom-edge default.
                    m_refInputHostContainer.X = !double.IsNaN(InputLocationX) ? InputLocationX : ActualWidth / 2;
                    m_refInputHostContainer.Y = !double.IsNaN(InputLocationY) ? InputLocationY : ActualHeight / 2;

                    // Lets the host react when the container is hidden, including a close by the
                    // user.
                    m_refInputHostContainer.Hidden += OnInputHostContainerHidden;
                }

                if (m_refInputHostContainer != null)
                {
                    m_refInputHostContainer.Visual = refNewValue;
                }

                if (m_refProvider == null)
                {
                    m_refProvider = new IFWVisualCollectionItemProviderVM();

                    // Ajout du ServicesLocator
                    m_refProvider.ServicesLocator = ServicesLocator;

                    m_refProvider.Visual = refNewValue;

                    // On ajoute au Collection de la vue
                    m_refCollectionProviders = Collection.Providers;

                    m_refCollectionProviders.Add(m_refProvider);
                }
                else
                {
                    m_refProvider.Visual = refNewValue;
                }

                // On essaie de montrer l'input host automatiquement
                ShowInputHostContainer();
            }
        }

        /// <summary>
        /// Returns at once when no request is active. When the hide was not started by
        /// HideInputHostContainer, for example by the close button, it ends the source's editing
        /// with the ignore flag set so the same source is not stopped twice. In every case it
        /// resets the guard for the next hide.
        /// </summary>
        private void OnInputHostContainerHidden(IFWTreeViewModel refSource, IFWTreeEventArgs refArgs)
        {
            if (RequestContext == null)
            {
                return;
            }

            if (!m_refStopEditionGarde)
            {
                m_refIgnoreStopEditionOnRequestContextChanged = true;
                RequestContext.RequestSource.StopEdition();
                m_refIgnoreStopEditionOnRequestContextChanged = false;
            }

            m_refStopEditionGarde = false;
        }


        protected IFWInputVisualVM m_refCurrentInputVisual;

        /// <summary>
        /// Does nothing in manual mode while the input is meant to be visible, so releasing a
        /// request then leaves the container on screen. Otherwise it drops any pending show and
        /// sets the guard before hiding, so the Hidden handler does not end editing a second time.
        /// </summary>
        protected void HideInputHostContainer()
        {
            if (ManuallyChangeInputVisibility && IsInputVisible)
            {
                // On ne fait rien, l'utilisateur veut contrôler la visibilité par lui-même
                return;
            }

            m_bHasToShowInputHostContainer = false;

            if (m_refInputHostContainer != null)
            {
                m_refStopEditionGarde = true;
                m_refInputHostContainer.Hide(IFWVisibilityAnimationType.Collapse, InputShowHideWithAnimation ? 0.5 : 0, IFWTweeningTypes.eLinear, 1, IFWAnimationRepeatBehaviors.eAutoReverse, 0, false);
            }
        }

        /// <summary>
        /// Defers when no container exists. In manual mode it does nothing while the input is meant
        /// to be hidden. The container is sized and placed before Show so it does not appear at a
        /// default size first. When no desired size is known yet, the show is deferred to
        /// OnInputViewDesiredSizeChanged.
        /// </summary>
        protected void ShowInputHostContainer()
        {
            if (m_refInputHostContainer == null)
            {
                m_bHasToShowInputHostContainer = true;
                return;
            }

            if (ManuallyChangeInputVisibility && !IsInputVisible)
            {
                // On ne fait rien, l'utilisateur veut contrôler la visibilité par lui-même
                return;
            }

            IFWSimpleScatterViewContainerVM yInputHostContainerVM = m_refInputHostContainer;

            if (yInputHostContainerVM != null)
            {
                yInputHostContainerVM.Visual = CurrentInputVisual;
                IFWSize yDesiredSize = null;

                if (CurrentInputVisual != null && CurrentInputVisual.InputView != null)
                {
                    // Links the visual to the container it is displayed in and marks it visible
                    // before its desired size is read.
                    CurrentInputVisual.ContainerInterface = yInputHostContainerVM;
                    CurrentInputVisual.IsVisible = true;
                    yDesiredSize = CurrentInputVisual.InputView.DesiredSize;
                }

                // On update le container avant de le montrer (pour ne pas avoir de pop-corn input sur le desiredSize par défaut)
                UpdateInputContainerForInputVisual(yInputHostContainerVM, yDesiredSize, null);

                if (yDesiredSize != null)
                {
                    yInputHostContainerVM.Show(IFWVisibilityAnimationType.Collapse, (InputShowHideWithAnimation ? 0.5 : 0), IFWTweeningTypes.eLinear, 1, IFWAnimationRepeatBehaviors.eAutoReverse, 0, false);
                }
                else
                {
                    // On montrera le input host une fois que l'on connait le DesiredSize
                    m_bHasToShowInputHostContainer = true;
                }
            }
        }

        /// <summary>
        /// Virtual switch checked by HandleInputRequest. Here it always returns true and the setter
        /// ignores the value, so only an override can disable the host.
        /// </summary>
        public virtual bool InputHostIsEnabled
        {
            get
            {
                return true;
            }
            set
            {
                // On ne fait rien
            }
        }

        /// <summary>
        /// Returns true whenever the host is enabled and has a ServicesLocator, even when a
        /// re-entrant request was ignored. Returns false, with nothing changed, otherwise.
        /// Accepting a request replaces any current context and so ends the previous editing
        /// session.
        /// </summary>
        public bool HandleInputRequest(IFWInputRequestContext refContext)
        {
            if (InputHostIsEnabled && ServicesLocator != null)
            {
                if (!m_bIsHandlingInputRequest)
                {
                    m_bIsHandlingInputRequest = true;

                    RequestContext = refContext;

                    m_bIsHandlingInputRequest = false;
                }

                return true;
            }

            return false;
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Clears the request only when the releasing requestor is the current context's source, so
        /// a late release from a source that has already been replaced is ignored.
        /// </summary>
        protected void OnRequestorSourceInputReleased(IFWTreeViewModel refSource, IFWTreeEventArgs refArgs)
        {
            IFWInputReleasedEventArgs yInputReleasedEventArgs = (IFWInputReleasedEventArgs) refArgs;

            if (RequestContext != null && yInputReleasedEventArgs.Requestor == RequestContext.RequestSource)
            {
                RequestContext = null;
            }
        }

        /// <summary>
        /// Ignores null sizes and events that come before the container exists. A pending show wins
        /// over a plain update, because ShowInputHostContainer already calls
        /// UpdateInputContainerForInputVisual with the new size.
        /// </summary>
        protected void OnInputViewDesiredSizeChanged(Object sender, IFWPropertyChangedEventArgs<IFWSize> args)
        {
            if (args.NewValue == null)
            {
                return;
            }

            if (m_refInputHostContainer == null)
            {
                return;
            }

            if (m_bHasToShowInputHostContainer)
            {
                m_bHasToShowInputHostContainer = false;
                ShowInputHostContainer();
                return;
            }

            UpdateInputContainerForInputVisual(m_refInputHostContainer, args.NewValue, null);
        }

        /// <summary>
        /// Reapplies the permission flags, sizes the container as desired size times scale, and
        /// recomputes the position only when forced, when no position has been computed yet, or
        /// when the container is still where it was last placed. Example: a 1000 x 800 view with a
        /// 400 x 200 desired size at scale 1 gives a 400 x 200 container centered at (500, 700).
        /// InputLocationX = 1200 would be clamped to 1000.
        /// </summary>
        protected void UpdateInputContainerForInputVisual(IFWContainerVM inputContainer, IFWSize desiredSize, FrameworkElement requestorControl, bool forcePositionFromVM = false)
        {
            IFWSimpleScatterViewContainerVM yScatterViewContainer = inputContainer as IFWSimpleScatterViewContainerVM;

            // The method only handles scatter containers; any other container type is left
            // untouched.
            if (yScatterViewContainer == null)
            {
                return;
            }

            yScatterViewContainer.AllowRotate = AllowRotateInputControl;
            yScatterViewContainer.AllowTranslate = AllowMoveInputControl;
            yScatterViewContainer.ShowCloseButton = AllowCloseInputControl;

            double yScaleFactor = ScaleFactorInputControl;
            // Falls back to a half-height of 200 when the container has no height yet and no
            // desired size is given.
            double yHalfHeight = !double.IsNaN(yScatterViewContainer.Height) ? yScatterViewContainer.Height / 2 : 200;

            if (desiredSize != null)
            {
                yScatterViewContainer.Width = desiredSize.Width * yScaleFactor;
                yScatterViewContainer.Height = desiredSize.Height * yScaleFactor;
                yHalfHeight = yScatterViewContainer.Height / 2;
            }
            Point yPoint = new Point(yScatterViewContainer.X, yScatterViewContainer.Y);

            // The Point comparison is exact. Any move by the user, however small, keeps the user's
            // position until a forced update.
            if (forcePositionFromVM || !m_refInputHostInitialPosition.HasValue || m_refInputHostInitialPosition == yPoint)
            {
                // Position par défaut : bord inférieur
                yPoint = new Point(ActualWidth / 2, ActualHeight - yHalfHeight);
                if (!double.IsNaN(InputLocationX))
                {
                    yPoint.X = Math.Max(Math.Min(InputLocationX, ActualWidth), 0);
                }
                if (!double.IsNaN(InputLocationY))
                {
                    yPoint.Y = Math.Max(Math.Min(InputLocationY, ActualHeight), 0);
                }

                m_refInputHostInitialPosition = yPoint;
            }

            // The container is positioned at its center point, which is why the bottom-edge
            // default subtracts half the height.
            yScatterViewContainer.X = yPoint.X;
            yScatterViewContainer.Y = yPoint.Y;

            // En mode design, on affiche le Input Host à moitié transparent
            bool isDesignMode = false;
            // Without a ServicesLocator or a registered runtime service, the container is treated
            // as running outside design mode and drawn fully opaque.
            if (ServicesLocator != null && ServicesLocator.HasServiceForInterface<IIFWRuntimeService>())
            {
                isDesignMode = ServicesLocator.Resolve<IIFWRuntimeService>().IsInDesignMode;
            }
            yScatterViewContainer.Opacity = isDesignMode ? 0.35 : 1;
        }

        /// <summary>
        /// Applies IsInputVisible only in manual mode. Outside manual mode, visibility follows the
        /// request lifecycle.
        /// </summary>
        protected void ManageManuallyChangeInputVisibility()
        {
            if (ManuallyChangeInputVisibility)
            {
                if (IsInputVisible)
                {
                    ShowInputHostContainer();
                }
                else
                {
                    HideInputHostContainer();
                }
            }
        }

        /// <summary>
        /// Releases the host's reference on the container, removes the provider from the collection
        /// it was added to, and then runs the base disposal.
        /// </summary>
        public override void Dispose()
        {
            if (m_refInputHostContainer != null)
            {
                m_refInputHostContainer.RemoveReference();
                m_refInputHostContainer = null;
            }

            if (m_refCollectionProviders != null && m_refProvider != null)
            {
                m_refCollectionProviders.Remove(m_refProvider);
            }

            base.Dispose();
        }

        #endregion
    }
}
