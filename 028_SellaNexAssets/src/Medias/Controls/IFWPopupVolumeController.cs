using SellaNex.Controls.Common;
using SellaNex.Events;
using SellaNex.Helpers;
using SellaNex.SystemCore;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Threading;

namespace SellaNex.Assets.Medias.Controls
{
    /// <summary>
    /// Class that defines a popup volume controller.
    /// </summary>
    public class IFWPopupVolumeController : Control
    {
        #region DependencyProperties

        #region CurrentValue

        /// <summary>
        /// Identifies the IFWPopupVolumeController.CurrentValue dependency property.
        /// </summary>
        public static readonly DependencyProperty CurrentValueProperty =
            DependencyProperty.Register("CurrentValue", typeof(double), typeof(IFWPopupVolumeController),
            new FrameworkPropertyMetadata(1.0, OnCurrentValueChanged));

        /// <summary>
        /// Gets or sets the CurrentValue property. This dependency property indicates the current volume value.
        /// </summary>
        [Description("Gets or sets the CurrentValue property. This dependency property indicates the current volume value.")]
        [Category("IFWPopupVolumeController Properties")]
        public double CurrentValue
        {
            get
            {
                return (double)GetValue(CurrentValueProperty);
            }
            set
            {
                SetValue(CurrentValueProperty, value);
            }
        }

        private static void OnCurrentValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is IFWPopupVolumeController)
            {
                IFWPopupVolumeController source = (IFWPopupVolumeController)d;
                double oldCurrentValue = (double)e.OldValue;
                double newCurrentValue = source.CurrentValue;
                source.OnCurrentValueChanged(oldCurrentValue, newCurrentValue);

                // The virtual hook updates the icon before the bubbling CurrentValueChanged event
                // reaches listeners.
                RaiseCurrentValueChangedEvent(source, oldCurrentValue, newCurrentValue);
            }
        }

        #endregion

        #region VolumeLevelDefinitions

        /// <summary>
        /// Identifies the IFWPopupVolumeController.VolumeLevelDefinitions dependency property.
        /// </summary>
        public static readonly DependencyProperty VolumeLevelDefinitionsProperty =
            DependencyProperty.Register("VolumeLevelDefinitions", typeof(IFWObservableCollection<IFWVolumeLevelDefinition>), typeof(IFWPopupVolumeController),
            new FrameworkPropertyMetadata(null, OnVolumeLevelDefinitionsChanged));

        /// <summary>
        /// Gets or sets the VolumeLevelDefinitions property. This dependency property indicates the definitions of the volume level icons.
        /// </summary>
        [Description("Gets or sets the VolumeLevelDefinitions property. This dependency property indicates the definitions of the volume level icons.")]
        [Category("IFWPopupVolumeController Properties")]
        public IFWObservableCollection<IFWVolumeLevelDefinition> VolumeLevelDefinitions
        {
            get
            {
                return (IFWObservableCollection<IFWVolumeLevelDefinition>)GetValue(VolumeLevelDefinitionsProperty);
            }
            set
            {
                SetValue(VolumeLevelDefinitionsProperty, value);
            }
        }

        private static void OnVolumeLevelDefinitionsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is IFWPopupVolumeController)
            {
                IFWPopupVolumeController source = (IFWPopupVolumeController)d;
                IFWObservableCollection<IFWVolumeLevelDefinition> oldVolumeLevelDefinitions = (IFWObservableCollection<IFWVolumeLevelDefinition>)e.OldValue;
                IFWObservableCollection<IFWVolumeLevelDefinition> newVolumeLevelDefinitions = source.VolumeLevelDefinitions;
                source.OnVolumeLevelDefinitionsChanged(oldVolumeLevelDefinitions, newVolumeLevelDefinitions);
            }
        }

        /// <summary>
        /// Event that fires when the collcetion of volume level definitions property changed.
        /// </summary>
        /// <param name="oldVolumeLevelDefinitions">Previous collection value.</param>
        /// <param name="newVolumeLevelDefinitions">New collection value.</param>
        protected virtual void OnVolumeLevelDefinitionsChanged(IFWObservableCollection<IFWVolumeLevelDefinition> oldVolumeLevelDefinitions, IFWObservableCollection<IFWVolumeLevelDefinition> newVolumeLevelDefinitions)
        {
            UpdateVolumeIcon();
        }

        #endregion

        #region VolumePopupDisplayTime

        /// <summary>
        /// Identifies the IFWPopupVolumeController.VolumePopupDisplayTime dependency property.
        /// </summary>
        public static readonly DependencyProperty VolumePopupDisplayTimeProperty =
            DependencyProperty.Register("VolumePopupDisplayTime", typeof(double), typeof(IFWPopupVolumeController),
            new FrameworkPropertyMetadata(3.0, OnVolumePopupDisplayTimeChanged));

        /// <summary>
        /// Gets or sets the VolumePopupDisplayTime property. This dependency property indicates the volume popup display time.
        /// </summary>
        [Description("Gets or sets the VolumePopupDisplayTime property. This dependency property indicates the volume popup display time.")]
        [Category("IFWPopupVolumeController Properties")]
        public double VolumePopupDisplayTime
        {
            get
            {
                return (double)GetValue(VolumePopupDisplayTimeProperty);
            }
            set
            {
                SetValue(VolumePopupDisplayTimeProperty, value);
            }
        }

        private static void OnVolumePopupDisplayTimeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is IFWPopupVolumeController)
            {
                IFWPopupVolumeController source = (IFWPopupVolumeController)d;
                double oldVolumePopupDisplayTime = (double)e.OldValue;
                double newVolumePopupDisplayTime = source.VolumePopupDisplayTime;
                source.OnVolumePopupDisplayTimeChanged(oldVolumePopupDisplayTime, newVolumePopupDisplayTime);
            }
        }

        /// <summary>
        /// Event that fires when the VolumePopupDisplayTime property changed.
        /// </summary>
        /// <param name="oldVolumePopupDisplayTime">Previous VolumePopupDisplayTime property value.</param>
        /// <param name="newVolumePopupDisplayTime">New VolumePopupDisplayTime property value.</param>
        protected virtual void OnVolumePopupDisplayTimeChanged(double oldVolumePopupDisplayTime, double newVolumePopupDisplayTime)
        {

        }

        #endregion

        #region IsBorderVisible

        /// <summary>
        /// Identifies the IFWPopupVolumeController.IsBorderVisible dependency property.
        /// </summary>
        public static readonly DependencyProperty IsBorderVisibleProperty =
            DependencyProperty.Register("IsBorderVisible", typeof(bool), typeof(IFWPopupVolumeController),
            new FrameworkPropertyMetadata(true));

        /// <summary>
        /// Gets or sets the IsBorderVisible property. This dependency property indicates if the border is visible.
        /// </summary>
        [Description("Gets or sets the IsBorderVisible property. This dependency property indicates if the border is visible.")]
        [Category("IFWPopupVolumeController Properties")]
        public bool IsBorderVisible
        {
            get
            {
                return (bool)GetValue(IsBorderVisibleProperty);
            }
            set
            {
                SetValue(IsBorderVisibleProperty, value);
            }
        }

        #endregion

        #region IsVolume1Visible

        /// <summary>
        /// Identifies the IFWPopupVolumeController.IsVolume1Visible dependency property.
        /// </summary>
        public static readonly DependencyProperty IsVolume1VisibleProperty =
            DependencyProperty.Register("IsVolume1Visible", typeof(bool), typeof(IFWPopupVolumeController),
            new FrameworkPropertyMetadata(true));

        /// <summary>
        /// Gets or sets the IsVolume1Visible property. This dependency property indicates if the volume1 (White) is visible.
        /// </summary>
        [Description("Gets or sets the IsVolume1Visible property. This dependency property indicates if the volume1 (White) is visible.")]
        [Category("IFWPopupVolumeController Properties")]
        public bool IsVolume1Visible
        {
            get
            {
                return (bool)GetValue(IsVolume1VisibleProperty);
            }
            set
            {
                SetValue(IsVolume1VisibleProperty, value);
            }
        }

        #endregion

        #region IsVolume2Visible

        /// <summary>
        /// Identifies the IFWPopupVolumeController.IsVolume2Visible dependency property.
        /// </summary>
        public static readonly DependencyProperty IsVolume2VisibleProperty =
            DependencyProperty.Register("IsVolume2Visible", typeof(bool), typeof(IFWPopupVolumeController),
            new FrameworkPropertyMetadata(true));

        /// <summary>
        /// Gets or sets the IsVolume2Visible property. This dependency property indicates if the volume2 (Black) is visible.
        /// </summary>
        [Description("Gets or sets the IsVolume2Visible property. This dependency property indicates if the volume2 (Black) is visible.")]
        [Category("IFWPopupVolumeController Properties")]
        public bool IsVolume2Visible
        {
            get
            {
                return (bool)GetValue(IsVolume2VisibleProperty);
            }
            set
            {
                SetValue(IsVolume2VisibleProperty, value);
            }
        }

        #endregion

        #region WidgetColor

        /// <summary>
        /// Identifies the IFWPopupVolumeController.WidgetColor dependency property.
        /// </summary>
        public static readonly DependencyProperty WidgetColorProperty =
            DependencyProperty.Register("WidgetColor", typeof(Color), typeof(IFWPopupVolumeController),
            new FrameworkPropertyMetadata(Color.FromArgb(255, 0, 0, 0)));

        /// <summary>
        /// Gets or sets the WidgetColor property. This dependency property indicates the color of the widget.
        /// </summary>
        [Description("Gets or sets the WidgetColor property. This dependency property indicates the color of the widget.")]
        [Category("IFWPopupVolumeController Properties")]
        public Color WidgetColor
        {
            get
            {
                return (Color)GetValue(WidgetColorProperty);
            }
            set
            {
                SetValue(WidgetColorProperty, value);
            }
        }

        #endregion

        #region BackgroundColor

        /// <summary>
        /// Identifies the IFWPopupVolumeController.BackgroundColor dependency property.
        /// </summary>
        public static readonly DependencyProperty BackgroundColorProperty =
            DependencyProperty.Register("BackgroundColor", typeof(Color), typeof(IFWPopupVolumeController),
            new FrameworkPropertyMetadata(Color.FromArgb(255, 0, 0, 0)));

        /// <summary>
        /// Gets or sets the BackgroundColor property. This dependency property indicates the background color.
        /// </summary>
        [Description("Gets or sets the BackgroundColor property. This dependency property indicates the background color.")]
        [Category("IFWPopupVolumeController Properties")]
        public Color BackgroundColor
        {
            get
            {
                return (Color)GetValue(BackgroundColorProperty);
            }
            set
            {
                SetValue(BackgroundColorProperty, value);
            }
        }

        #endregion

        #region BorderColor

        /// <summary>
        /// Identifies the IFWPopupVolumeController.BorderColor dependency property.
        /// </summary>
        public static readonly DependencyProperty BorderColorProperty =
            DependencyProperty.Register("BorderColor", typeof(Color), typeof(IFWPopupVolumeController),
            new FrameworkPropertyMetadata(Color.FromArgb(255, 0, 0, 0)));

        /// <summary>
        /// Gets or sets the BorderColor property. This dependency property indicates the color of the border.
        /// </summary>
        [Description("Gets or sets the BorderColor property. This dependency property indicates the color of the border.")]
        [Category("IFWPopupVolumeController Properties")]
        public Color BorderColor
        {
            get
            {
                return (Color)GetValue(BorderColorProperty);
            }
            set
            {
                SetValue(BorderColorProperty, value);
            }
        }

        #endregion

        #region CornerRadius

        /// <summary>
        /// Identifies the IFWPopupVolumeController.CornerRadius dependency property.
        /// </summary>
        public static readonly DependencyProperty CornerRadiusProperty =
            DependencyProperty.Register("CornerRadius", typeof(double), typeof(IFWPopupVolumeController),
            new FrameworkPropertyMetadata(10.0));

        /// <summary>
        /// Gets or sets the CornerRadius property. This dependency property indicates the radius of the corners.
        /// </summary>
        [Description("Gets or sets the CornerRadius property. This dependency property indicates the radius of the corners.")]
        [Category("IFWPopupVolumeController Properties")]
        public double CornerRadius
        {
            get
            {
                return (double)GetValue(CornerRadiusProperty);
            }
            set
            {
                SetValue(CornerRadiusProperty, value);
            }
        }

        #endregion

        #region IsShadowVisible

        /// <summary>
        /// Identifies the IFWPopupVolumeController.IsShadowVisible dependency property.
        /// </summary>
        public static readonly DependencyProperty IsShadowVisibleProperty =
            DependencyProperty.Register("IsShadowVisible", typeof(bool), typeof(IFWPopupVolumeController),
            new FrameworkPropertyMetadata(false, OnIsShadowVisibleChanged));

        /// <summary>
        /// Gets or sets the IsShadowVisible property. This dependency property indicates if the shadow is visible.
        /// </summary>
        [Description("Gets or sets the IsShadowVisible property. This dependency property indicates if the shadow is visible.")]
        [Category("IFWPopupVolumeController Properties")]
        public bool IsShadowVisible
        {
            get
            {
                return (bool)GetValue(IsShadowVisibleProperty);
            }
            set
            {
                SetValue(IsShadowVisibleProperty, value);
            }
        }

        private static void OnIsShadowVisibleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is IFWPopupVolumeController)
            {
                IFWPopupVolumeController source = (IFWPopupVolumeController)d;
                bool oldIsShadowVisible = (bool)e.OldValue;
                bool newIsShadowVisible = source.IsShadowVisible;
                source.OnIsShadowVisibleChanged(oldIsShadowVisible, newIsShadowVisible);
            }
        }

        /// <summary>
        /// Event that fires when the IsShadowVisible property changed.
        /// </summary>
        /// <param name="oldIsShadowVisible">Previous IsShadowVisible property value.</param>
        /// <param name="newIsShadowVisible">New IsShadowVisible property value.</param>
        protected virtual void OnIsShadowVisibleChanged(bool oldIsShadowVisible, bool newIsShadowVisible)
        {
            if (newIsShadowVisible)
            {
                // The effect takes a copy of the current shadow settings. Later changes to those
                // settings are applied one by one through the change handlers.
                Effect = new DropShadowEffect()
                {
                    ShadowDepth = this.ShadowDepth,
                    BlurRadius = this.ShadowBlurRadius,
                    Color = this.ShadowColor,
                    Direction = this.ShadowDirection,
                    Opacity = this.ShadowOpacity
                };
            }
            else
            {
                // Setting Effect to null removes any effect on the control, not only one created
                // here.
                Effect = null;
            }
        }

        #endregion

        #region ShadowDepth

        /// <summary>
        /// Identifies the IFWPopupVolumeController.ShadowDepth dependency property.
        /// </summary>
        public static readonly DependencyProperty ShadowDepthProperty =
            DependencyProperty.Register("ShadowDepth", typeof(double), typeof(IFWPopupVolumeController),
            new FrameworkPropertyMetadata(2.0, OnShadowDepthChanged));

        /// <summary>
        /// Gets or sets the ShadowDepth property. This dependency property indicates the shadow depth.
        /// </summary>
        [Description("Gets or sets the ShadowDepth property. This dependency property indicates the shadow depth.")]
        [Category("IFWPopupVolumeController Properties")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public double ShadowDepth
        {
            get
            {
                return (double)GetValue(ShadowDepthProperty);
            }
            set
            {
                SetValue(ShadowDepthProperty, value);
            }
        }

        private static void OnShadowDepthChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is IFWPopupVolumeController)
            {
                IFWPopupVolumeController source = (IFWPopupVolumeController)d;
                double oldShadowDepth = (double)e.OldValue;
                double newShadowDepth = source.ShadowDepth;
                source.OnShadowDepthChanged(oldShadowDepth, newShadowDepth);
            }
        }

        /// <summary>
        /// Event that fires when the ShadowDepth property changed.
        /// </summary>
        /// <param name="oldShadowDepth">Previous ShadowDepth property value.</param>
        /// <param name="newShadowDepth">New ShadowDepth property value.</param>
        protected virtual void OnShadowDepthChanged(double oldShadowDepth, double newShadowDepth)
        {
            // A change is only applied while a drop shadow is active. While the shadow is off, the
            // value is just stored and is used the next time IsShadowVisible becomes true.
            if (Effect is DropShadowEffect)
            {
                (Effect as DropShadowEffect).ShadowDepth = newShadowDepth;
            }
        }

        #endregion

        #region ShadowBlurRadius

        /// <summary>
        /// Identifies the IFWPopupVolumeController.ShadowBlurRadius dependency property.
        /// </summary>
        public static readonly DependencyProperty ShadowBlurRadiusProperty =
            DependencyProperty.Register("ShadowBlurRadius", typeof(double), typeof(IFWPopupVolumeController),
            new FrameworkPropertyMetadata(10.0, OnShadowBlurRadiusChanged));

        /// <summary>
        /// Gets or sets the ShadowBlurRadius property. This dependency property indicates the blur radius of the shadow.
        /// </summary>
        [Description("Gets or sets the ShadowBlurRadius property. This dependency property indicates the blur radius of the shadow.")]
        [Category("IFWPopupVolumeController Properties")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public double ShadowBlurRadius
        {
            get
            {
                return (double)GetValue(ShadowBlurRadiusProperty);
            }
            set
            {
                SetValue(ShadowBlurRadiusProperty, value);
            }
        }

        private static void OnShadowBlurRadiusChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is IFWPopupVolumeController)
            {
                IFWPopupVolumeController source = (IFWPopupVolumeController)d;
                double oldShadowBlurRadius = (double)e.OldValue;
                double newShadowBlurRadius = source.ShadowBlurRadius;
                source.OnShadowBlurRadiusChanged(oldShadowBlurRadius, newShadowBlurRadius);
            }
        }

        /// <summary>
        /// Event that fires when the ShadowBlurRadius property changed.
        /// </summary>
        /// <param name="oldShadowBlurRadius">Previous ShadowBlurRadius property value.</param>
        /// <param name="newShadowBlurRadius">New ShadowBlurRadius property value.</param>
        protected virtual void OnShadowBlurRadiusChanged(double oldShadowBlurRadius, double newShadowBlurRadius)
        {
            // Same rule: the blur radius is only applied to an active drop shadow.
            if (Effect is DropShadowEffect)
            {
                (Effect as DropShadowEffect).BlurRadius = newShadowBlurRadius;
            }
        }

        #endregion

        #region ShadowColor

        /// <summary>
        /// Identifies the IFWPopupVolumeController.ShadowColor dependency property.
        /// </summary>
        public static readonly DependencyProperty ShadowColorProperty =
            DependencyProperty.Register("ShadowColor", typeof(Color), typeof(IFWPopupVolumeController),
            new FrameworkPropertyMetadata(Color.FromRgb(0, 0, 0), OnShadowColorChanged));

        /// <summary>
        /// Gets or sets the ShadowColor property. This dependency property indicates the color of the shadow.
        /// </summary>
        [Description("Gets or sets the ShadowColor property. This dependency property indicates the color of the shadow.")]
        [Category("IFWPopupVolumeController Properties")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public Color ShadowColor
        {
            get
            {
                return (Color)GetValue(ShadowColorProperty);
            }
            set
            {
                SetValue(ShadowColorProperty, value);
            }
        }

        private static void OnShadowColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is IFWPopupVolumeController)
            {
                IFWPopupVolumeController source = (IFWPopupVolumeController)d;
                Color oldShadowColor = (Color)e.OldValue;
                Color newShadowColor = source.ShadowColor;
                source.OnShadowColorChanged(oldShadowColor, newShadowColor);
            }
        }

        /// <summary>
        /// Event that fires when the ShadowColor property changed.
        /// </summary>
        /// <param name="oldShadowColor">Previous ShadowColor property value.</param>
        /// <param name="newShadowColor">New ShadowColor property value.</param>
        protected virtual void OnShadowColorChanged(Color oldShadowColor, Color newShadowColor)
        {
            // Same rule: the colour is only applied to an active drop shadow.
            if (Effect is DropShadowEffect)
            {
                (Effect as DropShadowEffect).Color = newShadowColor;
            }
        }

        #endregion

        #region ShadowDirection

        /// <summary>
        /// Identifies the IFWPopupVolumeController.ShadowDirection dependency property.
        /// </summary>
        public static readonly DependencyProperty ShadowDirectionProperty =
            DependencyProperty.Register("ShadowDirection", typeof(double), typeof(IFWPopupVolumeController),
            new FrameworkPropertyMetadata(315.0, OnShadowDirectionChanged));

        /// <summary>
        /// Gets or sets the ShadowDirection property. This dependency property indicates the direction of the shadow.
        /// </summary>
        [Description("Gets or sets the ShadowDirection property. This dependency property indicates the direction of the shadow.")]
        [Category("IFWPopupVolumeController Properties")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public double ShadowDirection
        {
            get
            {
                return (double)GetValue(ShadowDirectionProperty);
            }
            set
            {
                SetValue(ShadowDirectionProperty, value);
            }
        }

        private static void OnShadowDirectionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is IFWPopupVolumeController)
            {
                IFWPopupVolumeController source = (IFWPopupVolumeController)d;
                double oldShadowDirection = (double)e.OldValue;
                double newShadowDirection = source.ShadowDirection;
                source.OnShadowDirectionChanged(oldShadowDirection, newShadowDirection);
            }
        }

        /// <summary>
        /// Event that fires when the ShadowDirection property changed.
        /// </summary>
        /// <param name="oldShadowDirection">Previous ShadowDirection property value.</param>
        /// <param name="newShadowDirection">New ShadowDirection property value.</param>
        protected virtual void OnShadowDirectionChanged(double oldShadowDirection, double newShadowDirection)
        {
            // Same rule: the direction is only applied to an active drop shadow.
            if (Effect is DropShadowEffect)
            {
                (Effect as DropShadowEffect).Direction = newShadowDirection;
            }
        }

        #endregion

        #region ShadowOpacity

        /// <summary>
        /// Identifies the IFWPopupVolumeController.ShadowOpacity dependency property.
        /// </summary>
        public static readonly DependencyProperty ShadowOpacityProperty =
            DependencyProperty.Register("ShadowOpacity", typeof(double), typeof(IFWPopupVolumeController),
            new FrameworkPropertyMetadata(0.9, OnShadowOpacityChanged));

        /// <summary>
        /// Gets or sets the ShadowOpacity property. This dependency property indicates the opacity of the shadow.
        /// </summary>
        [Description("Gets or sets the ShadowOpacity property. This dependency property indicates the opacity of the shadow.")]
        [Category("IFWPopupVolumeController Properties")]
        public double ShadowOpacity
        {
            get
            {
                return (double)GetValue(ShadowOpacityProperty);
            }
            set
            {
                SetValue(ShadowOpacityProperty, value);
            }
        }

        private static void OnShadowOpacityChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is IFWPopupVolumeController)
            {
                IFWPopupVolumeController source = (IFWPopupVolumeController)d;
                double oldShadowOpacity = (double)e.OldValue;
                double newShadowOpacity = source.ShadowOpacity;
                source.OnShadowOpacityChanged(oldShadowOpacity, newShadowOpacity);
            }
        }

        /// <summary>
        /// Event that fires when the ShadowOpacity property changed.
        /// </summary>
        /// <param name="oldShadowOpacity">Previous ShadowOpacity property value.</param>
        /// <param name="newShadowOpacity">New ShadowOpacity property value.</param>
        protected virtual void OnShadowOpacityChanged(double oldShadowOpacity, double newShadowOpacity)
        {
            // Same rule: the opacity is only applied to an active drop shadow.
            if (Effect is DropShadowEffect)
            {
                (Effect as DropShadowEffect).Opacity = newShadowOpacity;
            }
        }

        #endregion

        #endregion

        #region Routed events

        #region CurrentValueChanged

        /// <summary>
        /// Identifies the IFWPopupVolumeController.CurrentValueChanged routed event.
        /// </summary>
        public static readonly RoutedEvent CurrentValueChangedEvent =
            EventManager.RegisterRoutedEvent("CurrentValueChanged", RoutingStrategy.Bubble,
            typeof(RoutedPropertyChangedEventHandler<double>), typeof(IFWPopupVolumeController));

        /// <summary>
        /// Occurs when the current value has changed.
        /// </summary>
        public event RoutedPropertyChangedEventHandler<double> CurrentValueChanged
        {
            add { AddHandler(CurrentValueChangedEvent, value); }
            remove { RemoveHandler(CurrentValueChangedEvent, value); }
        }

        /// <summary>
        /// Raises the CurrentValueChanged bubbling event.
        /// </summary>
        /// <param name="dOldValue">The value of the CurrentValue before it is changed.</param>
        /// <param name="dNewValue">The value of the CurrentValue after it is changed.</param>
        protected RoutedEventArgs RaiseCurrentValueChangedEvent(double dOldValue, double dNewValue)
        {
            return RaiseCurrentValueChangedEvent(this, dOldValue, dNewValue);
        }

        internal static RoutedEventArgs RaiseCurrentValueChangedEvent(DependencyObject target, double dOldValue, double dNewValue)
        {
            // With no target, no event is raised and null is returned.
            if (target == null)
                return null;

            RoutedEventArgs args = new RoutedPropertyChangedEventArgs<double>(dOldValue, dNewValue);
            args.RoutedEvent = CurrentValueChangedEvent;
            IFWRoutedEventHelper.RaiseEvent(target, args);
            return args;
        }

        #endregion

        #endregion
        #region PARTS

        /// <summary>
        /// Protected volume image button.
        /// </summary>
        protected IFWImageButton m_refPARTVolumeImageButton = null;

        /// <summary>
        /// Protected volume slider.
        /// </summary>
        protected IFWSlider m_refPARTVolumeSlider = null;

        #endregion

        #region Attributes

        /// <summary>
        /// Protected flag indicating if the popup volume controller is sliding.
        /// </summary>
        protected bool m_bIsSliderThumbDragged = false;

        /// <summary>
        /// Protected flag indicating if the popup volume controller menu is opened.
        /// </summary>
        protected bool m_bIsPopupMenuOpened = false;

        /// <summary>
        /// Protected flag indicating if the popup volume controller slider is dragging when the menu is opening.
        /// </summary>
        protected bool m_bIsOpeningDragging = false;

        /// <summary>
        /// Protected popup timer to hide the component.
        /// </summary>
        protected Timer m_timPopUpAutoClosingTimer = null;
        /// <summary>
        /// Protected variable tracking the sliding time of the volume slider.
        /// </summary>
        protected Stopwatch m_timSlidingTime = new Stopwatch();
        #endregion

        #region Constructor

        /// <summary>
        /// Constructor that intializes the popup volume controller.
        /// </summary>
        public IFWPopupVolumeController()
        {
            // Each instance gets its own collection because the property's registered default is
            // null. A collection given as the metadata default would be shared by every instance.
            VolumeLevelDefinitions = new IFWObservableCollection<IFWVolumeLevelDefinition>();
            // Any change in visibility, whether shown or hidden, closes the popup and stops its
            // timer.
            IsVisibleChanged += OnIsVisibleChanged;
        }

        /// <summary>
        /// Protected event triggered when IsVisibleChanged raised.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Arguments. Event handler.</param>
        protected void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            ClosePopup();
        }

        #endregion
        
        #region Protected methods

        #region On capture changed management
        
        /// <summary>
        /// Event triggered when the thumb got touch capture.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event data.</param>
        protected void OnVolumeImageButtonGotTouchCapture(object sender, RoutedEventArgs e)
        {
            // A press on the button toggles: it opens a closed popup and closes an open one.
            if (m_bIsPopupMenuOpened == false)
            {
                // For touch the popup is opened before the thumb is searched for; the mouse
                // handler searches first and opens afterwards.
                OpenPopup();

                FrameworkElement oThumb = IFWVisualHelper.FindDescendants<Thumb>(m_refPARTVolumeSlider);
                if (oThumb != null)
                {
                    m_bIsOpeningDragging = true;

                    TouchEventArgs oTouchArgs = e as TouchEventArgs;
                    if (oTouchArgs != null)
                    {
                        // Moves touch capture from the button to the slider thumb, so the finger
                        // that opened the popup can drag the volume without lifting. The capture
                        // is only moved when the event data is a TouchEventArgs.
                        oThumb.CaptureTouch(oTouchArgs.TouchDevice);
                    }
                }
            }
            else
            {
                ClosePopup();
            }
        }

        /// <summary>
        /// Event triggered when the thumb got mouse capture.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event data.</param>
        protected void OnVolumeImageButtonGotMouseCapture(object sender, RoutedEventArgs e)
        {
            if (m_bIsPopupMenuOpened == false)
            {
                FrameworkElement oThumb = IFWVisualHelper.FindDescendants<Thumb>(m_refPARTVolumeSlider);
                if (oThumb != null)
                {
                    m_bIsOpeningDragging = true;
                    // Moves mouse capture to the slider thumb, so the press that opens the popup
                    // can go straight into a drag.
                    oThumb.CaptureMouse();
                }
                OpenPopup();
            }
            else
            {
                ClosePopup();
            }
        }

        #endregion
        #region Slider events

        /// <summary>
        /// Event triggered when the PART_VolumeSlider.IsThumbDragging property changed.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event data.</param>
        protected void OnVolumeSliderIsThumbDraggingChanged(object sender, RoutedEventArgs e)
        {
            // While the thumb is held, the auto-closing timer is stopped so the popup cannot close
            // under the user's finger. It is restarted or the popup is closed when the thumb is
            // released.
            if (m_refPARTVolumeSlider.IsThumbDragging == true)
            {
                // Restart sets the elapsed time back to zero, so the 200 ms test on release
                // measures only the current drag.
                m_timSlidingTime.Restart();
                m_bIsSliderThumbDragged = true;
                StopAutoClosingTimer();
            }
            else
            {
                m_timSlidingTime.Stop();

                m_bIsSliderThumbDragged = false;
                // This runs when the drag began from the press that opened the popup. If that drag
                // lasted more than 200 ms, releasing the thumb closes the popup at once. A shorter
                // press and release leaves it open on the auto-closing timer.
                if (m_bIsOpeningDragging == true && m_timSlidingTime.ElapsedMilliseconds > 200)
                {
                    ClosePopup();
                }
                else
                {
                    StartAutoClosingTimer();
                }
                // Cleared on every release, so later drags inside an already open popup always go
                // back to the timer.
                m_bIsOpeningDragging = false;
            }
        }
        
        #endregion

        #region Timer events

        /// <summary>
        /// Protected event triggered when the timer elapsed.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event data.</param>
        protected void OnPopUpAutoClosingTimerElapsed(object sender, ElapsedEventArgs e)
        {
            // The timer is stopped before the close is queued, because System.Timers.Timer repeats
            // by default and would keep raising Elapsed until ClosePopup runs.
            StopAutoClosingTimer();

            // System.Timers.Timer raises Elapsed on a thread-pool thread, but VisualStateManager
            // and the dependency properties must be used on the control's dispatcher thread, so
            // the close is sent there.
            Dispatcher.BeginInvoke(new Action(() => 
            {
                ClosePopup();
            }), DispatcherPriority.Normal);
        }
        
        #endregion

        #endregion

        #region Public methods

        #region Override methods on template changed
        
        /// <summary>
        /// Overridden method that load components on template changed.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Clean previous handlers
            if (m_refPARTVolumeImageButton != null)
            {
                m_refPARTVolumeImageButton.RemoveHandler(UIElement.GotMouseCaptureEvent, new RoutedEventHandler(OnVolumeImageButtonGotMouseCapture));
                m_refPARTVolumeImageButton.RemoveHandler(UIElement.GotTouchCaptureEvent, new RoutedEventHandler(OnVolumeImageButtonGotTouchCapture));
            }

            if (m_refPARTVolumeSlider != null)
            {
                // Same reason: detaches from the old slider before the field is replaced.
                m_refPARTVolumeSlider.IsThumbDraggingChanged -= OnVolumeSliderIsThumbDraggingChanged;
            }
            
            // Load template members
            m_refPARTVolumeImageButton = GetTemplateChild("PART_VolumeImageButton") as IFWImageButton;
            // The parts are looked up by these names. A part that is missing or of another type
            // leaves its field null, and its setup is skipped.
            m_refPARTVolumeSlider = GetTemplateChild("PART_VolumeSlider") as IFWSlider;

            // Add handlers and configure controls
            if (m_refPARTVolumeImageButton != null)
            {
                // Configure volume image button member
                m_refPARTVolumeImageButton.ClickMode = ClickMode.Press;

                // Add handler to know if the thumb is dragging (Needed when capture is already existing)
                m_refPARTVolumeImageButton.AddHandler(UIElement.GotMouseCaptureEvent, new RoutedEventHandler(OnVolumeImageButtonGotMouseCapture), true);
                // Both handlers are registered with handledEventsToo set to true, so they still
                // run when the capture event has already been marked handled.
                m_refPARTVolumeImageButton.AddHandler(UIElement.GotTouchCaptureEvent, new RoutedEventHandler(OnVolumeImageButtonGotTouchCapture), true);
            }

            if (m_refPARTVolumeSlider != null)
            {
                m_refPARTVolumeSlider.IsThumbDraggingChanged += OnVolumeSliderIsThumbDraggingChanged;
            }

            // Applies the icon for the current value now, because earlier calls found no button
            // and did nothing.
            UpdateVolumeIcon();
        }

        #endregion

        /// <summary>
        /// Method called when the CurrentValue property changed; updates the volume icon.
        /// </summary>
        /// <param name="oldCurrentValue">Previous CurrentValue property value.</param>
        /// <param name="newCurrentValue">New CurrentValue property value.</param>
        protected virtual void OnCurrentValueChanged(double oldCurrentValue, double newCurrentValue)
        {
            UpdateVolumeIcon();
        }

        /// <summary>
        /// Private function updating the current volume icon.
        /// </summary>
        private void UpdateVolumeIcon()
        {
            // Before the template is applied there is no button to update; OnApplyTemplate calls
            // this again once the part exists.
            if (m_refPARTVolumeImageButton != null)
            {
                bool bVolumeFound = false;

                // The icon is only recomputed when CurrentValue or the whole collection is
                // replaced, or when the template is applied. Adding or removing items in the
                // existing collection does not refresh it.
                foreach (IFWVolumeLevelDefinition oLevelDefinition in VolumeLevelDefinitions)
                {
                    // Both bounds are inclusive and the first matching definition in collection
                    // order wins. For example, with ranges 0–0.5 and 0.5–1, a value of 0.5 takes
                    // the first icon.
                    if (CurrentValue >= oLevelDefinition.MinVolume && CurrentValue <= oLevelDefinition.MaxVolume)
                    {
                        m_refPARTVolumeImageButton.NormalImage = oLevelDefinition.ImageUri;
                        m_refPARTVolumeImageButton.PressedImage = oLevelDefinition.ImageUri;

                        bVolumeFound = true;
                        break;
                    }
                }

                // When no range covers the current value, both images are cleared, so the button
                // shows no icon.
                if (bVolumeFound == false)
                {
                    m_refPARTVolumeImageButton.NormalImage = null;
                    m_refPARTVolumeImageButton.PressedImage = null;
                }
            }
        }

        #region Popup management

        /// <summary>
        /// Function that opens popup.
        /// </summary>
        protected void OpenPopup()
        {
            // "PopupOpened" and "PopupClosed" must match visual state names in the control
            // template; GoToState does nothing for a state that is not defined.
            VisualStateManager.GoToState(this, "PopupOpened", true);
            m_bIsPopupMenuOpened = true;
            // Every opening starts a new countdown of VolumePopupDisplayTime seconds.
            StartAutoClosingTimer();
        }

        /// <summary>
        /// Function that (re)starts the popup auto closing timer using the popup display time.
        /// </summary>
        protected void StartAutoClosingTimer()
        {
            // Any running timer is disposed first, so at most one timer is alive and the countdown
            // restarts from zero.
            StopAutoClosingTimer();

            m_timPopUpAutoClosingTimer = new Timer();
            m_timPopUpAutoClosingTimer.Elapsed += OnPopUpAutoClosingTimerElapsed;
            // Converts seconds to the milliseconds the timer expects; the default of 3.0 gives
            // 3000 ms. System.Timers.Timer rejects an interval of zero or less with an
            // ArgumentException. A change to VolumePopupDisplayTime only applies from the next
            // time the timer starts.
            m_timPopUpAutoClosingTimer.Interval = VolumePopupDisplayTime * 1000;
            m_timPopUpAutoClosingTimer.Start();
        }

        /// <summary>
        /// Function that stops the popup timer.
        /// </summary>
        protected void StopAutoClosingTimer()
        {
            if (m_timPopUpAutoClosingTimer != null)
            {
                m_timPopUpAutoClosingTimer.Stop();
                // The handler is detached before Dispose, so the discarded timer no longer calls
                // into this control.
                m_timPopUpAutoClosingTimer.Elapsed -= OnPopUpAutoClosingTimerElapsed;
                m_timPopUpAutoClosingTimer.Dispose();
                m_timPopUpAutoClosingTimer = null;
            }
        }

        /// <summary>
        /// Function that closes popup menu.
        /// </summary>
        public void ClosePopup()
        {
            // The timer is stopped first, so a pending Elapsed event cannot close the popup again
            // later.
            StopAutoClosingTimer();
            VisualStateManager.GoToState(this, "PopupClosed", true);
            // This flag decides whether the next button press opens or closes the popup.
            m_bIsPopupMenuOpened = false;
        }

        #endregion

        #endregion
    }
}
