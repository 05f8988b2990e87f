/*
 * Presents one action of a composite in a cross-reference view. It holds the composite and the
 * action, derives display strings (action name, target name, icon) from the action, and offers two
 * commands that pass the action or its target to the selection service. Every property setter
 * follows the same order: store the value, run the protected Handle hook, raise the generic
 * property notification, then raise the typed event with the old and new values. Setting Composite
 * moves a reference registered under a fixed key from the old composite to the new one, and
 * setting Action clears and recomputes the derived strings.
 */
using SellaNex.MVVM.ViewModel;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore;
using SellaNex.Presentation.Model.Remoting;
using SellaNex.Presentation.Model.Common;
using SellaNex.Composer.Contracts.Services;

namespace SellaNex.Composer.Common.Referencing.CrossReferences
{
    public class CrossReferenceActionDetailVM : IFWViewModel
    {
        #region Properties
        protected DesignLocalCompositeVM m_refComposite = null;
        public DesignLocalCompositeVM Composite
        {
            get { return m_refComposite; }
            set
            {
                // The old value is captured before assignment so that both the hook and the typed
                // event receive the old and new pair.
                DesignLocalCompositeVM refOldValue = m_refComposite;
                // Assigning the instance already held does nothing, so no hook runs and no events
                // fire.
                if (m_refComposite != value)
                {
                    m_refComposite = value;
                    // The hook runs before any notification, so subscribers already see the
                    // effects of the hook when they are called.
                    HandleCompositeChanged(refOldValue, m_refComposite);
                    NotifyPropertyChanged("Composite");
                    RaiseCompositeChanged(refOldValue, m_refComposite);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<DesignLocalCompositeVM> CompositeChanged;
        protected void RaiseCompositeChanged(DesignLocalCompositeVM refOldValue, DesignLocalCompositeVM refNewValue)
        {
            if (CompositeChanged != null)
                CompositeChanged(this, new IFWPropertyChangedEventArgs<DesignLocalCompositeVM>(refOldValue, refNewValue));
        }

        protected DesignActionVM m_refAction = null;
        public DesignActionVM Action
        {
            get { return m_refAction; }
            set
            {
                DesignActionVM refOldValue = m_refAction;
                if (m_refAction != value)
                {
                    m_refAction = value;
                    // HandleActionChanged assigns ActionName, TargetName and ActionIcon. Their
                    // change events therefore fire, nested, before the Action notification and the
                    // ActionChanged event.
                    HandleActionChanged(refOldValue, m_refAction);
                    NotifyPropertyChanged("Action");
                    RaiseActionChanged(refOldValue, m_refAction);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<DesignActionVM> ActionChanged;
        protected void RaiseActionChanged(DesignActionVM refOldValue, DesignActionVM refNewValue)
        {
            if (ActionChanged != null)
                ActionChanged(this, new IFWPropertyChangedEventArgs<DesignActionVM>(refOldValue, refNewValue));
        }

        protected string m_refActionName = null;
        public string ActionName
        {
            get { return m_refActionName; }
            set
            {
                string refOldValue = m_refActionName;
                // The string != operator compares by value, so assigning an equal string with
                // different identity raises nothing.
                if (m_refActionName != value)
                {
                    m_refActionName = value;
                    HandleActionNameChanged(refOldValue, m_refActionName);
                    NotifyPropertyChanged("ActionName");
                    RaiseActionNameChanged(refOldValue, m_refActionName);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<string> ActionNameChanged;
        protected void RaiseActionNameChanged(string refOldValue, string refNewValue)
        {
            if (ActionNameChanged != null)
                ActionNameChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
        }

        protected string m_refTargetName = null;
        public string TargetName
        {
            get { return m_refTargetName; }
            set
            {
                string refOldValue = m_refTargetName;
                if (m_refTargetName != value)
                {
                    m_refTargetName = value;
                    HandleTargetNameChanged(refOldValue, m_refTargetName);
                    NotifyPropertyChanged("TargetName");
                    RaiseTargetNameChanged(refOldValue, m_refTargetName);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<string> TargetNameChanged;
        protected void RaiseTargetNameChanged(string refOldValue, string refNewValue)
        {
            if (TargetNameChanged != null)
                TargetNameChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
        }

        protected string m_refActionIcon = null;
        public string ActionIcon
        {
            get { return m_refActionIcon; }
            set
            {
                string refOldValue = m_refActionIcon;
                if (m_refActionIcon != value)
                {
                    m_refActionIcon = value;
                    HandleActionIconChanged(refOldValue, m_refActionIcon);
                    NotifyPropertyChanged("ActionIcon");
                    RaiseActionIconChanged(refOldValue, m_refActionIcon);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<string> ActionIconChanged;
        protected void RaiseActionIconChanged(string refOldValue, string refNewValue)
        {
            if (ActionIconChanged != null)
                ActionIconChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
        }

        /// <summary>
        /// Both commands are bound in the constructor to the Execute/CanExecute pairs below.
        /// </summary>
        public IFWDelegateCommand ShowTargetDetails { get; protected set; }
        public IFWDelegateCommand ShowActionDetails { get; protected set; }
        public IIFWServicesLocator ServicesLocator { get; protected set; }
        #endregion

        /// <summary>
        /// Composite and Action are assigned before the commands exist. Overridden Handle hooks
        /// therefore run during construction while ShowTargetDetails and ShowActionDetails are
        /// still null.
        /// </summary>
        public CrossReferenceActionDetailVM(IIFWServicesLocator refServicesLocator, DesignLocalCompositeVM refComposite, DesignActionVM refAction)
        {
            ServicesLocator = refServicesLocator;
            Composite = refComposite;
            Action = refAction;
            ShowTargetDetails = new IFWDelegateCommand(ExecuteShowTargetDetails, CanExecuteShowTargetDetails);
            ShowActionDetails = new IFWDelegateCommand(ExecuteShowActionDetails, CanExecuteShowActionDetails);
        }

        #region Delegate Commands
        public void ExecuteShowTargetDetails(object objParam)
        {
            // The guard is repeated so that a direct call, made without first asking CanExecute,
            // does nothing when there is no action or the target is not a CompositeModel.
            if (Action != null && CanExecuteShowTargetDetails(objParam))
            {
                ServicesLocator.Resolve<ISelectionService>().Select(Action.Target as CompositeModel, true);
            }
        }

        public bool CanExecuteShowTargetDetails(object objParam)
        {
            // The type test alone already excludes null. A RemoteCompositeModel target leaves this
            // command disabled, even though HandleActionChanged still shows its name.
            return (Action != null && (Action.Target != null && Action.Target is CompositeModel));
        }

        public void ExecuteShowActionDetails(object objParam)
        {
            if (Action != null && CanExecuteShowActionDetails(objParam))
            {
                ServicesLocator.Resolve<ISelectionService>().Select(Action, true);
            }
        }

        public bool CanExecuteShowActionDetails(object objParam)
        {
            return Action != null;
        }
        #endregion

        #region Updating
        /// <summary>
        /// Each AddReference made here is matched by a RemoveReference on the same key, either when
        /// Composite changes away or when Dispose sets it to null.
        /// </summary>
        protected virtual void HandleCompositeChanged(DesignLocalCompositeVM refOldValue, DesignLocalCompositeVM refNewValue)
        {
            if (refOldValue != null)
            {
                refOldValue.RemoveReference("CRADt_C");
            }

            if (refNewValue != null)
            {
                refNewValue.AddReference("CRADt_C");
            }
        }

        protected virtual void HandleActionChanged(DesignActionVM refOldValue, DesignActionVM refNewValue)
        {
            // Clearing first means that a null new action leaves both names null.
            if (refOldValue != null)
            {
                ActionName = null;
                TargetName = null;
            }

            if (refNewValue != null)
            {
                ActionName = refNewValue.Definition.Name;
                if (refNewValue.Target != null)
                {
                    // CompositeModel is tested before RemoteCompositeModel. A target of any other
                    // type leaves TargetName at null.
                    if (refNewValue.Target is CompositeModel)
                    {
                        TargetName = (refNewValue.Target as CompositeModel).Name;
                    }
                    else if (refNewValue.Target is RemoteCompositeModel)
                    {
                        TargetName = (refNewValue.Target as RemoteCompositeModel).Name;
                    }
                }
                else
                {
                    TargetName = null;
                }

                // This reads the Action property rather than refNewValue. Both refer to the same
                // object because the field is assigned before this hook runs.
                ActionIcon = Action.Definition.Icon;
            }
        }

        /// <summary>
        /// Empty override points, called after the field is updated and before the notifications
        /// are raised.
        /// </summary>
        protected virtual void HandleActionNameChanged(string refOldValue, string refNewValue)
        {
        }

        protected virtual void HandleActionIconChanged(string refOldValue, string refNewValue)
        { }

        protected virtual void HandleTargetNameChanged(string refOldValue, string refNewValue)
        {
        }
        #endregion

        #region Disposing
        /// <summary>
        /// Nulling Action clears the names, and nulling Composite removes the registered reference,
        /// before the base class disposes.
        /// </summary>
        public override void Dispose()
        {
            Composite = null;
            Action = null;
            base.Dispose();
        }
        #endregion
    }
}
