/*
 * Keeps a registry of resolvable view models, each under a string key, and holds a reference on
 * every entry until it is removed or the library is disposed. ExternalAssetVM and ResolvableVM
 * entries are also tracked by their NameChanged event, so a rename moves the entry to the new name
 * as its key. Lookups hand out the wrapped DomainComponent rather than the view model. Two
 * resolver methods use the name of a property value model's composite as the key: one evaluates
 * the property path once through the binding service, and the other creates a live binding on the
 * registered view model or, when no entry matches, a mapping observer. Dispose undoes every
 * subscription and reference.
 */
using SellaNex.Assets.Assets;
using SellaNex.Assets.Bindings.Services;
using SellaNex.Assets.Composites;
using SellaNex.Assets.Contracts;
using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Properties;
using SellaNex.Presentation.Model.Services.Bindings;
using SellaNex.Presentation.Services;
using SellaNex.Presentation.ViewModel.Mapping;
using SellaNex.Presentation.ViewModel.Visuals.Contract;
using SellaNex.Presentation.ViewModel.Visuals.ExternalAsset;
using SellaNex.Presentation.Visuals.Common;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore;
using System.Collections.Generic;

namespace SellaNex.Presentation.Librairies
{
    /// <summary>
    /// This library is registered as a player service and contains all the available domain component for the player
    /// </summary>
    public class PlayerDomainComponentsLibrary : IFWDisposableObject, IPlayerDomainComponentsLibrary
    {
        //#region Members

        public static string s_strSCHEME_PLAYER = "player";
        public static string s_strHOST = "contracts";

        /// <summary>
        /// Keys start as the key passed to AddDomainComponent and are replaced by the new name
        /// after a rename; the field is set to null by Dispose.
        /// </summary>
        protected Dictionary<string, IFWResolvableVM> m_dicDomainComponentsByKey;

        //#endregion Members

        //#region Constructor

        public PlayerDomainComponentsLibrary()
        {
            m_dicDomainComponentsByKey = new Dictionary<string, IFWResolvableVM>();
        }

        //#endregion Constructor

        //#region IIFWServicesClient Members

        public IIFWServicesLocator ServicesLocator
        {
            protected get;
            set;
        }

        #region callbacks

        /// <summary>
        /// Moves an entry to its new name. Remove on an absent old name does nothing. Example: a
        /// component under "Menu" renamed to "Home" ends up only under "Home". If "Home" already
        /// holds another component, that one stays, and the renamed component leaves the dictionary
        /// while keeping its reference and its subscription.
        /// </summary>
        protected void OnResolvableNameChanged(object sender, IFWPropertyChangedEventArgs<string> args)
        {
            m_dicDomainComponentsByKey.Remove(args.OldValue);
            if (!m_dicDomainComponentsByKey.ContainsKey(args.NewValue))
            {
                m_dicDomainComponentsByKey[args.NewValue] = (sender as IFWResolvableVM);
            }
        }

        #endregion

        //#endregion IIFWServicesClient

        //#region IPlayerDomainComponentsLibrary Members

        public List<IFWResolvableVM> ListAvailableDomainComponents()
        {
            if (null == m_dicDomainComponentsByKey)
            {
                return null;
            }

            // Returns a copy, so callers cannot change the registry through it; after Dispose the
            // result is null.
            return new List<IFWResolvableVM>(m_dicDomainComponentsByKey.Values);
        }

        public void AddDomainComponent(string strDomainComponentKey, IFWResolvableVM refResolvableComponent)
        {
            // The duplicate check runs before any change, so the existing entry, its subscription
            // and its reference stay untouched when this throws.
            if (m_dicDomainComponentsByKey.ContainsKey(strDomainComponentKey))
            {
                throw new System.InvalidOperationException("The domain component " + strDomainComponentKey + " already exists in player domain components collection");
            }
            m_dicDomainComponentsByKey.Add(strDomainComponentKey, refResolvableComponent);
            // ExternalAssetVM is tested first, so an object that matches both types is subscribed
            // only once. Other resolvables are stored without rename tracking.
            if (refResolvableComponent is ExternalAssetVM)
            {
                (refResolvableComponent as ExternalAssetVM).NameChanged += OnResolvableNameChanged;
            }
            else if (refResolvableComponent is ResolvableVM)
            {
                (refResolvableComponent as ResolvableVM).NameChanged += OnResolvableNameChanged;
            }


            // This reference is released by exactly one of RemoveDomainComponent or Dispose.
            refResolvableComponent.AddReference();
        }

        public bool RemoveDomainComponent(string strKey)
        {
            // An unknown key returns false with no side effects.
            if (!m_dicDomainComponentsByKey.ContainsKey(strKey))
            {
                return false;
            }

            IFWResolvableVM refAssetToRemove = m_dicDomainComponentsByKey[strKey];
            if (refAssetToRemove is ExternalAssetVM)
            {
                (refAssetToRemove as ExternalAssetVM).NameChanged -= OnResolvableNameChanged;
            }
            else if (refAssetToRemove is ResolvableVM)
            {
                (refAssetToRemove as ResolvableVM).NameChanged -= OnResolvableNameChanged;
            }
            // The handler is detached and the reference released before the entry is dropped; the
            // return value is then the result of Remove, which is true here.
            refAssetToRemove.RemoveReference();

            return m_dicDomainComponentsByKey.Remove(strKey);
        }

        public IIFWContract GetDomainComponent(string strDomainComponentKey)
        {
            if (m_dicDomainComponentsByKey.ContainsKey(strDomainComponentKey))
            {
                // Callers get the wrapped contract rather than the view model; an unknown key
                // yields null.
                return m_dicDomainComponentsByKey[strDomainComponentKey].DomainComponent;
            }
            return null;
        }

        /// <summary>
        /// Evaluates the property once and does not keep a binding. The method returns null when
        /// the composite, the services locator or the binding service is missing. If the composite
        /// name is not a key, the data source stays null and evaluation still runs against an
        /// absolute source.
        /// </summary>
        public object GetValueFromFullDomainComponentPropertyPath(IExternalCompositePropertyValueModel refCompositePropertyValueModel, IIFWComposite refCompositeContext)
        {
            object refDataSource = null;
            CompositeModel refComposite = refCompositePropertyValueModel.GetComposite();
            if (refComposite == null)
                return null;

            if (refCompositePropertyValueModel.ServicesLocator == null)
                return null;

            if (!refCompositePropertyValueModel.ServicesLocator.HasServiceForInterface<IIFWBindingService>())
                return null;

            if (m_dicDomainComponentsByKey.ContainsKey(refComposite.Name))
            {
                refDataSource = m_dicDomainComponentsByKey[refComposite.Name].DomainComponent;
            }

            string strPropertyPath = refCompositePropertyValueModel.PropertyPath;
            // The `as` cast passes null when the model is not a PropertyValueModel.
            var refBindingInfos = new PlayerBindingInfos(refCompositePropertyValueModel as PropertyValueModel, refDataSource, strPropertyPath, null, null, IFWBindingSourceType.AbsoluteSource, refCompositeContext);

            return refCompositePropertyValueModel.ServicesLocator.Resolve<IIFWBindingService>().EvaluateBinding(refBindingInfos);
        }

        /// <summary>
        /// Creates a live binding from the registered view model to the target property, or a
        /// mapping observer when the composite's name is not registered; in the observer case the
        /// method returns null.
        /// </summary>
        public object BindValueToFullDomainComponentPropertyPath(IExternalCompositePropertyValueModel refCompositePropertyValueModel, object refTargetObject, string strTargetPropertyPath, IIFWComposite refTargetedComposite)
        {
            object refDataSource = null;
            CompositeModel refComposite = refCompositePropertyValueModel.GetComposite();
            if (refComposite == null)
                return null;

            if (m_dicDomainComponentsByKey.ContainsKey(refComposite.Name))
            {
                // Unlike GetValueFromFullDomainComponentPropertyPath, the source here is the view
                // model itself, so the path is routed through its DomainComponent property.
                refDataSource = m_dicDomainComponentsByKey[refComposite.Name];

                string strPropertyPath = refCompositePropertyValueModel.PropertyPath;
                // Example: "Price" becomes "DomainComponent\Price", while "DomainComponent\Price"
                // is kept unchanged. Any path that merely begins with that text is also left as it
                // is.
                if (!strPropertyPath.StartsWith("DomainComponent"))
                {
                    strPropertyPath = "DomainComponent" + @"\" + strPropertyPath;
                }
                return PresentationHelper.CreateBinding(refCompositePropertyValueModel as PropertyValueModel, refDataSource, strPropertyPath, refTargetObject, strTargetPropertyPath, refTargetedComposite);
            }
            else
            {
                ModelVMCompositeMappingServiceHelper.CreateMappingObserver(refCompositePropertyValueModel as ExternalAssetPropertyValueModel, refTargetObject, strTargetPropertyPath, refTargetedComposite);
                return null;
            }
        }


        //#endregion

        //#region IFWDisposableObject Members

        public override void Dispose()
        {
            // Clears the services locator, then detaches every handler and releases every
            // reference held since AddDomainComponent. Clearing the dictionary and setting it to
            // null makes ListAvailableDomainComponents return null afterwards.
            base.Dispose();

            this.ServicesLocator = null;

            if (null != m_dicDomainComponentsByKey)
            {
                //The only references it has is on the Resolvables
                foreach (IFWResolvableVM resolvable in m_dicDomainComponentsByKey.Values)
                {
                    if (resolvable is ExternalAssetVM)
                    {
                        (resolvable as ExternalAssetVM).NameChanged -= OnResolvableNameChanged;
                    }
                    else if (resolvable is ResolvableVM)
                    {
                        (resolvable as ResolvableVM).NameChanged -= OnResolvableNameChanged;
                    }
                    resolvable.RemoveReference();
                }
                m_dicDomainComponentsByKey.Clear();
                m_dicDomainComponentsByKey = null;
            }
        }

        //#endregion IFWDisposableObject Members
    }
}
