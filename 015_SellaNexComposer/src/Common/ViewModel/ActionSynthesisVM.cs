/*
 * Presents one design action as a compact summary item. It exposes the action's icons, info text,
 * selection state and timeline visibility for binding, and turns its three commands into
 * SelectionRequested, DeleteRequested and ShowPopupRequested events for whoever owns the item.
 * Each model property setter follows the same sequence: compare, store, run a virtual Handle hook,
 * send a property notification, then raise a typed change event carrying the old and new values.
 * The Handle hooks move event subscriptions from the old source to the new one and then recompute
 * derived state through UpdateIsSelected, UpdateDesignInfos and UpdateDisplayRemoteIndicator.
 * Dispose sets each source back to null, so the same hooks detach their handlers.
 */
using System;

using SellaNex.ServicesLocator.Interfaces;
using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Model.Actions;
using SellaNex.Composer.Contracts.Services;
using SellaNex.Presentation.Model;

namespace SellaNex.Composer.Common.ViewModel
{
    public class ActionSynthesisVM : IFWViewModel
    {
        #region Fields

        /// <summary>
        /// Resolves ITriggerActionWindowService, whose timeline visibility this item mirrors while
        /// the locator is set.
        /// </summary>
        protected IIFWServicesLocator m_refServicesLocator;

        /// <summary>
        /// Fallback source for IsSelected when no action is bound; its IsEditingNewActionChanged
        /// event is followed while it is assigned.
        /// </summary>
        protected ActionsEditionVM m_refActionsEdition;

        /// <summary>
        /// Holds a reference registered under the key AcSy_DC for as long as it is assigned here.
        /// </summary>
        protected DesignLocalCompositeVM m_refDesignComposite;

        /// <summary>
        /// Action being summarized; it stays null until a caller assigns it, since the constructor
        /// leaves it unset.
        /// </summary>
        protected DesignActionVM m_refAction;
        private bool m_refHasActionInfo;
        protected bool m_refDisplayDisplayRemoteIndicator;
        private string m_refActionInfo;
        private string m_refActionIcon;
        private string m_refTargetIcon;
        protected bool m_refIsSelected;
        protected bool m_refIsTimelineVisible;

        protected SellaNex.MVVM.ViewModel.IFWDelegateCommand m_refSelectActionCommand;
        protected SellaNex.MVVM.ViewModel.IFWDelegateCommand m_refDeleteActionCommand;
        protected SellaNex.MVVM.ViewModel.IFWDelegateCommand m_refShowPopupCommand;
        #endregion Fields

        #region Properties
        /// <summary>
        /// The Handle hook runs before the notification, so listeners of either notification
        /// already see IsTimelineVisible read from the new locator.
        /// </summary>
        public IIFWServicesLocator ServicesLocator
        {
            get { return m_refServicesLocator; }
            set
            {
                IIFWServicesLocator refOldValue = m_refServicesLocator;
                if (m_refServicesLocator != value)
                {
                    m_refServicesLocator = value;
                    this.HandleServicesLocatorChanged(refOldValue, m_refServicesLocator);
                    NotifyPropertyChanged("ServicesLocator");
                    this.RaiseServicesLocatorChanged(refOldValue, m_refServicesLocator);
                }
            }
        }

        public ActionsEditionVM ActionsEdition
        {
            get { return m_refActionsEdition; }
            set
            {
                ActionsEditionVM refOldValue = m_refActionsEdition;
                if (m_refActionsEdition != value)
                {
                    m_refActionsEdition = value;
                    this.HandleActionsEditionChanged(refOldValue, m_refActionsEdition);
                    NotifyPropertyChanged("ActionsEdition");
                    this.RaiseActionsEditionChanged(refOldValue, m_refActionsEdition);
                }
            }
        }

        public DesignLocalCompositeVM DesignComposite
        {
            get { return m_refDesignComposite; }
            // Settable only from this class or derived ones; outside callers supply it through the
            // constructor.
            protected set
            {
                DesignLocalCompositeVM refOldValue = m_refDesignComposite;
                if (m_refDesignComposite != value)
                {
                    m_refDesignComposite = value;
                    this.HandleDesignCompositeChanged(refOldValue, m_refDesignComposite);
                    NotifyPropertyChanged("DesignComposite");
                    this.RaiseDesignCompositeChanged(refOldValue, m_refDesignComposite);
                }
            }
        }

        /// <summary>
        /// Assigning null detaches the old action's handlers and resets derived values: IsSelected
        /// falls back to ActionsEdition, the icons clear, ActionInfo becomes an empty string and
        /// the remote indicator turns off.
        /// </summary>
        public DesignActionVM Action
        {
            get { return m_refAction; }
            set
            {
                DesignActionVM refOldValue = m_refAction;
                if (m_refAction != value)
                {
                    m_refAction = value;
                    this.HandleActionChanged(refOldValue, m_refAction);
                    NotifyPropertyChanged("Action");
                    this.RaiseActionChanged(refOldValue, m_refAction);
                }
            }
        }

        public bool HasActionInfo
        {
            get { return m_refHasActionInfo; }
            // Unlike DisplayRemoteIndicator, this setter and those of ActionInfo, ActionIcon and
            // TargetIcon notify on every assignment, even an unchanged one, so each
            // UpdateDesignInfos call raises four notifications.
            protected set
            {
                m_refHasActionInfo = value;
                NotifyPropertyChanged("HasActionInfo");
            }
        }

        public bool DisplayRemoteIndicator
        {
            get { return this.m_refDisplayDisplayRemoteIndicator; }
            protected set
            {
                if (this.m_refDisplayDisplayRemoteIndicator != value)
                {
                    this.m_refDisplayDisplayRemoteIndicator = value;
                    this.NotifyPropertyChanged("DisplayRemoteIndicator");
                }
            }
        }

        public string ActionInfo
        {
            get { return m_refActionInfo; }
            protected set
            {
                m_refActionInfo = value;
                NotifyPropertyChanged("ActionInfo");
            }
        }

        public string ActionIcon
        {
            get { return this.m_refActionIcon; }
            protected set
            {
                this.m_refActionIcon = value;
                NotifyPropertyChanged("ActionIcon");
            }
        }

        public string TargetIcon
        {
            get { return this.m_refTargetIcon; }
            protected set
            {
                this.m_refTargetIcon = value;
                NotifyPropertyChanged("TargetIcon");
            }
        }

        /// <summary>
        /// The setter is public, but UpdateIsSelected overwrites the value whenever the action's
        /// selection, the editing flag or the bound action changes.
        /// </summary>
        public bool IsSelected
        {
            get { return m_refIsSelected; }
            set
            {
                bool refOldValue = m_refIsSelected;
                if (m_refIsSelected != value)
                {
                    m_refIsSelected = value;
                    this.HandleIsSelectedChanged(refOldValue, m_refIsSelected);
                    NotifyPropertyChanged("IsSelected");
                    this.RaiseIsSelectedChanged(refOldValue, m_refIsSelected);
                }
            }
        }

        public bool IsTimelineVisible
        {
            get { return m_refIsTimelineVisible; }
            set
            {
                bool refOldValue = m_refIsTimelineVisible;
                if (m_refIsTimelineVisible != value)
                {
                    m_refIsTimelineVisible = value;
                    this.HandleIsTimelineVisibleChanged(refOldValue, m_refIsTimelineVisible);
                    NotifyPropertyChanged("IsTimelineVisible");
                    this.RaiseIsTimelineVisibleChanged(refOldValue, m_refIsTimelineVisible);
                }
            }
        }
        
        /// <summary>
        /// Command setters notify but raise no typed change event, unlike the model properties.
        /// </summary>
        public SellaNex.MVVM.ViewModel.IFWDelegateCommand SelectActionCommand
        {

            get { return m_refSelectActionCommand; }
            set
            {
                if (m_refSelectActionCommand != value)
                {
                    m_refSelectActionCommand = value;
                    NotifyPropertyChanged("SelectActionCommand");
                }
            }
        }

        public SellaNex.MVVM.ViewModel.IFWDelegateCommand DeleteActionCommand
        {

            get { return m_refDeleteActionCommand; }
            set
            {
                if (m_refDeleteActionCommand != value)
                {
                    m_refDeleteActionCommand = value;
                    NotifyPropertyChanged("DeleteActionCommand");
                }
            }
        }

        public SellaNex.MVVM.ViewModel.IFWDelegateCommand ShowPopupCommand
        {

            get { return m_refShowPopupCommand; }
            set
            {
                if (m_refShowPopupCommand != value)
                {
                    m_refShowPopupCommand = value;
                    NotifyPropertyChanged("ShowPopupCommand");
                }
            }
        }

        #endregion Properties


        #region Events
        /// <summary>
        /// Raised by the commands with empty EventArgs; this item never changes selection or
        /// deletes anything itself, it only asks its listeners to.
        /// </summary>
        public event System.EventHandler SelectionRequested;
        public event System.EventHandler DeleteRequested;

        public event System.EventHandler ShowPopupRequested;


        #endregion Events

        #region Constructors

        /// <summary>
        /// Assignment order matters. The locator comes first, so IsTimelineVisible is read and
        /// subscribed. Setting DesignComposite runs UpdateDesignInfos, which leaves empty infos
        /// because no Action exists yet. Assigning ActionsEdition does not recompute selection, so
        /// the final UpdateIsSelected is what makes IsSelected follow IsEditingNewAction at
        /// creation.
        /// </summary>
        public ActionSynthesisVM(IIFWServicesLocator refServicesLocator,
            ActionsEditionVM refActionsEdition, DesignLocalCompositeVM refModel)
        {
            this.ServicesLocator = refServicesLocator;
            this.ActionsEdition = refActionsEdition;
            this.DesignComposite = refModel;
            
            DeleteActionCommand = new SellaNex.MVVM.ViewModel.IFWDelegateCommand(o => ExecuteDeleteAction(o));

            SelectActionCommand = new SellaNex.MVVM.ViewModel.IFWDelegateCommand(o => ExecuteSelectAction(o));

            ShowPopupCommand = new SellaNex.MVVM.ViewModel.IFWDelegateCommand(o => ExecuteShowPopup(o));

            this.UpdateIsSelected();
        }
        #endregion Constructors

        #region Methods

        /// <summary>
        /// Ignores the event arguments and reads the flag again from the service resolved through
        /// the current locator.
        /// </summary>
        protected void OnIsTimelineVisibleChanged(Object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            this.IsTimelineVisible = this.ServicesLocator.Resolve<ITriggerActionWindowService>().IsTimelineVisible;
        }

        protected void OnActionIsSelectedChanged(Object sender, SellaNex.MVVM.ViewModel.IFWPropertyChangedEventArgs<bool> args)
        {
            this.UpdateIsSelected();
        }

        protected void OnActionInfosChanged(Object sender, SellaNex.MVVM.ViewModel.IFWPropertyChangedEventArgs<string> args)
        {
            this.UpdateDesignInfos();
        }

        /// <summary>
        /// Only has an effect while no Action is bound, since UpdateIsSelected prefers the action's
        /// own flag.
        /// </summary>
        protected void OnActionsEditionIsEditingNewActionChanged(Object sender, SellaNex.MVVM.ViewModel.IFWPropertyChangedEventArgs<bool> args)
        {
            this.UpdateIsSelected();
        }

        protected void ExecuteDeleteAction(object objParam)
        {
            this.RaiseDeleteRequested();
        }

        protected void ExecuteSelectAction(object objParam)
        {
            this.RaiseSelectionRequested();
        }

        /// <summary>
        /// An unselected item first asks to be selected and then asks for the popup, so listeners
        /// handle the selection before the popup request arrives. An already selected item raises
        /// only the popup request.
        /// </summary>
        protected void ExecuteShowPopup(object objParam)
        {
            if (!this.IsSelected)
            {
                this.RaiseSelectionRequested();
            }
            this.RaiseShowPopupRequested();
        }

        /// <summary>
        /// this.ServicesLocator equals refNewValue here because the setter stores the field before
        /// calling this hook. On a swap between two non-null locators, IsTimelineVisible is first
        /// forced to false and then set from the new service, which can raise two rounds of change
        /// notifications.
        /// </summary>
        protected virtual void HandleServicesLocatorChanged(IIFWServicesLocator refOldValue, IIFWServicesLocator refNewValue)
        {
            // Dispose du locator de l'ancien modèle
            if (refOldValue != null)
            {
                refOldValue.Resolve<ITriggerActionWindowService>().IsTimelineVisibleChanged -=
                    OnIsTimelineVisibleChanged;
                this.IsTimelineVisible = false;
            }
            // Assignation du locator du nouveau modèle
            if (refNewValue != null)
            {
                this.IsTimelineVisible = this.ServicesLocator.Resolve<ITriggerActionWindowService>().IsTimelineVisible;
                this.ServicesLocator.Resolve<ITriggerActionWindowService>().IsTimelineVisibleChanged +=
                    OnIsTimelineVisibleChanged;
            }
        }

        /// <summary>
        /// Keeps one subscription to the current edition's IsEditingNewActionChanged; it does not
        /// recompute IsSelected itself.
        /// </summary>
        protected virtual void HandleActionsEditionChanged(ActionsEditionVM refOldValue, ActionsEditionVM refNewValue)
        {
            if (refOldValue != null)
            {
                refOldValue.IsEditingNewActionChanged -= OnActionsEditionIsEditingNewActionChanged;
            }
            if (refNewValue != null)
            {
                refNewValue.IsEditingNewActionChanged += OnActionsEditionIsEditingNewActionChanged;
            }
        }

        /// <summary>
        /// AddReference and RemoveReference use the same key, so each composite gets one removal
        /// for every addition made here. The infos refresh afterwards reads only Action, so with no
        /// action bound it resets the displayed values.
        /// </summary>
        protected virtual void HandleDesignCompositeChanged(DesignLocalCompositeVM refOldValue, DesignLocalCompositeVM refNewValue)
        {
            if (refOldValue != null)
            {
                refOldValue.RemoveReference("AcSy_DC");
            }
            if (refNewValue != null)
            {
                refNewValue.AddReference("AcSy_DC");
            }
            UpdateDesignInfos();
        }

        /// <summary>
        /// Subscriptions move to the new action before the three updates, so both the recomputed
        /// state and later changes come from the same action. With null, the updates fall back to
        /// their defaults.
        /// </summary>
        protected virtual void HandleActionChanged(DesignActionVM refOldValue, DesignActionVM refNewValue)
        {
            if (refOldValue != null)
            {
                refOldValue.IsSelectedChanged -= OnActionIsSelectedChanged;
                refOldValue.InfosChanged -= OnActionInfosChanged;
            }
            if (refNewValue != null)
            {
                refNewValue.IsSelectedChanged += OnActionIsSelectedChanged;
                refNewValue.InfosChanged += OnActionInfosChanged;
            }
            this.UpdateIsSelected();
            this.UpdateDesignInfos();
            this.UpdateDisplayRemoteIndicator();
        }



        /// <summary>
        /// Empty extension points that the IsSelected and IsTimelineVisible setters call before
        /// notifying; derived classes can override them.
        /// </summary>
        protected virtual void HandleIsSelectedChanged(bool refOldValue, bool refNewValue)
        {
        }

        protected virtual void HandleIsTimelineVisibleChanged(bool refOldValue, bool refNewValue)
        {
        }

        /// <summary>
        /// Depends only on the runtime type of Action.Model: a RemoteActionModel shows the
        /// indicator, while any other model, a null model or a null Action hides it.
        /// </summary>
        private void UpdateDisplayRemoteIndicator()
        {
            if (this.Action != null)
            {
                this.DisplayRemoteIndicator = this.Action.Model is RemoteActionModel;
            }
            else
            {
                this.DisplayRemoteIndicator = false;
            }
        }

        /// <summary>
        /// Priority order is the bound action's own flag, then IsEditingNewAction, then false. For
        /// example, with no Action and an edition that is editing a new action, IsSelected becomes
        /// true.
        /// </summary>
        protected void UpdateIsSelected()
        {
            if (this.Action != null)
            {
                this.IsSelected = Action.IsSelected;
            }
            else if (this.ActionsEdition != null)
            {
                this.IsSelected = ActionsEdition.IsEditingNewAction;
            }
            else
            {
                this.IsSelected = false;
            }
        }

        /// <summary>
        /// Infos are shown only when the action has a Definition, and an action without one is
        /// treated like no action. HasActionInfo is true whenever Infos is non-null, including an
        /// empty string, while the fallback uses an empty string with HasActionInfo false.
        /// </summary>
        protected void UpdateDesignInfos()
        {
            if ((this.Action != null) && (this.Action.Definition != null))
            {
                this.ActionIcon = this.Action.Definition.Icon;
                this.ActionInfo = this.Action.Infos;
                this.TargetIcon = this.Action.TargetIcon;
                this.HasActionInfo = this.ActionInfo != null;
            }
            else
            {
                this.ActionIcon = null;
                this.ActionInfo = "";
                this.TargetIcon = null;
                this.HasActionInfo = false;
            }
        }

        /// <summary>
        /// Each Raise method checks for subscribers before invoking, so raising with no listeners
        /// does nothing.
        /// </summary>
        protected void RaiseSelectionRequested()
        {
            if (this.SelectionRequested != null)
            {
                this.SelectionRequested(this, new System.EventArgs());
            }
        }

        protected void RaiseDeleteRequested()
        {
            if (this.DeleteRequested != null)
            {
                this.DeleteRequested(this, new System.EventArgs());
            }
        }
        protected void RaiseShowPopupRequested()
        {
            if (this.ShowPopupRequested != null)
            {
                this.ShowPopupRequested(this, new System.EventArgs());
            }
        }

        /// <summary>
        /// Typed change events carry the values before and after the assignment and fire after
        /// NotifyPropertyChanged; ActionsEditionVMChanged is the one raised by the ActionsEdition
        /// setter.
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> IsSelectedChanged;

        public event IFWPropertyChangedEventHandler<bool> IsTimelineVisibleChanged;

        public event IFWPropertyChangedEventHandler<IIFWServicesLocator> ServicesLocatorChanged;

        public event IFWPropertyChangedEventHandler<ActionsEditionVM> ActionsEditionVMChanged;

        public event IFWPropertyChangedEventHandler<DesignLocalCompositeVM> DesignCompositeChanged;

        public event IFWPropertyChangedEventHandler<DesignActionVM> ActionChanged;

        protected void RaiseServicesLocatorChanged(IIFWServicesLocator refOldValue, IIFWServicesLocator refNewValue)
        {
            if (this.ServicesLocatorChanged != null)
            {
                this.ServicesLocatorChanged(this, new IFWPropertyChangedEventArgs<IIFWServicesLocator>(refOldValue, refNewValue));
            }
        }

        protected void RaiseActionsEditionChanged(ActionsEditionVM refOldValue, ActionsEditionVM refNewValue)
        {
            if (this.ActionsEditionVMChanged != null)
            {
                this.ActionsEditionVMChanged(this, new IFWPropertyChangedEventArgs<ActionsEditionVM>(refOldValue, refNewValue));
            }
        }

        protected void RaiseDesignCompositeChanged(DesignLocalCompositeVM refOldValue, DesignLocalCompositeVM refNewValue)
        {
            if (this.DesignCompositeChanged != null)
            {
                this.DesignCompositeChanged(this, new IFWPropertyChangedEventArgs<DesignLocalCompositeVM>(refOldValue, refNewValue));
            }
        }

        protected void RaiseActionChanged(DesignActionVM refOldValue, DesignActionVM refNewValue)
        {
            if (this.ActionChanged != null)
            {
                this.ActionChanged(this, new IFWPropertyChangedEventArgs<DesignActionVM>(refOldValue, refNewValue));
            }
        }

        protected void RaiseIsSelectedChanged(bool refOldValue, bool refNewValue)
        {
            if (this.IsSelectedChanged != null)
            {
                this.IsSelectedChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        protected void RaiseIsTimelineVisibleChanged(bool refOldValue, bool refNewValue)
        {
            if (this.IsTimelineVisibleChanged != null)
            {
                this.IsTimelineVisibleChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// The dispose method
        /// </summary>
        public override void Dispose()
        {
            // Action is cleared while ActionsEdition is still set, so IsSelected falls back to
            // IsEditingNewAction and keeps that value, because clearing ActionsEdition does not
            // recompute it. Clearing ServicesLocator unsubscribes from the window service and sets
            // IsTimelineVisible to false. Each null assignment still raises notifications to any
            // remaining listeners.
            this.Action = null;
            this.DesignComposite = null;
            this.ActionsEdition = null;
            this.ServicesLocator = null;
            this.DeleteActionCommand = null;

            // Base disposal runs last, after the handlers attached by the Handle hooks have been
            // detached above.
            base.Dispose();
        }
        #endregion Methods
    }
}
