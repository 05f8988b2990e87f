/*
 * Base class for composer design plug-ins that gather composite design descriptions. Subclasses
 * call the Register methods to queue hand-built descriptions. InitializePlugIn then stores the
 * services locator and runs PrepareInfos, which copies that queue and appends one instance of each
 * type in the plug-in's assembly that carries CompositeDesignInfosAttribute.
 * ListAvailableCompositeDesignInfos returns the resulting list. A registration made after
 * PrepareInfos has run is not listed until PrepareInfos runs again.
 */
using SellaNex.Composer.Extensibility.Attributes;
using SellaNex.Composer.Extensibility.Infos;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.ServicesLocator.Interfaces.PlugIns;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace SellaNex.Composer.Extensibility.PlugIns
{
	public abstract class ComposerDesignPlugIn : IComposerDesignPlugIn
	{
		#region Members

		public abstract string				Name			{ get; }
		public abstract string				Description		{ get; }
		public abstract string				Author			{ get; }

		public IIFWServicesLocator ServicesLocator { protected get; set; }

		#region Variables

		/// <summary>
		/// The result list returned by ListAvailableCompositeDesignInfos; each PrepareInfos call
		/// replaces it with a new list.
		/// </summary>
		protected List<CompositeDesignInfos> m_lstCompositeDesignInfos = new List<CompositeDesignInfos>();
		/// <summary>
		/// Descriptions queued by the Register methods, kept apart from the result so that each
		/// PrepareInfos call rebuilds the result from this queue plus the reflected types without
		/// accumulating entries from earlier calls.
		/// </summary>
		protected List<CompositeDesignInfos> m_lstRegisteredCompositeDesignInfos = new List<CompositeDesignInfos>();

		#endregion

		#region Private methods

		protected void PrepareInfos()
		{
			// Add temporary registered infos
			m_lstCompositeDesignInfos = m_lstRegisteredCompositeDesignInfos.ToList();

			// GetType returns the concrete subclass, so the scan covers the plug-in's own assembly
			// rather than the assembly of this base class.
			Assembly refAssembly = GetType().Assembly;
			var arrTypes = refAssembly.GetTypes();
			foreach(Type refType in arrTypes)
			{
				try
				{
					// Only attributes declared directly on the type count, because inherit is
					// false. A marked type must derive from CompositeDesignInfos and have a public
					// parameterless constructor. A FileNotFoundException thrown while inspecting
					// or creating a type only skips that type; any other exception leaves
					// PrepareInfos.
					if(refType.GetCustomAttributes(typeof(CompositeDesignInfosAttribute), false).Count() != 0)
					{
						var refInfo = (CompositeDesignInfos)Activator.CreateInstance(refType);						
						m_lstCompositeDesignInfos.Add(refInfo);
					}
				}
				catch(FileNotFoundException)
				{
				}
			}

		}

		/// <summary>
		/// Each Register method builds one description of its kind, sets the given view and
		/// container names (null when omitted), passes refInfo to SetDesignInfosProperties and
		/// queues the description. Nothing is deduplicated, so registering the same info twice
		/// yields two entries.
		/// </summary>
		protected void RegisterContainableVisualDesignInfos<T> (T refInfo
				, string strParentCollectionViewName = null
				, string strContainerName = null) where T : class
		{
			var refCollectionVisualInfos = new ContainableVisualDesignInfos()
			{
				ParentCollectionViewName = strParentCollectionViewName,
				ContainerName = strContainerName,
			};			
			refCollectionVisualInfos.SetDesignInfosProperties<T>(refInfo);

			m_lstRegisteredCompositeDesignInfos.Add(refCollectionVisualInfos);			
		}

		/// <summary>
		/// Same pattern as RegisterContainableVisualDesignInfos, with the domain component name and
		/// asset view name added.
		/// </summary>
		protected void RegisterAssetDesignInfos<T> (T refInfo
				, string strDomainComponentName = null
				, string strAssetViewName = null
				, string strParentCollectionViewName = null
				, string strContainerName = null) where T : class
		{
			var refCollectionVisualInfos = new AssetDesignInfos()
			{
				DomainComponentName = strDomainComponentName,
				AssetViewName = strAssetViewName,
				ParentCollectionViewName = strParentCollectionViewName,
				ContainerName = strContainerName,
			};			
			refCollectionVisualInfos.SetDesignInfosProperties<T>(refInfo);

			m_lstRegisteredCompositeDesignInfos.Add(refCollectionVisualInfos);			
		}

		protected void RegisterCollectionDesignInfos<T> (T refInfo
				, string strCollectionViewName = null
				, string strParentCollectionViewName = null
				, string strContainerName = null) where T : class
		{
			var refCollectionVisualInfos = new CollectionDesignInfos()
			{
				CollectionViewName = strCollectionViewName,
				ParentCollectionViewName = strParentCollectionViewName,
				ContainerName = strContainerName,
			};			
			refCollectionVisualInfos.SetDesignInfosProperties<T>(refInfo);

			m_lstRegisteredCompositeDesignInfos.Add(refCollectionVisualInfos);			
		}

		/// <summary>
		/// Layer and space descriptions take only their own view name, with no parent collection or
		/// container.
		/// </summary>
		protected void RegisterLayerDesignInfos<T> (T refInfo
				, string strLayerViewName = null) where T : class
		{
			var refCollectionVisualInfos = new LayerDesignInfos()
			{
				LayerViewName = strLayerViewName,
			};			
			refCollectionVisualInfos.SetDesignInfosProperties<T>(refInfo);

			m_lstRegisteredCompositeDesignInfos.Add(refCollectionVisualInfos);			
		}

		protected void RegisterSpaceDesignInfos<T> (T refInfo
				, string strSpaceViewName = null) where T : class
		{
			var refCollectionVisualInfos = new SpaceDesignInfos()
			{
				SpaceViewName = strSpaceViewName,
			};			
			refCollectionVisualInfos.SetDesignInfosProperties<T>(refInfo);

			m_lstRegisteredCompositeDesignInfos.Add(refCollectionVisualInfos);			
		}

		protected void RegisterExternalAssetDesignInfos<T> (T refInfo
				, string strDomainComponentName = null) where T : class
		{
			var refCollectionVisualInfos = new ExternalAssetDesignInfos()
			{
				DomainComponentName = strDomainComponentName,
			};			
			refCollectionVisualInfos.SetDesignInfosProperties<T>(refInfo);

			m_lstRegisteredCompositeDesignInfos.Add(refCollectionVisualInfos);		
		}

		#endregion

		#endregion
		#region Methods

		/// <summary>
		/// Overrides need the base call: it stores the locator and builds the design list. Without
		/// it, ListAvailableCompositeDesignInfos returns the initial empty list.
		/// </summary>
		public virtual void InitializePlugIn (IIFWServicesLocator refServicesLocator)
		{
			this.ServicesLocator = refServicesLocator;

			PrepareInfos();
		}

		/// <summary>
		/// Returns the internal list itself rather than a copy, so changes made by a caller affect
		/// the plug-in until the next PrepareInfos replaces the list.
		/// </summary>
		public List<CompositeDesignInfos> ListAvailableCompositeDesignInfos()
		{
			return m_lstCompositeDesignInfos;
		}

		#endregion
	}
}
