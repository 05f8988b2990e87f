/*
 * Builds a tree item for a CMS data store view model by copying its model, name and small icon
 * into the item when constructed.
 */
using SellaNex.Composer.Common;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Composer.ViewModel.Selector
{
	/// <summary>
	/// concretisation for datastore display
	/// </summary>
	public class LocalCmsDataStoreTreeItemVM : TreeItemVM
	{
		protected string m_refName;

		public string Name
		{
			get { return m_refName; }
			set
			{
				if( m_refName != value )
				{
					m_refName = value;
					NotifyPropertyChanged( "Name" );
				}
			}
		}

		public LocalCmsDataStoreTreeItemVM( DesignCmsDataStoreVM refCmsDataStore , IIFWServicesLocator refServiceLocator )
			: base( refCmsDataStore.Model , refServiceLocator )
		{
			ServicesLocator = refServiceLocator;
			Model = refCmsDataStore.Model;
			Name = refCmsDataStore.Name;
			// With no IconsSet the icon is set to null rather than left unchanged.
			Icon = refCmsDataStore.IconsSet != null ? refCmsDataStore.IconsSet.SmallIcon : null;
		}
	}
}
