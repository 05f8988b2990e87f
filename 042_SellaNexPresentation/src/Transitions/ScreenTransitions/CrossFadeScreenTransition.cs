/*
 * Cross-fade screen transition that keeps a TransitionModel and copies the model's Duration onto
 * the Duration inherited from AbstractScreenTransition. Assigning Model moves the PropertyChanged
 * subscription from the old model to the new one, then raises the Model notification and
 * ModelChanged. Later model changes go through OnModelPropertyChanged into SynchronizeVMFromModel,
 * which copies only the property named. Dispose clears Model so the last model no longer holds a
 * handler for this instance.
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
    public class CrossFadeScreenTransition : AbstractScreenTransition, IModelConsumer<TransitionModel>
    {
        #region Fields

        protected TransitionModel /*ModelRef*/m_refModel;
        #endregion

        [IstarSync(skip = true)]
        public TransitionModel Model
        {
            get { return m_refModel; }
            set
            {
                TransitionModel /*ModelRef*/refOldValue = m_refModel;
                // Assigning the instance already held returns early, so no handler is subscribed
                // twice and no notification fires.
                if (m_refModel != value)
                {
                    m_refModel = value;

                    // Rewiring happens before any notification, so listeners already see the new
                    // model hooked up. The new model's current Duration is not copied here; it is
                    // copied only when the model raises PropertyChanged.
                    HandleModelChanged(refOldValue, m_refModel);
                    NotifyPropertyChanged("Model");
                    RaiseModelChanged(refOldValue, m_refModel);
                }
            }
        }

        #region Event handlers

        private IFWPropertyChangedEventHandler<TransitionModel> m_objModelChanged;
        public event IFWPropertyChangedEventHandler<TransitionModel> ModelChanged
        {
            add
            {
                // Lock-free add: read the current list, combine, and publish with CompareExchange
                // only if the field still holds what was read; otherwise the returned value
                // differs and the loop retries with it.
                IFWPropertyChangedEventHandler<TransitionModel> initialHandler = m_objModelChanged;
                IFWPropertyChangedEventHandler<TransitionModel> actualHandler;
                do
                {
                    actualHandler = initialHandler;

                    IFWPropertyChangedEventHandler<TransitionModel> combinedHandler = (IFWPropertyChangedEventHandler<TransitionModel>)Delegate.Combine(actualHandler, value);

                    initialHandler = System.Threading.Interlocked.CompareExchange<IFWPropertyChangedEventHandler<TransitionModel>>(
                      ref m_objModelChanged, combinedHandler, actualHandler);
                }
                while (initialHandler != (object)actualHandler);
            }
            remove
            {
                IFWPropertyChangedEventHandler<TransitionModel> initialHandler = m_objModelChanged;
                IFWPropertyChangedEventHandler<TransitionModel> actualHandler;
                do
                {
                    actualHandler = initialHandler;

                    // Delegate.Remove leaves the list unchanged when value is absent, and yields
                    // null after removing the last handler.
                    IFWPropertyChangedEventHandler<TransitionModel> reducedHandler = (IFWPropertyChangedEventHandler<TransitionModel>)Delegate.Remove(actualHandler, value);

                    initialHandler = System.Threading.Interlocked.CompareExchange<IFWPropertyChangedEventHandler<TransitionModel>>(
                      ref m_objModelChanged, reducedHandler, actualHandler);
                }
                while (initialHandler != (object)actualHandler);
            }
        }

        protected void RaiseModelChanged(TransitionModel /*ModelRef*/refOldValue,
            TransitionModel /*ModelRef*/refNewValue)
        {
            if (m_objModelChanged != null)
                m_objModelChanged(this, new IFWPropertyChangedEventArgs<TransitionModel>(refOldValue, refNewValue));
        }

        #endregion Event handlers

        protected virtual void HandleModelChanged(TransitionModel refOldValue, TransitionModel refNewValue)
        {
            if (refOldValue != null)
                refOldValue.PropertyChanged -= OnModelPropertyChanged;

            if (refNewValue != null)
                refNewValue.PropertyChanged += OnModelPropertyChanged;
        }

        public CrossFadeScreenTransition()
        {
        }

        #region Constructor

        public CrossFadeScreenTransition(TransitionModel /*ModelRef*/refModel)
            : this()
        {
            // Uses the setter, not the field, so the initial model gets its PropertyChanged
            // subscription.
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

            switch (strModelPropertyNameToSynchronize)
            {
                case "Duration":
                    // Converts through text, so Model.Duration.ToString() must give something
                    // TimeSpan.Parse accepts, such as "00:00:01.5"; other text throws
                    // FormatException into the model's PropertyChanged raise.
                    Duration = TimeSpan.Parse(Model.Duration.ToString());
                    break;
                default:
                    break;
            }
        }

        #endregion Synchronization
        #endregion IModelConsumer


        public override void Dispose()
        {
            // Clearing Model unsubscribes from the current model and raises notifications with a
            // null new value before base disposal.
            Model = null;
            base.Dispose();
        }
    }
}
