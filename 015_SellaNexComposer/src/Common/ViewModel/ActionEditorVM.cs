/*
 * Edits one action of a design composite by holding the composite, the action, its typed model and
 * a binding client, and keeping an editor extension in step with them. Initialize fills these in
 * order. Setting the action creates the extension through CreateExtension, and the extension's
 * handler then initializes it from the current locator, composite and action. Each settable
 * property follows one pattern: compare, store, run its Handle method, then notify and raise a
 * typed changed event carrying the old and new values. The binding client's picker state decides
 * ViewType, which is forwarded to the extension. Dispose clears the properties so that references
 * are released and replaced objects disposed.
 */
using System;

using SellaNex.MVVM.ViewModel;
using SellaNex.Composer.Extensibility;
using SellaNex.Composer.Extensibility.Interfaces;
using SellaNex.Composer.Contracts.Services;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Presentation.Model.Actions;
using SellaNex.Presentation.Model.Triggers;

namespace SellaNex.Composer.Common.ViewModel
{
    /// <summary>
    /// Specialisation of the MVVM pattern linked to the ActionModel
    /// </summary>
    public class ActionEditorVM<T> : IFWViewModel, IActionEditor where T : ActionModel
    {
        #region Properties

        #region Label

        /// <summary>
        /// Starts as an empty string so Label is not null before Initialize sets it from the action
        /// definition.
        /// </summary>
        protected string m_refLabel = "";
        public string Label
        {
            get
            {
                return this.m_refLabel;
            }
            protected set
            {
                // Notification fires only on an actual change; assigning the same text again
                // raises nothing.
                if (this.m_refLabel != value)
                {
                    this.m_refLabel = value;
                    this.NotifyPropertyChanged("Label");
                }
            }
        }

        #endregion

        #region ViewType

        /// <summary>
        /// Keeps the enum's default until UpdateViewType runs, either during Initialize or when the
        /// binding client changes.
        /// </summary>
        protected NamedValueViewTypes m_refViewType;
        /// <summary>
        /// Type of the view (EditingValues or BindingValues)
        /// </summary>
        public NamedValueViewTypes ViewType
        {
            get
            {
                return this.m_refViewType;
            }
            set
            {
                // The old value is captured before assignment so both the handler and the event
                // receive the old and new pair.
                NamedValueViewTypes refOldValue = this.m_refViewType;

                if (this.m_refViewType != value)
                {
                    this.m_refViewType = value;

                    // The handler runs before notification, so by the time listeners hear of the
                    // change the extension already holds the new view type.
                    this.HandleViewTypeChanged(refOldValue, this.m_refViewType);

                    this.NotifyPropertyChanged("ViewType");
                    this.RaiseViewTypeChanged(refOldValue, this.m_refViewType);
                }
            }
        }

        /// <summary>
        ///  Occurs when the ViewType value changes
        /// </summary>
        public event IFWPropertyChangedEventHandler<NamedValueViewTypes> ViewTypeChanged;

        /// <summary>
        /// Raises the ViewTypeChanged event
        /// </summary>
        /// <param name="refOldValue">old ViewType</param>
        /// <param name="refNewValue">new ViewType</param>
        protected void RaiseViewTypeChanged(NamedValueViewTypes refOldValue, NamedValueViewTypes refNewValue)
        {
            if (this.ViewTypeChanged != null)
            {
                this.ViewTypeChanged(this, new IFWPropertyChangedEventArgs<NamedValueViewTypes>(refOldValue, refNewValue));
            }
        }
        #endregion

        #region Description

        protected string m_refDescription = "";
        public string Description
        {
            get
            {
                return this.m_refDescription;
            }
            protected set
            {
                if (this.m_refDescription != value)
                {
                    this.m_refDescription = value;
                    this.NotifyPropertyChanged("Description");
                }
            }
        }

        #endregion

        #region ServicesLocator

        /// <summary>
        /// Set by the constructor and cleared by Dispose; the private setter keeps other code from
        /// replacing it.
        /// </summary>
        private IIFWServicesLocator m_refServicesLocator;

        public IIFWServicesLocator ServicesLocator
        {
            get
            {
                return this.m_refServicesLocator;
            }

            private set
            {
                if (this.m_refServicesLocator != value)
                {
                    this.m_refServicesLocator = value;
                }
            }
        }

        #endregion

        #region DesignComposite

        protected AbstractDesignCompositeVM m_refDesignComposite;

        public AbstractDesignCompositeVM DesignComposite
        {
            get
            {
                return this.m_refDesignComposite;
            }
            set
            {
                AbstractDesignCompositeVM refOldValue = this.m_refDesignComposite;

                // The equality check keeps a repeated assignment of the same composite from adding
                // a second "AEd_DC" reference through the handler.
                if (this.m_refDesignComposite != value)
                {
                    this.m_refDesignComposite = value;

                    this.HandleDesignCompositeChanged(refOldValue, this.m_refDesignComposite);

                    this.NotifyPropertyChanged("DesignComposite");
                    this.RaiseDesignCompositeChanged(refOldValue, this.m_refDesignComposite);
                }
            }
        }

        /// <summary>
        ///  Occurs when the DesignComposite value changes
        /// </summary>
        public event IFWPropertyChangedEventHandler<AbstractDesignCompositeVM> DesignCompositeChanged;

        /// <summary>
        /// Raises the DesignCompositeChanged event
        /// </summary>
        /// <param name="refOldValue">old DesignComposite</param>
        /// <param name="refNewValue">new DesignComposite</param>
        protected void RaiseDesignCompositeChanged(AbstractDesignCompositeVM refOldValue, AbstractDesignCompositeVM refNewValue)
        {
            if (this.DesignCompositeChanged != null)
            {
                this.DesignCompositeChanged(this, new IFWPropertyChangedEventArgs<AbstractDesignCompositeVM>(refOldValue, refNewValue));
            }
        }

        #endregion

        #region DesignAction

        protected DesignActionVM m_refDesignAction;

        public DesignActionVM DesignAction
        {
            get
            {
                return this.m_refDesignAction;
            }
            set
            {
                DesignActionVM refOldValue = this.m_refDesignAction;

                if (this.m_refDesignAction != value)
                {
                    this.m_refDesignAction = value;

                    // Replacing the action also replaces the extension, since the handler clears
                    // it for an old action and creates a fresh one for a new action.
                    this.HandleDesignActionChanged(refOldValue, this.m_refDesignAction);

                    this.NotifyPropertyChanged("DesignAction");
                    this.RaiseDesignActionChanged(refOldValue, this.m_refDesignAction);
                }
            }
        }

        /// <summary>
        ///  Occurs when the DesignAction value changes
        /// </summary>
        public event IFWPropertyChangedEventHandler<DesignActionVM> DesignActionChanged;

        /// <summary>
        /// Raises the DesignActionChanged event
        /// </summary>
        /// <param name="refOldValue">old DesignAction</param>
        /// <param name="refNewValue">new DesignAction</param>
        protected void RaiseDesignActionChanged(DesignActionVM refOldValue, DesignActionVM refNewValue)
        {
            if (this.DesignActionChanged != null)
            {
                this.DesignActionChanged(this, new IFWPropertyChangedEventArgs<DesignActionVM>(refOldValue, refNewValue));
            }
        }

        #endregion

        #region ActionModel

        /// <summary>
        /// Stays at its previous value, null at first, when Initialize finds a model that is
        /// neither a T nor a remote model wrapping a T.
        /// </summary>
        protected T m_refActionModel = null;

        public T ActionModel
        {
            get
            {
                return this.m_refActionModel;
            }
            set
            {
                T refOldValue = this.m_refActionModel;

                if (this.m_refActionModel != value)
                {
                    this.m_refActionModel = value;

                    this.HandleActionModelChanged(refOldValue, this.m_refActionModel);

                    this.NotifyPropertyChanged("ActionModel");
                    this.RaiseActionModelChanged(refOldValue, this.m_refActionModel);
                }
            }
        }

        /// <summary>
        ///  Occurs when the ActionModel value changes
        /// </summary>
        public event IFWPropertyChangedEventHandler<T> ActionModelChanged;

        /// <summary>
        /// Raises the ActionModelChanged event
        /// </summary>
        /// <param name="refOldValue">old ActionModel</param>
        /// <param name="refNewValue">new ActionModel</param>
        protected void RaiseActionModelChanged(T refOldValue, T refNewValue)
        {
            if (this.ActionModelChanged != null)
            {
                this.ActionModelChanged(this, new IFWPropertyChangedEventArgs<T>(refOldValue, refNewValue));
            }
        }

        #endregion

        #region Extension

        /// <summary>
        /// Created by CreateExtension when a DesignAction is set, and disposed when replaced or
        /// cleared; the protected setter keeps that lifecycle within this class and its subclasses.
        /// </summary>
        protected IActionEditorExtension m_refExtension;

        public virtual IActionEditorExtension Extension
        {
            get
            {
                return this.m_refExtension;
            }
            protected set
            {
                IActionEditorExtension refOldValue = this.m_refExtension;

                if (this.m_refExtension != value)
                {
                    this.m_refExtension = value;

                    // Unlike the other setters, notification comes before the handler, so
                    // listeners see the new Extension before it has been initialized with the
                    // locator, composite and action.
                    this.NotifyPropertyChanged("Extension");
                    this.HandleExtensionChanged(refOldValue, this.m_refExtension);
                    this.RaiseExtensionChanged(refOldValue, this.m_refExtension);
                }
            }
        }

        /// <summary>
        ///  Occurs when the Extension value changes
        /// </summary>
        public event IFWPropertyChangedEventHandler<IActionEditorExtension> ExtensionChanged;

        /// <summary>
        /// Raises the ExtensionChanged event
        /// </summary>
        /// <param name="refOldValue">old Extension</param>
        /// <param name="refNewValue">new Extension</param>
        protected void RaiseExtensionChanged(IActionEditorExtension refOldValue, IActionEditorExtension refNewValue)
        {
            if (this.ExtensionChanged != null)
            {
                this.ExtensionChanged(this, new IFWPropertyChangedEventArgs<IActionEditorExtension>(refOldValue, refNewValue));
            }
        }
        #endregion

        #region BindingServiceClient

        /// <summary>
        /// The setter's handler takes over the client: it subscribes to picker-state changes,
        /// passes the client to the extension and recomputes ViewType.
        /// </summary>
        protected BindingServiceClientVM m_refBindingServiceClient;
        public BindingServiceClientVM BindingServiceClient
        {
            get
            {
                return this.m_refBindingServiceClient;
            }
            set
            {
                BindingServiceClientVM refOldValue = this.m_refBindingServiceClient;

                if (this.m_refBindingServiceClient != value)
                {
                    this.m_refBindingServiceClient = value;

                    this.HandleBindingServiceClientChanged(refOldValue, this.m_refBindingServiceClient);

                    this.NotifyPropertyChanged("BindingServiceClient");
                    this.RaiseBindingServiceClientChanged(refOldValue, this.m_refBindingServiceClient);
                }
            }
        }

        /// <summary>
        ///  Occurs when the BindingServiceClient value changes
        /// </summary>
        public event IFWPropertyChangedEventHandler<BindingServiceClientVM> BindingServiceClientChanged;

        /// <summary>
        /// Raises the BindingServiceClientChanged event
        /// </summary>
        /// <param name="refOldValue">old BindingServiceClient</param>
        /// <param name="refNewValue">new BindingServiceClient</param>
        protected void RaiseBindingServiceClientChanged(BindingServiceClientVM refOldValue, BindingServiceClientVM refNewValue)
        {
            if (this.BindingServiceClientChanged != null)
            {
                this.BindingServiceClientChanged(this, new IFWPropertyChangedEventArgs<BindingServiceClientVM>(refOldValue, refNewValue));
            }
        }

        #endregion

        #region ShowTimeline

        /// <summary>
        /// Filled by the constructor from the trigger-action window service; no handler runs on
        /// change, only notification and the event.
        /// </summary>
        protected IFWDelegateCommand m_refShowTimeline;
        public IFWDelegateCommand ShowTimeline
        {
            get
            {
                return this.m_refShowTimeline;
            }
            set
            {
                IFWDelegateCommand refOldValue = this.m_refShowTimeline;

                if (this.m_refShowTimeline != value)
                {
                    this.m_refShowTimeline = value;

                    this.NotifyPropertyChanged("ShowTimeline");
                    this.RaiseShowTimelineChanged(refOldValue, this.m_refShowTimeline);
                }
            }
        }

        /// <summary>
        ///  Occurs when the ShowTimeline value changes
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWDelegateCommand> ShowTimelineChanged;

        /// <summary>
        /// Raises the ShowTimelineChanged event
        /// </summary>
        /// <param name="refOldValue">old ShowTimeline</param>
        /// <param name="refNewValue">new ShowTimeline</param>
        protected void RaiseShowTimelineChanged(IFWDelegateCommand refOldValue, IFWDelegateCommand refNewValue)
        {
            if (this.ShowTimelineChanged != null)
            {
                this.ShowTimelineChanged(this, new IFWPropertyChangedEventArgs<IFWDelegateCommand>(refOldValue, refNewValue));
            }
        }

        #endregion

        #region HideTimeline

        protected IFWDelegateCommand m_refHideTimeline;
        public IFWDelegateCommand HideTimeline
        {
            get
            {
                return this.m_refHideTimeline;
            }
            set
            {
                IFWDelegateCommand refOldValue = this.m_refHideTimeline;

                if (this.m_refHideTimeline != value)
                {
                    this.m_refHideTimeline = value;

                    this.NotifyPropertyChanged("HideTimeline");
                    this.RaiseHideTimelineChanged(refOldValue, this.m_refHideTimeline);
                }
            }
        }

        /// <summary>
        ///  Occurs when the HideTimeline value changes
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWDelegateCommand> HideTimelineChanged;

        /// <summary>
        /// Raises the HideTimelineChanged event
        /// </summary>
        /// <param name="refOldValue">old HideTimeline</param>
        /// <param name="refNewValue">new HideTimeline</param>
        protected void RaiseHideTimelineChanged(IFWDelegateCommand refOldValue, IFWDelegateCommand refNewValue)
        {
            if (this.HideTimelineChanged != null)
            {
                this.HideTimelineChanged(this, new IFWPropertyChangedEventArgs<IFWDelegateCommand>(refOldValue, refNewValue));
            }
        }

        #endregion

        #endregion

        #region Constructor

        /// <summary>
        /// Creates a new instance of ActionEditorVM class with the specified services locator.
        /// </summary>
        /// <param name="refServicesLocator">The services locator associated to this ViewModel.</param>
        public ActionEditorVM(IIFWServicesLocator refServicesLocator)
        {
            // The locator must be stored first, because the next two lines resolve the window
            // service through the property; a null locator fails on the Resolve call.
            this.ServicesLocator = refServicesLocator;

            // The service is resolved separately for each command, and both commands are read once
            // here and not refreshed later.
            ShowTimeline = ServicesLocator.Resolve<ITriggerActionWindowService>().ShowTimeline;
            HideTimeline = ServicesLocator.Resolve<ITriggerActionWindowService>().HideTimeline;
        }

        #endregion

        #region PickerInOpeningState

        /// <summary>
        /// Ignores the event arguments and recomputes the view type from the client's current
        /// picker state, so the opening state maps to binding values and any other state to editing
        /// values.
        /// </summary>
        protected void OnIsPickerInOpeningStateChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            UpdateViewType();
        }

        #endregion

        #region EventHandlers

        #region View type

        /// <summary>
        /// Called from the ViewType setter. When no extension exists yet, HandleExtensionChanged
        /// later copies the current ViewType onto the new one.
        /// </summary>
        protected virtual void HandleViewTypeChanged(NamedValueViewTypes refOldValue, NamedValueViewTypes refNewValue)
        {
            if (Extension != null)
            {
                Extension.ViewType = refNewValue;
            }
        }

        #endregion

        protected virtual void HandleDesignCompositeChanged(AbstractDesignCompositeVM refOldValue, AbstractDesignCompositeVM refNewValue)
        {
            // Each composite carries the "AEd_DC" tag while this editor holds it. The old one is
            // released before the new one is referenced, and null on either side is skipped, as
            // happens on the first set and in Dispose.
            if (refOldValue != null)
            {
                refOldValue.RemoveReference("AEd_DC");
            }

            if (refNewValue != null)
            {
                refNewValue.AddReference("AEd_DC");
            }
        }

        protected virtual void HandleDesignActionChanged(DesignActionVM refOldValue, DesignActionVM refNewValue)
        {
            // The extension is cleared, and so disposed through HandleExtensionChanged, before the
            // old action's reference is released. The extension built for the old action is
            // therefore gone before that release.
            if (refOldValue != null)
            {
                Extension = null;
                refOldValue.RemoveReference("AEd_DA");
            }

            if (refNewValue != null)
            {
                // DesignAction already holds the new value at this point, so
                // HandleExtensionChanged initializes the created extension with this action and
                // the current DesignComposite.
                refNewValue.AddReference("AEd_DA");
                Extension = CreateExtension();
            }
        }

        /// <summary>
        /// Empty hook for subclasses. In Initialize the typed model is set after DesignAction, so
        /// the extension already exists when this runs.
        /// </summary>
        protected virtual void HandleActionModelChanged(T refOldValue, T refNewValue)
        {
        }

        protected virtual void HandleExtensionChanged(IActionEditorExtension refOldValue, IActionEditorExtension refNewValue)
        {
            if (refOldValue != null)
            {
                // The client is detached before the extension is disposed. The client itself stays
                // alive, since it is disposed only in HandleBindingServiceClientChanged.
                refOldValue.BindingServiceClient = null;
                refOldValue.Dispose();
            }

            if (refNewValue != null)
            {
                // Initialize reads DesignComposite and DesignAction from this editor, which is why
                // the composite must be assigned before the action.
                refNewValue.Initialize(ServicesLocator, DesignComposite, DesignAction);
                // BindingServiceClient is still null when the extension is created during a first
                // Initialize; HandleBindingServiceClientChanged passes the client along once it is
                // set.
                refNewValue.BindingServiceClient = BindingServiceClient;

                // as Extension is created when DesignAction change, we need to set ViewType here
                refNewValue.ViewType = ViewType;
            }
        }

        /// <summary>
        /// Handles the BindingServiceClient changing value.
        /// </summary>
        /// <param name="refOldValue">The old BindingServiceClientVM.</param>
        /// <param name="refNewValue">The new BindingServiceClientVM.</param>
        protected virtual void HandleBindingServiceClientChanged(BindingServiceClientVM refOldValue, BindingServiceClientVM refNewValue)
        {
            if (refOldValue != null)
            {
                // Unsubscribing before disposing removes this editor's handler from the old
                // client. Disposing the old client here makes this editor responsible for every
                // client assigned to it.
                refOldValue.IsPickerInOpeningStateChanged -= OnIsPickerInOpeningStateChanged;
                refOldValue.Dispose();
            }

            if (refNewValue != null)
            {
                refNewValue.IsPickerInOpeningStateChanged += OnIsPickerInOpeningStateChanged;
            }

            // The extension gets the same client the editor now listens to; null is forwarded too,
            // as happens in Dispose.
            if (Extension != null)
            {
                Extension.BindingServiceClient = refNewValue;
            }

            // Recomputes ViewType for the new client. For example, a null client, or one whose
            // picker is not opening, gives eEditingValues.
            UpdateViewType();
        }

        protected void UpdateViewType()
        {
            // The null check sends the missing-client case to editing values instead of throwing;
            // the ViewType setter does nothing when the result equals the current value.
            if (BindingServiceClient != null && BindingServiceClient.IsPickerInOpeningState)
            {
                ViewType = NamedValueViewTypes.eBindingValues;
            }
            else
            {
                ViewType = NamedValueViewTypes.eEditingValues;
            }
        }

        #endregion

        #region Extension creation

        /// <summary>
        /// Virtual factory called each time a new non-null DesignAction is set. Subclasses override
        /// it to supply their own extension, and the result is initialized by
        /// HandleExtensionChanged, not here.
        /// </summary>
        protected virtual IActionEditorExtension CreateExtension()
        {
            return new DefaultAnimationEditorExtensionVM(ServicesLocator);
        }

        #endregion

        /// <summary>
        /// Initializes the model with given composite and action.
        /// </summary>
        /// <param name="refComposite">The composite.</param>
        /// <param name="refAction">The action.</param>
        public virtual void Initialize(AbstractDesignCompositeVM refComposite, DesignActionVM refAction)
        {
            // refAction must not be null, since its Definition is read first; Label and
            // Description change only here and in subclasses.
            Label = refAction.Definition.Name;
            Description = refAction.Definition.Description;

            // Order matters. DesignComposite must be set before DesignAction, because setting the
            // action creates the extension, which is initialized with the current composite.
            DesignComposite = refComposite;
            DesignAction = refAction;

            // The model is used directly when it is a T, or unwrapped when it is a remote action
            // model whose inner action is a T. Otherwise ActionModel keeps its previous value.
            if (refAction.Model is T)
            {
                ActionModel = refAction.Model as T;
            }
            else if (refAction.Model is RemoteActionModel && (refAction.Model as RemoteActionModel).Action is T)
            {
                ActionModel = (refAction.Model as RemoteActionModel).Action as T;
            }

            // The as cast yields null when the composite is not a DesignLocalCompositeVM, and that
            // null is what the binding panel context receives.
            TriggerBindingPanelContext dialogContext = new TriggerBindingPanelContext(DesignComposite as DesignLocalCompositeVM, DesignAction.Trigger);

            // A new client is built on each call. The setter disposes any previous client, hooks
            // the picker event and hands the client to the extension.
            BindingServiceClient = new BindingServiceClientVM(ServicesLocator, dialogContext);

            UpdateViewType();
        }



        #region IFWDisposable

        public override void Dispose()
        {
            // The client is cleared first, before the extension is disposed. Clearing it
            // unsubscribes and disposes it, detaches it from the extension, and resets ViewType to
            // editing values.
            BindingServiceClient = null;
            Extension = null;

            // Clearing the composite and the action releases their "AEd_DC" and "AEd_DA"
            // references; the action's handler finds no extension left to dispose.
            DesignComposite = null;
            DesignAction = null;

            ActionModel = null;

            ServicesLocator = null;

            // Base disposal runs last, once the handlers triggered by the cleared properties have
            // finished.
            base.Dispose();
        }

        #endregion
    }
}
