/*
 * Holds a display name and three icon strings for a view-model item; only Name raises a change
 * notification, on every set even if unchanged, and ToString returns Name, which may be null.
 */
using SellaNex.MVVM.ViewModel;

namespace SellaNex.Composer.Common
{
	public abstract class IconifiableValue : IFWViewModel, IIconifiableValue
    {
        #region Properties
        public string Icon { get; set; }
        public string IconOver { get; set; }
        public string BigIcon { get; set; }

        private string m_refName = null;
        public string Name
        {
            get { return m_refName; }
            set
            {
                m_refName = value;
                NotifyPropertyChanged("Name");
            }
        }
        #endregion Properties

        public override string ToString()
        {
            return Name;
        }
    }
}
