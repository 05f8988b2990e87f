/*
 * Describes a composite definition as a referencable, change-notifying object. It exposes an icon
 * set, a properties structure, and observable collections of property, trigger and action
 * definition view models. IsInitialized and PropertiesStructure are read-only here, so consumers
 * follow IsInitializedChanged and PropertiesStructureChanged rather than setting them.
 * ConsolidationPerformed is a plain EventHandler that carries no typed value.
 */
using System.ComponentModel;
using SellaNex.Composer.Common.Infos;
using SellaNex.Composer.Common.Services;
using SellaNex.Composer.PropertiesManagement;
using SellaNex.Interfaces;
using SellaNex.MVVM.ViewModel;
using SellaNex.SystemCore;

namespace SellaNex.Composer.Common {
    public interface IDesignCompositeDefinition : IIFWReferencable, INotifyPropertyChanged {
		bool IsInitialized {
			get;
		}

		IconsSetDefinition IconsSet {
			get;
		}

		PropertiesStructure PropertiesStructure {
			get;
		}

		IFWObservableCollection<DesignPropertyDefinitionVM> Properties {
			get;
		}

		IFWObservableCollection<DesignTriggerDefinitionVM> Triggers {
			get;
		}

		IFWObservableCollection<DesignActionDefinitionVM> Actions {
			get;
		}

		event IFWPropertyChangedEventHandler<bool> IsInitializedChanged;
		event IFWPropertyChangedEventHandler<PropertiesStructure> PropertiesStructureChanged;
		event System.EventHandler ConsolidationPerformed;
	}
}
