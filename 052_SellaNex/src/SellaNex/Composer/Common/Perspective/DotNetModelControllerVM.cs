using System;

using SellaNex.Helpers;
using SellaNex.Presentation.Common.Helpers;
using SellaNex.Presentation.Model.Properties;


using SellaNex.ServicesLocator.Interfaces;
using SellaNex.ServicesLocator.Interfaces.Logger;

namespace SellaNex.Composer.Common.Perspective
{
	/// <summary>
	/// Implementation of <see cref="AbstractModelControllerVM"/> adapted for .Net platform.
	/// </summary>
	public class DotNetModelControllerVM : AbstractModelControllerVM
	{

		#region Fields

		/// <summary>
		/// Next asset id.
		/// </summary>
		public Int32 m_nNextAssetId;

		/// <summary>
		/// Next collection id.
		/// </summary>
		public Int32 m_nNextCollectionId;

		/// <summary>
		/// Next space id.
		/// </summary>
		public Int32 m_nNextSpaceId;

		/// <summary>
		/// Next resource id.
		/// </summary>
		public Int32 m_nNextResourceId;

		#endregion // Fields

		#region Constructors

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="refServicesLocator">The services locator.</param>
		public DotNetModelControllerVM(IIFWServicesLocator refServicesLocator)
			: base(refServicesLocator)
		{
		}

		#endregion // Constructors
		
		#region AbstractModelControllerVM overriden methods

		/// <summary>
		/// Updates a <see cref="CompositeModel"/>'s name.
		/// </summary>
		/// <param name="refModelInstanceId">The identifier of the composite instance to update.</param>
		/// <param name="strName">The new name.</param>
		public override void SetCompositeName(object refModelInstanceId, string strName)
		{
			// This controller does not hold model state. Every change notification is only logged
			// at CONFIG priority.
			IFWLoggerHelper.WriteDebugEntry(m_refServicesLocator, "Set " + refModelInstanceId.ToString() + " name : " + strName, IFWLogPriority.Medium);
		}

		/// <summary>
		/// Deletes a <see cref="CompositeModel"/>.
		/// </summary>
		/// <param name="refModelInstanceId">The identifier of the composite instance to delete.</param>
		public override void DeleteCompositeModel(object refModelInstanceId)
		{
			IFWLoggerHelper.WriteDebugEntry(m_refServicesLocator, "Delete comp " + refModelInstanceId.ToString(), IFWLogPriority.Medium);
		}

		/// <summary>
		/// Creates a composite property within the model.
		/// </summary>
		/// <param name="refCompositeInstanceId">The identifier of the composite; the new property will be added to the 
		/// corresponding composite.</param>
		/// <param name="refPropertyModel">The property to create.</param>
		/// <returns>Could be <c>null</c> if model controller does not want to store a specific instance id of the 
		/// corresponding property in the model.</returns>
		public override object CreateCompositeProperty(object refCompositeInstanceId, PropertyModel refPropertyModel)
		{
			// The property id is built as "<composite id>/<property type>/<property name>", for
			// example "ASSET_3/String/Text". Two properties with the same type and name on one
			// composite get the same id.
			String strCreatedPropertyInstanceId = refCompositeInstanceId.ToString() + "/" + refPropertyModel.Type.ToString() + "/" + refPropertyModel.Name;
			IFWLoggerHelper.WriteDebugEntry(m_refServicesLocator, "Create prop " + strCreatedPropertyInstanceId, IFWLogPriority.Medium);

			// A non-null id is always returned, so callers always get an id to pass back to
			// UpdateCompositeProperty and DeletePropertyModel.
			return strCreatedPropertyInstanceId;
		}

		/// <summary>
		/// Updates a <see cref="PropertyModel"/>.
		/// </summary>
		/// <param name="objModelInstanceId">The identifier of the property instance to update.</param>
		/// <param name="refPropertyModel">The property.</param>
		public override void UpdateCompositeProperty(object objModelInstanceId, PropertyModel refPropertyModel)
		{
			// Unlike the other messages, this one has no space between "prop" and the id.
			IFWLoggerHelper.WriteDebugEntry(m_refServicesLocator, "Update prop" + objModelInstanceId.ToString(), IFWLogPriority.Medium);
		}

		/// <summary>
		/// Deletes a <see cref="PropertyModel"/>.
		/// </summary>
		/// <param name="objModelInstanceId">The identifier of the property instance to delete.</param>
		public override void DeletePropertyModel(object objModelInstanceId)
		{
			IFWLoggerHelper.WriteDebugEntry(m_refServicesLocator, "Delete prop " + objModelInstanceId.ToString(), IFWLogPriority.Medium);
		}

		/// <summary>
		/// Updates a <see cref="VisualModel"/>'s visual name.
		/// </summary>
		/// <param name="refModelInstanceId">The identifier of the visual instance to update.</param>
		/// <param name="strVisualName">The new visual name.</param>
		public override void SetVisualName(object refModelInstanceId, string strVisualName)
		{
			IFWLoggerHelper.WriteDebugEntry(m_refServicesLocator, "Set visual name " + refModelInstanceId.ToString() + " to " + strVisualName, IFWLogPriority.Medium);
		}

		/// <summary>
		/// Updates a <see cref="VisualModel"/>'s style name.
		/// </summary>
		/// <param name="refModelInstanceId">The identifier of the visual instance to update.</param>
		/// <param name="strStyleName">The new style name.</param>
		public override void SetStyleName(object refModelInstanceId, string strStyleName)
		{
			IFWLoggerHelper.WriteDebugEntry(m_refServicesLocator, "Set style name " + refModelInstanceId.ToString() + " to " + strStyleName, IFWLogPriority.Medium);
		}

		/// <summary>
		/// Add a <see cref="VisualModel"/> to a <see cref="CollectionModel"/>.
		/// </summary>
		/// <param name="refModelInstanceId">The identifier of the visual instance to add.</param>
		/// <param name="refCollectionModelInstanceId">The identifier of the collection where to add.</param>
		/// <param name="nIndex">The index of the visual in the collection; negative value means append at the end.</param>
		public override void AddToCollection(object refModelInstanceId, object refCollectionModelInstanceId, int nIndex)
		{
			// A negative nIndex means append; it is logged as is, for example "at -1".
			IFWLoggerHelper.WriteDebugEntry(m_refServicesLocator, "Add " + refModelInstanceId.ToString() + " to " + refCollectionModelInstanceId.ToString() + " at " + nIndex.ToString(), IFWLogPriority.Medium);
		}

		/// <summary>
		/// Updates a <see cref="CollectionModel">collection's</see> container's name.
		/// </summary>
		/// <param name="refModelInstanceId">The identifier of the collection instance to update.</param>
		/// <param name="strContainerName">The new container name.</param>
		public override void SetContainerName(object refModelInstanceId, string strContainerName)
		{
			IFWLoggerHelper.WriteDebugEntry(m_refServicesLocator, "Set container name " + refModelInstanceId.ToString() + " to " + strContainerName, IFWLogPriority.Medium);
		}

		/// <summary>
		/// Updates a <see cref="CollectionModel">collection's</see> container's style name.
		/// </summary>
		/// <param name="refModelInstanceId">The identifier of the collection instance to update.</param>
		/// <param name="strContainerStyleName">The new container style name.</param>
		public override void SetContainerStyleName(object refModelInstanceId, string strContainerStyleName)
		{
			IFWLoggerHelper.WriteDebugEntry(m_refServicesLocator, "Set container style " + refModelInstanceId.ToString() + " to " + strContainerStyleName, IFWLogPriority.Medium);
		}

		/// <summary>
		/// Creates an <see cref="AssetModel"/> within the model.
		/// </summary>
		/// <returns>Could be <c>null</c> if model controller does not want to store a specific instance id of the corresponding asset in the model.</returns>
		public override object CreateAsset()
		{
			// Generate asset ids in the AEMF solution compliant way: "ASSET_#", # being consecutive.
			string strGeneratedAssetInstanceId = "ASSET_" + m_nNextAssetId++;
			// The counter starts at 0 as a default field value, so the first asset is "ASSET_0",
			// then "ASSET_1". The ++ is not synchronised, and the counter is never reset within
			// one instance.
			IFWLoggerHelper.WriteDebugEntry(m_refServicesLocator, "Create asset " + strGeneratedAssetInstanceId, IFWLogPriority.Medium);

			// Asset, collection, space and resource ids each come from their own counter, so
			// "ASSET_0" and "COLLECTION_0" can both exist.
			return strGeneratedAssetInstanceId;
		}

		/// <summary>
		/// Updates an <see cref="AssetModel">asset's</see> domain component.
		/// </summary>
		/// <param name="refModelInstanceId">The identifier of the asset instance to update.</param>
		/// <param name="refDomainComponent">The asset's domain component.</param>
		public override void SetAssetDomainComponent(object refModelInstanceId, PropertyValueModel refDomainComponent)
		{
			// refDomainComponent.Data has ToString called on it directly, so a null Data throws
			// here.
			IFWLoggerHelper.WriteDebugEntry(m_refServicesLocator, "Set asset domain " + refModelInstanceId.ToString() + " to " + refDomainComponent.Data.ToString(), IFWLogPriority.Medium);
		}

		/// <summary>
		/// Creates a <see cref="CollectionModel">collection</see> within the model.
		/// </summary>
		/// <returns>Could be <c>null</c> if model controller does not want to store a specific instance id of the corresponding collection in the model.</returns>
		public override object CreateCollection()
		{
			// Generate collection ids in the AEMF solution compliant way: "COLLECTION_#", # being consecutive.
			string strGeneratedCollectionInstanceId = "COLLECTION_" + m_nNextCollectionId++;
			// Collection ids run from "COLLECTION_0" upwards, independent of the asset counter.
			IFWLoggerHelper.WriteDebugEntry(m_refServicesLocator, "Create collection " + strGeneratedCollectionInstanceId, IFWLogPriority.Medium);

			return strGeneratedCollectionInstanceId;
		}

		/// <summary>
		/// Add a <see cref="CollectionModel">collection</see> to a <see cref="SpaceModel">space</see> at a given index.
		/// </summary>
		/// <param name="refModelInstanceId">The identifier of the collectioninstance to add.</param>
		/// <param name="refSpaceModelInstanceId">The identifier of the space where to add.</param>
		/// <param name="nIndex">The index of the collection in the space; negative value means append at the end.</param>
		public override void AddToSpace(object refModelInstanceId, object refSpaceModelInstanceId, int nIndex)
		{
			IFWLoggerHelper.WriteDebugEntry(m_refServicesLocator, "Add collection " + refModelInstanceId.ToString() + " to Space " + refSpaceModelInstanceId.ToString() + " at index " + nIndex, IFWLogPriority.Medium);
		}
		
		/// <summary>
		/// Creates a <see cref="SpaceModel">space</see> within the model.
		/// </summary>
		/// <param name="nSpacePosition">position of the space according to the specified perspective's default orientation.</param>
		/// <returns>Could be <c>null</c> if model controller does not want to store a specific instance id of the corresponding space in the model.</returns>
		public override object CreateSpace(int nSpacePosition)
		{
			// Generate space ids in the AEMF solution compliant way: "SPACE_#", # being consecutive.
			string strGeneratedSpaceInstanceId = "SPACE_" + m_nNextSpaceId++;
			// nSpacePosition does not affect the id. Spaces are numbered only in order of
			// creation.
			IFWLoggerHelper.WriteDebugEntry(m_refServicesLocator, "Create space " + strGeneratedSpaceInstanceId.ToString(), IFWLogPriority.Medium);

			return strGeneratedSpaceInstanceId;
		}

		/// <summary>
		/// Creates a <see cref="PresentationModel"/> within the model.
		/// </summary>
		/// <returns>Could be <c>null</c> if model controller does not want to store a specific instance id of the corresponding presentation in the model.</returns>
		public override object CreatePresentation()
		{
			// Generate presentation ids in the AEMF solution compliant way: "PRESENTATION_#", # being consecutive. Since app model supports only one presentation at a time, generates #0 presentation id.
			string strGeneratedPresentationInstanceId = "PRESENTATION_0";
			// The same presentation id is returned on every call, so a second presentation would
			// share "PRESENTATION_0".
			IFWLoggerHelper.WriteDebugEntry(m_refServicesLocator, "Create presentation " + strGeneratedPresentationInstanceId, IFWLogPriority.Medium);

			return strGeneratedPresentationInstanceId;
		}

		/// <summary>
		/// Updates a <see cref="PresentationModel">presentation's</see> width.
		/// </summary>
		/// <param name="refModelInstanceId">The identifier of the presentation instance to update.</param>
		/// <param name="dWidth">The new width.</param>
		public override void SetPresentationWidth(object refModelInstanceId, double dWidth)
		{
			IFWLoggerHelper.WriteDebugEntry(m_refServicesLocator, "Set " + refModelInstanceId.ToString() + " width to " + dWidth.ToString(), IFWLogPriority.Medium);
		}

		/// <summary>
		/// Updates a <see cref="PresentationModel">presentation's</see> height.
		/// </summary>
		/// <param name="refModelInstanceId">The identifier of the presentation instance to update.</param>
		/// <param name="dHeight">The new height.</param>
		public override void SetPresentationHeight(object refModelInstanceId, double dHeight)
		{
			IFWLoggerHelper.WriteDebugEntry(m_refServicesLocator, "Set " + refModelInstanceId.ToString() + " height to " + dHeight.ToString(), IFWLogPriority.Medium);
		}

		/// <summary>
		/// Updates a <see cref="PresentationModel">presentation's</see> loading indicator.
		/// </summary>
		/// <param name="refModelInstanceId">The identifier of the presentation instance to update.</param>
		/// <param name="strLoadingIndicatorName">The new loading indicator IPF file name.</param>
		public override void SetPresentationLoadingIndicator(object refModelInstanceId, string strLoadingIndicatorName)
		{
			IFWLoggerHelper.WriteDebugEntry(m_refServicesLocator, "Set " + refModelInstanceId.ToString() + " loading indicator to " + strLoadingIndicatorName, IFWLogPriority.Medium);
		}

		/// <summary>
		/// Updates a <see cref="PresentationModel">presentation's</see> platform.
		/// </summary>
		/// <param name="refModelInstanceId">The identifier of the presentation instance to update.</param>
		/// <param name="platform">The new platform.</param>
		public override void SetPresentationPlatform(object refModelInstanceId, Platform platform)
		{
			IFWLoggerHelper.WriteDebugEntry(m_refServicesLocator, "Set " + refModelInstanceId.ToString() + " platform to " + platform.ToString(), IFWLogPriority.Medium);
		}

		/// <summary>
		/// Creates a <see cref="ResourceModel"/> within the model.
		/// </summary>
		/// <param name="refResourceModel">The resource to create.</param>
		/// <returns>Could be <c>null</c> if model controller does not want to store a specific instance id of the corresponding resource in the model.</returns>
		public override object CreateResourceModel(SellaNex.Presentation.Model.Resources.ResourceModel refResourceModel)
		{
			// Generate resource in the AEMF solution compliant way: "RESOURCE_#", # being consecutive.
			string strGeneratedResourceInstanceId = "RESOURCE_" + m_nNextResourceId++;

			// The resource key is only used for logging. The id comes solely from the counter, so
			// the same key created twice gets two ids.
			IFWLoggerHelper.WriteDebugEntry(m_refServicesLocator, "Create resource " + strGeneratedResourceInstanceId + " for " + refResourceModel.Key.ToString(), IFWLogPriority.Medium);

			return strGeneratedResourceInstanceId;
		}

		/// <summary>
		/// Updates a <see cref="ResourceModel"/> within the model.
		/// </summary>
		/// <param name="refResourceModel">The resource to update.</param>
		/// <param name="objModelInstanceId">The identifier of the resource instance to update.</param>
		public override void UpdateResourceModel(object objModelInstanceId, SellaNex.Presentation.Model.Resources.ResourceModel refResourceModel)
		{
			// The resource id stays the same on update, and only the new key is logged.
			IFWLoggerHelper.WriteDebugEntry(m_refServicesLocator, "Update resource " + objModelInstanceId.ToString() + " to " + refResourceModel.Key.ToString(), IFWLogPriority.Medium);
		}

		/// <summary>
		/// Deletes a <see cref="ResourceModel"/> within the model.
		/// </summary>
		/// <param name="objModelInstanceId">The identifier of the resource instance to delete.</param>
		public override void DeleteResourceModel(object objModelInstanceId)
		{
			// The resource counter is not decremented, so ids of deleted resources are not handed
			// out again.
			IFWLoggerHelper.WriteDebugEntry(m_refServicesLocator, "Delete resource " + objModelInstanceId.ToString(), IFWLogPriority.Medium);
		}
		
		#endregion // AbstractModelControllerVM overriden methods
	}
}
