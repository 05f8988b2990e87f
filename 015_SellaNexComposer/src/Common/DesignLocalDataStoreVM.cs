/*
 * Abstract view-model base for a design tree node that holds a name, a collection of design
 * properties and a selection flag, and publishes changes to bindings and listeners. When a new
 * value differs from the old one, each of the three setters works in a fixed order: first a
 * virtual Handle hook for subclasses, then NotifyPropertyChanged for bindings, then a typed event
 * carrying the old and new values. The Select command resolves a selection service from the
 * locator passed at construction and hands this node to it. Properties can be found by definition
 * name, or by binding path, which also records a reference tag on the match.
 */
namespace SellaNex.Composer.Common
{
    using SellaNex.MVVM.ViewModel;
    using SellaNex.Composer.Common.Interfaces;
    using SellaNex.Composer.Common.Interfaces.Providers;
    using System.Collections.Generic;
    using System;
    using System.Linq;
    using System.Windows;
    using SellaNex.ServicesLocator.Interfaces;
    using SellaNex.Composer.Common.Infos;
    using SellaNex.Composer.Contracts.Services;
    using SellaNex.SystemCore;


    /// <summary>
    /// Subclasses must supply the model, the properties section description, deletion, name
    /// updating and the default icon set.
    /// </summary>
    public abstract class DesignLocalDataStoreVM : SellaNex.MVVM.ViewModel.TreeViewModel.IFWTreeViewModel,
        IPropertiesProvider, ISelectableObject
    {

        #region Event

        #region "NameChanged"
        /// <summary>
        /// Subclasses that write this field directly bypass the hook, the binding notification and
        /// NameChanged.
        /// </summary>
        protected string m_strName;

        public string Name
        {
            get
            {
                return m_strName;
            }
            set
            {
                // The old name is captured before assignment so both the hook and the event
                // receive it. Renaming "A" to "B" passes ("A", "B"), while assigning "A" again
                // does nothing at all.
                string oldValue = m_strName;
                if (m_strName != value)
                {
                    m_strName = value;
                    // The hook runs before bindings and subscribers hear of the change, so state
                    // an override adjusts is already in place when they react.
                    HandleNameChanged(oldValue, m_strName);
                    NotifyPropertyChanged("Name");
                    RaiseNameChanged(oldValue, m_strName);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<string> NameChanged;

        protected void RaiseNameChanged(string refOldValue, string refNewValue)
        {
            // With no subscribers, no event arguments are created.
            if (NameChanged != null)
            {
                NameChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        }
        #endregion

        #region "PropertesChanged"
        protected IFWObservableCollection<DesignPropertyVM> m_colProperties;

        public IFWObservableCollection<DesignPropertyVM> Properties
        {
            get
            {
                return m_colProperties;
            }
            // Only this class and subclasses can replace the collection. Comparison is by
            // reference, so assigning the same instance raises nothing.
            protected set
            {
                IFWObservableCollection<DesignPropertyVM> oldValue = m_colProperties;
                if (m_colProperties != value)
                {
                    m_colProperties = value;
                    HandlePropertiesChanged(oldValue, m_colProperties);
                    NotifyPropertyChanged("Properties");
                    RaisePropertiesChanged(oldValue, m_colProperties);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<IFWObservableCollection<DesignPropertyVM>> PropertiesChanged;

        protected void RaisePropertiesChanged(IFWObservableCollection<DesignPropertyVM> refOldValue, IFWObservableCollection<DesignPropertyVM> refNewValue)
        {
            if (PropertiesChanged != null)
            {
                PropertiesChanged(this, new IFWPropertyChangedEventArgs<IFWObservableCollection<DesignPropertyVM>>(refOldValue, refNewValue));
            }
        }
        #endregion

        #region "IsSelectedChanged"
        protected bool m_bIsSelected;

        /// <summary>
        /// CanExecuteSelect reads this flag, so the Select command is enabled only while the node
        /// is unselected.
        /// </summary>
        public bool IsSelected
        {
            get
            {
                return m_bIsSelected;
            }
            set
            {
                bool oldValue = m_bIsSelected;
                if (m_bIsSelected != value)
                {
                    m_bIsSelected = value;
                    HandleIsSelectedChanged(oldValue, m_bIsSelected);
                    NotifyPropertyChanged("IsSelected");
                    RaiseIsSelectedChanged(oldValue, m_bIsSelected);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<bool> IsSelectedChanged;

        protected void RaiseIsSelectedChanged(bool refOldValue, bool refNewValue)
        {
            if (IsSelectedChanged != null)
            {
                IsSelectedChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Overridable hook called before the change is announced; the base does nothing.
        /// </summary>
        protected virtual void HandleIsSelectedChanged(bool refOldValue, bool refNewValue)
        {
        }
        #endregion

        /// <summary>
        /// These parameterless events are raised through public methods, so any holder of the node
        /// can trigger them, not only subclasses.
        /// </summary>
        public event EventHandler ImpactorsChanged;

        public void RaiseImpactorsChanged()
        {
            if (this.ImpactorsChanged != null)
            {
                this.ImpactorsChanged(this, new EventArgs());
            }
        }

        public event EventHandler ConsolidationInitiated;

        public void RaiseConsolidationInitiated()
        {
            if (this.ConsolidationInitiated != null)
            {
                this.ConsolidationInitiated(this, new EventArgs());
            }
        }
        
        public event EventHandler ConsolidationPerformed;

        public void RaiseConsolidationPerformed()
        {
            if (this.ConsolidationPerformed != null)
            {
                this.ConsolidationPerformed(this, new EventArgs());
            }
        }
        
        public event EventHandler PropertiesStructureChanged;

        public void RaisePropertiesStructureChanged()
        {
            if (this.PropertiesStructureChanged != null)
            {
                this.PropertiesStructureChanged(this, new EventArgs());
            }
        }
        
        public event EventHandler PropertiesSectionDescriptionChanged;

        public void RaisePropertiesSectionDescriptionChanged()
        {
            if (this.PropertiesSectionDescriptionChanged != null)
            {
                this.PropertiesSectionDescriptionChanged(this, new EventArgs());
            }
        }

        #endregion

        #region Commands

        public IFWDelegateCommand Select { get; protected set; }

        public void ExecuteSelect(object objParam)
        {
            // The service is resolved at each execution, so it must be registered in the locator
            // supplied to the constructor by the time the command runs.
            ISelectionService selServ = ServicesLocator.Resolve<ISelectionService>();
            selServ.Select(this, true);
        }
        public bool CanExecuteSelect(object objParam)
        {
            return !IsSelected;
        }

        #endregion

        #region IPropertiesProvider

        public IIFWServicesLocator ServicesLocator { get; protected set; }

        /// <summary>
        /// Computed on every read by calling the subclass override; nothing is cached.
        /// </summary>
        public IconsSetDefinition IconsSet
        { get { return GetDefaultIconsSetDefinition(); } }
        
        protected virtual void HandleNameChanged(string refOldValue, string refNewValue) { }

        protected virtual void HandlePropertiesChanged(IFWObservableCollection<DesignPropertyVM> refOldValue,
            IFWObservableCollection<DesignPropertyVM> refNewValue) { }

        #endregion

        #region Abstract methods

        public abstract PropertiesSectionDescription GetPropertiesSectionDescription();
        public abstract Presentation.Model.Common.AbstractModel GetModel();
        public abstract ISelectableObject Delete(string strNewSelectionReferenceTag, bool isPopupAllowed = true);
        protected abstract void UpdateName();
        protected abstract IconsSetDefinition GetDefaultIconsSetDefinition();
        #endregion

        #region Constructor(s)

        /// <summary>
        /// The locator is assigned before Select is created, because ExecuteSelect resolves through
        /// it.
        /// </summary>
        public DesignLocalDataStoreVM(IIFWServicesLocator refServicesLocator)
        {
            ServicesLocator = refServicesLocator;
            // Going through the property setter calls the virtual HandlePropertiesChanged from the
            // base constructor, with a null old value, before any subclass constructor body runs.
            // Overrides must therefore not rely on fields that subclass constructors set.
            Properties = new IFWObservableCollection<DesignPropertyVM>();
            Select = new IFWDelegateCommand(ExecuteSelect, CanExecuteSelect);
        }
        
        #endregion
        
        #region Properties view impactors management

        /// <summary>
        /// Callers receive null rather than an empty list, so they must check before iterating.
        /// </summary>
        public List<IPropertiesViewImpactor> GetImpactors()
        {
            return null;
        }
        
        #endregion

        #region "Properties management"

        /// <summary>
        /// Access a property via its Name.
        /// </summary>
        /// <param name="strPropertyName">The name (identifier) of the property we want to acquire.</param>
        /// <returns>The property with the specified name.</returns>
        public DesignPropertyVM GetProperty(string strPropertyName)
        {
            // If several properties share a name, the first in collection order is returned. Null
            // is returned when none matches.
            return Properties.Where(item => item.Definition.Name == strPropertyName).FirstOrDefault();
        }
        
        /// <summary>
        /// Access a property via a binding path.
        /// </summary>
        /// <param name="strPropertyPath">The binding path of the property we want to acquire.</param>
        /// <returns>The property with the specified binding path.</returns>
        public DesignPropertyVM GetPropertyForBindingPath(string strPropertyPath, string strReferenceTag)
        {
            // Each definition is cast with as. A definition of another type yields null, and
            // reading BindingName then throws, so every property here needs a
            // DesignPropertyDefinitionVM definition.
            DesignPropertyVM dspPropertyToAcquire =
                Properties.Where(item => ((item.Definition as DesignPropertyDefinitionVM).BindingName == strPropertyPath)).
                FirstOrDefault();
            // The reference tag is added only on a match. An unknown path returns null and has no
            // side effects.
            if (dspPropertyToAcquire != null) dspPropertyToAcquire.AddReference(strReferenceTag);
            return dspPropertyToAcquire;
        }
        #endregion

        #region Disposable
        /// <summary>
        /// This override only forwards to the base, so subclasses that hold subscriptions must
        /// release them in their own override.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
        }
        #endregion
    }
}
