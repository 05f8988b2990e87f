using SellaNex.Composer.Common.ViewModel;
using SellaNex.Events;
using SellaNex.MVVM.ViewModel;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore;
using System.Linq;

namespace SellaNex.Composer.Common.ViewModels.TriggerEditors
{
    /// <summary>
    /// The default implementation of a trigger editor in composer and customizer.
    /// It basically provides for each parameter of the trigger an editor.
    /// </summary>
    public class DefaultTriggerEditorVM : TriggerEditorVM
    {
        #region Properties

        /// <summary>
        /// Holds the editors for all arguments of the trigger.
        /// </summary>
        protected IFWSynchronizedCollection<DesignTriggerArgumentVM, NamedValueViewForEditionVM> m_refEditors;
        /// <summary>
        /// Returns the editors for all arguments of the trigger.
        /// </summary>
        public IFWSynchronizedCollection<DesignTriggerArgumentVM, NamedValueViewForEditionVM> Editors
        {
            get { return m_refEditors; }
            set
            {
                // Captured before the equality check so the change handler and event get the
                // replaced collection even though the field is overwritten below.
                var oldValue = m_refEditors;

                if (m_refEditors == value)
                    return;

                m_refEditors = value;
                // Item handlers are moved to the new collection before listeners are notified, so
                // editors added once notification begins are already wired to the binding client
                // and view type.
                HandleEditorsChanged(oldValue, m_refEditors);
                NotifyPropertyChanged("Editors");
                RaiseEditorsChanged(oldValue, m_refEditors);
            }
        }
        /// <summary>
        /// Raised each time the property is modified.
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWSynchronizedCollection<DesignTriggerArgumentVM, NamedValueViewForEditionVM>> EditorsChanged;
        /// <summary>
        /// Invoked after the property-changed notification, so event subscribers see the new value
        /// already bound.
        /// </summary>
        protected void RaiseEditorsChanged(IFWSynchronizedCollection<DesignTriggerArgumentVM, NamedValueViewForEditionVM> refOldValue, IFWSynchronizedCollection<DesignTriggerArgumentVM, NamedValueViewForEditionVM> refNewValue)
        {
            if (EditorsChanged != null)
            {
                EditorsChanged(this, new IFWPropertyChangedEventArgs<IFWSynchronizedCollection<DesignTriggerArgumentVM, NamedValueViewForEditionVM>>(refOldValue, refNewValue));
            }
        }
        #endregion

        #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="refServicesLocator">Services locator.</param>
        public DefaultTriggerEditorVM(IIFWServicesLocator refServicesLocator)
            : base(refServicesLocator)
        {
        }
        #endregion

        #region Event handlers

        /// <summary>
        /// Handles the creation of an editor inside the editors collection.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">New editor.</param>
        protected void OnEditorsItemAdded(object sender, IFWGenericEventArgs<object> e)
        {
            (e.Param as NamedValueViewForEditionVM).BindingServiceClient = BindingServiceClient;
            (e.Param as NamedValueViewForEditionVM).ViewType = ViewType;
        }

        /// <summary>
        /// Handles the deletion of an editor from editors collection.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">Deleted editor.</param>
        protected void OnEditorsItemRemoved(object sender, IFWGenericEventArgs<object> e)
        {
            (e.Param as NamedValueViewForEditionVM).BindingServiceClient = null;
        }

        /// <summary>
        /// Editors created later take the view type in OnEditorsItemAdded or in
        /// HandleDesignTriggerChanged; this loop covers editors that already exist.
        /// </summary>
        protected override void HandleViewTypeChanged(NamedValueViewTypes refOldValue, NamedValueViewTypes refNewValue)
        {
            base.HandleViewTypeChanged(refOldValue, refNewValue);

            if (this.Editors != null)
            {
                foreach (var objEditor in Editors)
                    objEditor.ViewType = this.ViewType;
            }
        }

        #endregion

        #region Handlers for base class members

        /// <summary>
        /// The old editors are detached and disposed before the base switches the trigger, and the
        /// new collection is built only afterwards from the new trigger's arguments.
        /// </summary>
        protected override void HandleDesignTriggerChanged(DesignTriggerVM refOldValue, DesignTriggerVM refNewValue)
        {
            if (refOldValue != null)
            {
                // Dispose my editors binding to the definition collection.
                foreach (NamedValueViewForEditionVM objEditor in Editors)
                    objEditor.BindingServiceClient = null;
                // Setting Editors to null unhooks the item handlers through HandleEditorsChanged,
                // so the disposed collection no longer reaches this view model.
                if (Editors != null)
                {
                    Editors.Dispose();
                    Editors = null;
                }
            }

            // Runs between teardown and rebuild so that the base class state reflects the new
            // trigger when the new editors are created.
            base.HandleDesignTriggerChanged(refOldValue, refNewValue);
            if (refNewValue != null)
            {
                // Create a collection of editors from the definition ones.
                Editors = new IFWSynchronizedCollection<DesignTriggerArgumentVM, NamedValueViewForEditionVM>(
                    refNewValue,
                    "Arguments",
                    EvaluateEditorCreation,
                    CreateEditor,
                    FinalizeEditor);
                // Editors made during construction of the collection exist before the item
                // handlers are attached, so they receive the binding client and view type here.
                foreach (NamedValueViewForEditionVM objEditor in Editors)
                {
                    objEditor.BindingServiceClient = BindingServiceClient;
                    objEditor.ViewType = ViewType;
                }
            }
        }
        /// <summary>
        /// Item handlers follow whichever collection Editors currently holds; the setter calls this
        /// before notifying, and a null side is skipped.
        /// </summary>
        protected virtual void HandleEditorsChanged(IFWObservableCollection<NamedValueViewForEditionVM> refOldValue, IFWObservableCollection<NamedValueViewForEditionVM> refNewValue)
        {
            // Stop listening to old collection
            if (refOldValue != null)
            {
                refOldValue.ItemAdded -= this.OnEditorsItemAdded;
                refOldValue.ItemRemoved -= this.OnEditorsItemRemoved;
            }

            // Listen to new collection
            if (refNewValue != null)
            {
                refNewValue.ItemAdded += this.OnEditorsItemAdded;
                refNewValue.ItemRemoved += this.OnEditorsItemRemoved;
            }
        }
        /// <summary>
        /// Evaluates the conditions for creating the editor.
        /// </summary>
        /// <param name="refCandidate">The candidate argument.</param>
        /// <returns>Always true.</returns>
        protected bool EvaluateEditorCreation(DesignTriggerArgumentVM refCandidate)
        {
            // Every argument gets an editor; nothing is filtered.
            return true;
        }
        /// <summary>
        /// Builds an editor.
        /// </summary>
        /// <param name="refSource">The source, here a definition.</param>
        /// <returns>The editor.</returns>
        protected NamedValueViewForEditionVM CreateEditor(DesignTriggerArgumentVM refSource)
        {
            return new NamedValueViewForEditionVM(ServicesLocator, refSource.CreateTriggerArgumentEditor(), BindingServiceClient);
        }
        /// <summary>
        /// Finalizes the editor.
        /// </summary>
        /// <param name="refItem">The editor.</param>
        protected void FinalizeEditor(NamedValueViewForEditionVM refItem)
        {
            // Passed as the finalizer of the synchronized collection, so each editor is disposed
            // by that collection when it drops the editor.
            refItem.Dispose();
        }
        /// <summary>
        /// Base state is updated first, then every existing editor is pointed at the new client,
        /// including null during Dispose.
        /// </summary>
        protected override void HandleBindingServiceClientChanged(BindingServiceClientVM refOldValue, BindingServiceClientVM refNewValue)
        {
            base.HandleBindingServiceClientChanged(refOldValue, refNewValue);
            if (Editors != null)
            {
                foreach (NamedValueViewForEditionVM objEditor in Editors)
                    objEditor.BindingServiceClient = refNewValue;
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Initializes the view model.
        /// </summary>
        /// <param name="refDesignComposite">The design composite that owns the trigger.</param>
        /// <param name="refTrigger">The design trigger.</param>
        /// <remarks>This method is the only VM-wise public means of assigning the design trigger which enables and raises MVVM and other events at the proper time.</remarks> 
        public override void Initialize(AbstractDesignCompositeVM refDesignComposite, DesignTriggerVM refTrigger)
        {
            base.Initialize(refDesignComposite, refTrigger);            
        }

        /// <summary>
        /// Releases binding service and services links.
        /// </summary>
        public override void Dispose()
        {
            // Clearing the client first detaches all current editors through
            // HandleBindingServiceClientChanged before the base releases its services.
            BindingServiceClient = null;
            base.Dispose();
        }
        #endregion
    }
}
