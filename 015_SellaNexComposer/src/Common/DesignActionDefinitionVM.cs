using SellaNex.Composer.Extensibility.Interfaces;
using SellaNex.Composer.Extensibility.Services;
using SellaNex.Events;
using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Model.Actions;
using SellaNex.Presentation.Model.Properties;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore;
using System;
using System.Linq;
using System.Windows;

namespace SellaNex.Composer.Common
{
    /// <summary>
    /// A custom <see cref="SellaNex.MVVM.ViewModel.IIFWViewModel"/> that represents a design actions library entry.
    /// </summary>
    public abstract class DesignActionDefinitionVM : IFWViewModel
    {
        #region Fields

        /// <summary>
        /// Icon of this <see cref="DesignActionDefinitionVM"/>.
        /// </summary>
        protected string m_refIcon;
        
        /// <summary>
        /// Collection of <see cref="DesignActionArgumentDefinitionVM"/> that represents the arguments of this <see cref="DesignActionDefinitionVM"/>.
        /// </summary>
        protected IFWObservableCollection<DesignActionArgumentDefinitionVM> m_refArguments;

        /// <summary>
        /// Services locator used by this <see cref="DesignActionDefinitionVM"/>.
        /// </summary>
        protected IIFWServicesLocator m_refServicesLocator;

        #endregion // Fields

        #region Properties

        #region Name

        /// <summary>
        /// Name of this <see cref="DesignActionDefinitionVM"/>.
        /// </summary>
        protected string m_refName = "";

        /// <summary>
        /// Get or set the name of this <see cref="DesignActionDefinitionVM"/>.
        /// </summary>
        public string Name
        {
            get { return m_refName; }
            set
            {
                if (m_refName != value)
                {
                    m_refName = value;
                    NotifyPropertyChanged("Name");
                }
            }
        }

        #endregion // Name

        #region Description

        /// <summary>
        /// Description of this <see cref="DesignActionDefinitionVM"/>.
        /// </summary>
        protected string m_refDescription = "";

        /// <summary>
        /// Get or set the description of this <see cref="DesignActionDefinitionVM"/>.
        /// </summary>
        public string Description
        {
            get { return m_refDescription; }
            set
            {
                if (m_refDescription != value)
                {
                    m_refDescription = value;
                    NotifyPropertyChanged("Description");
                }
            }
        }

        #endregion // Description

        #region Icon

        /// <summary>
        /// Get or set the icon of this <see cref="DesignActionDefinitionVM"/>.
        /// </summary>
        public string Icon
        {
            get { return m_refIcon; }
            set
            {
                if (m_refIcon != value)
                {
                    m_refIcon = value;
                    NotifyPropertyChanged("Icon");
                }
            }
        }

        #endregion // Icon

        #region Category

        /// <summary>
        /// Category of this <see cref="DesignActionDefinitionVM"/>.
        /// </summary>
        protected string m_refCategory = "";

        /// <summary>
        /// Get or set the category of this <see cref="DesignActionDefinitionVM"/>.
        /// </summary>
        public string Category
        {
            get { return m_refCategory; }
            set
            {
                // The old value is captured before the assignment so HandleCategoryChanged can
                // receive both values.
                string strOldValue = m_refCategory;

                if (m_refCategory != value)
                {
                    m_refCategory = value;
                    // The icon is recomputed before listeners are notified, so a handler reacting
                    // to Category already sees the matching Icon.
                    HandleCategoryChanged(strOldValue, m_refCategory);
                    NotifyPropertyChanged("Category");
                }
            }
        }

        #endregion // Category

        #region SubCategory

        /// <summary>
        /// Sub-category of this <see cref="DesignActionDefinitionVM"/>.
        /// </summary>
        protected string m_refSubCategory = "";

        /// <summary>
        /// Get or set the sub-category of this <see cref="DesignActionDefinitionVM"/>.
        /// </summary>
        public string SubCategory
        {
            get { return m_refSubCategory; }
            set
            {
                if (m_refSubCategory != value)
                {
                    m_refSubCategory = value;
                    NotifyPropertyChanged("SubCategory");
                }
            }
        }

        #endregion // SubCategory

        #region Arguments

        /// <summary>
        /// Get or set the collection of <see cref="DesignActionArgumentDefinitionVM"/> that represents the arguments of this <see cref="DesignActionDefinitionVM"/>.
        /// </summary>
        public IFWObservableCollection<DesignActionArgumentDefinitionVM> Arguments
        {
            get { return m_refArguments; }
            set
            {
                // The old collection is kept so its items can drop their "DAD_Ar" reference and
                // its handlers can be unhooked.
                IFWObservableCollection<DesignActionArgumentDefinitionVM> refOldValue = m_refArguments;

                if (m_refArguments != value)
                {
                    m_refArguments = value;
                    // Reference counting and handler rewiring happen before PropertyChanged and
                    // ArgumentsChanged, so listeners see a collection that is already wired.
                    HandleArgumentsChanged(refOldValue, m_refArguments);
                    NotifyPropertyChanged("Arguments");
                    RaiseArgumentsChanged(refOldValue, m_refArguments);
                }
            }
        }

        /// <summary>
        /// Event raised when <see cref="Arguments"/> is changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWObservableCollection<DesignActionArgumentDefinitionVM>> ArgumentsChanged;
        
        /// <summary>
        /// Call when <see cref="Arguments"/> is changed.
        /// </summary>
        /// <param name="refOldValue"><see cref="Arguments"/> old value.</param>
        /// <param name="refNewValue"><see cref="Arguments"/> new value.</param>
        protected void RaiseArgumentsChanged(IFWObservableCollection<DesignActionArgumentDefinitionVM> refOldValue, IFWObservableCollection<DesignActionArgumentDefinitionVM> refNewValue)
        {
            // The delegate is copied to a local so an unsubscribe on another thread between the
            // null check and the call cannot make the call fail on null.
            IFWPropertyChangedEventHandler<IFWObservableCollection<DesignActionArgumentDefinitionVM>> refChanged = ArgumentsChanged;

            if (refChanged != null)
                refChanged(this, new IFWPropertyChangedEventArgs<IFWObservableCollection<DesignActionArgumentDefinitionVM>>(refOldValue, refNewValue));
        }
        
        #endregion // Arguments
        
        /// <summary>
        /// Boolean indicating if this <see cref="DesignActionDefinitionVM"/> can be executed with a remote target.
        /// </summary>
        public virtual bool CanBeCalledRemotely { get { return true; } }

        #endregion // Properties

        #region Constructor

        /// <summary>
        /// Initialize a new instance of <see cref="DesignActionDefinitionVM"/>.
        /// </summary>
        /// <param name="refServicesLocator"><see cref="IServicesLocator"/> reference.</param>
        protected DesignActionDefinitionVM(IIFWServicesLocator refServicesLocator)
        {
            // The locator is stored before any property is set, because setting Category below
            // calls HandleCategoryChanged, which resolves IAttachmentDesignLibrary through it.
            m_refServicesLocator = refServicesLocator;
            
            Name = "";
            Description = "";
            // Setting Category to an empty string is skipped by the setter's equality check, since
            // the field already holds an empty string, so no icon lookup happens here and Icon
            // stays null.
            Category = "";
            SubCategory = "";            
            // Assigning through the property, not the field, runs HandleArgumentsChanged, so the
            // ItemAdded and ItemRemoved handlers are hooked before the first argument is added.
            Arguments = new IFWObservableCollection<DesignActionArgumentDefinitionVM>();
            // Every action definition starts with a delay argument at index 0; derived
            // constructors append their own arguments after it.
            Arguments.Add(new DesignDelayActionArgumentDefinitionVM(m_refServicesLocator));
        }

        /// <summary>
        /// Initialize a new instance of <see cref="DesignActionDefinitionVM"/>.
        /// </summary>
        /// <param name="refServicesLocator"><see cref="IServicesLocator"/> reference.</param>
        /// <param name="strName">Name of this new <see cref="DesignActionDefinitionVM"/>.</param>
        /// <param name="strDescription">Description of this new <see cref="DesignActionDefinitionVM"/>.</param>
        /// <param name="strCategory">Category of this new <see cref="DesignActionDefinitionVM"/>.</param>
        /// <param name="strSubCategory">Sub-category of this new <see cref="DesignActionDefinitionVM"/>.</param>
        protected DesignActionDefinitionVM(IIFWServicesLocator refServicesLocator, string strName, string strDescription = "", string strCategory = "", string strSubCategory = "") : this(refServicesLocator)
        {
            // These setters run after the parameterless constructor, so a non-empty category here
            // triggers the icon lookup against the library service.
            Name = strName;
            Description = strDescription;
            Category = strCategory;
            SubCategory = strSubCategory;
        }

        #endregion // Constructor

        #region Event handlers

        /// <summary>
        /// Called when <see cref="DesignActionArgumentDefinitionVM"/> is added to <see cref="Arguments"/>.
        /// </summary>
        protected void OnArgumentItemAdded(object sender, IFWGenericEventArgs<object> e)
        {
            (e.Param as DesignActionArgumentDefinitionVM).AddReference("DAD_Ar");
        }

        /// <summary>
        /// Called when <see cref="DesignActionArgumentDefinitionVM"/> is removed to <see cref="Arguments"/>.
        /// </summary>
        protected void OnArgumentItemRemoved(object sender, IFWGenericEventArgs<object> e)
        {
            (e.Param as DesignActionArgumentDefinitionVM).RemoveReference("DAD_Ar");
        }

        #endregion // Event handlers

        #region Internal methods

        /// <summary>
        /// Compute the associated category icon thanks to <see cref="IAttachmentDesignLibrary.GetActionCategoryIcon(string)"/>.
        /// </summary>
        /// <param name="refOldValue"><see cref="Category"/> old value.</param>
        /// <param name="refNewValue"><see cref="Category"/> new value.</param>
        protected virtual void HandleCategoryChanged(string refOldValue, string refNewValue)
        {
            // A null category, as set by DesignMethodActionDefinitionVM, leaves the current Icon
            // unchanged instead of querying the library.
            if (refNewValue != null)
            {
                Icon = m_refServicesLocator.Resolve<IAttachmentDesignLibrary>().GetActionCategoryIcon(refNewValue);
            }
        }

        /// <summary>
        /// Called when <see cref="Arguments"/> is changed.
        /// </summary>
        /// <param name="refOldValue"><see cref="Arguments"/> old value.</param>
        /// <param name="refNewValue"><see cref="Arguments"/> new value.</param>
        protected virtual void HandleArgumentsChanged(IFWObservableCollection<DesignActionArgumentDefinitionVM> refOldValue, IFWObservableCollection<DesignActionArgumentDefinitionVM> refNewValue)
        {
            // Each argument in a collection assigned to Arguments holds one "DAD_Ar" reference for
            // as long as that collection stays assigned, and gives it up when the collection is
            // replaced or set to null.
            if (refOldValue != null)
            {
                foreach (DesignActionArgumentDefinitionVM refArgVM in refOldValue)
                    refArgVM.RemoveReference("DAD_Ar");

                refOldValue.ItemAdded -= OnArgumentItemAdded;
                refOldValue.ItemRemoved -= OnArgumentItemRemoved;
            }

            if (refNewValue != null)
            {
                // Items already in the new collection get their reference here, because ItemAdded
                // only covers items added after the handlers are attached.
                foreach (DesignActionArgumentDefinitionVM refArgVM in refNewValue)
                    refArgVM.AddReference("DAD_Ar");

                refNewValue.ItemAdded += OnArgumentItemAdded;
                refNewValue.ItemRemoved += OnArgumentItemRemoved;
            }
        }

        #endregion // Internal methods

        #region Virtual methods

        /// <summary>
        /// Check whether this actions library entry is matching the specified <see cref="ActionModel" />.
        /// </summary>
        /// <param name="refActionModel">Action to check.</param>
        /// <returns>A boolean which indicates whether this <see cref="DesignActionDefinitionVM"/> is matching the specified <see cref="ActionModel"/>.</returns>
        public abstract bool IsMatchingAction(ActionModel refActionModel);
        
        #endregion // Virtual methods

        #region Abstract methods
        
        /// <summary>
        /// Create an action matching this <see cref="DesignActionDefinitionVM"/> to bind to the specified component.
        /// </summary>
        /// <param name="objActionTarget">Target component. Must be <see cref="CompositeModel"/> or <see cref="RemoteCompositeModel"/>.</param>
        /// <returns></returns>
        public abstract ActionModel CreateAction(object objActionTarget);

        /// <summary>
        /// Create a <see cref="DesignActionVM"/>.
        /// </summary>
        /// <param name="refActionTarget">Action target (which should be a <see cref="IPropertyStructureInfos"/>).</param>
        /// <param name="refModel">Action model of the <see cref="DesignActionVM"/>.</param>
        /// <returns></returns>
        public abstract DesignActionVM CreateDesignAction(object refActionTarget, ActionModel refModel);

        /// <summary>
        /// Create a <see cref="IActionEditor"/> matching this <see cref="DesignActionDefinitionVM"/>.
        /// </summary>
        /// <returns></returns>
        public abstract IActionEditor CreateActionEditor(bool bIsRemote = false);

        /// <summary>
        /// The summary text is the explicit value of the first argument. It is null when there are
        /// no arguments or when that value is not an explicit one.
        /// </summary>
        public virtual string GetInfos(DesignActionVM refAssociatedActionVM)
        {
            if (refAssociatedActionVM.Arguments != null && refAssociatedActionVM.Arguments.Count() > 0)
            {
                DesignActionArgumentVM firstArg = refAssociatedActionVM.Arguments.First();
                if (firstArg != null && firstArg.Value is DesignExplicityValueVM && (firstArg.Value as DesignExplicityValueVM).ExplicitValue != null)
                {
                    return (firstArg.Value as DesignExplicityValueVM).ExplicitValue.ToString();
                }
            }
            return null;
        }

        #endregion // Abstract methods

        #region Overriden members

        /// <summary>
        /// Check if the specified <see cref="DesignActionDefinitionVM"/> is the same as this one: same type, and the same <see cref="DesignActionDefinitionVM.Name"/>.
        /// </summary>
        /// <param name="refAction"><see cref="DesignActionDefinitionVM"/> to test</param>
        /// <returns></returns>
        public virtual bool AreTheSame(DesignActionDefinitionVM refAction)
        {
            // refAction must not be null; matching needs the exact same runtime type, so a derived
            // type with the same Name is not the same entry.
            return refAction.GetType() == this.GetType() && refAction.Name == Name;
        }
        
        /// <see cref="DisposableObject.Dispose()"/>.
        public override void Dispose()
        {
            // Clearing goes through ItemRemoved, so each argument releases its "DAD_Ar" reference
            // before the base disposes.
            Arguments.Clear();
            base.Dispose();
        }

        #endregion // Overriden members
    }
}
