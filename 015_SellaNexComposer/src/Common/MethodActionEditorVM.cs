using System.Linq;
using System.ComponentModel;

using SellaNex.Events;
using SellaNex.SystemCore;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Presentation.Model;
using SellaNex.Presentation.Model.Actions;
using SellaNex.Presentation.Model.Triggers;
using SellaNex.MVVM.ViewModel;
using SellaNex.Composer.Common.ViewModel;
using SellaNex.Presentation.Common;

namespace SellaNex.Composer.Common
{
    #region MethodActionEditorVM

    /// <summary>
    /// Class that represents a method as a BindingAction.
    /// </summary>
    public class MethodActionEditorVM : ActionEditorVM<InvokeServiceModel>
    {
        /// <summary>
        /// the backing field
        /// </summary>
        protected IFWSynchronizedCollection<DesignActionArgumentVM, NamedValueViewForEditionVM> m_refEditors;

        /// <summary>
        /// some editors when needed
        /// </summary>
        public IFWSynchronizedCollection<DesignActionArgumentVM, NamedValueViewForEditionVM> Editors
        {
            get
            {
                return m_refEditors;
            }
            set
            {
                IFWSynchronizedCollection<DesignActionArgumentVM, NamedValueViewForEditionVM> refOldValue = this.m_refEditors;
                // Only a different instance counts as a change. Assigning the same collection
                // again raises no events and hooks no handler twice.
                if (this.m_refEditors != value)
                {
                    this.m_refEditors = value;
                    // Handlers are moved before listeners hear of the change, so an editor added
                    // during notification already gets the current BindingServiceClient.
                    HandleEditorsChanged(refOldValue, this.m_refEditors);
                    NotifyPropertyChanged("Editors");
                    RaiseEditorsChanged(refOldValue, this.m_refEditors);
                }
            }
        }

        /// <summary>
        /// Occurs when the Editors property is changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWSynchronizedCollection<DesignActionArgumentVM, NamedValueViewForEditionVM>> EditorsChanged;

        /// <summary>
        /// Raises the IFW event EditorsChanged.
        /// </summary>
        protected void RaiseEditorsChanged(IFWSynchronizedCollection<DesignActionArgumentVM, NamedValueViewForEditionVM> refOldValue, IFWSynchronizedCollection<DesignActionArgumentVM, NamedValueViewForEditionVM> refNewValue)
        {
            // A local copy keeps a handler removed on another thread from leaving a null delegate
            // between the check and the call.
            IFWPropertyChangedEventHandler<IFWSynchronizedCollection<DesignActionArgumentVM, NamedValueViewForEditionVM>> eventHandler = this.EditorsChanged;
            if (eventHandler != null)
            {
                eventHandler(this, new IFWPropertyChangedEventArgs<IFWSynchronizedCollection<DesignActionArgumentVM, NamedValueViewForEditionVM>>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MethodActionEditorVM"/> class.
        /// </summary>
        /// <param name="refServicesLocator">a services locator</param>
        public MethodActionEditorVM(IIFWServicesLocator refServicesLocator)
            : base(refServicesLocator)
        {
        }

        /// <summary>
        /// Called whenever a new item has been added to Editors.
        /// </summary>
        /// <remarks>Its parameter is in fact a <see cref="NamedValueViewForEditionVM">NamedValueViewForEditionVM</see>.</remarks>
        protected void OnEditorsItemAdded(object sender, IFWGenericEventArgs<object> e)
        {
            (e.Param as NamedValueViewForEditionVM).BindingServiceClient = this.BindingServiceClient;
        }

        /// <summary>
        /// Called whenever an item has been removed from Editors.
        /// </summary>
        /// <remarks>Its parameter is in fact a <see cref="NamedValueViewForEditionVM">NamedValueViewForEditionVM</see>.</remarks>
        protected void OnEditorsItemRemoved(object sender, IFWGenericEventArgs<object> e)
        {
            (e.Param as NamedValueViewForEditionVM).BindingServiceClient = null;
        }

        /// <inheritdoc />
        protected override void HandleViewTypeChanged(NamedValueViewTypes refOldValue, NamedValueViewTypes refNewValue)
        {
            base.HandleViewTypeChanged(refOldValue, refNewValue);
            if (Editors != null)
            {
                foreach (NamedValueViewForEditionVM item in Editors)
                {
                    // Editors always follow this screen's view mode, and new editors pick it up in
                    // HandleEditorsChanged.
                    item.ViewType = ViewType;
                }
            }
        }

        /// <inheritdoc />
        protected override void HandleDesignActionChanged(DesignActionVM refOldValue, DesignActionVM refNewValue)
        {
            // we should free our resources
            if (refOldValue != null && Editors != null)
            {
                // Disposing the old collection runs FinalizeEditor on each editor and frees them.
                // It happens before the base handler, so the old editors are gone before anything
                // else reacts to the new action.
                Editors.Dispose();
                // Setting the property to null goes through the setter, so HandleEditorsChanged
                // unhooks the ItemAdded and ItemRemoved handlers from the disposed collection.
                // Without it, the disposed collection would keep this object alive and keep
                // calling it.
                Editors = null;
            }

            base.HandleDesignActionChanged(refOldValue, refNewValue);

            // let's synchronize our editor list with the corresponding arguments
            if (refNewValue != null)
            {
                // The collection follows the action's "Arguments" property. It keeps one editor
                // for each argument that passes EvaluateEditorCreation and disposes an editor
                // through FinalizeEditor when its argument leaves.
                Editors = new IFWSynchronizedCollection<DesignActionArgumentVM, NamedValueViewForEditionVM>(refNewValue, "Arguments", EvaluateEditorCreation, CreateEditor, FinalizeEditor);
            }
        }

        /// <summary>
        /// Handle the editor change
        /// </summary>
        protected virtual void HandleEditorsChanged(IFWObservableCollection<NamedValueViewForEditionVM> refOldValue, IFWObservableCollection<NamedValueViewForEditionVM> refNewValue)
        {
            // let's take care of events
            if (refOldValue != null)
            {
                // unregister
                refOldValue.ItemAdded -= OnEditorsItemAdded;
                refOldValue.ItemRemoved -= OnEditorsItemRemoved;
            }

            if (refNewValue != null)
            {
                // register
                refNewValue.ItemAdded += OnEditorsItemAdded;
                refNewValue.ItemRemoved += OnEditorsItemRemoved;

                // and update current editors that may have been added without
                // being tracked (see constructors for example)
                foreach (NamedValueViewForEditionVM refNamedValueEditor in refNewValue)
                {
                    refNamedValueEditor.ViewType = ViewType;
                }
            }
        }
        /// <summary>
        /// Evalutes whether an editor must be created for the argument.  
        /// </summary>
        protected virtual bool EvaluateEditorCreation(DesignActionArgumentVM refCandidate)
        {
            // Only arguments with no special role get an editor. The cast assumes every argument
            // definition here is a DesignActionArgumentDefinitionVM, and a definition of any other
            // type would throw.
            return (refCandidate.Definition as DesignActionArgumentDefinitionVM).ArgumentRole == DesignActionArgumentRoles.eNone;
        }

        /// <summary>
        /// Creates the editor for an argument
        /// </summary>
        protected NamedValueViewForEditionVM CreateEditor(DesignActionArgumentVM refSource)
        {
            // The editor gets the current BindingServiceClient when it is built.
            return new NamedValueViewForEditionVM(ServicesLocator, refSource.CreateActionArgumentEditor()
                    , BindingServiceClient);
        }

        protected void FinalizeEditor(NamedValueViewForEditionVM refItem)
        {
            // Called by the synchronized collection when an argument stops having an editor, and
            // for every editor when the collection is disposed.
            refItem.Dispose();
        }

        /// <inheritdoc />
        protected override void HandleBindingServiceClientChanged(BindingServiceClientVM refOldValue, BindingServiceClientVM refNewValue)
        {
            base.HandleBindingServiceClientChanged(refOldValue, refNewValue);

            if (Editors != null)
            {
                foreach (NamedValueViewForEditionVM refEditor in Editors)
                {
                    // The new client is pushed to every existing editor. A null client is passed
                    // on unchanged, which detaches the editors.
                    refEditor.BindingServiceClient = refNewValue;
                }
            }
        }

        /// <inheritdoc />
        public override void Dispose()
        {
            base.Dispose();
        }       
    }

    #endregion
}
