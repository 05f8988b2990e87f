/*
 * Describes one kind of trigger for the designer: its display texts, category, icon, and the
 * collections of argument and property definitions it exposes, leaving concrete kinds to supply
 * matching, creation, editing and summary text. Assigning Arguments or Properties moves
 * bookkeeping from the old collection to the new one: each item gets a tagged reference removed or
 * added, and the item-added and item-removed handlers are shifted so later additions and removals
 * are tracked the same way. Changing Category looks up the icon through the services locator, so
 * ServicesLocator must be set before any category is assigned. Dispose empties and detaches both
 * collections before the base disposal.
 */
using System;
using SellaNex.Presentation.Model;
using SellaNex.Presentation.Model.Actions;
using SellaNex.Presentation.Model.Triggers;
using SellaNex.MVVM.ViewModel;
using SellaNex.Composer.Extensibility.Services;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Composer.Extensibility.Interfaces;
using SellaNex.Composer.Utilities;
using SellaNex.Composer.Common.ViewModel;
using SellaNex.Events;

using SellaNex.Base;
using SellaNex.SystemCore;

namespace SellaNex.Composer.Common
{
    public abstract class DesignTriggerDefinitionVM : IFWViewModel
    {
        /// <summary>
        /// Text fields start as empty strings so the protected constructor's empty assignments find
        /// no change and raise nothing; the icon starts null.
        /// </summary>
        protected string m_refName = "";
        protected string m_refDescription = "";
        protected string m_refCategory = "";
        protected string m_refSubCategory = "";
        protected string m_refIcon = null;
        protected IFWObservableCollection<DesignTriggerArgumentDefinitionVM> m_refArguments;
        protected IFWObservableCollection<DesignTriggerPropertyDefinitionVM> m_refProperties;

        public string Name
        {
            get
            {
                return m_refName;
            }
            set
            {
                if (m_refName != value)
                {
                    m_refName = value;

                    NotifyPropertyChanged("Name");
                }
            }
        }

        public string Description
        {
            get
            {
                return m_refDescription;
            }
            set
            {
                if (m_refDescription != value)
                {
                    m_refDescription = value;

                    NotifyPropertyChanged("Description");
                }
            }
        }

        public string Icon
        {
            get
            {
                return m_refIcon;
            }
            set
            {
                if (m_refIcon != value)
                {
                    m_refIcon = value;

                    NotifyPropertyChanged("Icon");
                }
            }
        }

        public string Category
        {
            get
            {
                return m_refCategory;
            }
            set
            {
                string refOldValue = m_refCategory;

                if (m_refCategory != value)
                {
                    m_refCategory = value;

                    // Runs before the Category notification, so an icon looked up for the new
                    // category is already set when listeners hear of it.
                    HandleCategoryChanged(refOldValue, m_refCategory);

                    NotifyPropertyChanged("Category");
                }
            }
        }

        public string SubCategory
        {
            get
            {
                return m_refSubCategory;
            }
            set
            {
                if (m_refSubCategory != value)
                {
                    m_refSubCategory = value;

                    NotifyPropertyChanged("SubCategory");
                }
            }
        }

        public IFWObservableCollection<DesignTriggerArgumentDefinitionVM> Arguments
        {
            get
            {
                return m_refArguments;
            }
            set
            {
                IFWObservableCollection<DesignTriggerArgumentDefinitionVM> refOldValue = m_refArguments;

                if (m_refArguments != value)
                {
                    m_refArguments = value;

                    // Rebinds reference tags and item handlers before anyone is notified of the
                    // new collection.
                    HandleArgumentsChanged(refOldValue, m_refArguments);

                    NotifyPropertyChanged("Arguments");
                    RaiseArgumentsChanged(refOldValue, m_refArguments);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<IFWObservableCollection<DesignTriggerArgumentDefinitionVM>> ArgumentsChanged;

        protected void RaiseArgumentsChanged(IFWObservableCollection<DesignTriggerArgumentDefinitionVM> refOldValue, IFWObservableCollection<DesignTriggerArgumentDefinitionVM> refNewValue)
        {
            if (ArgumentsChanged != null)
            {
                ArgumentsChanged(this, new IFWPropertyChangedEventArgs<IFWObservableCollection<DesignTriggerArgumentDefinitionVM>>(refOldValue, refNewValue));
            }
        }

        public IFWObservableCollection<DesignTriggerPropertyDefinitionVM> Properties
        {
            get
            {
                return m_refProperties;
            }
            set
            {
                IFWObservableCollection<DesignTriggerPropertyDefinitionVM> refOldValue = m_refProperties;

                if (m_refProperties != value)
                {
                    m_refProperties = value;

                    HandlePropertiesChanged(refOldValue, m_refProperties);

                    NotifyPropertyChanged("Properties");
                    RaisePropertiesChanged(refOldValue, m_refProperties);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<IFWObservableCollection<DesignTriggerPropertyDefinitionVM>> PropertiesChanged;

        protected void RaisePropertiesChanged(IFWObservableCollection<DesignTriggerPropertyDefinitionVM> refOldValue, IFWObservableCollection<DesignTriggerPropertyDefinitionVM> refNewValue)
        {
            if (PropertiesChanged != null)
            {
                PropertiesChanged(this, new IFWPropertyChangedEventArgs<IFWObservableCollection<DesignTriggerPropertyDefinitionVM>>(refOldValue, refNewValue));
            }
        }

        public IIFWServicesLocator ServicesLocator { get; protected set; }

        protected DesignTriggerDefinitionVM(IIFWServicesLocator refServicesLocator)
        {
            // Assigned first because a Category change resolves the design library through it.
            ServicesLocator = refServicesLocator;

            Name = "";
            Description = "";
            // Category is already empty here, so no icon lookup happens.
            Category = "";
            SubCategory = "";

            // The collection fields start null, so these assignments go through
            // HandleArgumentsChanged and HandlePropertiesChanged and hook the item handlers on the
            // new, empty collections.
            Arguments = new IFWObservableCollection<DesignTriggerArgumentDefinitionVM>();
            Properties = new IFWObservableCollection<DesignTriggerPropertyDefinitionVM>();
        }

        public DesignTriggerDefinitionVM(IIFWServicesLocator refServicesLocator,
            string strName, string strDescription = "", string strCategory = "", string strSubCategory = "")
            : this(refServicesLocator)
        {
            Name = strName;
            Description = strDescription;
            // Example: a category of "Touch and Gestures" differs from the empty start, so its
            // icon is resolved from the library; an empty category changes nothing, and null
            // changes the field but skips the lookup.
            Category = strCategory;
            SubCategory = strSubCategory;
        }

        /// <summary>
        /// Hooked to the current Arguments collection by HandleArgumentsChanged, so each later
        /// added item receives the argument reference tag.
        /// </summary>
        protected void OnArgumentItemAdded(object sender, IFWGenericEventArgs<object> e)
        {
            (e.Param as IFWViewModel).AddReference("DTD_Ar");
        }

        protected void OnArgumentItemRemoved(object sender, IFWGenericEventArgs<object> e)
        {
            (e.Param as IFWViewModel).RemoveReference("DTD_Ar");
        }

        /// <summary>
        /// Same as the argument handlers but with a separate tag, so an item's argument and
        /// property references are kept apart.
        /// </summary>
        protected void OnPropertyItemAdded(object sender, IFWGenericEventArgs<object> e)
        {
            (e.Param as IFWViewModel).AddReference("DTD_Pr");
        }

        protected void OnPropertyItemRemoved(object sender, IFWGenericEventArgs<object> e)
        {
            (e.Param as IFWViewModel).RemoveReference("DTD_Pr");
        }

        protected virtual void HandleCategoryChanged(string refOldValue, string refNewValue)
        {
            // A null category leaves the current icon in place.
            if (refNewValue != null)
            {
                Icon = ServicesLocator.Resolve<IAttachmentDesignLibrary>().GetTriggerCategoryIcon(refNewValue);
            }
        }

        protected virtual void HandleArgumentsChanged(IFWObservableCollection<DesignTriggerArgumentDefinitionVM> refOldValue, IFWObservableCollection<DesignTriggerArgumentDefinitionVM> refNewValue)
        {
            // Items in the old collection lose the tag and its handlers are unhooked, so edits to
            // a discarded collection no longer touch references.
            if (refOldValue != null)
            {
                foreach (DesignTriggerArgumentDefinitionVM item in refOldValue)
                {
                    item.RemoveReference("DTD_Ar");
                }

                refOldValue.ItemAdded -= OnArgumentItemAdded;
                refOldValue.ItemRemoved -= OnArgumentItemRemoved;
            }

            // Items already present in the new collection are tagged at once, since the item-added
            // handler only sees later additions.
            if (refNewValue != null)
            {
                foreach (DesignTriggerArgumentDefinitionVM item in refNewValue)
                {
                    item.AddReference("DTD_Ar");
                }

                refNewValue.ItemAdded += OnArgumentItemAdded;
                refNewValue.ItemRemoved += OnArgumentItemRemoved;
            }
        }

        /// <summary>
        /// Mirrors HandleArgumentsChanged for property definitions, using their own tag.
        /// </summary>
        protected virtual void HandlePropertiesChanged(IFWObservableCollection<DesignTriggerPropertyDefinitionVM> refOldValue, IFWObservableCollection<DesignTriggerPropertyDefinitionVM> refNewValue)
        {
            if (refOldValue != null)
            {
                foreach (DesignTriggerPropertyDefinitionVM item in refOldValue)
                {
                    item.RemoveReference("DTD_Pr");
                }

                refOldValue.ItemAdded -= OnPropertyItemAdded;
                refOldValue.ItemRemoved -= OnPropertyItemRemoved;
            }

            if (refNewValue != null)
            {
                foreach (DesignTriggerPropertyDefinitionVM item in refNewValue)
                {
                    item.AddReference("DTD_Pr");
                }

                refNewValue.ItemAdded += OnPropertyItemAdded;
                refNewValue.ItemRemoved += OnPropertyItemRemoved;
            }
        }


        protected string GetPath(Uri refSource, string path)
        {
            // A null or empty path yields null rather than a directory.
            if (String.IsNullOrEmpty(path))
                return null;

            // Only file sources are resolved against their folder; example: source file
            // C:\lib\set.xml with path icons\a.png gives C:\lib\icons\a.png, while a non-file URI
            // returns icons\a.png unchanged.
            if (refSource.IsFile)
            {
                // Get directory of source file in order to make relative paths in file absolute
                string dir = System.IO.Path.GetDirectoryName(refSource.LocalPath);
                return (dir + @"\" + path);
            }
            else
                return path;
        }


        public virtual bool AreTheSame(DesignTriggerDefinitionVM refTrigger)
        {
            // Two definitions match only when both have the same runtime type and the same Name; a
            // null argument never matches.
            return refTrigger != null && GetType() == refTrigger.GetType() && refTrigger.Name == Name;
        }

        #region Abstract

        public abstract bool IsMatchingTrigger(TriggerModel refTriggerModel);

        public abstract TriggerModel CreateTrigger();

        public abstract ITriggerEditor CreateTriggerEditor();

        public abstract string GetInfos(DesignTriggerVM refAssociatedTriggerVM);

        #endregion
        #region IDisposable

        public override void Dispose()
        {
            if (Arguments != null)
            {
                // Cleared before being set to null; the null assignment then runs
                // HandleArgumentsChanged, which releases tags of any items left and unhooks the
                // handlers.
                Arguments.Clear();
                Arguments = null;
            }

            if (Properties != null)
            {
                // Handled the same way as Arguments, so property items lose their tag and the
                // collection's handlers are unhooked.
                Properties.Clear();
                Properties = null;
            }

            base.Dispose();
        }

        #endregion
    }
}
