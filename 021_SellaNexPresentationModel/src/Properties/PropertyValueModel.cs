using System;
using SellaNex.Assets.Bindings.Services;
using SellaNex.Attributes;
using SellaNex.Helpers;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Services.Bindings;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Presentation.Model.Properties
{
    /// <summary>
    /// Base model definition for future implementation of differents kind of property values
    /// </summary>
    [IFWTerminalTreeViewModel]
    public abstract class PropertyValueModel : AbstractModel
    {
        #region Main implementations
        /// <summary>
        ///  Event launch when an Obsolete Property Value Notified
        /// </summary>
        public static IFWTreeEvent ObsoleteValueNotifiedTreeEvent = new IFWTreeEvent("ObsoleteValueNotified",
                                                                                      IFWRoutingMode.Bubbling);
        /// <summary>
        /// Event launch when the DataChanged of the PropertyValueModel is modified
        /// </summary>
        public static IFWTreeEvent DataChangedTreeEvent = new IFWTreeEvent("DataChanged",
                                                                                  IFWRoutingMode.Bubbling);

        #endregion
        /// <summary>
        /// Derived types supply the actual value; DataChanged reports it and raises the change
        /// notification for this property.
        /// </summary>
        public abstract object Data { get; }
        /// <summary>
        /// Launch a notification "ObsoleteValueNotified"
        /// </summary>
        public event IFWTreeEventHandler<IFWTreeEventArgs<PropertyValueModel>> ObsoleteValueNotified
        {
            add { AddTreeEventHandler(ObsoleteValueNotifiedTreeEvent, value); }
            remove { RemoveTreeEventHandler(ObsoleteValueNotifiedTreeEvent, value); }
        }
        /// <summary>
        /// Raises the event ObsoleteValueNotified
        /// </summary>
        /// <param name="refObsoletePropertyValueModel">Obsolete PropertyValue Model which must be notified.</param>
        protected void RaiseObsoleteValueNotified(PropertyValueModel refObsoletePropertyValueModel)
        {
            RaiseEvent(new IFWTreeEventArgs<PropertyValueModel>(ObsoleteValueNotifiedTreeEvent, this, refObsoletePropertyValueModel));
        }

        /// <summary>
        /// Launch a notification "DataChanged"
        /// </summary>
        public event IFWTreeEventHandler<IFWTreeEventArgs<Object>> DataChanged
        {
            add { AddTreeEventHandler(DataChangedTreeEvent, value); }
            remove { RemoveTreeEventHandler(DataChangedTreeEvent, value); }
        }
        /// <summary>
        /// Raises the event DataChanged
        /// </summary>
        protected void RaiseDataChanged()
        {
            // Notifies direct bindings on Data first, then bubbles the new value through the tree
            // for ancestors.
            NotifyPropertyChanged("Data");
            RaiseEvent(new IFWTreeEventArgs<Object>(DataChangedTreeEvent, this, Data));
        }

        /// <summary>
        /// When the model is unreferenced, any player binding that points at this value is removed
        /// first, so no binding is left targeting a discarded model.
        /// </summary>
        public override void RequestUnreferenceModel(IIFWServicesLocator refServicesLocator = null)
        {
            // Check parameter value
            IIFWServicesLocator refCurrentServicesLocator = refServicesLocator ?? ServicesLocator;

            // With no locator or no binding service, the binding step is skipped and only the base
            // unreferencing runs.
            if (refCurrentServicesLocator != null && refCurrentServicesLocator.HasService<IIFWBindingService>())
            {
                // Cast binding service interface in specific player binding service interface
                var refPlayerBindingService = refCurrentServicesLocator.Resolve<IIFWBindingService>() as IPlayerBindingService;
                // When the binding service does not implement the player interface, the error is
                // logged and the method returns early, so base unreferencing is also skipped.
                if (refPlayerBindingService == null)
                {
                    IFWLoggerHelper.WriteErrorEntry(refServicesLocator, "You must add IPlayerBindingService in ServicesLocator to remove binding on property value model.");
                    return;
                }

                // Get player binding information (media which binds his property value Model)
                PlayerBindingInfos refBindingInfos = refPlayerBindingService.GetBindingInfosByPropertyValueModel(this);

                // If a binded information has been found, delete this binding from the binding service
                if (refBindingInfos != null)
                    refPlayerBindingService.RemoveBinding(refBindingInfos);
            }

            // Runs after the binding removal, so the binding service can still resolve this model
            // while looking up its binding.
            base.RequestUnreferenceModel(refServicesLocator);
        }
    }
}
