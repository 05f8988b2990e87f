using System;
using SellaNex.MVVM.ViewModel;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Composer.Contracts.Services;
using SellaNex.Presentation.Model.MashUp;

namespace SellaNex.Composer.Common.Toolbox
{
    /// <summary>
    /// View model for one toolbox entry backed by a stencil file. Name, description, category and
    /// icon come from the file's summary when the item is built, while the full content is loaded
    /// only when GetToolboxItemData is called.
    /// </summary>
    public class ToolboxItemDefinitionVM : IFWViewModel
    {
        /// <summary>
	    /// Stores container to be used for resolving services from.
	    /// </summary>
	    protected IIFWServicesLocator m_refServicesLocator;
	    /// <summary>
	    /// Public ServicesLocator property
	    /// </summary>
	    public IIFWServicesLocator ServicesLocator 
	    { 
		    get { return m_refServicesLocator; }
		    // The setter runs the same four steps as the other properties: validate, store, the
		    // protected Handle hook, then the generic and the typed change notifications. Handlers
		    // therefore always see the field already updated.
		    set
		    {
			    IIFWServicesLocator refOldValue = m_refServicesLocator;                
			    if (ValidateServicesLocatorChange(refOldValue, value)) 
			    {
				    m_refServicesLocator = value;
				    HandleServicesLocatorChanged(refOldValue, m_refServicesLocator);					
				    NotifyPropertyChanged("ServicesLocator");
				    RaiseServicesLocatorChanged(refOldValue, m_refServicesLocator);
			    }
		    }
	    }
	    /// <summary>
	    /// Declares an event to be fired when ServicesLocator notification occurs
	    /// </summary>
	    public event IFWPropertyChangedEventHandler<IIFWServicesLocator> ServicesLocatorChanged;

	    /// <summary>
	    /// Method responsible for raising ServicesLocator event.
	    /// </summary>
	    protected void RaiseServicesLocatorChanged(IIFWServicesLocator refOldValue, IIFWServicesLocator refNewValue)
	    {
		    if (ServicesLocatorChanged != null)
		    {
			    ServicesLocatorChanged(this, new IFWPropertyChangedEventArgs<IIFWServicesLocator>(refOldValue, refNewValue));
		    }
	    }

	    /// <summary>
	    /// Used to determine if ServicesLocator change request should proceed.
	    /// </summary>
	    protected virtual bool ValidateServicesLocatorChange(IIFWServicesLocator refOldValue, IIFWServicesLocator refRequestedValue)
	    {
            // Reference comparison: assigning the same locator again is a no-op and raises no
            // events. Overrides can veto a change by returning false.
            return refOldValue != refRequestedValue;
	    }
        /// <summary>
        /// Stores the name.
        /// </summary>
        protected string m_refName;
        /// <summary>
        /// Public Name property
        /// </summary>
        public string Name
        {
            get { return m_refName; }
            set
            {
                string refOldValue = m_refName;
                if (ValidateNameChange(refOldValue, value))
                {
                    m_refName = value;
                    HandleNameChanged(refOldValue, m_refName);
                    NotifyPropertyChanged("Name");
                    RaiseNameChanged(refOldValue, m_refName);
                }
            }
        }

        /// <summary>
        /// Declares an event to be fired when Name notification occurs
        /// </summary>
        public event IFWPropertyChangedEventHandler<string> NameChanged;
        /// <summary>
        /// Method responsible for raising Name event.
        /// </summary>
        protected void RaiseNameChanged(string refOldValue, string refNewValue)
        {
            if (NameChanged != null)
            {
                NameChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// Used to determine if Name change request should proceed.
        /// </summary>
        protected virtual bool ValidateNameChange(string refOldValue, string refRequestedValue)
        {
            // For strings, != compares values, so assigning an equal string with a different
            // instance raises nothing.
            return refOldValue != refRequestedValue;
        }
        /// <summary>
        /// Stores the description.
        /// </summary>
        protected string m_refDescription;
        /// <summary>
        /// Public Description property
        /// </summary>
        public string Description
        {
            get { return m_refDescription; }
            set
            {
                string refOldValue = m_refDescription;
                if (ValidateDescriptionChange(refOldValue, value))
                {
                    m_refDescription = value;
                    HandleDescriptionChanged(refOldValue, m_refDescription);
                    NotifyPropertyChanged("Description");
                    RaiseDescriptionChanged(refOldValue, m_refDescription);
                }
            }
        }

        /// <summary>
        /// Declares an event to be fired when Description notification occurs
        /// </summary>
        public event IFWPropertyChangedEventHandler<string> DescriptionChanged;
        /// <summary>
        /// Method responsible for raising Description event.
        /// </summary>
        protected void RaiseDescriptionChanged(string refOldValue, string refNewValue)
        {
            if (DescriptionChanged != null)
            {
                DescriptionChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// Used to determine if Description change request should proceed.
        /// </summary>
        protected virtual bool ValidateDescriptionChange(string refOldValue, string refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }
        /// <summary>
        /// Stores the stencil file path.
        /// </summary>
        protected string m_refStencilFilePath;
        /// <summary>
        /// Public StencilFilePath property
        /// </summary>
        public string StencilFilePath
        {
            get { return m_refStencilFilePath; }
            set
            {
                string refOldValue = m_refStencilFilePath;
                if (ValidateStencilFilePathChange(refOldValue, value))
                {
                    m_refStencilFilePath = value;
                    HandleStencilFilePathChanged(refOldValue, m_refStencilFilePath);
                    NotifyPropertyChanged("StencilFilePath");
                    RaiseStencilFilePathChanged(refOldValue, m_refStencilFilePath);
                }
            }
        }

        /// <summary>
        /// Declares an event to be fired when StencilFilePath notification occurs
        /// </summary>
        public event IFWPropertyChangedEventHandler<string> StencilFilePathChanged;
        /// <summary>
        /// Method responsible for raising StencilFilePath event.
        /// </summary>
        protected void RaiseStencilFilePathChanged(string refOldValue, string refNewValue)
        {
            if (StencilFilePathChanged != null)
            {
                StencilFilePathChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// Used to determine if StencilFilePath change request should proceed.
        /// </summary>
        protected virtual bool ValidateStencilFilePathChange(string refOldValue, string refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }
        /// <summary>
        /// Stores the icon.
        /// </summary>
        protected Uri m_refIcon;
        /// <summary>
        /// Public Icon property
        /// </summary>
        public Uri Icon
        {
            get { return m_refIcon; }
            set
            {
                Uri refOldValue = m_refIcon;
                if (ValidateIconChange(refOldValue, value))
                {
                    m_refIcon = value;
                    HandleIconChanged(refOldValue, m_refIcon);
                    NotifyPropertyChanged("Icon");
                    RaiseIconChanged(refOldValue, m_refIcon);
                }
            }
        }

        /// <summary>
        /// Declares an event to be fired when Icon notification occurs
        /// </summary>
        public event IFWPropertyChangedEventHandler<Uri> IconChanged;
        /// <summary>
        /// Method responsible for raising Icon event.
        /// </summary>
        protected void RaiseIconChanged(Uri refOldValue, Uri refNewValue)
        {
            if (IconChanged != null)
            {
                IconChanged(this, new IFWPropertyChangedEventArgs<Uri>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// Used to determine if Icon change request should proceed.
        /// </summary>
        protected virtual bool ValidateIconChange(Uri refOldValue, Uri refRequestedValue)
        {
            // Uri's != operator compares by value, so an equal Uri built separately does not count
            // as a change.
            return refOldValue != refRequestedValue;
        }
        /// <summary>
        /// Stores the category.
        /// </summary>
        protected string m_refCategory;
        /// <summary>
        /// Public Category property
        /// </summary>
        public string Category
        {
            get { return m_refCategory; }
            set
            {
                string refOldValue = m_refCategory;
                if (ValidateCategoryChange(refOldValue, value))
                {
                    m_refCategory = value;
                    HandleCategoryChanged(refOldValue, m_refCategory);
                    NotifyPropertyChanged("Category");
                    RaiseCategoryChanged(refOldValue, m_refCategory);
                }
            }
        }

        /// <summary>
        /// Declares an event to be fired when Category notification occurs
        /// </summary>
        public event IFWPropertyChangedEventHandler<string> CategoryChanged;
        /// <summary>
        /// Method responsible for raising Category event.
        /// </summary>
        protected void RaiseCategoryChanged(string refOldValue, string refNewValue)
        {
            if (CategoryChanged != null)
            {
                CategoryChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// Used to determine if Category change request should proceed.
        /// </summary>
        protected virtual bool ValidateCategoryChange(string refOldValue, string refRequestedValue)
        {
            // A change from null to empty string or back counts as a change and raises events.
            return refOldValue != refRequestedValue;
        }
        /// <summary>
	    /// Handles Category change.
	    /// </summary>
	    protected virtual void HandleCategoryChanged(string refOldValue, string refNewValue)
	    {
	    }
        /// <summary>
        /// Assignment order matters: the services locator and stencil path must be set before
        /// GetToolboxItemSummary runs, because that call resolves the stencil service from the
        /// locator and reads the path. A null locator makes the summary call throw from the
        /// constructor.
        /// </summary>
        public ToolboxItemDefinitionVM(IIFWServicesLocator refServicesLocator, string strStencilFilePath)
        {
            this.ServicesLocator = refServicesLocator;
            this.StencilFilePath = strStencilFilePath;
            var refModelsMashupTemplateSummary = GetToolboxItemSummary();
            // A null summary leaves Name, Description, Category and Icon unset, so a toolbox item
            // can exist with a path but no display data.
            if (refModelsMashupTemplateSummary != null)
            {
                this.Name = refModelsMashupTemplateSummary.Name;
                this.Description = refModelsMashupTemplateSummary.Description;
                this.Category = refModelsMashupTemplateSummary.Category;
                // The icon is optional. A path that does not exist, or one that Uri cannot parse
                // as absolute, leaves Icon null instead of failing the whole item.
                try
                {
                    // File.Exists returns false for null, empty or malformed paths without
                    // throwing, so only the Uri constructor is expected to raise here.
                    if (System.IO.File.Exists(refModelsMashupTemplateSummary.Icon))
                    {
                        this.Icon = new Uri(refModelsMashupTemplateSummary.Icon, UriKind.Absolute);
                    }
                }
                catch (Exception)
                {
                    this.Icon = null;
                }
            }
        }

        protected virtual void HandleServicesLocatorChanged(IIFWServicesLocator refOldValue, IIFWServicesLocator refNewValue) { }
        protected virtual void HandleNameChanged(string refOldValue, string refNewValue) { }
        protected virtual void HandleDescriptionChanged(string refOldValue, string refNewValue) { }
        protected virtual void HandleStencilFilePathChanged(string refOldValue, string refNewValue) { }
        protected virtual void HandleIconChanged(Uri refOldValue, Uri refNewValue) { }

        /// <summary>
		/// Gets the stencil file summary.
		/// </summary>
		/// <returns>The summary found in the file</returns>
		protected ModelsMashupModel GetToolboxItemSummary()
		{		
            // Reads only the summary part of the stencil and is called from the constructor.
            // Overrides of the Handle methods that run before this point cannot rely on Name or
            // Category being set.
            return this.m_refServicesLocator.Resolve<IStencilsService>().LoadMashupSummary(this.StencilFilePath);
		}

        /// <summary>
        /// Gets the ToolBox Item data from the File
        /// </summary>
        /// <returns>The data found in the file</returns>
		public ModelsMashupModel GetToolboxItemData()
		{
            // Loads the full stencil content on every call; the result is not cached here, so
            // callers that need it repeatedly should keep it.
            return this.m_refServicesLocator.Resolve<IStencilsService>().LoadMashup(this.StencilFilePath);
		}
    }
}
