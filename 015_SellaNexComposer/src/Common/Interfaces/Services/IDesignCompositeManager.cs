/*
 * Service that hands out design view models for local and remote composite models, each looked up
 * with a reference tag, and caches or uncaches whole composite trees. It takes a catalogs pool,
 * resolves external asset types and properties, and builds full property paths from visual
 * contexts and binding paths.
 */
using SellaNex.Presentation.Model.Common ;
using SellaNex.Presentation.Model.Contracts;
using SellaNex.Presentation.Model.Remoting;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Composer.Common.Interfaces.Services {
	/// <summary>
	/// Defines the interface of a service capable of managing <see cref="DesignComposite"/>s.
	/// </summary>
	public interface IDesignCompositeManager : IIFWService, IIFWServicesClient {
		bool ForceDefinitionsCaching {
			get;
			set;
		}  

		/// <summary>
		/// Overloads split on model type: a CompositeModel yields local view models and a
		/// RemoteCompositeModel yields remote ones. The remote definition overload returns the base
		/// DesignCompositeDefinitionVM.
		/// </summary>
		DesignLocalCompositeVM GetDesignComposite(CompositeModel refComposite, string strDesignCompositeReferenceTag);
		DesignRemoteCompositeVM GetDesignComposite(RemoteCompositeModel refComposite, string strDesignCompositeReferenceTag);
		DesignLocalCompositeDefinitionVM GetDesignCompositeDefinition(CompositeModel refComposite, string strCompositeDefinitionReferenceTag);
		DesignCompositeDefinitionVM GetDesignCompositeDefinition(RemoteCompositeModel refComposite, string strCompositeDefinitionReferenceTag);

		void CacheCompositesTree(CompositeModel refCompositeTreeRoot);
		void UncacheCompositesTree(CompositeModel refCompositeTreeRoot);
		void RefreshComposites();

		void SetAvailableCatalogsPool(DesignCatalogsPoolVM refPool);
		DesignCatalogExternalAssetVM GetDesignExternalAssetType(ExternalAssetModel refExternalAsset);
		DesignPropertyDefinitionVM GetExternalAssetProperty(string strReferenceTag, VisualModel refVisualModel, string strBindingPath = "");
		/// <summary>
		/// This overload also reports, through an out parameter, the external asset that owns the
		/// resolved property.
		/// </summary>
		DesignPropertyDefinitionVM GetExternalAssetProperty(string strReferenceTag, TemplateContext refTemplateContext, out ExternalAssetModel refOwningExternalAsset, string strBindingPath = "");

		string GetFullVisualContextPath(VisualContext refVisualContext);
		string GetContextFullPropertyPath(string strVisualContextPath, string strBindingPath);

	}
}
