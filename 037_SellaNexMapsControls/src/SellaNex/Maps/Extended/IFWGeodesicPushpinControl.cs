using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using SellaNex.Events;
using SellaNex.MVVM.ViewModel;
using SellaNex.Maps.Controls.Common.EventArgs;
using SellaNex.Maps.Model;
using SellaNex.Maps.ViewModel;
using SellaNex.Styles.Strato.Controls;
using SellaNex.SystemCore;

namespace SellaNex.Maps.Extended
{
    /// <summary>
    /// Represents a control used to materialize a pushpin instance.
    /// </summary>
    public class IFWGeodesicPushpinControl : IFWStratoPushpinControl
    {
        /// <summary>
        /// The property is registered with a null default, so a control has no view model until one
        /// is assigned, and every Update method below must cope with null.
        /// </summary>
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register("ViewModel",
          typeof(IFWAbstractGeodesicPushpinVM), typeof(IFWGeodesicPushpinControl),
          new FrameworkPropertyMetadata(null, new PropertyChangedCallback(OnViewModelChanged)));

        /// <summary>
        /// Gets or sets the view model exposed by this control.
        /// </summary>
        public IFWAbstractGeodesicPushpinVM ViewModel
        {
            get { return (IFWAbstractGeodesicPushpinVM) GetValue(ViewModelProperty); }
            set { SetValue(ViewModelProperty, value); }
        }

        /// <summary>
        /// This static callback forwards each change to the instance virtual below. It reads the
        /// new value back from the property, which already holds it when WPF calls this.
        /// </summary>
        private static void OnViewModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (IFWGeodesicPushpinControl) d;
            var oldValue = (IFWAbstractGeodesicPushpinVM) e.OldValue;
            var newValue = control.ViewModel;
            control.OnViewModelChanged(oldValue, newValue);
        }

        /// <summary>
        /// Performs operations on the given view models when the view model has changed.
        /// </summary>
        /// <param name="refOldViewModel">The old view model</param>
        /// <param name="refNewViewModel">The new view model</param>
        protected virtual void OnViewModelChanged(IFWAbstractGeodesicPushpinVM refOldViewModel,
          IFWAbstractGeodesicPushpinVM refNewViewModel)
        {
            //Unsubscribe old view model events
            if (refOldViewModel != null)
            {
                // Handlers are detached before RemoveReference, so a released view model can no
                // longer call back into this control.
                refOldViewModel.IsLabelDisplayedChanged -= OnViewModelIsLabelDisplayedChanged;
                refOldViewModel.PositionChanged -= OnViewModelPositionChanged;
                refOldViewModel.ImageFileChanged -= OnViewModelImageFileChanged;
                refOldViewModel.LabelChanged -= OnViewModelLabelChanged;
                if (refOldViewModel.Position != null)
                {
                    refOldViewModel.Position.LatitudeChanged -= OnViewModelPositionPropertyChanged;
                    refOldViewModel.Position.LongitudeChanged -= OnViewModelPositionPropertyChanged;
                    refOldViewModel.Position.AltitudeChanged -= OnViewModelPositionPropertyChanged;
                }
                refOldViewModel.RemoveReference();
            }

            //Subscribe new view model events
            if (refNewViewModel != null)
            {
                // AddReference comes before subscribing, so the view model is already counted as
                // in use when its events can first reach this control.
                refNewViewModel.AddReference();
                refNewViewModel.IsLabelDisplayedChanged += OnViewModelIsLabelDisplayedChanged;
                refNewViewModel.PositionChanged += OnViewModelPositionChanged;
                refNewViewModel.ImageFileChanged += OnViewModelImageFileChanged;
                refNewViewModel.LabelChanged += OnViewModelLabelChanged;
                if (refNewViewModel.Position != null)
                {
                    refNewViewModel.Position.LatitudeChanged += OnViewModelPositionPropertyChanged;
                    refNewViewModel.Position.LongitudeChanged += OnViewModelPositionPropertyChanged;
                    refNewViewModel.Position.AltitudeChanged += OnViewModelPositionPropertyChanged;
                }
                // This pushes the label state, image and text from the new view model straight
                // away, instead of waiting for its change events.
                InitializeTemplatePartsFromViewModel(refNewViewModel);
            }
        }

        /// <summary>
        /// The event bubbles, so a map or panel holding many pushpins can handle every selection
        /// with one handler.
        /// </summary>
        public static readonly RoutedEvent PushpinSelectedEvent = EventManager.RegisterRoutedEvent("PushpinSelected",
            RoutingStrategy.Bubble, typeof (RoutedEventHandler), typeof (IFWGeodesicPushpinControl));

        /// <summary>
        /// Occured when the pushpin is selected.
        /// </summary>
        public event RoutedEventHandler PushpinSelected
        {
            add { AddHandler(PushpinSelectedEvent, value); }
            remove { RemoveHandler(PushpinSelectedEvent, value); }
        }

        /// <summary>
        /// Raises the PushpinSelected event
        /// </summary>
        /// <param name="arg">Pushpin model</param>
        protected IFWPushpinSelectedRoutedEventArgs RaisePushpinSelectedEvent(IFWPushpinModel arg)
        {
            return RaisePushpinSelectedEvent(this, arg);
        }

        /// <summary>
        /// Raises the PushpinSelected event
        /// </summary>
        /// <param name="target">The dependency object for which to raise the event</param>
        /// <param name="arg">Generic pushpin event arg</param>
        protected static IFWPushpinSelectedRoutedEventArgs RaisePushpinSelectedEvent(DependencyObject target,
            IFWPushpinModel arg)
        {
            // A null target raises nothing and returns null, so callers must check the result
            // before reading it.
            if (target == null)
            {
                return null;
            }
            var newEventArgs = new IFWPushpinSelectedRoutedEventArgs(PushpinSelectedEvent, target, arg);
            IFWRoutedEventHelper.RaiseEvent(target, newEventArgs);
            return newEventArgs;
        }

        /// <summary>
        /// With no view model there is no model to report, so the selection is ignored and no event
        /// is raised.
        /// </summary>
        protected override void ExecuteSelectCommand(object sender, ExecutedRoutedEventArgs e)
        {
            if (ViewModel != null)
            {
                RaisePushpinSelectedEvent(ViewModel.Model);
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // In the designer no view model is expected, so template parts are left untouched.
            if (DesignerProperties.GetIsInDesignMode(this))
            {
                return;
            }

            // The template can be applied after the view model was set, so the parts are filled
            // again here from whatever view model is current, which may be null.
            InitializeTemplatePartsFromViewModel(ViewModel);
        }

        protected virtual void OnViewModelIsLabelDisplayedChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            UpdateLabelState();
        }

        protected virtual void OnViewModelLabelChanged(object sender, IFWPropertyChangedEventArgs<string> args)
        {
            UpdateLabelText();
        }

        protected virtual void OnViewModelImageFileChanged(object sender, IFWPropertyChangedEventArgs<System.Uri> args)
        {
            UpdateLabelImageUri();
        }

        protected virtual void OnViewModelPositionChanged(object sender,
          IFWPropertyChangedEventArgs<IFWAbstractGeodesicPositionVM> args)
        {
            // When a view model swaps its position object, the old one is detached so its
            // coordinate changes stop reaching this control.
            if (args.OldValue != null)
            {
                args.OldValue.LatitudeChanged -= OnViewModelPositionPropertyChanged;
                args.OldValue.LongitudeChanged -= OnViewModelPositionPropertyChanged;
                args.OldValue.AltitudeChanged -= OnViewModelPositionPropertyChanged;
            }

            if (args.NewValue != null)
            {
                args.NewValue.LatitudeChanged += OnViewModelPositionPropertyChanged;
                args.NewValue.LongitudeChanged += OnViewModelPositionPropertyChanged;
                args.NewValue.AltitudeChanged += OnViewModelPositionPropertyChanged;
            }
        }

        /// <summary>
        /// This does nothing here. Subclasses override it to move the pin when latitude, longitude
        /// or altitude changes.
        /// </summary>
        protected virtual void OnViewModelPositionPropertyChanged(object sender, IFWPropertyChangedEventArgs<double> args)
        {
        }

        /// <summary>
        /// Updates the state of the control with the given view model.
        /// </summary>
        /// <param name="refViewModel">Element view model</param>
        protected virtual void InitializeTemplatePartsFromViewModel(IFWAbstractGeodesicPushpinVM refViewModel)
        {
            UpdateLabelState();
            UpdateLabelImageUri();
            UpdateLabelText();
        }

        /// <summary>
        /// Update the label state with the IsLabelDisplayed property of the view model.
        /// </summary>
        protected virtual void UpdateLabelState()
        {
            if (ViewModel != null && ViewModel.IsLabelDisplayed)
            {
                // The label shows only when there is a view model and it asks for one. A null view
                // model falls back to Idle.
                State = IFWStratoPushpinVisualState.LabelDisplayed;
            }
            else
            {
                State = IFWStratoPushpinVisualState.Idle;
            }
        }
        /// <summary>
        /// Update the LabelImageUri with the model.
        /// </summary>
        protected virtual void UpdateLabelImageUri()
        {
            // With no view model the last image and text are kept and not cleared.
            if (ViewModel != null)
            {
                LabelImageUri = ViewModel.ImageFile;
            }
        }
        /// <summary>
        /// Update the LabelText with the model.
        /// </summary>
        protected virtual void UpdateLabelText()
        {
            if (ViewModel != null)
            {
                LabelText = ViewModel.Label;
            }
        }

        public override void Dispose()
        {
            // Setting the view model to null runs OnViewModelChanged, which detaches the handlers
            // and releases the reference before the base class disposes.
            ViewModel = null;
            base.Dispose();
        }
    }
}
