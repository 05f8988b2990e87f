using System;
using System.ComponentModel;
using SellaNex.Composer.Common.Interfaces.Providers;
using SellaNex.Composer.Extensibility;

namespace SellaNex.Composer.Common.Interfaces.Editors {
	/// <summary>
	/// Defines an interface for editors of properties in panels used to edit them (i.e. the property tab).
	/// </summary>
        public interface IPropertiesSectionEditor : INotifyPropertyChanged, IDisposable {
		/// <summary>
		/// Whether the section edits values or edits bindings of values.
		/// </summary>
		NamedValueViewTypes ViewType {
			get;
			set;
		}

		/// <summary>
		/// Must be called before use, with the provider whose properties are shown and the view
		/// hosting the section.
		/// </summary>
		void Initialize(IPropertiesProvider refProvider, PropertiesViewVM refPropertiesView, PropertiesManagerTypes ePropertiesManagerType);
	}
}
