using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using SellaNex.Assets.AssetViews;
using SellaNex.Assets.Containers;
using SellaNex.Assets.Contracts;
using SellaNex.Assets.Controls;
using SellaNex.Assets.Services;
using SellaNex.Collections;
using SellaNex.MVVM.ViewModel;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore;
using Microsoft.Surface.Presentation;

namespace SellaNex.Assets.ViewControls
{
    //////////////////////////////////////////
    /// 
    /// <summary>
    /// Classe abstraite pour les composants visuels relatifs à des objets métiers instanciés dans le contexte d'IFW
    /// capables de manager des informations dans un ItemsControl
    /// </summary>
    /// 
    /// Description:
    /// 
    /// Hérite de IFWAbstractAssetViewControl<T,U>
    /// - T : Type d'interface abstraite liée qui doit intégrer IFWCollectionAssetViewVM<U, V>. C'est le type que devrait aussi
    ///   posséder le VM associé, ou une classe dérivée.
    /// - U : Type du contrat à encapsuler
    ///
    /// 
    /// Possède en plus
    /// - property ContainerViews (liste contenant les vues de ses containers)
    /// 
    /// </summary>
    public abstract class IFWAbstractCollectionAssetViewControl<T, U, V>
        : IFWAbstractAssetViewControl<T, U>,
          IDisposable
        where T : IFWCollectionAssetViewVM<U, V>
        where U : class, IIFWContractsCollection
        where V : Containers.Families.IIFWContainerFamily
    {
        //////////////////////////////////////////////////////////////////////
        /// Constants & Statics
        //////////////////////////////////////////////////////////////////////
        #region DependencyProperty ContainerViews

        private static readonly DependencyPropertyKey ContainerViewsPropertyKey = DependencyProperty
            .RegisterReadOnly(
                "ContainerViews",
                typeof (IFWObservableCollection<IIFWContainerControl>),
                typeof (IFWAbstractCollectionAssetViewControl<T, U, V>),
                new FrameworkPropertyMetadata(null, OnContainerViewsChanged)
                );

        /// <summary>
        /// Template bindings read through this handle. Only SetContainerViews can assign it.
        /// </summary>
        public static readonly DependencyProperty ContainerViewsProperty = ContainerViewsPropertyKey.DependencyProperty;

        #endregion
        
        //////////////////////////////////////////////////////////////////////
        /// Members
        //////////////////////////////////////////////////////////////////////
        #region Fields

        //////////////////////////////////////////////////////////////////////
        /// Containers

        protected IFWSynchronizedCollection<IFWContainerVM, IIFWContainerControl> m_refInternalContainers;
        /// <summary>
        /// Null unless the view model asks to load items before showing them. In that case it wraps
        /// m_refInternalContainers and is the collection actually exposed.
        /// </summary>
        protected IFWDeferredCollection<IIFWContainerControl> m_refDeferredContainers;
        
        #endregion
        
        //////////////////////////////////////////////////////////////////////
        /// Properties
        //////////////////////////////////////////////////////////////////////
        #region Containers - Related Properties ---------------------------------------------------------

        /// <summary>
        /// Gets the ContainerViewss property.
        /// This dependency property indicates the list being used to handle the containers. Bind it in template.
        /// </summary>
        [Category("IFWCollectionRendererView Properties"),
         Description(
             "Gets the ContainerViewss property. This dependency property indicates the list being used to handle the containers. Bind it in template.")]
        public IFWObservableCollection<IIFWContainerControl> ContainerViews
        {
            get { return (IFWObservableCollection<IIFWContainerControl>) GetValue(ContainerViewsProperty); }
        }

        protected void SetContainerViews(IFWObservableCollection<IIFWContainerControl> value)
        {
            SetValue(ContainerViewsPropertyKey, value);
        }

        #endregion

        //////////////////////////////////////////////////////////////////////
        /// Constructors
        //////////////////////////////////////////////////////////////////////
        #region Construction - Destruction

        public IFWAbstractCollectionAssetViewControl()
        {
        }

        #endregion
        
        //////////////////////////////////////////////////////////////////////
        /// Methods
        //////////////////////////////////////////////////////////////////////
        #region Overridden Methods

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // The loading state relies on template parts, so it is updated again once the template
            // exists.
            UpdateLoadingState();
        }

        /// <summary>
        /// Order matters. The collections are rebuilt before the base runs, while TypedInterface
        /// still holds the old interface, so PrepareContainerViews here builds from the previous
        /// view model. The base call then triggers the refresh tied to the domain component.
        /// </summary>
        protected override void OnTypedInterfaceChanged(T refOldValue, T refNewValue)
        {
            if (refOldValue != null)
            {
                // Clean up old interface
                refOldValue.LoadItemsBeforeShowChanged -= OnCollectionViewVMLoadItemsBeforeShowChanged;
            }
            if (refNewValue != null)
            {
                // Setup new interface and provider
                refNewValue.LoadItemsBeforeShowChanged += OnCollectionViewVMLoadItemsBeforeShowChanged;
            }

            // -- Common code
            CleanUpContainerViews();

            // -- Prepare the actual property value
            PrepareContainerViews();

            // -- Legacy behaviors
            base.OnTypedInterfaceChanged(refOldValue, refNewValue);
        }

        /// <summary>
        /// Switching between immediate and deferred loading needs a different collection object, so
        /// the whole set is disposed and rebuilt.
        /// </summary>
        private void OnCollectionViewVMLoadItemsBeforeShowChanged(object sender,
                                                                  IFWPropertyChangedEventArgs<bool> args)
        {
            // -- Common code
            CleanUpContainerViews();

            // -- Prepare the actual property value
            PrepareContainerViews();
        }

        /// <summary>
        /// Both the Synchronized and Desynchronized events only refresh the loading state shown by
        /// the control.
        /// </summary>
        private void OnDeferredContainersDesynchronized(object sender, EventArgs e)
        {
            UpdateLoadingState();
        }

        private void OnDeferredContainersSynchronized(object sender, EventArgs e)
        {
            UpdateLoadingState();
        }

        /// <summary>
        /// The view shows as loading while deferred containers are still being added.
        /// </summary>
        protected override void UpdateLoadingState()
        {
            if (TypedInterface != null && m_refDeferredContainers != null && !m_refDeferredContainers.IsSynchronized)
            {
                TypedInterface.SwitchStateToLoading();
            }
            else
            {
                base.UpdateLoadingState();
            }
        }

        /// <summary>
        /// Méthode earlybound qui sert à déterminer quelle interface est susceptible de déclencher un élément de collection
        /// </summary>
        /// <param name="refSource">Interface à évaluer</param>
        protected virtual bool ContainerCreationEvaluationDelegate(IFWContainerVM refSource)
        {
            // Only view models of family V get a visual. The others are skipped by the
            // synchronized collection.
            return refSource is V;
        }

        /// <summary>
        /// Méthode liée qui s'occupe de fabriquer les ContentControl
        /// </summary>
        /// <param name="refSource">Interface source</param>
        protected virtual IIFWContainerControl CreateContainerForContainerInterface(IFWContainerVM refSource)
        {
            // Creation
            IIFWViewControlsLibrary refLibrary = ServicesLocator.Resolve<IIFWViewControlsLibrary>();
            // Always requested with the "WPF 2D" key. The cast throws if the library returns a
            // control that is not a container control.
            var refResult =
                (IIFWContainerControl)
                refLibrary.CreateViewControl(refSource, "WPF 2D");
            // Setup
            refResult.Interface = refSource;
            // The same view model serves both as the generic interface and as the container
            // interface of the new control.
            refResult.ContainerInterface = refSource;
            refResult.ServicesLocator = ServicesLocator;

            // The hook runs after full setup, so overrides see a control that is already wired.
            HandleContainerCreated(refResult);

            return refResult;
        }

        /// <summary>
        /// Méthode liée qui s'occupe de libérer un container retiré de la liste
        /// </summary>
        /// <param name="refContainerControl">Container à libérer</param>
        protected virtual void FinalizeRemoveContainer(IIFWContainerControl refContainerControl)
        {
            // The hook runs before release, while the control is still usable.
            HandleContainerRemoved(refContainerControl);
            ServicesLocator.Resolve<IIFWViewControlsLibrary>().ReleaseViewControl(refContainerControl);
        }

        protected virtual void HandleContainerCreated(IIFWContainerControl refNewContainer)
        {
        }

        protected virtual void HandleContainerRemoved(IIFWContainerControl refContainer)
        {
        }

        /// <summary>
        /// Precondition: CleanUpContainerViews has run first, since the fields are overwritten
        /// without disposing their old values. With no interface, ContainerViews stays null.
        /// </summary>
        protected void PrepareContainerViews()
        {
            if (TypedInterface != null)
            {
                // -- Prepare the internal synchronized collection
                m_refInternalContainers = new IFWSynchronizedCollection<IFWContainerVM, IIFWContainerControl>(
                    TypedInterface,
                    "ContainerInterfaces",
                    ContainerCreationEvaluationDelegate,
                    CreateContainerForContainerInterface,
                    FinalizeRemoveContainer
                    );
                // -- Check whether items should be loaded before displayed
                if (TypedInterface.LoadItemsBeforeShow)
                {
                    // The deferred wrapper feeds items through the Dispatcher at Input priority,
                    // so the UI can keep handling input while a large set loads.
                    m_refDeferredContainers = new IFWDeferredCollection<IIFWContainerControl>(
                        Dispatcher,
                        m_refInternalContainers,
                        null,
                        DispatcherPriority.Input
                        );
                    m_refDeferredContainers.Synchronized += OnDeferredContainersSynchronized;
                    m_refDeferredContainers.Desynchronized += OnDeferredContainersDesynchronized;
                    // The deferred wrapper is exposed, not the inner collection, so the template
                    // sees items only as the wrapper forwards them.
                    SetContainerViews(m_refDeferredContainers);
                }
                else
                {
                    SetContainerViews(m_refInternalContainers);
                }
            }

            // Update state
            UpdateLoadingState();
        }

        /// <summary>
        /// Order: the inner collection is disposed first, which releases each visual through
        /// FinalizeRemoveContainer. Next the wrapper is unhooked, so no late Synchronized event
        /// runs on a torn-down state. The property is cleared last.
        /// </summary>
        protected void CleanUpContainerViews()
        {
            if (m_refInternalContainers != null)
            {
                m_refInternalContainers.Dispose();
                m_refInternalContainers = null;
            }

            if (m_refDeferredContainers != null)
            {
                m_refDeferredContainers.Synchronized -= OnDeferredContainersSynchronized;
                m_refDeferredContainers.Desynchronized -= OnDeferredContainersDesynchronized;
                m_refDeferredContainers.Dispose();
                m_refDeferredContainers = null;
            }

            // The null check avoids a pointless property change and its callback when nothing was
            // set.
            if (ContainerViews != null)
            {
                SetContainerViews(null);
            }
        }

        #endregion

        #region Disposable implementation
        /// <summary>
        /// The collections are released before the base teardown, while ServicesLocator is still
        /// usable for releasing the visuals.
        /// </summary>
        public override void Dispose()
        {
            CleanUpContainerViews();
            
            base.Dispose();
        }
        #endregion

        #region Event and Property Changed Callbacks Methods -----------------------------------------------------------

        /// <summary>
        ///  Properties callbacks
        /// </summary>
        /// ContainerViews
        private static void OnContainerViewsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var refObject = (IFWAbstractCollectionAssetViewControl<T, U, V>) d;
            var refOldValue = (IFWObservableCollection<IIFWContainerControl>) e.OldValue;
            // The new value is read back from the property, not from the event args. Both hold the
            // same reference, and the getter gives the typed value.
            var refNewValue = refObject.ContainerViews;
            refObject.OnContainerViewsChanged(refOldValue, refNewValue);
        }

        /// <summary>
        /// Called after every assignment, including the reset to null during cleanup.
        /// </summary>
        protected virtual void OnContainerViewsChanged(
            IFWObservableCollection<IIFWContainerControl> oldContainerViews,
            IFWObservableCollection<IIFWContainerControl> newContainerViews
            )
        {
        }

        #endregion
    }
}
