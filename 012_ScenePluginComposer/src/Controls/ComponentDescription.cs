/*
 * Abstract base for the pieces that a controller places on an AdornersCanvas. Derived types draw,
 * remove and handle keyboard shortcuts for themselves. IsActive and DepthOffset each follow the
 * same setter sequence: validate, store, run the protected Handle hook, send the property-change
 * notification, then raise the typed event with the old and new values.
 */
using System.Windows;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using Scene.Plugin.Composer.View;
using SellaNex.MVVM.ViewModel;
using System.Windows.Input;

namespace Scene.Plugin.Composer.Controls
{
    public abstract class ComponentDescription : IFWTreeViewModel
    {
        /// <summary>
        /// Starts false, so the constructor's assignment of true passes the default validation and
        /// runs the full change sequence.
        /// </summary>
        protected bool m_refIsActive;
        public event IFWPropertyChangedEventHandler<bool> IsActiveChanged;
        protected void RaiseIsActiveChanged(bool refOldValue, bool refNewValue)
        {
            if (IsActiveChanged != null)
            {
                IsActiveChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// By default a change is accepted only when the value actually differs. An override can
        /// return false to veto a change, and then nothing is stored or notified.
        /// </summary>
        protected virtual bool ValidateIsActiveChange(bool refOldValue, bool refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        protected int m_refDepthOffset;
        public event IFWPropertyChangedEventHandler<int> DepthOffsetChanged;
        protected void RaiseDepthOffsetChanged(int refOldValue, int refNewValue)
        {
            if (DepthOffsetChanged != null)
            {
                DepthOffsetChanged(this, new IFWPropertyChangedEventArgs<int>(refOldValue, refNewValue));
            }
        }
        protected virtual bool ValidateDepthOffsetChange(int refOldValue, int refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        protected bool m_bIsAddedToCanvas;

        public ComponentDescription()
        {
            // A derived override of HandleIsActiveChanged runs from this line, before the derived
            // constructor body. IsActiveChanged has no subscribers at this point.
            IsActive = true;
        }

        public bool IsActive
        {
            get { return m_refIsActive; }
            set
            {
                bool refOldValue = m_refIsActive;
                // The order matters: the Handle hook sees the stored value before bindings and
                // event subscribers are told of the change.
                if (ValidateIsActiveChange(refOldValue, value))
                {
                    m_refIsActive = value;
                    HandleIsActiveChanged(refOldValue, m_refIsActive);
                    NotifyPropertyChanged("IsActive");
                    RaiseIsActiveChanged(refOldValue, m_refIsActive);
                }
            }
        }
        public int DepthOffset
        {
            get { return m_refDepthOffset; }
            set
            {
                int refOldValue = m_refDepthOffset;
                if (ValidateDepthOffsetChange(refOldValue, value))
                {
                    m_refDepthOffset = value;
                    HandleDepthOffsetChanged(refOldValue, m_refDepthOffset);
                    NotifyPropertyChanged("DepthOffset");
                    RaiseDepthOffsetChanged(refOldValue, m_refDepthOffset);
                }
            }
        }

        /// <summary>
        /// nItemDepth is supplied by AdornersCanvas.UpdateItems as 50 times the controller's index
        /// in the collection.
        /// </summary>
        public abstract void UpdateComponent(ITransformProvider refTransformProvider, int nItemDepth, AdornersCanvas refCanvas);
        public abstract void RemoveComponent(AdornersCanvas refCanvas);
        public abstract bool NotifyKeyboardShortcut(Key refKey, ModifierKeys refModifier);

        #region Properties value change handling
        protected virtual void HandleIsActiveChanged(bool refOldValue, bool refNewValue) { }
        protected virtual void HandleDepthOffsetChanged(int refOldValue, int refNewValue) { }
        #endregion
    }
}
