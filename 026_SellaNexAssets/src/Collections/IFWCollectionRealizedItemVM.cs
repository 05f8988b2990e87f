/*
 * Holds the state of one realized item in a collection view: its position, the provider it came
 * from, whether it is still loading and the visual that shows it. Each property setter does
 * nothing on an unchanged value. Otherwise it stores the value, runs an overridable Handle hook
 * where one exists, calls NotifyPropertyChanged and then raises a typed event with old and new
 * values. Provider and Visual are reference-counted: the hooks release the old object and take a
 * reference on the new one, and Dispose clears both so those references are released.
 */
using SellaNex.Assets.Visuals;
using SellaNex.MVVM.ViewModel;
using SellaNex.ServicesLocator;

namespace SellaNex.Assets.Collections
{
    /*********************************************IFWCollectionRealizedItemVM**************************************/
    public class IFWCollectionRealizedItemVM : IFWViewModel
    {
        /// <summary>
        /// Position within the collection, held as a long.
        /// </summary>
        protected long m_refPosition;
        public long Position
        {
            get
            {
                return m_refPosition;
            }
            set
            {
                long refOldValue = m_refPosition;
                if (m_refPosition != value)
                {
                    m_refPosition = value;
                    // The hook runs after the field is stored and before any notification, so
                    // overrides see the new value and can adjust state before listeners react.
                    HandlePositionChanged(refOldValue, m_refPosition);
                    NotifyPropertyChanged("Position");
                    RaisePositionChanged(refOldValue, m_refPosition);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<long> PositionChanged;
        protected void RaisePositionChanged(long refOldValue, long refNewValue)
        {
            if (PositionChanged != null)
            {
                PositionChanged(this, new IFWPropertyChangedEventArgs<long>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// Empty by default; derived items override it to react to a new position.
        /// </summary>
        protected virtual void HandlePositionChanged(long refOldValue, long refNewValue) { }

        protected IFWCollectionItemProviderVM m_refProvider;
        public IFWCollectionItemProviderVM Provider
        {
            get
            {
                return m_refProvider;
            }
            set
            {
                IFWCollectionItemProviderVM refOldValue = m_refProvider;
                if (m_refProvider != value)
                {
                    m_refProvider = value;
                    HandleProviderChanged(refOldValue, m_refProvider);
                    NotifyPropertyChanged("Provider");
                    RaiseProviderChanged(refOldValue, m_refProvider);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<IFWCollectionItemProviderVM> ProviderChanged;
        protected void RaiseProviderChanged(IFWCollectionItemProviderVM refOldValue, IFWCollectionItemProviderVM refNewValue)
        {
            if (ProviderChanged != null)
            {
                ProviderChanged(this, new IFWPropertyChangedEventArgs<IFWCollectionItemProviderVM>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Starts true so the assignment in the constructor is a no-op and raises nothing.
        /// </summary>
        protected bool m_refIsLoading = true;
        public bool IsLoading
        {
            get
            {
                return m_refIsLoading;
            }
            set
            {
                bool refOldValue = m_refIsLoading;
                if (m_refIsLoading != value)
                {
                    m_refIsLoading = value;
                    NotifyPropertyChanged("IsLoading");
                    RaiseIsLoadingChanged(refOldValue, m_refIsLoading);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<bool> IsLoadingChanged;
        protected void RaiseIsLoadingChanged(bool refOldValue, bool refNewValue)
        {
            if (IsLoadingChanged != null)
            {
                IsLoadingChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        protected IFWContainableVisualVM m_refVisual;
        public IFWContainableVisualVM Visual
        {
            get
            {
                return m_refVisual;
            }
            set
            {
                IFWContainableVisualVM refOldValue = m_refVisual;
                if (m_refVisual != value)
                {
                    m_refVisual = value;
                    HandleVisualChanged(refOldValue, m_refVisual);
                    NotifyPropertyChanged("Visual");
                    RaiseVisualChanged(refOldValue, m_refVisual);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<IFWContainableVisualVM> VisualChanged;
        protected void RaiseVisualChanged(IFWContainableVisualVM refOldValue, IFWContainableVisualVM refNewValue)
        {
            if (VisualChanged != null)
            {
                VisualChanged(this, new IFWPropertyChangedEventArgs<IFWContainableVisualVM>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Both assignments match the fields' initial values, so neither raises events nor calls a
        /// Handle hook.
        /// </summary>
        public IFWCollectionRealizedItemVM()
        {
            IsLoading = true;
            Visual = null;
        }

        protected virtual void HandleVisualChanged(IFWContainableVisualVM refOldValue, IFWContainableVisualVM refNewValue)
        {
            if (refOldValue != null)
            {
                // Releases the reference taken when this visual was assigned; reassigning the same
                // visual never reaches here, so the counts stay balanced.
                refOldValue.RemoveReference();
            }
            if (refNewValue != null)
            {
                refNewValue.AddReference();
            }
        }
        /// <summary>
        /// Same reference handling as for Visual, applied to the provider.
        /// </summary>
        protected virtual void HandleProviderChanged(IFWCollectionItemProviderVM refOldValue, IFWCollectionItemProviderVM refNewValue)
        {
            if (refOldValue != null)
            {
                refOldValue.RemoveReference();
            }
            if (refNewValue != null)
            {
                refNewValue.AddReference();
            }
        }

        public override void Dispose()
        {
            // Clearing through the setters runs the hooks, so the visual and provider each lose
            // this item's reference and listeners get change events before base disposal.
            Visual = null;
            Provider = null;
            base.Dispose();
        }
    }
    /****************************************************************************************************/
}
