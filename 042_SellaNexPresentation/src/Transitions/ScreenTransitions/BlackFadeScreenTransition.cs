/*
 * Mirrors a TransitionModel into a black-fade screen transition view model, copying the model's
 * Duration whenever the model reports a change to that property. Assigning Model moves the
 * PropertyChanged subscription from the previous model to the new one, then raises the Model and
 * ModelChanged notifications. Disposing clears Model, which removes that subscription before the
 * base class is disposed.
 */
namespace SellaNex.Presentation.Transitions.ScreenTransitions
{
    using SellaNex.Attributes;
    using SellaNex.Maths;
    using SellaNex.MVVM.ViewModel;
    using SellaNex.Presentation.Common.Interfaces;
    using SellaNex.Presentation.Model.Transitions;
    using System;
    using System.ComponentModel;
    using System.Windows;

    public class BlackFadeScreenTransition : AbstractScreenTransition, IModelConsumer<TransitionModel>
    {
        /// <summary>
        /// Written only by the Model setter, which keeps the PropertyChanged subscription in step
        /// with this field.
        /// </summary>
        protected TransitionModel m_refModel;

        public override void Dispose()
        {
            // Setting Model to null runs HandleModelChanged, which unsubscribes from the old model
            // so it no longer holds a reference back to this object.
            Model = null;
            base.Dispose();
        }

        /// <summary>
        /// Synchronization strategy by default
        /// </summary>
        /// <value><c>true</c> if [istar synchronize by default]; otherwise, <c>false</c>.</value>
        [IstarSync(skip = true)]
        public TransitionModel Model
        {
            get
            {
                return m_refModel;
            }

            set
            {
                // The subscription is rewired before any notification, so code reacting to Model
                // or ModelChanged already gets events from the new model routed here. The setter
                // copies no values; Duration changes only when the model later reports a change or
                // when SynchronizeVMFromModel is called.
                TransitionModel lOldValue = m_refModel;
                if (m_refModel != value)
                {
                    m_refModel = value;
                    HandleModelChanged(lOldValue, m_refModel);
                    NotifyPropertyChanged("Model");
                    RaiseModelChanged(lOldValue, m_refModel);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<TransitionModel> ModelChanged;

        protected void RaiseModelChanged(TransitionModel refOldValue, TransitionModel refNewValue)
        {
            IFWPropertyChangedEventHandler<TransitionModel> lHandler = ModelChanged;
            if (lHandler != null)
            {
                lHandler(this, new IFWPropertyChangedEventArgs<TransitionModel>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Handles the <see cref="ModelChanged" /> event.
        /// </summary>
        /// <param name="refOldValue">old model</param>
        /// <param name="refNewValue">new model</param>
        protected virtual void HandleModelChanged(TransitionModel refOldValue, TransitionModel refNewValue)
        {
            // Either argument may be null: going from null to a model only attaches, and going
            // from a model to null only detaches.
            if (refOldValue != null)
            {
                refOldValue.PropertyChanged -= OnModelPropertyChanged;
            }

            if (refNewValue != null)
            {
                refNewValue.PropertyChanged += OnModelPropertyChanged;
            }
        }

        public BlackFadeScreenTransition()
        {
        }

        /// <summary>
        /// Going through the Model setter rather than the field also subscribes to the model, but
        /// Duration stays at its default until the model reports a change.
        /// </summary>
        public BlackFadeScreenTransition(TransitionModel refModel)
            : this()
        {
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

        /// <summary>
        /// Acts only on a property name it recognises; any other name, or a null Model, leaves this
        /// object unchanged. Duration is converted by formatting the model value as text and
        /// passing it to TimeSpan.Parse, which throws FormatException if that text is not in a
        /// TimeSpan format.
        /// </summary>
        public void SynchronizeVMFromModel(string strModelPropertyNameToSynchronize)
        {
            if (Model == null) return;
            switch (strModelPropertyNameToSynchronize)
            {
                case "Duration":
                    Duration = (Duration)TimeSpan.Parse(Model.Duration.ToString());
                    break;
            }
        }
    }

}
