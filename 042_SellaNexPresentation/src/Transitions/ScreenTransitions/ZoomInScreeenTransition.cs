/*
 * Zoom-in screen transition that keeps a ZoomInTransitionModel and an X/Y position, copying the
 * model's Duration onto the Duration inherited from AbstractScreenTransition. Assigning Model
 * moves the PropertyChanged subscription from the old model to the new one, then raises the Model
 * notification and ModelChanged. Model changes reach SynchronizeVMFromModel through
 * OnModelPropertyChanged; only Duration is copied, and X and Y are set only directly, not from the
 * model. Dispose clears Model before base disposal.
 */
#define LOGON
#define WARNINGS_ON

using System;
using System.ComponentModel;
using SellaNex.MVVM.ViewModel;
using SellaNex.Attributes;
using SellaNex.Presentation.Common.Interfaces;
using SellaNex.Presentation.Model.Transitions;
using SellaNex.Presentation.Transitions.ScreenTransitions.Interfaces;
using SellaNex.Maths;

namespace SellaNex.Presentation.Transitions.ScreenTransitions
{
    /// <summary>
    /// All screens transition management
    /// </summary>
    public class ZoomInScreeenTransition : AbstractScreenTransition, IPositionableTransition, IModelConsumer<ZoomInTransitionModel>
    {
        #region Fields

        protected ZoomInTransitionModel /*ModelRef*/m_refModel;
        #endregion
        /// <summary>
        /// Both coordinates start as NaN, which marks a position that has not been assigned yet.
        /// </summary>
        protected double m_refX = double.NaN;
        protected double m_refY = double.NaN;

        public double X
        {
            get { return m_refX; }
            set
            {
                // Uses IFWMathHelper.Equal rather than ==, and raises "X" only when the helper
                // reports a difference, so re-setting an equal value is silent.
                if (!IFWMathHelper.Equal(m_refX, value))
                {
                    m_refX = value;
                    NotifyPropertyChanged("X");
                }
            }

        }
        public double Y
        {
            get { return m_refY; }
            set
            {
                if (!IFWMathHelper.Equal(m_refY, value))
                {
                    m_refY = value;
                    NotifyPropertyChanged("Y");
                }
            }
        }

        public override void Dispose()
        {
            // Clearing Model first removes this instance's handler from the model and raises Model
            // and ModelChanged with a null new value.
            Model = null;
            base.Dispose();
        }


        #region Models

        [IstarSync(skip = true)]
        public ZoomInTransitionModel Model
        {
            get { return m_refModel; }
            set
            {
                ZoomInTransitionModel /*ModelRef*/refOldValue = m_refModel;
                // Same-instance assignment returns without resubscribing or notifying.
                if (m_refModel != value)
                {
                    m_refModel = value;

                    // Rewires the model subscription before raising notifications. The new model's
                    // current Duration is not copied here, only on its next PropertyChanged.
                    HandleModelChanged(refOldValue, m_refModel);
                    NotifyPropertyChanged("Model");
                    RaiseModelChanged(refOldValue, m_refModel);
                }
            }
        }

        #region Event handlers

        private IFWPropertyChangedEventHandler<ZoomInTransitionModel> m_objModelChanged;
        public event IFWPropertyChangedEventHandler<ZoomInTransitionModel> ModelChanged
        {
            add
            {
                // Publishes the combined list with CompareExchange only if the field still holds
                // the list that was read; a concurrent change returns a different value and the
                // loop tries again with it.
                IFWPropertyChangedEventHandler<ZoomInTransitionModel> initialHandler = m_objModelChanged;
                IFWPropertyChangedEventHandler<ZoomInTransitionModel> actualHandler;
                do
                {
                    actualHandler = initialHandler;

                    IFWPropertyChangedEventHandler<ZoomInTransitionModel> combinedHandler = (IFWPropertyChangedEventHandler<ZoomInTransitionModel>)Delegate.Combine(actualHandler, value);

                    initialHandler = System.Threading.Interlocked.CompareExchange<IFWPropertyChangedEventHandler<ZoomInTransitionModel>>(
                      ref m_objModelChanged, combinedHandler, actualHandler);
                }
                while (initialHandler != (object)actualHandler);
            }
            remove
            {
                IFWPropertyChangedEventHandler<ZoomInTransitionModel> initialHandler = m_objModelChanged;
                IFWPropertyChangedEventHandler<ZoomInTransitionModel> actualHandler;
                do
                {
                    actualHandler = initialHandler;

                    // Removing an unsubscribed handler changes nothing; removing the last leaves
                    // the field null.
                    IFWPropertyChangedEventHandler<ZoomInTransitionModel> reducedHandler = (IFWPropertyChangedEventHandler<ZoomInTransitionModel>)Delegate.Remove(actualHandler, value);

                    initialHandler = System.Threading.Interlocked.CompareExchange<IFWPropertyChangedEventHandler<ZoomInTransitionModel>>(
                      ref m_objModelChanged, reducedHandler, actualHandler);
                }
                while (initialHandler != (object)actualHandler);
            }
        }

        protected void RaiseModelChanged(ZoomInTransitionModel /*ModelRef*/refOldValue,
            ZoomInTransitionModel /*ModelRef*/refNewValue)
        {
            // Handlers receive both the old and new model; either can be null, for example the old
            // one on first assignment or the new one from Dispose.
            if (m_objModelChanged != null)
                m_objModelChanged(this, new IFWPropertyChangedEventArgs<ZoomInTransitionModel>(refOldValue, refNewValue));
        }

        #endregion Event handlers

        protected virtual void HandleModelChanged(ZoomInTransitionModel refOldValue, ZoomInTransitionModel refNewValue)
        {
            if (refOldValue != null)
                refOldValue.PropertyChanged -= OnModelPropertyChanged;

            if (refNewValue != null)
                refNewValue.PropertyChanged += OnModelPropertyChanged;
        }

        #endregion
        public ZoomInScreeenTransition()
        {
        }

        #region Constructor

        public ZoomInScreeenTransition(ZoomInTransitionModel /*ModelRef*/refModel)
            : this()
        {
            // Assigns through the setter so the initial model's PropertyChanged is subscribed.
            Model = refModel;
        }

        #endregion Constructor
        protected void OnModelPropertyChanged(object sender, PropertyChangedEventArgs e)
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

            // Only "Duration" is mirrored; any other property name, including position-like ones,
            // falls to default and does nothing.
            switch (strModelPropertyNameToSynchronize)
            {
                case "Duration":
                    // The model value goes through ToString and TimeSpan.Parse, so text such as
                    // "00:00:00.75" becomes 750 ms; text TimeSpan.Parse rejects throws
                    // FormatException back to the model's PropertyChanged raise.
                    Duration = TimeSpan.Parse(Model.Duration.ToString());
                    break;
                default:
                    break;
            }
        }

        #endregion Synchronization
        #endregion IModelConsumer

    }
}
