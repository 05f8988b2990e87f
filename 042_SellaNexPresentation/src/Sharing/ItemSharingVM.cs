using SellaNex.Assets.Visuals;
using System;
using SellaNex.MVVM.ViewModel;

namespace SellaNex.Presentation.Sharing
{
    /// <summary>
    /// Describes one shared visual together with the screen and layer it belongs to and the URI of
    /// its owner. Each setter raises a change notification only when the value actually changes.
    /// </summary>
    public class ItemSharingVM : IFWViewModel
    {
        #region Members
        protected IFWContainableVisualVM m_Item;
        protected string m_LayerName;
        protected string m_ScreenName;
        protected string m_OwnerUri;
        #endregion

        #region Interface

        /// <summary>
        /// Gets or sets the shared Visual.
        /// </summary>
        public virtual IFWContainableVisualVM Item
        {
            get
            {
                return m_Item;
            }
            set
            {
                // This compares references, so assigning the same item again raises no
                // notification.
                if (m_Item != value)
                {
                    this.m_Item = value;
                    NotifyPropertyChanged("Item");
                }
            }
        }

        /// <summary>
        /// Gets or sets the Layer Name.
        /// </summary>
        public virtual string LayerName
        {
            get
            {
                return m_LayerName;
            }
            set
            {//Raise NotifyPropertyChanged only if value was changed
                // String != compares by value, so assigning an equal string raises no
                // notification.
                if (m_LayerName != value)
                {
                    m_LayerName = value;
                    NotifyPropertyChanged("LayerName");
                }
            }
        }

        /// <summary>
        /// Gets or sets the Screen Name.
        /// </summary>
        public virtual string ScreenName
        {
            get
            {
                return m_ScreenName;
            }
            set
            {//Raise NotifyPropertyChanged only if value was changed
                if (m_ScreenName != value)
                {
                    m_ScreenName = value;
                    NotifyPropertyChanged("ScreenName");
                }
            }
        }


        /// <summary>
        /// Gets or sets the Owner Uri.
        /// </summary>
        public virtual string OwnerUri
        {
            get
            {
                return m_OwnerUri;
            }
            set
            {//Raise NotifyPropertyChanged only if value was changed
                if (m_OwnerUri != value)
                {
                    m_OwnerUri = value;
                    NotifyPropertyChanged("OwnerUri");
                }
            }
        }

        #endregion

        /// <summary>
        /// This adds nothing beyond the base disposal; the item is not disposed here.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
        }
    }
}
