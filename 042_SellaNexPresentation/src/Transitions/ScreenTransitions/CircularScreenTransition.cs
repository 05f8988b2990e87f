/*
 * Mirrors a CircularTransitionModel into a circular screen transition view model, copying
 * Direction and Duration whenever the model reports a change to either. The Model setter moves the
 * PropertyChanged subscription from the old model to the new one before raising Model and
 * ModelChanged. Dispose clears Model so that the subscription is removed before the base class is
 * disposed.
 */
namespace SellaNex.Presentation.Transitions.ScreenTransitions
{
    using System;
    using System.ComponentModel;
    using System.Windows;

    using SellaNex.Attributes;
    using SellaNex.Maths;
    using SellaNex.MVVM.ViewModel;
    using SellaNex.Presentation.Common.Interfaces;
    using SellaNex.Presentation.Model.Transitions;

    public class CircularScreenTransition : AbstractScreenTransition, IModelConsumer<CircularTransitionModel>
    {
        /// <summary>
        /// Plain auto-property with no change notification; it is set from the model in
        /// SynchronizeVMFromModel.
        /// </summary>
        public CircularTransitionDirections Direction { get; set; }

        protected CircularTransitionModel m_refModel;

        public override void Dispose()
        {
            // Assigning null unsubscribes from the current model through HandleModelChanged, so
            // the model stops calling back into this object.
            Model = null;
            base.Dispose();
        }

        /// <summary>
        /// Synchronization strategy by default
        /// </summary>
        /// <value><c>true</c> if [istar synchronize by default]; otherwise, <c>false</c>.</value>
        [IstarSync(skip = true)]
        public CircularTransitionModel Model
        {
            get
            {
                return m_refModel;
            }

            set
            {
                // The old value is captured first so HandleModelChanged can detach from it and
                // ModelChanged can report it. Rewiring happens before the notifications, and no
                // values are copied here.
                CircularTransitionModel lOldValue = m_refModel;
                if (m_refModel != value)
                {
                    m_refModel = value;
                    HandleModelChanged(lOldValue, m_refModel);
                    NotifyPropertyChanged("Model");
                    RaiseModelChanged(lOldValue, m_refModel);

                }
            }
        }

        public event IFWPropertyChangedEventHandler<CircularTransitionModel> ModelChanged;

        protected void RaiseModelChanged(CircularTransitionModel refOldValue, CircularTransitionModel refNewValue)
        {
            IFWPropertyChangedEventHandler<CircularTransitionModel> lHandler = ModelChanged;
            if (lHandler != null)
            {
                lHandler(this, new IFWPropertyChangedEventArgs<CircularTransitionModel>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Handles the <see cref="ModelChanged" /> event.
        /// </summary>
        /// <param name="refOldValue">old model</param>
        /// <param name="refNewValue">new model</param>
        protected virtual void HandleModelChanged(CircularTransitionModel refOldValue, CircularTransitionModel refNewValue)
        {
            // Handles null on either side, so attaching to a first model or clearing the model
            // both work through the same path.
            if (refOldValue != null)
            {
                refOldValue.PropertyChanged -= OnModelPropertyChanged;
            }

            if (refNewValue != null)
            {
                refNewValue.PropertyChanged += OnModelPropertyChanged;
            }
        }

        public CircularScreenTransition()
        {
        }

        public CircularScreenTransition(CircularTransitionModel refModel)
            : this()
        {
            // Subscribes to the model through the setter; Direction and Duration keep their
            // defaults until the model reports a change.
            Model = refModel;
        }

        protected void OnModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            SynchronizeVMFromModel(e.PropertyName);
        }

        public object GetModel()
        {
            return Model;
        }

        public bool PauseSynchronization { get; set; }

        public bool InitialazingPropertiesFromModel { get; set; }

        public void SynchronizeVMFromModel(string strModelPropertyNameToSynchronize)
        {
            // An unknown property name or a null Model leaves this object unchanged.
            if (Model == null) return;
            switch (strModelPropertyNameToSynchronize)
            {
                case "Direction":
                    CircularTransitionDirections lNewValue;
                    // The model's Direction is converted by name: Enum.TryParse matches member
                    // names case-sensitively and also accepts numeric text, so "1" yields the
                    // value 1 even if no member has it. Text that matches neither leaves Direction
                    // unchanged.
                    if (Enum.TryParse(Model.Direction.ToString(), out lNewValue))
                        Direction = lNewValue;
                    break;

                case "Duration":
                    // The value is converted through its text form; TimeSpan.Parse throws
                    // FormatException when that text is not a TimeSpan format.
                    Duration = (Duration)TimeSpan.Parse(Model.Duration.ToString());
                    break;
            }
        }
    }
}
