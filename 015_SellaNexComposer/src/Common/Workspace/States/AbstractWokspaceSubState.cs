/*
 * Base class for the workspace sub-states that adds a ParentState link on top of ComposerState.
 * The link uses the guarded setter chain: validate, store, the handle hook, NotifyPropertyChanged,
 * and then ParentStateChanged with the old and new parents.
 */
using SellaNex.Composer.Common.States;
using SellaNex.MVVM.ViewModel;

namespace SellaNex.Composer.Common.Workspace.States
{
    public abstract class AbstractWokspaceSubState : ComposerState
    {
        #region ParentState Property

        public WorkspaceState ParentState
        {
            get { return m_refParentState; }
            set
            {
                var refOldValue = m_refParentState;

                if (ValidateParentStateChange(refOldValue, value))
                {
                    m_refParentState = value;

                    HandleParentStateChanged(refOldValue, m_refParentState);
                    NotifyPropertyChanged("ParentState");
                    RaiseParentStateChanged(refOldValue, m_refParentState);
                }
            }
        }
        protected WorkspaceState m_refParentState;

        public event IFWPropertyChangedEventHandler<WorkspaceState> ParentStateChanged;

        protected void RaiseParentStateChanged(WorkspaceState refOldValue, WorkspaceState refNewValue)
        {
            if(ParentStateChanged != null)
            {
                ParentStateChanged(this, new IFWPropertyChangedEventArgs<WorkspaceState>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Assigning the current parent again raises nothing, while clearing a non-null parent to
        /// null does raise.
        /// </summary>
        protected virtual bool ValidateParentStateChange(WorkspaceState refOldValue, WorkspaceState refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        protected virtual void HandleParentStateChanged(WorkspaceState refOldValue, WorkspaceState refNewValue)
        {
        }

        #endregion
    }
}
