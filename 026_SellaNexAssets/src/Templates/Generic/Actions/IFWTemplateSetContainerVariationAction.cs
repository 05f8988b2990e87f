/*
 * This generic template action gives a containable visual a container interface and a desired
 * container variation. The variation name is resolved against the containers library whenever the
 * name or the services locator changes, and the infos are cached in m_refContainerVariation. Apply
 * combines that cached variation with the container family from the template context to pick a
 * container interface. It recreates the interface only when the context asks for that, and reports
 * whether anything changed.
 */
using System;
using SellaNex.Assets.Infos;
using SellaNex.Assets.Services;
using SellaNex.Assets.Visuals;
using SellaNex.ServicesLocator.Interfaces;


namespace SellaNex.Assets.Templates.Generic.Actions
{
	public class IFWTemplateSetContainerVariationAction<T> : IFWTemplateAction<T> where T : IFWVisualVM
	{
		protected string m_strAwaitedContainerVariationName;
		/// <summary>
		/// This is null when there is no name, no locator or no matching variation.
		/// </summary>
		protected IFWContainerVariationInfos m_refContainerVariation;



		public string AwaitedContainerVariationName
		{
			get { return m_strAwaitedContainerVariationName; }
			set
			{
				var refOldValue = m_strAwaitedContainerVariationName;

				// This is a plain inequality check, so reassigning the same name does not refresh
				// the cached variation.
				if (m_strAwaitedContainerVariationName != value)
				{
					m_strAwaitedContainerVariationName = value;

					HandleAwaitedContainerVariationNameChanged(refOldValue, m_strAwaitedContainerVariationName);
					NotifyPropertyChanged("AwaitedContainerVariationName");
				}
			}
		}

		protected virtual void HandleAwaitedContainerVariationNameChanged(string refOldValue, string refNewValue)
		{
			UpdateContainerVariation();
		}

		protected override void HandleServicesLocatorChanged(IIFWServicesLocator refOldValue, IIFWServicesLocator refNewValue)
		{
			UpdateContainerVariation();

			base.HandleServicesLocatorChanged(refOldValue, refNewValue);
		}

		protected void UpdateContainerVariation()
		{
			if (ServicesLocator != null && AwaitedContainerVariationName != null)
			{
				var refContainerVariation = ServicesLocator.Resolve<IIFWContainersLibrary>().GetContainerVariationInfos(AwaitedContainerVariationName);

				if (refContainerVariation != null) m_refContainerVariation = refContainerVariation;
				else m_refContainerVariation = null;
			}
			else m_refContainerVariation = null;
		}

		public override IFWTemplatesApplyResult Apply(T refVisual, IFWTemplateContext refContext)
		{
			// Without a container family in the context there is nothing to choose from, so the
			// action does nothing.
			if (refContext != null && refContext.ContainerFamilyInfos != null)
			{
				var refContainerLibrary = ServicesLocator.Resolve<IIFWContainersLibrary>();

				// The cached variation may be null here; the library is still asked for an
				// interface for the family.
				var refContainerInterfaceInfo = refContainerLibrary.GetContainerInterfaceInfos(refContext.ContainerFamilyInfos, m_refContainerVariation, false);

				if (refContainerInterfaceInfo != null)
				{
					var refContainableVisual = refVisual as IFWContainableVisualVM;

					if (refContainableVisual != null)
					{
						bool hasChanged = false;

						// The existing container interface is kept unless the context asks for
						// recreation, so the variation alone can be changed without rebuilding.
						if (refContext.NeedToRecreateContainer)
						{
							var refNewContainerInterface = refContainerLibrary.CreateContainerInterface(refContainerInterfaceInfo);
							refContainableVisual.ContainerInterface = refNewContainerInterface;

							hasChanged = true;
						}

						if (m_refContainerVariation != null)
						{
							refContainableVisual.DesiredContainerVariation = m_refContainerVariation.Type;

							hasChanged = true;
						}
						// AffectsContainer is false when the context needed no recreation and no
						// variation was cached.
						return new IFWTemplatesApplyResult { AffectsContainer = hasChanged };
					}
				}
			}

			return IFWTemplatesApplyResult.EmptyResult;
		}

		public override void Dispose()
		{
			AwaitedContainerVariationName = null;

			m_refContainerVariation = null;

			base.Dispose();
		}
	}
}
