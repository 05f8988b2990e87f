/*
 * Serves as the abstract base for tree nodes that report user intent by passing event-args objects
 * to RaiseEvent. Each node gets a Select command in its constructor, and executing that command
 * raises a SelectionRequestedEventArgs. The bindable properties Select, Group and IsSelected
 * follow one pattern: a change-only setter, a NotifyPropertyChanged call for bindings, and a typed
 * event carrying the old and new values. IsSelected also runs an overridable hook first. Losing
 * selection raises a request to remove following columns. Further protected helpers let subclasses
 * ask for an editor or a column of child nodes to be shown.
 */
using SellaNex.Composer.Extensibility.Interfaces;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using System;
using System.Collections.Generic;

namespace SellaNex.Composer.ViewModel.TreeStructure
{
    public abstract class TreeNodeVM : IFWTreeViewModel
    {
        #region Select
        /// <summary>
        /// Holds the command built in the constructor; the public setter lets it be replaced, which
        /// raises SelectChanged.
        /// </summary>
        protected IFWDelegateCommand m_refSelect;
        public IFWDelegateCommand Select
        {
            get { return this.m_refSelect; }
            set
            {
                IFWDelegateCommand refOldValue = this.m_refSelect;
                // Compares command instances by reference, so only a different object triggers
                // notification.
                if (this.m_refSelect != value)
                {
                    this.m_refSelect = value;

                    this.NotifyPropertyChanged("Select");
                    this.RaiseSelectChanged(refOldValue, this.m_refSelect);
                }
            }
        }

        /// <summary>
        /// Subscriber chain for SelectChanged, replaced only through the CompareExchange loops
        /// below.
        /// </summary>
        private IFWPropertyChangedEventHandler<IFWDelegateCommand> SelectChangedInternal;
        public event IFWPropertyChangedEventHandler<IFWDelegateCommand> SelectChanged
        {
            // Lock-free add: if another thread changed the chain between the read and
            // CompareExchange, the loop retries with the value CompareExchange returned, so no
            // subscription is lost.
            add
            {
                IFWPropertyChangedEventHandler<IFWDelegateCommand> refOldValue = this.SelectChangedInternal;
                IFWPropertyChangedEventHandler<IFWDelegateCommand> refAssumedValue;
                do
                {
                    refAssumedValue = refOldValue;
                    IFWPropertyChangedEventHandler<IFWDelegateCommand> refNewValue = (IFWPropertyChangedEventHandler<IFWDelegateCommand>)Delegate.Combine(refAssumedValue, value);
                    refOldValue = System.Threading.Interlocked.CompareExchange(ref this.SelectChangedInternal, refNewValue, refAssumedValue);
                } while (refOldValue != refAssumedValue);
            }
            // Same loop with Delegate.Remove; removing a handler that was never added changes
            // nothing.
            remove
            {
                IFWPropertyChangedEventHandler<IFWDelegateCommand> refOldValue = this.SelectChangedInternal;
                IFWPropertyChangedEventHandler<IFWDelegateCommand> refAssumedValue;
                do
                {
                    refAssumedValue = refOldValue;
                    IFWPropertyChangedEventHandler<IFWDelegateCommand> refNewValue = (IFWPropertyChangedEventHandler<IFWDelegateCommand>)Delegate.Remove(refAssumedValue, value);
                    refOldValue = System.Threading.Interlocked.CompareExchange(ref this.SelectChangedInternal, refNewValue, refAssumedValue);
                } while (refOldValue != refAssumedValue);
            }
        }

        protected void RaiseSelectChanged(IFWDelegateCommand refOldValue, IFWDelegateCommand refNewValue)
        {
            // Copying to a local keeps a concurrent unsubscribe from nulling the delegate between
            // the check and the invocation.
            IFWPropertyChangedEventHandler<IFWDelegateCommand> refHandler = this.SelectChangedInternal;
            if (refHandler != null)
            {
                refHandler(this, new IFWPropertyChangedEventArgs<IFWDelegateCommand>(refOldValue, refNewValue));
            }
        }
        #endregion

        #region Group
        /// <summary>
        /// Null is a valid group value; nothing in this class reads it.
        /// </summary>
        protected String m_refGroup;
        public String Group
        {
            get { return this.m_refGroup; }
            set
            {
                String refOldValue = this.m_refGroup;
                // String != compares contents, so assigning an equal string held in another
                // instance does not raise GroupChanged.
                if (this.m_refGroup != value)
                {
                    this.m_refGroup = value;

                    this.NotifyPropertyChanged("Group");
                    this.RaiseGroupChanged(refOldValue, this.m_refGroup);
                }
            }
        }

        /// <summary>
        /// Chain for GroupChanged, managed by the same retry loops as the other events.
        /// </summary>
        private IFWPropertyChangedEventHandler<String> GroupChangedInternal;
        public event IFWPropertyChangedEventHandler<String> GroupChanged
        {
            add
            {
                IFWPropertyChangedEventHandler<String> refOldValue = this.GroupChangedInternal;
                IFWPropertyChangedEventHandler<String> refAssumedValue;
                do
                {
                    refAssumedValue = refOldValue;
                    IFWPropertyChangedEventHandler<String> refNewValue = (IFWPropertyChangedEventHandler<String>)Delegate.Combine(refAssumedValue, value);
                    refOldValue = System.Threading.Interlocked.CompareExchange(ref this.GroupChangedInternal, refNewValue, refAssumedValue);
                } while (refOldValue != refAssumedValue);
            }
            remove
            {
                IFWPropertyChangedEventHandler<String> refOldValue = this.GroupChangedInternal;
                IFWPropertyChangedEventHandler<String> refAssumedValue;
                do
                {
                    refAssumedValue = refOldValue;
                    IFWPropertyChangedEventHandler<String> refNewValue = (IFWPropertyChangedEventHandler<String>)Delegate.Remove(refAssumedValue, value);
                    refOldValue = System.Threading.Interlocked.CompareExchange(ref this.GroupChangedInternal, refNewValue, refAssumedValue);
                } while (refOldValue != refAssumedValue);
            }
        }

        protected void RaiseGroupChanged(String refOldValue, String refNewValue)
        {
            IFWPropertyChangedEventHandler<String> refHandler = this.GroupChangedInternal;
            if (refHandler != null)
            {
                refHandler(this, new IFWPropertyChangedEventArgs<String>(refOldValue, refNewValue));
            }
        }
        #endregion Group

        #region IsSelected
        protected Boolean m_refIsSelected;
        public Boolean IsSelected
        {
            get { return this.m_refIsSelected; }
            set
            {
                Boolean refOldValue = this.m_refIsSelected;
                // The setter continues only on an actual flip, so HandleIsSelectedChanged always
                // receives opposite old and new values.
                if (this.m_refIsSelected != value)
                {
                    this.m_refIsSelected = value;

                    // The hook runs before NotifyPropertyChanged and IsSelectedChanged, so the
                    // remove-columns request is raised before bindings and listeners see the
                    // deselection.
                    this.HandleIsSelectedChanged(refOldValue, this.m_refIsSelected);
                    this.NotifyPropertyChanged("IsSelected");
                    this.RaiseIsSelectedChanged(refOldValue, this.m_refIsSelected);
                }
            }
        }

        /// <summary>
        /// Chain for IsSelectedChanged; subscribers receive the old and new flags.
        /// </summary>
        private IFWPropertyChangedEventHandler<Boolean> IsSelectedChangedInternal;
        public event IFWPropertyChangedEventHandler<Boolean> IsSelectedChanged
        {
            add
            {
                IFWPropertyChangedEventHandler<Boolean> refOldValue = this.IsSelectedChangedInternal;
                IFWPropertyChangedEventHandler<Boolean> refAssumedValue;
                do
                {
                    refAssumedValue = refOldValue;
                    IFWPropertyChangedEventHandler<Boolean> refNewValue = (IFWPropertyChangedEventHandler<Boolean>)Delegate.Combine(refAssumedValue, value);
                    refOldValue = System.Threading.Interlocked.CompareExchange(ref this.IsSelectedChangedInternal, refNewValue, refAssumedValue);
                } while (refOldValue != refAssumedValue);
            }
            remove
            {
                IFWPropertyChangedEventHandler<Boolean> refOldValue = this.IsSelectedChangedInternal;
                IFWPropertyChangedEventHandler<Boolean> refAssumedValue;
                do
                {
                    refAssumedValue = refOldValue;
                    IFWPropertyChangedEventHandler<Boolean> refNewValue = (IFWPropertyChangedEventHandler<Boolean>)Delegate.Remove(refAssumedValue, value);
                    refOldValue = System.Threading.Interlocked.CompareExchange(ref this.IsSelectedChangedInternal, refNewValue, refAssumedValue);
                } while (refOldValue != refAssumedValue);
            }
        }

        protected void RaiseIsSelectedChanged(Boolean refOldValue, Boolean refNewValue)
        {
            // Local copy for the same reason as in the other Raise methods.
            IFWPropertyChangedEventHandler<Boolean> refHandler = this.IsSelectedChangedInternal;
            if (refHandler != null)
            {
                refHandler(this, new IFWPropertyChangedEventArgs<Boolean>(refOldValue, refNewValue));
            }
        }
        #endregion IsSelected

        /// <summary>
        /// Select is assigned through its setter, so construction already runs
        /// NotifyPropertyChanged and SelectChanged, before any outside subscriber can exist.
        /// </summary>
        public TreeNodeVM()
        {
            this.Select = new IFWDelegateCommand(this.ExecuteSelect, this.CanExecuteSelect);
        }
        
        /// <summary>
        /// The default only raises the request; the command does not set IsSelected itself.
        /// </summary>
        protected virtual void ExecuteSelect(Object objParameter)
        {
            this.RaiseSelectionRequestedEvent();
        }

        /// <summary>
        /// Returns true by default, so Select stays enabled unless a subclass overrides this.
        /// </summary>
        protected virtual Boolean CanExecuteSelect(Object objParameter)
        {
            return true;
        }
        
        /// <summary>
        /// Because the setter fires only on change, an old value of true means the node was just
        /// deselected: true to false raises RemoveFollowingColumnsRequested, and false to true
        /// raises nothing.
        /// </summary>
        protected virtual void HandleIsSelectedChanged(Boolean refOldValue, Boolean refNewValue)
        {
            if (refOldValue == true)
            {
                this.RaiseRemoveFollowingColumnsRequested();
            }
        }

        /// <summary>
        /// Passes this node for both constructor arguments of SelectionRequestedEventArgs.
        /// </summary>
        protected virtual void RaiseSelectionRequestedEvent()
        {
            this.RaiseEvent(new SelectionRequestedEventArgs(this, this));
        }

        /// <summary>
        /// For subclasses; the editor is passed unchanged into DisplayEditorRequestedEventArgs
        /// together with this node.
        /// </summary>
        protected virtual void RaiseDisplayEditorRequested(ICustomEditor refEditor)
        {
            this.RaiseEvent(new DisplayEditorRequestedEventArgs(this, refEditor));
        }

        /// <summary>
        /// Passes the column title and the child sequence as given; the sequence is not enumerated
        /// here.
        /// </summary>
        protected virtual void RaiseDisplayChildrenNodesRequested(string strColumnTitle, IEnumerable<TreeNodeVM> lstChildrenNodes)
        {
            this.RaiseEvent(new DisplayChildrenNodesRequestedEventArgs(this, strColumnTitle, lstChildrenNodes));
        }

        /// <summary>
        /// The event args carry only the raising node.
        /// </summary>
        protected virtual void RaiseRemoveFollowingColumnsRequested()
        {
            this.RaiseEvent(new RemoveFollowingColumnsRequestedEventArgs(this));
        }
    }
}
