/*
 * Hands out and tracks resource models for one presentation model. Lookups by key create and
 * register a missing resource on the fly. Reference and unreference add or remove a given resource
 * in the presentation's Resources collection. Every resource built here is marked external and
 * gets the ServicesLocator value current at that moment.
 */
using SellaNex.Interfaces;
using SellaNex.ServicesLocator.Interfaces.Resources;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Presentation.Model.Properties;
using SellaNex.Presentation.Model.Resources;

namespace SellaNex.Presentation.Model.Services
{
	public class PlayerResourceModelManagerService : IIFWResourceModelManagerService
	{
		public PlayerResourceModelManagerService(Visuals.PresentationModel refPresentation)
		{
			this.CurrentPresentationModel = refPresentation;
		}

		#region IIFWResourceModelManagerService Members

		/// <summary>
		/// The new resource is not added to the presentation's Resources; pass it to
		/// ReferenceResource to register it.
		/// </summary>
		public virtual IIFWResourceModel CreateResource()
		{
			return new ResourceModel() { ServicesLocator = this.ServicesLocator, IsExternal = true };
		}

		public virtual IIFWResourceModel GetResource(string key)
		{
			if (CurrentPresentationModel != null)
			{
				IIFWResourceModel search = CurrentPresentationModel.GetResourceByKey(key);
				// A missing key is not an error: an external resource with that key is created and
				// added to Resources before being returned, so a set presentation model yields a
				// non-null result.
				if (search == null)
				{
					search = new ResourceModel() { Key = key, ServicesLocator = this.ServicesLocator, IsExternal = true };
					CurrentPresentationModel.Resources.Add(search as ResourceModel);
				}

				return search;
			}

			return null;
		}

		public virtual void ReferenceResource(IIFWResourceModel resource)
		{
			ResourceModel resourceModel = resource as ResourceModel;
			// Resources that are not ResourceModel instances are ignored, and a key already
			// present leaves the collection unchanged, so referencing twice adds nothing.
			if (CurrentPresentationModel != null && resourceModel != null)
			{
				IIFWResourceModel search = CurrentPresentationModel.GetResourceByKey(resourceModel.Key);
				if (search == null)
				{
					CurrentPresentationModel.Resources.Add(resourceModel);
				}
			}
		}

		public virtual void UnreferenceResource(IIFWResourceModel resource)
		{
			ResourceModel resourceModel = resource as ResourceModel;
			// With no presentation model, or a resource of another type, nothing is removed, and
			// removal is attempted only when a resource with the same key is found.
			if (CurrentPresentationModel != null && resourceModel != null)
			{
				IIFWResourceModel search = CurrentPresentationModel.GetResourceByKey(resourceModel.Key);
				if (search != null)
				{
					CurrentPresentationModel.RemoveResource(resourceModel);
				}
			}
		}

		#endregion

		#region ServicesLocator Property

		/// <summary>
		/// Gets or sets the ServicesLocator.
		/// </summary>
		public IIFWServicesLocator ServicesLocator { get; set; }

		#endregion

		#region PresentationModel

		/// <summary>
		/// Set by the constructor; while it is null, GetResource returns null and the other lookups
		/// do nothing.
		/// </summary>
		public Visuals.PresentationModel CurrentPresentationModel;

		#endregion
	}
}
