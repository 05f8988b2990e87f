using SellaNex.MVVM.ViewModel.TreeViewModel.Attributes;
using SellaNex.MVVM.ViewModel;
namespace SellaNex.Maps.Model.Position
{
    /// <summary>
    /// A Cartesian point with a dynamic reference and two attributes
    /// </summary>
    public class IFWCartesianDynamicPositionModel : IFWAbstractCartesianPositionModel
    {
        /// <summary>
        /// Backing field to XAttribute 
        /// </summary>
        protected string m_refXAttribute = string.Empty;

        /// <summary>
        /// Held in a private delegate behind explicit add and remove so that only this class can
        /// raise the event.
        /// </summary>
        private IFWPropertyChangedEventHandler<string> m_refXAttributeChangedEventHandler;

        /// <summary>
        /// X attribute name
        /// </summary>
        public string XAttribute
        {
            get
            {
                return m_refXAttribute;
            }
            set
            {
                var refOldValue = m_refXAttribute;

                // Starts as the empty string, not null, so setting an empty string the first time
                // is ignored while setting null counts as a change.
                if (ValidateXAttributeChange(refOldValue, value))
                {
                    m_refXAttribute = value;
                    // Handle runs before notifications so overrides can react to the new attribute
                    // name before observers do.
                    HandleXAttributeChanged(refOldValue, m_refXAttribute);
                    NotifyPropertyChanged("XAttribute");
                    RaiseXAttributeChanged(refOldValue, m_refXAttribute);
                }
            }
        }

        /// <summary>
        /// Occurs when XAttribute changes.
        /// </summary>
        public event IFWPropertyChangedEventHandler<string> XAttributeChanged
        {
            add
            {
                m_refXAttributeChangedEventHandler += value;
            }
            remove
            {
                m_refXAttributeChangedEventHandler -= value;
            }
        }

        /// <summary>
        /// Implements logic to raise event.
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refNewValue">The new value.</param>
        protected void RaiseXAttributeChanged(string refOldValue, string refNewValue)
        {
            if (m_refXAttributeChangedEventHandler != null)
            {
                m_refXAttributeChangedEventHandler(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Validate the future value w.r.t. given property rules.
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refRequestedValue">The requested value.</param>
        protected virtual bool ValidateXAttributeChange(string refOldValue, string refRequestedValue)
        {
            // Override to restrict which attribute names are accepted; returning false leaves the
            // old name with no notification at all.
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Handles the actions to perform when value changes
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refNewValue">The new value.</param>
        protected virtual void HandleXAttributeChanged(string refOldValue, string refNewValue)
        {
        }

        #region YAttribute

        /// <summary>
        /// Backing field to YAttribute 
        /// </summary>
        protected string m_refYAttribute = string.Empty;

        private IFWPropertyChangedEventHandler<string> m_refYAttributeChangedEventHandler;

        /// <summary>
        /// Y attribute name
        /// </summary>
        public string YAttribute
        {
            get
            {
                return m_refYAttribute;
            }
            set
            {
                var refOldValue = m_refYAttribute;

                // Same rule as XAttribute: the empty string is the starting value, so only a
                // different string or null is a change.
                if (ValidateYAttributeChange(refOldValue, value))
                {
                    m_refYAttribute = value;
                    // Overrides here see the field already updated, while listeners have not yet
                    // been told.
                    HandleYAttributeChanged(refOldValue, m_refYAttribute);
                    NotifyPropertyChanged("YAttribute");
                    RaiseYAttributeChanged(refOldValue, m_refYAttribute);
                }
            }
        }

        /// <summary>
        /// Occurs when YAttribute changes.
        /// </summary>
        public event IFWPropertyChangedEventHandler<string> YAttributeChanged
        {
            add
            {
                m_refYAttributeChangedEventHandler += value;
            }
            remove
            {
                m_refYAttributeChangedEventHandler -= value;
            }
        }

        /// <summary>
        /// Implements logic to raise event.
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refNewValue">The new value.</param>
        protected void RaiseYAttributeChanged(string refOldValue, string refNewValue)
        {
            if (m_refYAttributeChangedEventHandler != null)
            {
                m_refYAttributeChangedEventHandler(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Validate the future value w.r.t. given property rules.
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refRequestedValue">The requested value.</param>
        protected virtual bool ValidateYAttributeChange(string refOldValue, string refRequestedValue)
        {
            // Value equality on strings; names differing only in case are different.
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Handles the actions to perform when value changes
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refNewValue">The new value.</param>
        protected virtual void HandleYAttributeChanged(string refOldValue, string refNewValue)
        {
        }
        #endregion
    }
}
