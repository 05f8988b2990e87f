/*
 * Base for plug-ins that publish WPF control templates as named styles, indexed by the interface
 * type of the view they target. InitializePlugInRessources stores the services locator, then reads
 * the assembly's Themes/generic.xaml and every merged dictionary for IFWStyleDefinition resources.
 * Each qualifying one becomes an IFWStyleInfos in m_mapViewTypeToStyles. The lookup methods only
 * read that map, so they find nothing until initialization has run.
 */
using SellaNex.Assets.Controls;
using SellaNex.Assets.Infos;
using SellaNex.Assets.Librairies.PlugIns;
using SellaNex.Assets.PlugIns.Styles;
using SellaNex.Helpers;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.ServicesLocator.Interfaces.Logger;
using SellaNex.ServicesLocator.Interfaces.PlugIns;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;

namespace SellaNex.Assets.PlugIns
{
	public abstract class IFWStylesLibraryPlugIn : IIFWStylesLibraryPlugIn
	{
		#region IIFWPlugIn implementation

		public abstract string Name { get; }

		public abstract string Description { get;  }

		public abstract string Author { get; }

		#endregion

		#region IIFWServicesClient Members

		public virtual IIFWServicesLocator ServicesLocator
		{
			protected get;
			// Anyone can set the locator, but only the plug-in and its subclasses can read it.
			set;
		}

		#endregion

		#region IEvsaRaLibraryPlugIn implementation

		public virtual void InitializePlugInRessources(IIFWServicesLocator refServicesLocator, Assembly refAssembly)
		{
			// The locator is set before loading so that the error logging in InitializePlugIn has
			// a locator to write through.
			this.ServicesLocator = refServicesLocator;
			InitializePlugIn(refAssembly);
		}

		#endregion

		#region IIFWStylesLibraryPlugIn implementation

		public IFWStyleInfos GetDefaultStyle(Type refViewType)
		{
			List<IFWStyleInfos> listOfStyles = ListStylesForView(refViewType);
			// The default is the first style recorded for the type. A type with no styles gives
			// null.
			return listOfStyles.Count != 0 ? listOfStyles[0] : null;
		}

		public List<IFWStyleInfos> ListStylesForView(Type refViewType)
		{
			// Returns a fresh list, so callers can change it without touching the map. An unknown
			// type gives an empty list, not null.
			List<IFWStyleInfos> listOfStyles = new List<IFWStyleInfos>();
			if (m_mapViewTypeToStyles.ContainsKey(refViewType))
			{
				listOfStyles.AddRange(m_mapViewTypeToStyles[refViewType]);
			}

			return listOfStyles;
		}

		public IFWStyleInfos GetStyleByName(Type refViewType, string strStyleName)
		{
			if (m_mapViewTypeToStyles.ContainsKey(refViewType))
			{
				var list = m_mapViewTypeToStyles[refViewType];
				// Both names are upper-cased, so the match ignores case. If names repeat, the
				// first one recorded wins.
				return list.Where(item => item.Name.ToUpper() == strStyleName.ToUpper()).FirstOrDefault();
			}

			return null;
		}

		#endregion

		#region Plug-in management

		protected virtual void InitializePlugIn(Assembly refAssembly = null)
		{
			// Without an explicit assembly, the concrete subclass's assembly is used.
			if( refAssembly == null )
				refAssembly = GetType().Assembly;

            String strAssemblyName = refAssembly.GetName().Name;

			// -> styles
			m_mapViewTypeToStyles = new Dictionary<Type, List<IFWStyleInfos>>();
			// The map has just been replaced, so a second initialization discards earlier styles.
			// A failure keeps only the styles added before it.
			try
			{
                ResourceDictionary genericDictionary = new ResourceDictionary { Source = new Uri("pack://application:,,,/" + strAssemblyName + ";Component/Themes/generic.xaml") };
                var listOfResources = GetAllResources(genericDictionary);

				foreach (var rsrc in listOfResources)
				{
					if (rsrc is IFWStyleDefinition)
					{
						IFWStyleDefinition styleDefinition = rsrc as IFWStyleDefinition;

						ControlTemplate template = styleDefinition.Template;
						if( template != null && template.TargetType != null )
						{
							if (IFWTypeHelper.IsInheritingType(template.TargetType, typeof(IIFWViewControl))
                                || IFWTypeHelper.IsInheritingType(template.TargetType, typeof(IIFWLoadingIndicator)))
							{
                                Type targetType = null;

                                // A type that qualifies both ways is treated as a view control.
                                // The attribute is read with inherit false, so it must sit on the
                                // target type itself. Without it targetType stays null and the
                                // style is dropped.
                                if (IFWTypeHelper.IsInheritingType(template.TargetType, typeof(IIFWViewControl)))
                                {
                                    var viewControlDefinition = template.TargetType.GetCustomAttributes(typeof(Attributes.IFWViewControlDefinitionAttribute), false).FirstOrDefault() as Attributes.IFWViewControlDefinitionAttribute;
								    if (viewControlDefinition != null)
								    {
									    targetType = viewControlDefinition.InterfaceType;
								    }
                                }
                                else
                                {
                                    targetType = typeof(IIFWLoadingIndicator);
                                }

								if ( targetType != null )
								{
									List<IFWStyleInfos> list = null;

									if (!m_mapViewTypeToStyles.ContainsKey(targetType))
									{
										m_mapViewTypeToStyles[targetType] = new List<IFWStyleInfos>();
									}

									list = m_mapViewTypeToStyles[targetType];

									IFWStyleInfos styleInfos = new IFWStyleInfos(styleDefinition.StyleName,
										styleDefinition.StyleDescription,
										template,
										styleDefinition.StyleDisplayedName,
										styleDefinition.StyleCategory,
										styleDefinition.StyleIsBrowsable);
									list.Add(styleInfos);
								}
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
                // Any failure while loading or walking the dictionaries is logged at high priority
                // and not rethrown.
                IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Error while loading style from plugins '" + strAssemblyName + "'.", ex, IFWLogPriority.High);
			}
		}

		/// <summary>
		/// Works depth-first, and merged dictionaries come before the dictionary's own values. If
		/// generic.xaml merges A and A merges B, the list holds B's values, then A's, then
		/// generic.xaml's. This order decides which style GetDefaultStyle returns.
		/// </summary>
		protected List<object> GetAllResources(ResourceDictionary refDictionary)
		{
			List<object> listOfObjects = new List<object>();

			foreach( var refRd in refDictionary.MergedDictionaries )
			{
				listOfObjects.AddRange(GetAllResources(refRd));
			}

			foreach( var rsrc in refDictionary.Values )
			{
				listOfObjects.Add(rsrc);
			}

			return listOfObjects;
		}

		#endregion

		#region Attributes

		protected Dictionary<Type, List<IFWStyleInfos>> m_mapViewTypeToStyles = new Dictionary<Type, List<IFWStyleInfos>>();

		#endregion
	}
}
