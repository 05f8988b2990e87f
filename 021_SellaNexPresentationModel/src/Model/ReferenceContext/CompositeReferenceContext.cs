using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Model.Common;

namespace SellaNex.Presentation.Model.Model.ReferenceContext
{
    /// <summary>
    /// Describe a reference context dedicated to Composite.
    /// </summary>
    public class CompositeReferenceContext:ReferenceContext
    {
        #region Composite

        /// <summary>
        /// Stores the Composite value.
        /// </summary>
        protected CompositeModel m_refComposite;

        /// <summary>
        /// Occurs when the Composite value changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<CompositeModel> CompositeChanged;

        /// <summary>
        /// Gets or sets the Composite value.
        /// </summary>
        public CompositeModel Composite
        {
            get
            {
                return m_refComposite;
            }
            set
            {
                CompositeModel refOldValue = m_refComposite;
                // Reference comparison: reassigning the same composite raises nothing.
                if (refOldValue != value)
                {
                    m_refComposite = value;
                    // The subclass hook runs before the property notification and
                    // CompositeChanged, so derived state is ready when listeners are called.
                    HandleCompositeChanged(refOldValue, m_refComposite);
                    NotifyPropertyChanged("Composite");
                    RaiseCompositeChanged(refOldValue, m_refComposite);
                }
            }
        }

        /// <summary>
        /// Raises the CompositeChanged event.
        /// </summary>
        protected void RaiseCompositeChanged(CompositeModel refOldValue, CompositeModel refNewValue)
        {
            // A null event field means no subscribers.
            if (null != CompositeChanged)
            {
                CompositeChanged(this, new IFWPropertyChangedEventArgs<CompositeModel>(refOldValue, refNewValue));
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Builds a new instance of CompositeReferenceContext.
        /// </summary>
        /// <param name="refCompositeModel">A CompositeModel.</param>
        public CompositeReferenceContext(CompositeModel refCompositeModel)
        {
            Composite = refCompositeModel;
        }

        #endregion

        #region Overidables

        /// <summary>
        /// Handles the CompositeChanged event
        /// </summary>
        /// <param name="refOldValue">The old Composite value.</param>
        /// <param name="refNewValue">The new Composite value.</param>
        protected virtual void HandleCompositeChanged(CompositeModel refOldValue, CompositeModel refNewValue)
        {
        }

        #endregion

        #region IDisposable interface

        /// <summary>
        /// Disposes the component.
        /// </summary>
        public override void Dispose()
        {
            // Clearing Composite raises CompositeChanged with null so listeners can let go of it
            // before the base class disposes.
            Composite = null;

            base.Dispose();
        }

        #endregion
    }
}
