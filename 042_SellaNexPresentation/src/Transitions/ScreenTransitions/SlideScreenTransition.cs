/*
 * Slide screen transition that keeps a SlideTransitionModel and copies the model's Direction and
 * Duration onto its own Direction and the inherited Duration. Assigning Model moves the
 * PropertyChanged subscription from the old model to the new one, then raises the Model
 * notification and ModelChanged. Each later model change is routed by property name through
 * SynchronizeVMFromModel, so only the changed value is copied. Dispose clears Model before base
 * disposal so the model drops its handler.
 */
#define LOGON
#define WARNINGS_ON

using System;
using System.Windows;
using SellaNex.MVVM.ViewModel;
using SellaNex.Attributes;
using SellaNex.Presentation.Common.Interfaces;
using SellaNex.Presentation.Model.Transitions;

namespace SellaNex.Presentation.Transitions.ScreenTransitions
{
    /// <summary>
    /// All screens transition management
    /// </summary>
    public class SlideScreenTransition : AbstractScreenTransition, IModelConsumer<SlideTransitionModel>
    {
        #region Fields

        protected SlideTransitionModel /*ModelRef*/m_refModel;
        #endregion

        [IstarSync(skip = true)]
        public SlideTransitionModel Model
        {
            get { return m_refModel; }
            set
            {
                SlideTransitionModel /*ModelRef*/refOldValue = m_refModel;
                // Re-assigning the same instance is a no-op: no double subscription and no events.
                if (m_refModel != value)
                {
                    m_refModel = value;

                    // Subscription moves before notifications, so listeners see the new model
                    // already wired. Nothing copies the new model's current values at this point;
                    // they arrive only on the model's next PropertyChanged.
                    HandleModelChanged(refOldValue, m_refModel);
                    NotifyPropertyChanged("Model");
                    RaiseModelChanged(refOldValue, m_refModel);
                }
            }
        }

        #region Event handlers

        private IFWPropertyChangedEventHandler<SlideTransitionModel> m_objModelChanged;
        public event IFWPropertyChangedEventHandler<SlideTransitionModel> ModelChanged
        {
            add
            {
                // Compare-and-swap loop: the combined list is published only if the field is
                // unchanged since it was read; a concurrent add or remove makes CompareExchange
                // return a different value and the loop retries.
                IFWPropertyChangedEventHandler<SlideTransitionModel> initialHandler = m_objModelChanged;
                IFWPropertyChangedEventHandler<SlideTransitionModel> actualHandler;
                do
                {
                    actualHandler = initialHandler;

                    IFWPropertyChangedEventHandler<SlideTransitionModel> combinedHandler = (IFWPropertyChangedEventHandler<SlideTransitionModel>)Delegate.Combine(actualHandler, value);

                    initialHandler = System.Threading.Interlocked.CompareExchange<IFWPropertyChangedEventHandler<SlideTransitionModel>>(
                      ref m_objModelChanged, combinedHandler, actualHandler);
                }
                while (initialHandler != (object)actualHandler);
            }
            remove
            {
                IFWPropertyChangedEventHandler<SlideTransitionModel> initialHandler = m_objModelChanged;
                IFWPropertyChangedEventHandler<SlideTransitionModel> actualHandler;
                do
                {
                    actualHandler = initialHandler;

                    // Removing a handler that is not subscribed leaves the list as it was;
                    // removing the last one leaves null.
                    IFWPropertyChangedEventHandler<SlideTransitionModel> reducedHandler = (IFWPropertyChangedEventHandler<SlideTransitionModel>)Delegate.Remove(actualHandler, value);

                    initialHandler = System.Threading.Interlocked.CompareExchange<IFWPropertyChangedEventHandler<SlideTransitionModel>>(
                      ref m_objModelChanged, reducedHandler, actualHandler);
                }
                while (initialHandler != (object)actualHandler);
            }
        }

        protected void RaiseModelChanged(SlideTransitionModel /*ModelRef*/refOldValue,
            SlideTransitionModel /*ModelRef*/refNewValue)
        {
            if (m_objModelChanged != null)
                m_objModelChanged(this, new IFWPropertyChangedEventArgs<SlideTransitionModel>(refOldValue, refNewValue));
        }

        #endregion Event handlers

        protected virtual void HandleModelChanged(SlideTransitionModel refOldValue, SlideTransitionModel refNewValue)
        {
            if (refOldValue != null)
                refOldValue.PropertyChanged -= OnModelPropertyChanged;

            if (refNewValue != null)
                refNewValue.PropertyChanged += OnModelPropertyChanged;
        }

        public SlideScreenTransition()
        {
        }

        #region Constructor

        public SlideScreenTransition(SlideTransitionModel /*ModelRef*/refModel)
            : this()
        {
            // Goes through the setter so the PropertyChanged subscription is made.
            Model = refModel;
        }

        #endregion Constructor
        protected void OnModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            SynchronizeVMFromModel(e.PropertyName);
        }

        #region IModelConsumer

        public object GetModel()
        {
            return Model;
        }

        public bool PauseSynchronization { get; set; }

        public bool InitialazingPropertiesFromModel { get; set; }

        #region Synchronization

        public void SynchronizeVMFromModel(string strModelPropertyNameToSynchronize)
        {

            if (Model == null)
                return;

            // Names other than "Direction" and "Duration" are ignored, and nothing happens while
            // Model is null.
            switch (strModelPropertyNameToSynchronize)
            {
                case "Direction":
                    SlideTransitionDirections direction;
                    // Round-trips through text: TryParse accepts a member name of
                    // SlideTransitionDirections (case-sensitive) or a numeric string; if parsing
                    // fails, Direction keeps its previous value instead of throwing.
                    if (Enum.TryParse(Model.Direction.ToString(), out direction))
                    {
                        Direction = direction;
                    }
                    break;
                case "Duration":
                    // Unlike Direction, this uses TimeSpan.Parse, so text such as "00:00:02" works
                    // but unparseable text throws FormatException.
                    Duration = TimeSpan.Parse(Model.Duration.ToString());
                    break;
               
                default:
                    break;
            }
        }

        #endregion Synchronization
        #endregion IModelConsumer

        #region SwitchScreen transition paramaters

        /// <summary>
        /// Plain auto-property: setting it raises no change notification.
        /// </summary>
        public SlideTransitionDirections Direction { get; set; }
        #endregion

        public override void Dispose()
        {
            // Clearing Model unhooks this transition from the model's PropertyChanged and raises
            // Model and ModelChanged with null as the new value.
            Model = null;
            base.Dispose();
        }
    }
}
