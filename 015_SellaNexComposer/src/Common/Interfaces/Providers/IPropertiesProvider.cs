/*
 * Any object exposing a named, iconified observable collection of design properties. Properties
 * can be looked up by name or by binding path, and impactors and a section description can be
 * fetched. Events announce consolidation start and end, impactor changes, structure changes and
 * section description changes. ImpactorsChanged pairs with GetImpactors, and
 * PropertiesSectionDescriptionChanged pairs with GetPropertiesSectionDescription.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using SellaNex.Composer.Common.Infos;
using SellaNex.Interfaces;
using SellaNex.SystemCore;

namespace SellaNex.Composer.Common.Interfaces.Providers {
	/// <summary>
	/// Defines interface of any object exposing a set a properties.
	/// </summary>
    public interface IPropertiesProvider : INotifyPropertyChanged, IIFWReferencable {
		string Name {
			get;
		}

		IconsSetDefinition IconsSet {
			get;
		}

		IFWObservableCollection<DesignPropertyVM> Properties {
			get;
		}

		event EventHandler ImpactorsChanged;
		event EventHandler ConsolidationInitiated;
		event EventHandler ConsolidationPerformed;
		event EventHandler PropertiesStructureChanged;
		event EventHandler PropertiesSectionDescriptionChanged;

		DesignPropertyVM GetProperty(string strPropertyName);
		/// <summary>
		/// Resolves a property from a binding path qualified by a reference tag, unlike
		/// GetProperty, which takes a plain name.
		/// </summary>
		DesignPropertyVM GetPropertyForBindingPath(string strPropertyPath, string strReferenceTag);
		List<IPropertiesViewImpactor> GetImpactors();
		PropertiesSectionDescription GetPropertiesSectionDescription();
	}
}
