/*
 * View model for a list container that adds a selectable flag to the sized container it derives
 * from. The attributes register it under the list-view family with the default variation and list
 * it in the composer as "Default". IsSelected acts only on a real change. It then runs the
 * HandleIsSelectedChanged hook, sends the property-changed notification and raises
 * IsSelectedChanged, in that order, each with the old and new values.
 */
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.Assets.Containers.Variations;

namespace SellaNex.Assets.Containers
{
    [SellaNex.Assets.Attributes.IFWContainerDefinition(
            Name = "List container",
            Family = typeof(ContainerFamilies.IIFWListViewContainerFamily),
            Variation = typeof(IIFWDefaultContainerVariation))]
    [SellaNex.Attributes.IFWComposer(DisplayedName = "Default", IsBrowsable = true)]
    public class IFWListViewContainerVM : IFWSizedContainerVM, ContainerFamilies.IIFWListViewContainerFamily
    {
        #region Properties
        protected bool m_refIsSelected = false;

        public bool IsSelected
        {
            get { return m_refIsSelected; }
            // Because the field is assigned first, the hook, the notification and the event all
            // see the new value. Assigning the current value again does nothing.
            set
            {
                bool refOldValue = m_refIsSelected;
                if (m_refIsSelected != value)
                {
                    m_refIsSelected = value;
                    HandleIsSelectedChanged(refOldValue, m_refIsSelected);
                    NotifyPropertyChanged("IsSelected");
                    RaiseIsSelectedChanged(refOldValue, m_refIsSelected);
                }
            }
        }

        public event MVVM.ViewModel.IFWPropertyChangedEventHandler<bool> IsSelectedChanged;

        protected void RaiseIsSelectedChanged(bool refOldValue, bool refNewValue)
        {
            if (IsSelectedChanged != null)
            {
                IsSelectedChanged(this, new MVVM.ViewModel.IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }
        #endregion Properties

        #region Method
        /// <summary>
        /// Empty by default. Subclasses override it to react to selection before outside listeners
        /// are told.
        /// </summary>
        protected virtual void HandleIsSelectedChanged(bool refOldValue, bool refNewValue)
        {
        }
        #endregion Method

        #region Methods
        public IFWListViewContainerVM() : base() { }
        #endregion Methods
    }
}
