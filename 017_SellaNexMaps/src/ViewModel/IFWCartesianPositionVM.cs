/*
 * Cartesian position view model that mirrors X and Y from a typed model. When the base reports a
 * model change, HandleModelChanged casts the new model and assigns TypedModel. The TypedModel
 * setter moves the XChanged/YChanged subscriptions from the old model to the new one and copies
 * the current coordinates. Later model change events call UpdateX/UpdateY, which write through the
 * X and Y setters, so each real change runs the Handle hook, then the property-changed
 * notification, then the typed event. If the model is not cartesian, TypedModel becomes null and
 * the coordinates keep their last values.
 */
using System;

using SellaNex.MVVM.ViewModel;
using SellaNex.Maps.Model.Position;

namespace SellaNex.Maps.ViewModel
{
    /// <summary>
    /// View model that displays cartesian coordinates.
    /// </summary>
    public class IFWCartesianPositionVM : IFWAbstractCartesianPositionVM
    {
        #region Public members

        /// <summary>
        /// Gets or sets the X coordonate
        /// </summary>
        public override double X
        {
            get { return m_refX; }
            set
            {
                double oldX = m_refX;
                // double.Equals treats NaN as equal to NaN, so assigning NaN over NaN raises
                // nothing, just like any other unchanged value.
                if (!m_refX.Equals(value))
                {
                    m_refX = value;
                    // Order is subclass hook, then binding notification, then typed event with old
                    // and new values, e.g. from 1.0 to 2.5 all three see (1.0, 2.5).
                    HandleXChanged(oldX, m_refX);
                    NotifyPropertyChanged("X");
                    RaiseXChanged(oldX, m_refX);
                }
            }
        }
        protected double m_refX;
        protected virtual void HandleXChanged(double refOldValue, double refNewValue) { }

        /// <summary>
        /// Gets or sets the Y coordonate
        /// </summary>
        public override double Y
        {
            get { return m_refY; }
            set
            {
                double oldY = m_refY;
                if (!m_refY.Equals(value))
                {
                    m_refY = value;
                    HandleYChanged(oldY, m_refY);
                    NotifyPropertyChanged("Y");
                    RaiseYChanged(oldY, m_refY);
                }
            }
        }
        protected double m_refY;
        protected virtual void HandleYChanged(double refOldValue, double refNewValue) { }

        #endregion

        public IFWCartesianPositionModel TypedModel
        {
            get { return m_refTypedModel; }
            protected set
            {
                IFWCartesianPositionModel oldValue = m_refTypedModel;
                // The default validation only rejects assigning the same instance, so null over
                // null is ignored while swapping any two different models proceeds.
                if (ValidateTypedModelChange(oldValue, value))
                {
                    m_refTypedModel = value;
                    HandleTypedModelChanged(oldValue, m_refTypedModel);
                    NotifyPropertyChanged("TypedModel");
                    RaiseTypedModelChanged(oldValue, m_refTypedModel);
                }
            }
        }
        protected IFWCartesianPositionModel m_refTypedModel;

        public event IFWPropertyChangedEventHandler<IFWCartesianPositionModel> TypedModelChanged;
        protected void RaiseTypedModelChanged(IFWCartesianPositionModel refOldValue, IFWCartesianPositionModel refNewValue)
        {
            IFWPropertyChangedEventHandler<IFWCartesianPositionModel> handler = TypedModelChanged;
            if (handler != null)
                handler(this, new IFWPropertyChangedEventArgs<IFWCartesianPositionModel>(refOldValue, refNewValue));
        }

        #region Protected members

        protected virtual bool ValidateTypedModelChange(IFWCartesianPositionModel refOldValue, IFWCartesianPositionModel refRequestedValue) { return !ReferenceEquals(refOldValue, refRequestedValue); }
        protected virtual void HandleTypedModelChanged(IFWCartesianPositionModel refOldValue, IFWCartesianPositionModel refNewValue)
        {
            // Detaching from the old model stops it from driving this view model after it is
            // replaced.
            if (refOldValue != null)
            {
                refOldValue.XChanged -= OnModelXChanged;
                refOldValue.YChanged -= OnModelYChanged;
            }

            if (refNewValue != null)
            {
                refNewValue.XChanged += OnModelXChanged;
                refNewValue.YChanged += OnModelYChanged;
            }

            // Pulls the current values immediately; when the new model is null these calls do
            // nothing and X and Y keep their previous values.
            UpdateX();
            UpdateY();
        }

        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="IFWCartesianPositionVM"/> class
        /// </summary>
        public IFWCartesianPositionVM(IFWAbstractCartesianPositionModel refPositionModel)
            : base(refPositionModel)
        {
        }

        #endregion

        #region Private members

        protected void OnModelXChanged(object sender, IFWPropertyChangedEventArgs<double> args)
        {
            UpdateX();
        }

        protected void OnModelYChanged(object sender, IFWPropertyChangedEventArgs<double> args)
        {
            UpdateY();
        }

        protected override void HandleModelChanged(IFWPositionModel refOldValue, IFWPositionModel refNewValue)
        {
            // The as cast yields null for a model that is not an IFWCartesianPositionModel, which
            // detaches from any previous typed model.
            TypedModel = refNewValue as IFWCartesianPositionModel;
        }

        protected void UpdateX()
        {
            if (TypedModel != null)
                X = TypedModel.X;
        }

        protected void UpdateY()
        {
            if (TypedModel != null)
                Y = TypedModel.Y;
        }

        #endregion
    }
}
