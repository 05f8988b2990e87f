/*
 * A layer is a collection model that adds no members, so all provider wiring and child lookup come
 * from CollectionModel.
 */
using SellaNex.Events;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel.Attributes;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Presentation.Model.CollectionItemProviders;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Interfaces;
using SellaNex.Presentation.Model.ModelListeners;
using SellaNex.Presentation.Model.Properties;
using SellaNex.SystemCore;
using SellaNex.ServicesLocator;

namespace SellaNex.Presentation.Model.Visuals
{
	public class LayerModel : CollectionModel
    {

        /// <summary>
        /// The base constructor runs first and already installs an empty Providers collection with
        /// its handlers attached.
        /// </summary>
        public LayerModel()
        {
			
		}
    }
}
