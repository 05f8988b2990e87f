/*
 * Gives URI value models the player runtime status service. Whenever the services locator changes,
 * it resolves IIFWRuntimeService and keeps it only if it also implements
 * IPlayerRuntimeStatusService. Replacing the service calls a virtual hook, which subclasses use to
 * move event subscriptions and rebuild Data. Unreferencing clears the service first.
 */
using SellaNex.Presentation.Common.Services;
using SellaNex.Presentation.Model.Properties;
using SellaNex.ServicesLocator.Interfaces;
using System.Windows.Markup;
using SellaNex.MVVM.ViewModel.TreeViewModel.Attributes;

namespace SellaNex.Presentation.Model.Uris
{
    public abstract class UriValueModel : PropertyValueModel
    {
        #region PlayerRuntimeStatusService property

        /// <summary>
        /// Null until a services locator that offers a matching runtime service is set.
        /// </summary>
        protected IPlayerRuntimeStatusService m_refPlayerRuntimeStatusService = null;

        protected IPlayerRuntimeStatusService PlayerRuntimeStatusService
        {
            get { return m_refPlayerRuntimeStatusService; }
            set
            {
                IPlayerRuntimeStatusService refOldValue = m_refPlayerRuntimeStatusService;
                // Only a real change reaches the hook. The constructor's null assignment on an
                // already null field therefore calls no subclass code.
                if (m_refPlayerRuntimeStatusService != value)
                {
                    m_refPlayerRuntimeStatusService = value;
                    HandlePlayerRuntimeStatusServiceChanged(refOldValue, m_refPlayerRuntimeStatusService);
                }
            }
        }

        #endregion

        #region Constructors

        public UriValueModel()
        {
            //
            // Constructor initialization
            //

            PlayerRuntimeStatusService = null;
        }

        #endregion

        /// <summary>
        /// Empty by default. It receives the old and new service, either of which may be null.
        /// </summary>
        protected virtual void HandlePlayerRuntimeStatusServiceChanged(IPlayerRuntimeStatusService refOldValue, IPlayerRuntimeStatusService refNewValue)
        {
        }

        protected override void OnServicesLocatorChanged(IIFWServicesLocator oldServicesLocator, IIFWServicesLocator newServicesLocator)
        {
            base.OnServicesLocatorChanged(oldServicesLocator, newServicesLocator);

            // Stays null when the locator is null or lacks the service. The service is then
            // cleared.
            IPlayerRuntimeStatusService _dRuntimeStatusService = null;

            // get the player runtime service.
            if (newServicesLocator != null && newServicesLocator.HasService<IIFWRuntimeService>())
            {
                // The as cast yields null when the resolved runtime service is not a player status
                // service.
                _dRuntimeStatusService = newServicesLocator.Resolve<IIFWRuntimeService>() as IPlayerRuntimeStatusService;
            }

            PlayerRuntimeStatusService = _dRuntimeStatusService;
        }

        protected override void FillPropertiesFrom(object refObj, IIFWServicesLocator refServicesLocator)
        {
            base.FillPropertiesFrom(refObj, refServicesLocator);
        }

        public override void RequestUnreferenceModel(IIFWServicesLocator refServicesLocator = null)
        {
            //
            // Initiate unreference process.
            //

            PlayerRuntimeStatusService = null;

            base.RequestUnreferenceModel(refServicesLocator);
        }
    }
}
