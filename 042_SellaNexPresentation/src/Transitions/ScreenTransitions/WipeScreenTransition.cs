/*
 * Mirrors a WipeTransitionModel into a wipe screen transition view model, copying Direction and
 * Duration when the model reports a change to either. The Model setter moves the PropertyChanged
 * subscription from the old model to the new one and then raises Model and ModelChanged. Dispose
 * clears Model to drop that subscription before base disposal.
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

    public class WipeScreenTransition : AbstractScreenTransition, IModelConsumer<WipeTransitionModel>
    {
        /// <summary>
        /// Auto-property without change notification, filled from the model in
        /// SynchronizeVMFromModel.
        /// </summary>
        public WipeTransitionDirections Direction { get; set; }

        protected WipeTransitionModel m_refModel;

        public override void Dispose()
        {
            // Clearing the model first runs HandleModelChanged, which detaches
            // OnModelPropertyChanged from the model before the base class is disposed.
            Model = null;
            base.Dispose();
        }

        /// <summary>
        /// Synchronization strategy by default
        /// </summary>
        /// <value><c>true</c> if [istar synchronize by default]; otherwise, <c>false</c>.</value>
        [IstarSync(skip = true)]
        public WipeTransitionModel Model
        {
            get
            {
                return m_refModel;
            }

            set
            {
                // Capturing the old value before the field changes lets HandleModelChanged
                // unsubscribe from it and lets ModelChanged report it. The subscription is
                // switched before the notifications, and no values are copied.
                WipeTransitionModel lOldValue = m_refModel;
                if (m_refModel != value)
                {
                    m_refModel = value;
                    HandleModelChanged(lOldValue, m_refModel);
                    NotifyPropertyChanged("Model");
                    RaiseModelChanged(lOldValue, m_refModel);

                }
            }
        }

        public event IFWPropertyChangedEventHandler<WipeTransitionModel> ModelChanged;

        protected void RaiseModelChanged(WipeTransitionModel refOldValue, WipeTransitionModel refNewValue)
        {
            IFWPropertyChangedEventHandler<WipeTransitionModel> lHandler = ModelChanged;
            if (lHandler != null)
            {
                lHandler(this, new IFWPropertyChangedEventArgs<WipeTransitionModel>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Handles the <see cref="ModelChanged" /> event.
        /// </summary>
        /// <param name="refOldValue">old model</param>
        /// <param name="refNewValue">new model</param>
        protected virtual void HandleModelChanged(WipeTransitionModel refOldValue, WipeTransitionModel refNewValue)
        {
            // Either argument may be null, so the first assignment only attaches and clearing only
            // detaches.
            if (refOldValue != null)
            {
                refOldValue.PropertyChanged -= OnModelPropertyChanged;
            }

            if (refNewValue != null)
            {
                refNewValue.PropertyChanged += OnModelPropertyChanged;
            }
        }

        public WipeScreenTransition()
        {
        }

        public WipeScreenTransition(WipeTransitionModel refModel)
            : this()
        {
            // The setter subscribes to the model, but Direction and Duration are not copied until
            // the model raises a change for them.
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
            // Ignores unknown property names and does nothing while Model is null.
            if (Model == null) return;
            switch (strModelPropertyNameToSynchronize)
            {
                case "Direction":
                    WipeTransitionDirections lNewValue;
                    // Enum.TryParse accepts a case-sensitive member name or numeric text; for
                    // example, "2" gives the value 2 whether or not it is defined. On failure
                    // Direction keeps its previous value.
                    if (Enum.TryParse(Model.Direction.ToString(), out lNewValue))
                        Direction = lNewValue;
                    break;
                    
                case "Duration":
                    // Goes through the value's text form; TimeSpan.Parse throws FormatException if
                    // that text does not parse as a TimeSpan.
                    Duration = (Duration)TimeSpan.Parse(Model.Duration.ToString());
                    break;
            }
        }
    }
}
