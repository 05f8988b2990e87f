using System;
using System.Linq;
using SellaNex.MVVM.ViewModel;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore;
using System.ComponentModel;
using SellaNex.Composer.Extensibility.Interfaces;

namespace SellaNex.Composer.Common.ViewModel
{
    /// <summary>
    /// Editer for a <see cref="DesignConverterBindingValueVM"/> view model.
    /// </summary>
    public class ConverterEditorVM : IFWViewModel, IConverterEditor
    {
        #region Label [get/set]

        /// <summary>
        /// Gets or sets the label displayed by this editor.
        /// </summary>
        public string Label
        {
            get
            {
                return m_refLabel;
            }
            protected set
            {
                // If this property's value has changed..
                if (m_refLabel != value)
                {
                    // .. store its new value..
                    m_refLabel = value;

                    // .. and notify subscribers that this property's value has been modified.
                    NotifyPropertyChanged("Label");
                }
            }
        }

        protected string m_refLabel = "";

        #endregion // Label [get/set]

        #region Description [get/set]

        /// <summary>
        /// Gets or sets the description displayed by this editor.
        /// </summary>
        public string Description
        {
            get
            {
                return m_refDescription;
            }
            protected set
            {
                // If this property's value has changed..
                if (m_refDescription != value)
                {
                    // .. store its new value..
                    m_refDescription = value;

                    // .. and notify subscribers that this property's value has been modified.
                    NotifyPropertyChanged("Description");
                }
            }
        }

        protected string m_refDescription = "";

        #endregion // Description [get/set]

        #region ServicesLocator [get/set]

        /// <summary>
        /// Gets or sets the services locator that provides the necessary services.
        /// </summary>
        public IIFWServicesLocator ServicesLocator
        {
            get
            {
                return m_refServicesLocator;
            }
            private set
            {
                // If this property's value has changed..
                if (m_refServicesLocator != value)
                {

                    // .. store its new value..
                    m_refServicesLocator = value;
                }
            }
        }

        private IIFWServicesLocator m_refServicesLocator;

        #endregion // ServicesLocator [get/set]

        #region DesignConverter [get/set]

        /// <summary>
        /// Gets or sets the design converter value edited with this view model.
        /// </summary>
        public DesignConverterBindingValueVM DesignConverter
        {
            get
            {
                return m_refDesignConverter;
            }
            set
            {
                // If this property's value has changed..
                DesignConverterBindingValueVM refOldValue = m_refDesignConverter;
                // The old value is captured before the compare so the handler and the event both
                // receive the previous converter, letting its reference be released.
                if (m_refDesignConverter != value)
                {
                    // .. store its new value..
                    m_refDesignConverter = value;

                    // .. handle necessary updates..
                    HandleDesignConverterChanged(refOldValue, m_refDesignConverter);

                    // .. and notify subscribers that this property's value has been modified.
                    NotifyPropertyChanged("DesignConverter");
                    // Raised after NotifyPropertyChanged, so typed subscribers see Editors already
                    // rebuilt for the new converter.
                    RaiseDesignConverterChanged(refOldValue, m_refDesignConverter);
                }
            }
        }

        /// <summary>
        /// Provides access to the design converter changes.
        /// </summary>
        public event IFWPropertyChangedEventHandler<DesignConverterBindingValueVM> DesignConverterChanged;

        /// <summary>
        /// Raises a design converter changed event.
        /// </summary>
        protected void RaiseDesignConverterChanged(DesignConverterBindingValueVM refOldValue,
            DesignConverterBindingValueVM refNewValue)
        {
            if (DesignConverterChanged != null)
            {
                // The event args carry both the old and the new converter, so a subscriber can
                // detach from the old one and attach to the new one.
                DesignConverterChanged(this, new IFWPropertyChangedEventArgs<DesignConverterBindingValueVM>(refOldValue, refNewValue));
            }
        }

        protected DesignConverterBindingValueVM m_refDesignConverter;

        #endregion // DesignConverter [get/set]

        #region Editors [get/set]

        // The view model for the value of the converter inputs.
        /// <summary>
        /// Gets or sets the collection of editors of design converters.
        /// </summary>
        public IFWSynchronizedCollection<DesignConverterInputVM, NamedValueViewForEditionVM> Editors
        {
            get
            {
                return m_refEditors;
            }
            set
            {
                // If this property's value has changed..
                IFWSynchronizedCollection<DesignConverterInputVM, NamedValueViewForEditionVM> refOldValue = m_refEditors;
                if (m_refEditors != value)
                {
                    // .. store its new value..
                    m_refEditors = value;

                    // .. handle necessary updates..
                    HandleEditorsChanged(refOldValue, m_refEditors);

                    // .. and notify subscribers that this property's value has been modified.
                    NotifyPropertyChanged("Editors");
                    // Subscribers receive the previous collection as well, so they can stop
                    // observing it.
                    RaiseEditorsChanged(refOldValue, m_refEditors);
                }
            }
        }

        /// <summary>
        /// Provides access to the editors changes.
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWSynchronizedCollection<DesignConverterInputVM, NamedValueViewForEditionVM>> EditorsChanged;

        /// <summary>
        /// Raises an editors changed event.
        /// </summary>
        protected void RaiseEditorsChanged(IFWSynchronizedCollection<DesignConverterInputVM, NamedValueViewForEditionVM> refOldValue,
            IFWSynchronizedCollection<DesignConverterInputVM, NamedValueViewForEditionVM> refNewValue)
        {
            if (EditorsChanged != null)
            {
                EditorsChanged(this, new IFWPropertyChangedEventArgs<IFWSynchronizedCollection<DesignConverterInputVM, NamedValueViewForEditionVM>>(refOldValue, refNewValue));
            }
        }

        protected IFWSynchronizedCollection<DesignConverterInputVM, NamedValueViewForEditionVM> m_refEditors;

        #endregion // Editors [get/set]

        #region Constructor

        /// <summary>
        /// Label, Description and the converter stay empty until Initialize is called; the
        /// constructor only stores the services locator.
        /// </summary>
        public ConverterEditorVM(IIFWServicesLocator refServicesLocator)
        {
            ServicesLocator = refServicesLocator;
        }

        #endregion // Constructor

        #region Internal members

        /// <summary>
        /// Handles the design converter value changed.
        /// </summary>
        protected virtual void HandleDesignConverterChanged(DesignConverterBindingValueVM refOldValue, 
            DesignConverterBindingValueVM refNewValue)
        {
            // Handle items dereference.
            if (refOldValue != null)
            {
                // The same key as AddReference, so each converter this editor held gets exactly
                // one matching release.
                refOldValue.RemoveReference("CEd_DA");
            }

            // Handle items references.
            if (refNewValue != null)
            {
                // Editors is rebuilt only for a non-null converter; setting DesignConverter to
                // null releases the reference but leaves the previous Editors collection in place.
                refNewValue.AddReference("CEd_DA");

                // Create editors from the converter design value.
                Editors = new IFWSynchronizedCollection<DesignConverterInputVM, NamedValueViewForEditionVM>(refNewValue, "Inputs", EvaluateEditorCreation, 
                    CreateEditor, FinalizeEditor);
            }
        }

        /// <summary>
        /// Handles the editors value changed.
        /// </summary>
        protected virtual void HandleEditorsChanged(IFWObservableCollection<NamedValueViewForEditionVM> refOldValue,
            IFWObservableCollection<NamedValueViewForEditionVM> refNewValue)
        {
        }

        /// <summary>
        /// Test if a new editor need to be created for the specified converter's input.
        /// </summary>
        protected virtual bool EvaluateEditorCreation(DesignConverterInputVM refCandidate)
        {
            // Create a editor for all explicit converter's inputs.
            return (refCandidate.Definition as DesignConverterInputDefinitionVM).ConverterInputType == ConverterInputTypes.eConstant;
        }

        /// <summary>
        /// Creates a editor for the specified converter's input.
        /// </summary>
        protected NamedValueViewForEditionVM CreateEditor(DesignConverterInputVM refSource)
        {
            // Create a editor view model.
            return new NamedValueViewForEditionVM(ServicesLocator, new ConverterInputEditorVM(ServicesLocator, refSource), null);
        }

        /// <summary>
        /// Finalize the specified editor's removal from the collection.
        /// </summary>
        protected void FinalizeEditor(NamedValueViewForEditionVM refItem)
        {
            // Called as an editor leaves the synchronized collection, so each removed input editor
            // is disposed exactly once by this owner.
            refItem.Dispose();
        }

        #endregion // Internal members

        #region Public methods

        public virtual void Initialize(DesignConverterBindingValueVM refConverter)
        {
            // Initialize dereferences refConverter and its Definition before storing it, so a null
            // converter throws here instead of clearing the editor.
            Label = refConverter.Definition.DisplayedName;
            Description = refConverter.Definition.Description;

            // Assigned last so Label and Description are set before DesignConverterChanged
            // subscribers run.
            DesignConverter = refConverter;
        }

        #endregion // Public methods

        #region IDisposable

        /// <summary>
        /// Release the instance's resources.
        /// </summary>
        public override void Dispose()
        {
            // Clearing the converter first runs HandleDesignConverterChanged, which releases the
            // reference taken in AddReference.
            DesignConverter = null;
            ServicesLocator = null;

            // The base is disposed after the converter and locator are cleared, so the reference
            // release above still runs against a live instance.
            base.Dispose();
        }

        #endregion // IDisposable
    }
}
