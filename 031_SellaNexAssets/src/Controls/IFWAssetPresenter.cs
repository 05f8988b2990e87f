/*
 * A templated WPF control that connects an asset view model to its `PART_AssetControl` child. It
 * forwards the `Uri`, templates, contract, services locator and container view model from its
 * dependency properties to them. Each property change passes through a static callback into a
 * virtual instance handler. The services locator is the trigger for most setup: it creates the
 * default container and, if needed, the view model, then resolves the contract and pushes
 * everything to the child. The view model, the template and the container are reference-counted
 * with `AddReference`/`RemoveReference` as they are assigned and replaced. `Dispose`, run on
 * `Unloaded` by default, releases them.
 */
using SellaNex.Assets.Assets;
using SellaNex.Assets.Containers.Families;
using SellaNex.Assets.Containers.Variations;
using SellaNex.Assets.Infos;
using SellaNex.Assets.Services;
using SellaNex.Assets.Templates;
using SellaNex.Assets.Templates.Asset;
using SellaNex.Helpers;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.ServicesLocator.Interfaces.Logger;
using SellaNex.SystemCore;
using System;
using System.Windows;
using System.Windows.Controls;

namespace SellaNex.Assets.Controls
{
    /// <summary>
    /// `OnApplyTemplate` looks the child up by this name with `as`. A missing part, or one of
    /// another type, leaves the field null, and every push to the child is then skipped.
    /// </summary>
    [TemplatePart(Name = "PART_AssetControl", Type = typeof(IFWAssetControl))]
    public class IFWAssetPresenter : Control, IIFWServicesClient, IDisposable
    {        
        #region Uri

        #region Fields

        public static readonly DependencyProperty UriProperty =
            DependencyProperty.Register("Uri", typeof(Uri), typeof(IFWAssetPresenter),
            new FrameworkPropertyMetadata(null, new PropertyChangedCallback(OnUriChanged)));

        #endregion

        #region Properties

        public Uri Uri
        {
            get { return (Uri)GetValue(UriProperty); }
            set { SetValue(UriProperty, value); }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Every static callback in this class follows this pattern. It casts the sender and takes
        /// the old value from the event args. It reads the new value through the property getter,
        /// which returns the effective value after any coercion.
        /// </summary>
        private static void OnUriChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWAssetPresenter pTypedSender = (IFWAssetPresenter)d;
            Uri pOldValue = (Uri)e.OldValue;
            Uri pNewValue = pTypedSender.Uri;
            pTypedSender.OnUriChanged(pOldValue, pNewValue);
        }

        protected virtual void OnUriChanged(Uri oldUri, Uri newUri)
        {
            // Without a view model, the new `Uri` stays only in the property. It is copied later,
            // when a view model is assigned or the first services locator arrives.
            if (ViewModel != null) { ViewModel.Uri = newUri; }
        }

        #endregion

        #endregion

        #region ViewModel

        #region Fields

        public static readonly DependencyProperty ViewModelProperty =
            DependencyProperty.Register("ViewModel", typeof(IFWAssetVM), typeof(IFWAssetPresenter),
            new FrameworkPropertyMetadata(null, new PropertyChangedCallback(OnViewModelChanged)));

        #endregion

        #region Properties

        public IFWAssetVM ViewModel
        {
            get { return (IFWAssetVM)GetValue(ViewModelProperty); }
            set { SetValue(ViewModelProperty, value); }
        }

        #endregion

        #region Methods

        private static void OnViewModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWAssetPresenter pTypedSender = (IFWAssetPresenter)d;
            IFWAssetVM pOldValue = (IFWAssetVM)e.OldValue;
            IFWAssetVM pNewValue = pTypedSender.ViewModel;
            pTypedSender.OnViewModelChanged(pOldValue, pNewValue);
        }

        /// <summary>
        /// The presenter releases its reference on the outgoing view model and takes one on the
        /// incoming one. The incoming view model gets the current `Uri` and `AssetTemplate`; a
        /// missing templates collection is created first with this presenter's locator.
        /// </summary>
        protected virtual void OnViewModelChanged(IFWAssetVM oldViewModel, IFWAssetVM newViewModel)
        {
            if (oldViewModel != null)
            {
                oldViewModel.RemoveReference();
            }
            
            if (newViewModel != null)
            {
                newViewModel.AddReference();
                newViewModel.Uri = Uri;

                if (AssetTemplate != null)
                {
                    if (newViewModel.Templates == null) { newViewModel.Templates = new IFWTemplatesCollection() { ServicesLocator = this.ServicesLocator }; }
                    newViewModel.Templates.AddTemplate(AssetTemplate);
                }
                
                // A view model that brings its own container wins. Assigning it here runs
                // `OnContainerInterfaceChanged`, which releases the previous container and
                // references this one.
                if (newViewModel.ContainerInterface != null)
                {
                    ContainerInterface = newViewModel.ContainerInterface;
                }

                // Runs even when the container was not adopted. The presenter's container reaches
                // the view model only through this call, and only if the child already exists.
                UpdatePARTViewModel();
            }
        }
        #endregion

        #endregion

        #region AssetTemplate

        #region Fields

        public static readonly DependencyProperty AssetTemplateProperty =
            DependencyProperty.Register("AssetTemplate", typeof(IFWAssetTemplate), typeof(IFWAssetPresenter),
            new FrameworkPropertyMetadata(null, new PropertyChangedCallback(OnAssetTemplateChanged)));

        #endregion

        #region Properties

        public IFWAssetTemplate AssetTemplate
        {
            get { return (IFWAssetTemplate)GetValue(AssetTemplateProperty); }
            set { SetValue(AssetTemplateProperty, value); }
        }

        #endregion

        #region Methods

        private static void OnAssetTemplateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWAssetPresenter pTypedSender = (IFWAssetPresenter)d;
            IFWAssetTemplate pOldValue = (IFWAssetTemplate)e.OldValue;
            IFWAssetTemplate pNewValue = pTypedSender.AssetTemplate;
            pTypedSender.OnAssetTemplateChanged(pOldValue, pNewValue);
        }

        /// <summary>
        /// Moves the presenter's reference and the view model's template registration from the old
        /// template to the new one. A null on either side skips that half.
        /// </summary>
        protected virtual void OnAssetTemplateChanged(IFWAssetTemplate oldAssetTemplate, IFWAssetTemplate newAssetTemplate)
        {
            if (oldAssetTemplate != null)
            {
                if (ViewModel != null && ViewModel.Templates != null)
                {
                    ViewModel.Templates.RemoveTemplate(oldAssetTemplate);
                }

                oldAssetTemplate.RemoveReference();
            }

            if (newAssetTemplate != null)
            {
                newAssetTemplate.AddReference();

                if (ViewModel != null)
                {
                    if (ViewModel.Templates == null) { ViewModel.Templates = new IFWTemplatesCollection() { ServicesLocator = this.ServicesLocator}; }
                    ViewModel.Templates.AddTemplate(newAssetTemplate);
                }
            }
        }

        #endregion

        #endregion

        #region Contract

        #region Fields

        /// <summary>
        /// Holds the name of a contract. `UpdateContractInfos` resolves it through
        /// `IIFWContractsLibrary` into the view model's `Contract` type.
        /// </summary>
        public static readonly DependencyProperty ContractTypeProperty =
            DependencyProperty.Register("ContractType", typeof(string), typeof(IFWAssetPresenter),
            new FrameworkPropertyMetadata(null, new PropertyChangedCallback(OnContractTypeChanged)));

        #endregion

        #region Properties

        public string ContractType
        {
            get { return (string)GetValue(ContractTypeProperty); }
            set { SetValue(ContractTypeProperty, value); }
        }
        #endregion

        #region Methods

        private static void OnContractTypeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWAssetPresenter pTypedSender = (IFWAssetPresenter)d;
            string pOldValue = (string)e.OldValue;
            string pNewValue = pTypedSender.ContractType;
            pTypedSender.OnContractTypeChanged(pOldValue, pNewValue);
        }

        /// <summary>
        /// Both arguments are ignored; the contract is recomputed from the current properties.
        /// </summary>
        protected virtual void OnContractTypeChanged(string oldContractType, string newContractType)
        {
            UpdateContractInfos();
        }

        #endregion

        #endregion

        #region ServicesLocator

        #region Fields
        
        public static readonly DependencyProperty ServicesLocatorProperty =
            DependencyProperty.Register("ServicesLocator", typeof(IIFWServicesLocator), typeof(IFWAssetPresenter),
            new FrameworkPropertyMetadata(null, new PropertyChangedCallback(OnServicesLocatorChanged)));
    
        #endregion

        #region Properties
        
        public IIFWServicesLocator ServicesLocator
        {
            get { return (IIFWServicesLocator)GetValue(ServicesLocatorProperty); }
            set { SetValue(ServicesLocatorProperty, value); }
        }
        #endregion

        #region Methods

        private static void OnServicesLocatorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWAssetPresenter pTypedSender = (IFWAssetPresenter)d;
            IIFWServicesLocator pOldValue = (IIFWServicesLocator)e.OldValue;
            IIFWServicesLocator pNewValue = pTypedSender.ServicesLocator;
            pTypedSender.OnServicesLocatorChanged(pOldValue, pNewValue);
        }

        /// <summary>
        /// A null locator changes nothing, so the previous state stays in place. The first non-null
        /// locator does the real setup. It creates the default container, which the constructor
        /// could not do without a locator. It hands the locator to the child and the view model,
        /// resolves the contract and copies the pending `Uri`.
        /// </summary>
        protected virtual void OnServicesLocatorChanged(IIFWServicesLocator oldServicesLocator, IIFWServicesLocator newServicesLocator)
        {
            if (newServicesLocator != null)
            {
                if (ContainerInterface == null)
                {
                    ContainerInterface = GetDefaultContainerInterface();
                }

                if (m_refPARTAssetControl != null)
                {
                    m_refPARTAssetControl.ServicesLocator = newServicesLocator;
                }

                if (ViewModel != null)
                {
                    ViewModel.ServicesLocator = newServicesLocator;
                }
                else
                {
                    // Assigning `ViewModel` runs `OnViewModelChanged` synchronously. That adds the
                    // reference, copies `Uri` and the template, and already calls
                    // `UpdatePARTViewModel` once.
                    ViewModel = new IFWAssetVM(ServicesLocator);
                }

                UpdateContractInfos();

                // Done only on the first locator assignment, when the old locator is null;
                // swapping one locator for another leaves the view model's `Uri` alone.
                if (oldServicesLocator == null && ViewModel != null)
                {
                    ViewModel.Uri = Uri;
                }

                UpdatePARTViewModel();
            }
        }

        #endregion

        #endregion

        #region ContainerInterface

        #region Fields
        /// <summary>
        /// The coerce callback runs before the change callback. A null that is coerced to a new
        /// default therefore reaches `OnContainerInterfaceChanged` as that default, which then gets
        /// referenced.
        /// </summary>
        public static readonly DependencyProperty ContainerInterfaceProperty =
            DependencyProperty.Register("ContainerInterface", typeof(Containers.IFWContainerVM), typeof(IFWAssetPresenter),
            new FrameworkPropertyMetadata(null, new PropertyChangedCallback(OnContainerInterfaceChanged), new CoerceValueCallback(CoerceContainerInterface)));
        #endregion

        #region Properties

        public Containers.IFWContainerVM ContainerInterface
        {
            get { return (Containers.IFWContainerVM)GetValue(ContainerInterfaceProperty); }
            set { SetValue(ContainerInterfaceProperty, value); }
        }
        #endregion

        #region Methods

        private static void OnContainerInterfaceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWAssetPresenter pTypedSender = (IFWAssetPresenter)d;
            Containers.IFWContainerVM pOldValue = (Containers.IFWContainerVM)e.OldValue;
            Containers.IFWContainerVM pNewValue = pTypedSender.ContainerInterface;
            pTypedSender.OnContainerInterfaceChanged(pOldValue, pNewValue);
        }

        /// <summary>
        /// The presenter holds one reference on whichever container is current. The view model is
        /// kept in step only when a container is set, not when it is cleared.
        /// </summary>
        protected virtual void OnContainerInterfaceChanged(Containers.IFWContainerVM oldContainerInterface, Containers.IFWContainerVM newContainerInterface)
        {
            if (oldContainerInterface != null)
            {
                oldContainerInterface.RemoveReference();
            }

            if (newContainerInterface != null)
            {
                newContainerInterface.AddReference();

                if (ViewModel != null)
                {
                    ViewModel.ContainerInterface = newContainerInterface;
                }
            }
        }

        /// <summary>
        /// Null is coerced to the default container, so setting null yields a fresh default
        /// whenever the containers library is available, and null otherwise; Dispose keeps null.
        /// </summary>
        private static object CoerceContainerInterface(DependencyObject d, object value)
        {
            IFWAssetPresenter pTypedSender = (IFWAssetPresenter)d;
            if (pTypedSender.m_bIsDisposing)
            {
                return value;
            }
            return (Containers.IFWContainerVM)value ?? (pTypedSender.GetDefaultContainerInterface());
        }

        #endregion
  
        #endregion        

        #region Disposing option

        #region Fields
        /// <summary>
        /// Defaults to true, so the presenter releases everything when it leaves the visual tree.
        /// With false, nothing is released on `Unloaded`, and the owner must call `Dispose`.
        /// </summary>
        public static readonly DependencyProperty IsDisposingOnUnloadedProperty =
            DependencyProperty.Register("IsDisposingOnUnloaded", typeof(bool), typeof(IFWAssetPresenter),
            new FrameworkPropertyMetadata(true));
        #endregion

        #region Properties

        public bool IsDisposingOnUnloaded
        {
            get { return (bool)GetValue(IsDisposingOnUnloadedProperty); }
            set { SetValue(IsDisposingOnUnloadedProperty, value); }
        }
        #endregion

        #endregion

        #region Constructor

        /// <summary>
        /// `ServicesLocator` is still null here, so this call and the coercion both yield null. The
        /// real default container is created in `OnServicesLocatorChanged`.
        /// </summary>
        public IFWAssetPresenter()
        {
            ContainerInterface = GetDefaultContainerInterface();
            Unloaded += OnUnloaded;
        }

        /// <summary>
        /// `Dispose` detaches this handler, so a later unload of the same instance does not dispose
        /// it again.
        /// </summary>
        protected virtual void OnUnloaded(Object sender, RoutedEventArgs e)
        {
            if (IsDisposingOnUnloaded)
            {
                Dispose();
            }
        }
        #endregion

        #region Control overrides

        /// <summary>
        /// A re-applied template replaces the child. The old child is disposed before the new one
        /// is looked up, and the new child then gets the current locator, view model and container.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            CleanUpAssetControl();
            m_refPARTAssetControl = GetTemplateChild("PART_AssetControl") as IFWAssetControl;

            UpdatePARTViewModel();
        }
        
        #endregion

        #region Default values

        /// <summary>
        /// Builds the default container. It takes the infos of the default family and variation,
        /// asks the containers library for matching interface infos, creates the view model and
        /// sets `OneContent`. It returns null when there is no locator or the library service is
        /// missing, so callers and the coercion must accept null.
        /// </summary>
        protected virtual Containers.IFWContainerVM GetDefaultContainerInterface()
        {
            if (ServicesLocator != null && ServicesLocator.HasService<Services.IIFWContainersLibrary>())
            {
                IFWContainerFamilyInfos pContainerFamilyInfos = IFWContainerFamilyInfos.GetInfosForType(typeof(Containers.Families.IIFWDefaultContainerFamily));

                IFWContainerVariationInfos pContainerVariationInfos = IFWContainerVariationInfos.GetInfosForType(typeof(Containers.Variations.IIFWDefaultContainerVariation));

                IFWContainerInterfaceInfos pContainerInterfaceInfos =
                    (ServicesLocator.Resolve<Services.IIFWContainersLibrary>().GetContainerInterfaceInfos(pContainerFamilyInfos, pContainerVariationInfos, true));

                Containers.IFWContainerVM pTmpContainerVM = ServicesLocator.Resolve<Services.IIFWContainersLibrary>().CreateContainerInterface(pContainerInterfaceInfos);

                pTmpContainerVM.ContainerContentRelation = Containers.ContainerContentRelations.OneContent;

                return pTmpContainerVM;
            }
            else
            {
                return null;
            }
        }

        #endregion

        #region Controls

        /// <summary>
        /// Null until a template providing `PART_AssetControl` is applied, and again after
        /// `CleanUpAssetControl`.
        /// </summary>
        protected IFWAssetControl m_refPARTAssetControl;
        /// <summary>
        /// True only while `Dispose` clears the container, so that the coercion lets null through
        /// instead of creating a new default.
        /// </summary>
        private bool m_bIsDisposing;
        #endregion
        #region Methods

        /// <summary>
        /// Results: with no view model nothing happens. An empty `ContractType`, a missing locator
        /// or an unknown contract name each give a null `Contract`; an unknown name also logs a
        /// medium-priority warning with the presenter's `Name`. A known name gives the contract's
        /// `Type`. It runs only when `ContractType` or the locator changes, not when a view model
        /// is assigned directly.
        /// </summary>
        protected void UpdateContractInfos()
        {
            if (ViewModel != null)
            {
                if (string.IsNullOrEmpty(ContractType))
                {
                    ViewModel.Contract = null;
                }
                else 
                {
                    if (ServicesLocator != null)
                    {
                        IFWContractInfos pContractInfos = ServicesLocator.Resolve<IIFWContractsLibrary>().GetInfos(ContractType);

                        if (pContractInfos != null)
                        {
                            ViewModel.Contract = pContractInfos.Type;
                        }
                        else
                        {
                            IFWLoggerHelper.WriteWarningEntry(
                                ServicesLocator,
                                "[IFWAssetPresenter] The contract type '" + ContractType + "' can't be found for the asset presenter '" + this.Name + "'.",
                                IFWLogPriority.Medium
                            );
                            ViewModel.Contract = null;
                        }
                    }
                    else
                    {
                        ViewModel.Contract = null;
                    }
                }
            }
        }

        /// <summary>
        /// Sets the locator on the child before the view model, so the child already has it when
        /// its view model changes. Does nothing before the template is applied.
        /// </summary>
        protected void UpdatePARTViewModel()
        {
            if (m_refPARTAssetControl != null)
            {
                m_refPARTAssetControl.ServicesLocator = ServicesLocator;

                m_refPARTAssetControl.ViewModel = ViewModel;
                if (ViewModel != null)
                {
                    ViewModel.ContainerInterface = ContainerInterface;
                }
            }
        }

        /// <summary>
        /// Disposes the child and drops the field. Both `OnApplyTemplate` and `Dispose` call it
        /// before touching the template part again.
        /// </summary>
        protected virtual void CleanUpAssetControl()
        {
            if (m_refPARTAssetControl != null)
            {
                m_refPARTAssetControl.Dispose();
                m_refPARTAssetControl = null;
            }
        }
        #endregion

        #region IIFWDisposable

        /// <summary>
        /// The order matters: the child is disposed first, then template, container and view model
        /// are cleared so their reference-count callbacks run. Clearing the container leaves it
        /// null rather than coercing it to a new default.
        /// </summary>
        public virtual void Dispose()
        {
            // Detached first, so an `Unloaded` raised while tearing down cannot re-enter
            // `Dispose`.
            Unloaded -= OnUnloaded;

            CleanUpAssetControl();

            // Cleared while `ViewModel` is still set, so `OnAssetTemplateChanged` can remove the
            // template from the view model's collection before the view model is released.
            AssetTemplate = null;
            m_bIsDisposing = true;
            ContainerInterface = null;
            m_bIsDisposing = false;
            ViewModel = null;
        }
        #endregion
   }
}
