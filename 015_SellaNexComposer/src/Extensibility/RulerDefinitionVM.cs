/*
 * Abstract base for ruler view models holding two flags, IsManipulated and IsHighlighted, each
 * with its own typed change event. Every setter follows one order: skip if unchanged, store the
 * value, call the virtual Handle hook, call NotifyPropertyChanged, then raise the typed event with
 * the old and new values. The horizontal and vertical subclasses add a position in the same
 * pattern.
 */
using SellaNex.MVVM;
using SellaNex.MVVM.ViewModel;

namespace SellaNex.Composer.Extensibility
{
    public abstract class RulerDefinitionVM : IFWViewModel
    {
        #region Fields

        protected bool m_refIsManipulated;
        protected bool m_refIsHighlighted;

        #endregion

        #region Properties

        public bool IsManipulated
        {
            get { return m_refIsManipulated; }
            set
            {
                // The previous value is kept so the hook and the event can receive both states. It
                // has to be read first, because the field is overwritten before either of them
                // runs.
                bool refOldValue = m_refIsManipulated;

                if (m_refIsManipulated != value)
                {
                    m_refIsManipulated = value;

                    HandleIsManipulatedChanged(refOldValue, m_refIsManipulated);
                    NotifyPropertyChanged("IsManipulated");
                    RaiseIsManipulatedChanged(refOldValue, m_refIsManipulated);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<bool> IsManipulatedChanged;

        protected void RaiseIsManipulatedChanged(bool refOldValue, bool refNewValue)
        {
            if (IsManipulatedChanged != null)
                IsManipulatedChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
        }


        /// <summary>
        /// Empty by default; overriding it lets a subclass respond to the change before bound views
        /// and event listeners hear of it.
        /// </summary>
        protected virtual void HandleIsManipulatedChanged(bool refOldValue, bool refNewValue)
        {
        }


        public bool IsHighlighted
        {
            get { return m_refIsHighlighted; }
            set
            {
                bool refOldValue = m_refIsHighlighted;

                if (m_refIsHighlighted != value)
                {
                    m_refIsHighlighted = value;

                    HandleIsHighlightedChanged(refOldValue, m_refIsHighlighted);
                    NotifyPropertyChanged("IsHighlighted");
                    RaiseIsHighlightedChanged(refOldValue, m_refIsHighlighted);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<bool> IsHighlightedChanged;

        protected void RaiseIsHighlightedChanged(bool refOldValue, bool refNewValue)
        {
            if (IsHighlightedChanged != null)
                IsHighlightedChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
        }


        protected virtual void HandleIsHighlightedChanged(bool refOldValue, bool refNewValue)
        {
        }
        
        #endregion
    }
}
