/*
 * A base view model for a toolbox library that holds two lists of ToolboxItemDefinitionVM, one for
 * assets and one for collections, and lets a subclass fill them. The constructor stores the
 * services locator, creates both lists and then calls the abstract PrepareToolboxItems, so the
 * lists exist before any override runs. Each list property uses the same setter pipeline:
 * validate, store, run the handle hook, send a property change notice, then raise the typed event.
 * A name lookup searches both lists, assets first.
 */
using System.Linq;
using System.Windows;
using SellaNex.Composer.Contracts.Services;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Composer.Common.Toolbox;
using SellaNex.MVVM.ViewModel;
using SellaNex.SystemCore;

namespace SellaNex.Composer.Libraries.Extensibility
{
    public abstract class AbstractPlayerAvailableItemsLibraryVM : IFWViewModel
    {
        #region Constructor

        /// <summary>
        /// Both lists are assigned through their setters, so the change pipeline runs once here
        /// with a null old value and an empty new list. The handle hooks run, but the events fire
        /// with no subscribers yet.
        /// </summary>
        public AbstractPlayerAvailableItemsLibraryVM(IIFWServicesLocator refServicesLocator)
        {
            ServicesLocator = refServicesLocator;
            AssetsDefinitions = new IFWObservableCollection<ToolboxItemDefinitionVM>();
            CollectionsDefinitions = new IFWObservableCollection<ToolboxItemDefinitionVM>();

            // PrepareToolboxItems is a virtual call from the base constructor, so the override
            // runs before the derived constructor body. It must not rely on fields that the
            // derived constructor sets.
            PrepareToolboxItems();
        }

        #endregion

        #region IServicedComponent Members

        public IIFWServicesLocator ServicesLocator
        {
            get;
            set;
        }

        #endregion

        #region Accessible Properties Values Handling

        /// <summary>
        /// An override fills AssetsDefinitions and CollectionsDefinitions, which are already
        /// non-null when it runs. It can also assign new lists through the setters.
        /// </summary>
        protected abstract void PrepareToolboxItems();

        #region AssetsDefinitions
        
        protected IFWObservableCollection<ToolboxItemDefinitionVM> m_refAssetsDefinitions;
        
        public IFWObservableCollection<ToolboxItemDefinitionVM> AssetsDefinitions
        {
            get
            {
                return m_refAssetsDefinitions;
            }
            set
            {
                var refOldValue = m_refAssetsDefinitions;

                // If validation fails, nothing else runs: the field keeps its value and no hook,
                // notice or event fires. The handle hook sees the new value already stored, and
                // outside listeners are told after it.
                if (ValidateAssetsDefinitionsChange(refOldValue, value))
                {
                    m_refAssetsDefinitions = value;

                    HandleAssetsDefinitionsChanged(refOldValue, m_refAssetsDefinitions);
                    NotifyPropertyChanged("AssetsDefinitions");
                    RaiseAssetsDefinitionsChanged(refOldValue, m_refAssetsDefinitions);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<IFWObservableCollection<ToolboxItemDefinitionVM>> AssetsDefinitionsChanged;

        protected void RaiseAssetsDefinitionsChanged(IFWObservableCollection<ToolboxItemDefinitionVM> refOldValue, IFWObservableCollection<ToolboxItemDefinitionVM> refNewValue)
        {
            if (AssetsDefinitionsChanged != null)
            {
                AssetsDefinitionsChanged(this, new IFWPropertyChangedEventArgs<IFWObservableCollection<ToolboxItemDefinitionVM>>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateAssetsDefinitionsChange(IFWObservableCollection<ToolboxItemDefinitionVM> refOldValue, IFWObservableCollection<ToolboxItemDefinitionVM> refRequestedValue)
        {
            // The comparison is by reference, so assigning the same list instance again is
            // ignored, even if its contents have changed.
            return refOldValue != refRequestedValue;
        }

        protected virtual void HandleAssetsDefinitionsChanged(IFWObservableCollection<ToolboxItemDefinitionVM> refOldValue, IFWObservableCollection<ToolboxItemDefinitionVM> refNewValue)
        {
        }
        #endregion

        #region CollectionsDefinitions

        protected IFWObservableCollection<ToolboxItemDefinitionVM> m_refCollectionsDefinitions;

        public IFWObservableCollection<ToolboxItemDefinitionVM> CollectionsDefinitions
        {
            get
            {
                return m_refCollectionsDefinitions;
            }
            set
            {
                var refOldValue = m_refCollectionsDefinitions;

                // This follows the same validate, store, handle, notify, raise order as
                // AssetsDefinitions, with its own overridable hooks.
                if (ValidateCollectionsDefinitionsChange(refOldValue, value))
                {
                    m_refCollectionsDefinitions = value;

                    HandleCollectionsDefinitionsChanged(refOldValue, m_refCollectionsDefinitions);
                    NotifyPropertyChanged("CollectionsDefinitions");
                    RaiseCollectionsDefinitionsChanged(refOldValue, m_refCollectionsDefinitions);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<IFWObservableCollection<ToolboxItemDefinitionVM>> CollectionsDefinitionsChanged;

        protected void RaiseCollectionsDefinitionsChanged(IFWObservableCollection<ToolboxItemDefinitionVM> refOldValue, IFWObservableCollection<ToolboxItemDefinitionVM> refNewValue)
        {
            if (CollectionsDefinitionsChanged != null)
            {
                CollectionsDefinitionsChanged(this, new IFWPropertyChangedEventArgs<IFWObservableCollection<ToolboxItemDefinitionVM>>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateCollectionsDefinitionsChange(IFWObservableCollection<ToolboxItemDefinitionVM> refOldValue, IFWObservableCollection<ToolboxItemDefinitionVM> refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        protected virtual void HandleCollectionsDefinitionsChanged(IFWObservableCollection<ToolboxItemDefinitionVM> refOldValue, IFWObservableCollection<ToolboxItemDefinitionVM> refNewValue)
        {
        }

        #endregion

        #endregion

        #region Helper Methods


        /// <summary>
        /// The lookup returns the first item whose Name matches exactly, or null if neither list
        /// has one. If "Box" is in both lists, the entry from AssetsDefinitions is returned and
        /// CollectionsDefinitions is never searched. Both lists must be non-null when this is
        /// called.
        /// </summary>
        public ToolboxItemDefinitionVM GetToolboxItemDefinitionFromName(string strName)
        {
            ToolboxItemDefinitionVM itemDefinitionVM = AssetsDefinitions.FirstOrDefault(item => item.Name == strName);

            if (itemDefinitionVM == null)
                itemDefinitionVM = CollectionsDefinitions.FirstOrDefault(item => item.Name == strName);

            return itemDefinitionVM;
        }
        #endregion
    }
}
