/*
 * Extends the composite definition contract with read-only access to a RemoteCompositeModel. The
 * IIFWReferencable and INotifyPropertyChanged bases are already inherited through
 * IDesignCompositeDefinition.
 */
using System.ComponentModel;
using SellaNex.Composer.Common.Infos;
using SellaNex.Composer.Common.Services;
using SellaNex.Composer.PropertiesManagement;
using SellaNex.Interfaces;
using SellaNex.MVVM.ViewModel;
using SellaNex.SystemCore;
using SellaNex.Presentation.Model.Remoting;

namespace SellaNex.Composer.Common {

    public interface IDesignRemoteCompositeDefinition : IDesignCompositeDefinition, IIFWReferencable, INotifyPropertyChanged {
		RemoteCompositeModel Model {
			get;
		}

	}
}
