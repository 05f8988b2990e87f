/*
 * Represents an external asset as a tree item built from three sources: the asset model gives the
 * name, the external asset type gives the category, and a composite definition looked up through
 * the services locator gives the icons. Assigning Definition moves the icon-change subscription
 * and the "LoExAsTrIt_Def" reference key from the old definition to the new one, then notifies
 * listeners. Dispose clears Definition so that this handover also releases the last definition.
 */
using System;
using Google.Apis.Discovery;
using SellaNex.Composer.Common;
using SellaNex.Composer.Common.Interfaces.Services;
using SellaNex.Composer.Common.Infos;
using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Model.Contracts;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Composer.ViewModel.Selector
{
	/// <summary>
	/// A concretisation for a asset (from a specific external service)
	/// </summary>
	public class LocalExternalAssetTreeItemVM : TreeItemVM
	{
		protected DesignCompositeDefinitionVM m_refDefinition;

		public DesignCompositeDefinitionVM Definition
		{
			get { return m_refDefinition; }
			protected set
			{
				var refOldValue = m_refDefinition;

				if( m_refDefinition != value )
				{
					m_refDefinition = value;

					// Subscriptions and icons are switched before the notifications, so listeners
					// of "Definition" or DefinitionChanged already see the new Icon and IconOver.
					HandleDefinitionChanged( refOldValue , m_refDefinition );

					NotifyPropertyChanged( "Definition" );
					RaiseDefinitionChanged( refOldValue , m_refDefinition );
				}
			}
		}

		public event IFWPropertyChangedEventHandler<DesignCompositeDefinitionVM> DefinitionChanged;

		protected void RaiseDefinitionChanged( DesignCompositeDefinitionVM refOldValue , DesignCompositeDefinitionVM refNewValue )
		{
			if( DefinitionChanged != null )
			{
				DefinitionChanged( this , new IFWPropertyChangedEventArgs<DesignCompositeDefinitionVM>( refOldValue , refNewValue ) );
			}
		}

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

		protected string m_refCategory;

		public string Category
		{
			get { return m_refCategory; }
			set
			{
				if( m_refCategory != value )
				{
					m_refCategory = value;
					NotifyPropertyChanged( "Category" );
				}
			}
		}

		protected DesignCatalogExternalAssetVM m_refExternalAssetType;

		public DesignCatalogExternalAssetVM ExternalAssetType
		{
			get { return m_refExternalAssetType; }
			set
			{
				var refOldValue = m_refExternalAssetType;

				if( m_refExternalAssetType != value )
				{
					m_refExternalAssetType = value;
					NotifyPropertyChanged( "ExternalAssetType" );
					RaiseExternalAssetTypeChanged( refOldValue , m_refExternalAssetType );
				}
			}
		}

		public event IFWPropertyChangedEventHandler<DesignCatalogExternalAssetVM> ExternalAssetTypeChanged;

		protected void RaiseExternalAssetTypeChanged( DesignCatalogExternalAssetVM refOldValue , DesignCatalogExternalAssetVM refNewValue )
		{
			if( ExternalAssetTypeChanged != null )
			{
				ExternalAssetTypeChanged( this , new IFWPropertyChangedEventArgs<DesignCatalogExternalAssetVM>( refOldValue , refNewValue ) );
			}
		}

		public LocalExternalAssetTreeItemVM( ExternalAssetModel refAssetModel , IIFWServicesLocator refServiceLocator , DesignCatalogExternalAssetVM refExternalAssetType )
			: base( refAssetModel , refServiceLocator )
		{
			// Any exception is caught and ignored, so the item is still built but may be only
			// partly filled; for example, a null refExternalAssetType throws after Name is set,
			// which leaves Category, ExternalAssetType and Definition unset.
			try
			{
				this.ServicesLocator = refServiceLocator;
				this.Model = refAssetModel;

				this.Name = refAssetModel.Name;
				// Category is chosen in steps: the descriptor's Category if it has non-whitespace
				// text, otherwise the descriptor's Name, and the asset type's own Name when
				// Catalog or Descriptor is null; for example, a Category of "  " yields the
				// descriptor's Name.
				if( refExternalAssetType.Catalog != null && refExternalAssetType.Catalog.Descriptor != null )
				{
					if( !string.IsNullOrWhiteSpace( refExternalAssetType.Catalog.Descriptor.Category ) )
					{
						this.Category = refExternalAssetType.Catalog.Descriptor.Category;
					}
					else
					{
						this.Category = refExternalAssetType.Catalog.Descriptor.Name;
					}
				}
				else
				{
					this.Category = refExternalAssetType.Name;
				}
				this.ExternalAssetType = refExternalAssetType;
				this.Definition = this.ServicesLocator.Resolve<IDesignCompositeManager>().GetDesignCompositeDefinition( refAssetModel , "LoExAsTrIt_Ctor" );

				if( this.Definition != null )
				{
					// The "LoExAsTrIt_Ctor" key given to the lookup is removed here, which leaves
					// the "LoExAsTrIt_Def" key added by the Definition setter as this item's hold
					// on the definition.
					this.Definition.RemoveReference( "LoExAsTrIt_Ctor" );
				}
			}
			catch( Exception )
			{ }
		}

		protected void OnDefinitionIconsSetChanged( object sender , IFWPropertyChangedEventArgs<IconsSetDefinition> args )
		{
			UpdateIcons();
		}

		protected virtual void HandleDefinitionChanged( DesignCompositeDefinitionVM refOldValue , DesignCompositeDefinitionVM refNewValue )
		{
			if( refOldValue != null )
			{
				refOldValue.IconsSetChanged -= this.OnDefinitionIconsSetChanged;

				refOldValue.RemoveReference( "LoExAsTrIt_Def" );
			}

			if( refNewValue != null )
			{
				refNewValue.AddReference( "LoExAsTrIt_Def" );

				refNewValue.IconsSetChanged += this.OnDefinitionIconsSetChanged;
			}

			UpdateIcons();
		}

		/// <summary>
		/// When there is no definition or no icon set, the current Icon and IconOver are kept as
		/// they are, not cleared.
		/// </summary>
		protected void UpdateIcons()
		{
			if( this.Definition != null && this.Definition.IconsSet != null )
			{
				this.Icon = this.Definition.IconsSet.SmallIcon;
				this.IconOver = this.Definition.IconsSet.SmallIconOver;
			}
		}

		public override void Dispose()
		{
			base.Dispose();

			// Going through the setter runs HandleDefinitionChanged with a null new value, which
			// unhooks the icon handler and removes the "LoExAsTrIt_Def" key.
			this.Definition = null;
		}
	}
}
