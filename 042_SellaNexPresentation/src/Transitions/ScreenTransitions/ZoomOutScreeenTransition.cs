/*
 * Mirrors a ZoomOutTransitionModel into a zoom-out screen transition view model that also carries
 * an X and Y position. Only Duration is copied from the model, whenever the model reports a change
 * to it. X and Y are set directly and raise their own notifications. The Model setter moves the
 * PropertyChanged subscription from the old model to the new one before raising Model and
 * ModelChanged, and Dispose clears Model to drop that subscription.
 */
namespace SellaNex.Presentation.Transitions.ScreenTransitions
{
    using SellaNex.Attributes;
    using SellaNex.Maths;
    using SellaNex.MVVM.ViewModel;
    using SellaNex.Presentation.Common.Interfaces;
    using SellaNex.Presentation.Model.Transitions;
    using SellaNex.Presentation.Transitions.ScreenTransitions.Interfaces;
    using System;
    using System.ComponentModel;
    using System.Windows;

    public class ZoomOutScreeenTransition : AbstractScreenTransition, IModelConsumer<ZoomOutTransitionModel>, IPositionableTransition
    {
        /// <summary>
        /// Written only by the Model setter, which keeps the event subscription matched to this
        /// field.
        /// </summary>
        protected ZoomOutTransitionModel m_refModel;

        /// <summary>
        /// Synchronization strategy by default
        /// </summary>
        /// <value><c>true</c> if [istar synchronize by default]; otherwise, <c>false</c>.</value>
        [IstarSync(skip = true)]
        public ZoomOutTransitionModel Model
        {
            get
            {
                return m_refModel;
            }

            set
            {
                // The old value is read before the field is replaced so it can be unsubscribed and
                // reported; rewiring precedes both notifications so listeners see the new model
                // already connected.
                ZoomOutTransitionModel lOldValue = m_refModel;
                if (m_refModel != value)
                {
                    m_refModel = value;
                    HandleModelChanged(lOldValue, m_refModel);
                    NotifyPropertyChanged("Model");
                    RaiseModelChanged(lOldValue, m_refModel);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<ZoomOutTransitionModel> ModelChanged;

        protected void RaiseModelChanged(ZoomOutTransitionModel refOldValue, ZoomOutTransitionModel refNewValue)
        {
            IFWPropertyChangedEventHandler<ZoomOutTransitionModel> lHandler = ModelChanged;
            if (lHandler != null)
            {
                lHandler(this, new IFWPropertyChangedEventArgs<ZoomOutTransitionModel>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Handles the <see cref="ModelChanged" /> event.
        /// </summary>
        /// <param name="refOldValue">old model</param>
        /// <param name="refNewValue">new model</param>
        protected virtual void HandleModelChanged(ZoomOutTransitionModel refOldValue, ZoomOutTransitionModel refNewValue)
        {
            // Null is allowed on either side: null to a model only attaches, and a model to null
            // only detaches.
            if (refOldValue != null)
            {
                refOldValue.PropertyChanged -= OnModelPropertyChanged;
            }

            if (refNewValue != null)
            {
                refNewValue.PropertyChanged += OnModelPropertyChanged;
            }
        }

        /// <summary>
        /// Starts as NaN rather than 0 until a position is assigned; whether that first assignment
        /// notifies depends on how IFWMathHelper.Equal compares a value against NaN.
        /// </summary>
        protected double m_refX = double.NaN;
        public double X
        {
            get
            {
                return m_refX;
            }

            set
            {
                // Stores and notifies only when IFWMathHelper.Equal reports a difference; Y uses
                // the same rule.
                if (!IFWMathHelper.Equal(m_refX, value))
                {
                    m_refX = value;
                    NotifyPropertyChanged("X");
                }
            }
        }

        /// <summary>
        /// Also starts as NaN; neither X nor Y is read from the model.
        /// </summary>
        protected double m_refY = double.NaN;
        public double Y
        {
            get
            {
                return m_refY;
            }

            set
            {
                if (!IFWMathHelper.Equal(m_refY, value))
                {
                    m_refY = value;
                    NotifyPropertyChanged("Y");
                }
            }
        }

        public ZoomOutScreeenTransition()
        {
        }

        public ZoomOutScreeenTransition(ZoomOutTransitionModel refModel)
            : this()
        {
            // Subscribes to the model through the setter; Duration is not copied until the model
            // reports a change.
            Model = refModel;
        }

        public override void Dispose()
        {
            // Setting Model to null unsubscribes from the model before the base class is disposed.
            Model = null;
            base.Dispose();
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
            // Returns without change when Model is null or the property name is not one it
            // handles; Model changes other than Duration have no effect here.
            if (Model == null) return;
            switch (strModelPropertyNameToSynchronize)
            {
                case "Duration":
                    // The model value is converted through its text form; TimeSpan.Parse throws
                    // FormatException if that text is not a TimeSpan format.
                    Duration = (Duration)TimeSpan.Parse(Model.Duration.ToString());
                    break;
            }
        }
    }
}
