/*
 * Builds a tree of view models in which each node has one Parent and an observable Children
 * collection, and adding or removing a node in Children sets or clears that node's Parent.
 * Subclasses can instead tag properties with IFWRegisterChildAttribute or
 * IFWRegisterChildrenCollectionAttribute. The constructor finds these by reflection and caches the
 * result per type, and the node's own PropertyChanged handler mirrors each tagged value or
 * collection into Children, which then refuses direct edits. Types with no tagged properties that
 * carry IFWTerminalTreeViewModelAttribute share one static collection that throws on any change.
 * Nodes also keep per-event delegate tables for tree events, and Dispose requires a detached,
 * childless node.
 */
using SellaNex.Attributes;
using SellaNex.Common;
using SellaNex.MVVM.ViewModel.TreeViewModel.Attributes;
using SellaNex.SystemCore;
using SellaNex.SystemCore.Interfaces;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace SellaNex.MVVM.ViewModel.TreeViewModel
{
    public abstract class IFWTreeViewModel : IFWViewModel
    {
        #region Inner classes
        /// <summary>
        /// Reflection result cached per concrete type: the tagged single-child properties and the
        /// tagged child-collection properties. Each list is null rather than empty when the type
        /// has none, which the terminal check in the constructor relies on.
        /// </summary>
        private class ChildAndChildrenProperties
        {
            private List<PropertyInfo> _lstChildPropertiesInfos;
            private List<PropertyInfo> _lstChildrenPropertiesInfos;

            public List<PropertyInfo> ChildProperties
            {
                get
                {
                    return _lstChildPropertiesInfos;
                }
                set
                {
                    _lstChildPropertiesInfos = value;
                }
            }

            public List<PropertyInfo> ChildrenProperties
            {
                get
                {
                    return _lstChildrenPropertiesInfos;
                }
                set
                {
                    _lstChildrenPropertiesInfos = value;
                }
            }
        }

        /// <summary>
        /// Tracks one tagged child property and the value last mirrored into Children, so a later
        /// change can remove that old child before adding the new one. Because this is a struct, a
        /// changed copy has to be written back into its dictionary.
        /// </summary>
        private struct IFWTreeViewModelChildDescription : IDisposable
        {
            #region Private members
            private PropertyInfo m_refPropertyInfo;
            private IFWTreeViewModel m_refPreviousValue;
            #endregion

            #region Public methods
            public PropertyInfo PropertyInfo { get { return m_refPropertyInfo; } }

            public IFWTreeViewModel PreviousValue
            {
                get { return m_refPreviousValue; }
                set { m_refPreviousValue = value; }
            }

            public IFWTreeViewModelChildDescription(PropertyInfo refPropertyInfo)
            {
                m_refPropertyInfo = refPropertyInfo;
                m_refPreviousValue = null;
            }

            public void Dispose()
            {
                m_refPropertyInfo = null;
                m_refPreviousValue = null;
            }
            #endregion
        }

        /// <summary>
        /// Same bookkeeping as the child description, for a tagged collection property:
        /// PreviousValue is the collection whose item events are currently subscribed and whose
        /// items were copied into Children.
        /// </summary>
        private struct IFWTreeViewModelChildrenCollectionDescription : IDisposable
        {
            #region Private members
            private PropertyInfo m_refPropertyInfo;
            private IIFWNotifyCollectionChanged m_refPreviousValue;
            #endregion

            #region Public methods
            public PropertyInfo PropertyInfo { get { return m_refPropertyInfo; } }

            public IIFWNotifyCollectionChanged PreviousValue
            {
                get { return m_refPreviousValue; }
                set { m_refPreviousValue = value; }
            }

            public IFWTreeViewModelChildrenCollectionDescription(PropertyInfo refPropertyInfo)
            {
                m_refPropertyInfo = refPropertyInfo;
                m_refPreviousValue = null;
            }

            public void Dispose()
            {
                m_refPropertyInfo = null;
                m_refPreviousValue = null;
            }
            #endregion
        }
        #endregion

        #region Private members
        /// <summary>
        /// Keyed by the runtime type, so reflection over the attributes runs once per concrete
        /// subclass and later instances read the cached lists.
        /// </summary>
        static private Dictionary<Type, ChildAndChildrenProperties> _mapTypeToChildrenPropertyInfos = new Dictionary<Type, ChildAndChildrenProperties>();
        /// <summary>
        /// One instance is shared by every terminal node as its Children; the static constructor
        /// makes any item change on it throw.
        /// </summary>
        static private IFWObservableCollection<IFWTreeViewModel> _dummyCollection = new IFWObservableCollection<IFWTreeViewModel>();
        /// <summary>
        /// Caches per type whether the terminal attribute applies; it is only filled for types
        /// without tagged child properties.
        /// </summary>
        static private Dictionary<Type, bool> _mapTypeToTerminalViewModel = new Dictionary<Type, bool>();
        #endregion

        #region Static constructor
        /// <summary>
        /// Hooks the shared collection once, before any instance can receive it.
        /// </summary>
        static IFWTreeViewModel()
        {
            _dummyCollection.CollectionItemsChanged += OnDummyCollectionItemsChanged;
        }

        /// <summary>
        /// Runs for any item change on the shared collection, so adding to the Children of a
        /// terminal node fails with this exception.
        /// </summary>
        static void OnDummyCollectionItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            throw new InvalidOperationException("Items cannot be added directly to Children of a TerminalTreeViewModel." +
                "If this TreeViewModel is not terminal (ie. can have children), remove the TerminalTreeViewModelAttribute or " +
                "reset it with the IsInheritanceOverriden to true.");
        }
        #endregion

        #region Protected Constructor

        /// <summary>
        /// Order matters here. The PropertyChanged hook is attached before the description maps
        /// exist, so notifications raised during setup, such as "Children", find null maps and are
        /// ignored. The maps are then filled, and each tagged property is synced once with its
        /// current value, read by reflection.
        /// </summary>
        protected IFWTreeViewModel()
        {
            Type typeThis = GetType();
            bool bIsTerminalItem = false;

            Parent = null;
            PropertyChanged += OnPropertyChanged;

            // Going through the setter subscribes OnChildrenCollectionItemsChanged to this
            // collection.
            this.Children = new IFWObservableCollection<IFWTreeViewModel>();

            #region Action on Children/ChildrenCollection PropertyInfo
            List<PropertyInfo> lstPropertyInfoChildren = null;
            List<PropertyInfo> lstPropertyInfoChildrenCollections = null;

            // Cached lists are shared by every instance of the type and are only read here.
            if (_mapTypeToChildrenPropertyInfos.ContainsKey(typeThis))
            {
                lstPropertyInfoChildren = _mapTypeToChildrenPropertyInfos[typeThis].ChildProperties;
                lstPropertyInfoChildrenCollections = _mapTypeToChildrenPropertyInfos[typeThis].ChildrenProperties;
            }
            else
            {
                // Inherited attributes count too (inherit is true); the list stays null when
                // nothing is tagged.
                IEnumerable<PropertyInfo> xListPropertyChildren = typeThis.GetProperties().Where((item) => item.GetCustomAttributes(typeof(IFWRegisterChildAttribute), true).Count() > 0);
                if (xListPropertyChildren.Count() > 0)
                {
                    lstPropertyInfoChildren = xListPropertyChildren.ToList();
                }

                IEnumerable<PropertyInfo> xListPropertyChildrenCollections = GetType().GetProperties().Where((item) => item.GetCustomAttributes(typeof(IFWRegisterChildrenCollectionAttribute), true).Count() > 0);
                if (xListPropertyChildrenCollections.Count() > 0)
                {
                    lstPropertyInfoChildrenCollections = xListPropertyChildrenCollections.ToList();
                }

                ChildAndChildrenProperties xChildAndPropertyChildrenCollectionProperty = new ChildAndChildrenProperties();
                xChildAndPropertyChildrenCollectionProperty.ChildProperties = lstPropertyInfoChildren;
                xChildAndPropertyChildrenCollectionProperty.ChildrenProperties = lstPropertyInfoChildrenCollections;
                _mapTypeToChildrenPropertyInfos[typeThis] = xChildAndPropertyChildrenCollectionProperty;
            }
            #endregion

            #region Terminal Item checking (no children)
            // Only a type with no tagged properties can be terminal; a type with tagged properties
            // gets a real Children collection.
            if (lstPropertyInfoChildren == null && lstPropertyInfoChildrenCollections == null)
            {
                if (_mapTypeToTerminalViewModel.ContainsKey(typeThis))
                {
                    bIsTerminalItem = _mapTypeToTerminalViewModel[typeThis];
                }
                else
                {
                    object[] arrAttributes = typeThis.GetCustomAttributes(typeof(IFWTerminalTreeViewModelAttribute), true);
                    // Any terminal attribute returned makes the type terminal, unless one of them
                    // has IsInheritanceOverriden set, which forces false and ends the loop.
                    // Example: two attributes, one plain and one with IsInheritanceOverriden true,
                    // give false whatever order they come in.
                    foreach (object refAttr in arrAttributes)
                    {
                        bIsTerminalItem = true;
                        IFWTerminalTreeViewModelAttribute refAttribute = refAttr as IFWTerminalTreeViewModelAttribute;
                        if (refAttribute.IsInheritanceOverriden)
                        {
                            bIsTerminalItem = false;
                            break;
                        }
                    }
                    _mapTypeToTerminalViewModel[typeThis] = bIsTerminalItem;
                }
            }

            if (bIsTerminalItem)
            {
                // Assigned to the field, bypassing the Children setter, so no "Children"
                // notification is raised and OnChildrenCollectionItemsChanged is not attached to
                // the shared collection.
                _lstChildren = _dummyCollection;
            }
            else
            {
                // Replaces the collection created above with a fresh one through the setter, which
                // detaches the handler from the first collection and attaches it to the new one.
                this.Children = new IFWObservableCollection<IFWTreeViewModel>();
            }
            #endregion

            #region Children handling

            Type xChildType;
            // Any tagged property marks the node as having tagged properties. After that,
            // OnChildAdded and OnChildRemoved reject edits to Children made outside the sync
            // methods.
            if (lstPropertyInfoChildren != null)
            {
                _mapChildrenPropertiesToDescriptions = new IFWSimpleItemDictionary<string, IFWTreeViewModelChildDescription>();
                foreach (var refPropertyInfo in lstPropertyInfoChildren)
                {
                    _bHasPropertyWithChildrenAttributes = true;
                    xChildType = refPropertyInfo.PropertyType;
                    // Accepts the base type, any subclass or any interface type. The value of an
                    // interface-typed property is cast to IFWTreeViewModel when it is read, so a
                    // value of another kind fails at that point.
                    if (xChildType == typeof(IFWTreeViewModel) || xChildType.IsSubclassOf(typeof(IFWTreeViewModel)) || xChildType.IsInterface)
                    {
                        _mapChildrenPropertiesToDescriptions[refPropertyInfo.Name] = new IFWTreeViewModelChildDescription(refPropertyInfo);
                        // Initial sync: whatever the property already holds is added to Children
                        // and parented to this node.
                        HandleChildPropertyChanged(refPropertyInfo.Name);
                    }
                    else
                    {
                        string strError = "'" + refPropertyInfo.Name + "' is tagged with IFWRegisterChildAttribute, but does not inherite from IFWTreeViewModel !";
                        throw new Exception(strError);
                    }
                }
            }

            if (lstPropertyInfoChildrenCollections != null)
            {
                _mapChildrenCollectionPropertiesToDescriptions = new IFWSimpleItemDictionary<string, IFWTreeViewModelChildrenCollectionDescription>();
                foreach (var refPropertyInfo in lstPropertyInfoChildrenCollections)
                {
                    _bHasPropertyWithChildrenAttributes = true;
                    xChildType = refPropertyInfo.PropertyType;
                    // Checked against the interfaces of the declared property type; any other type
                    // throws during construction.
                    if (xChildType.GetInterfaces().Contains(typeof(IIFWNotifyCollectionChanged)))
                    {
                        _mapChildrenCollectionPropertiesToDescriptions[refPropertyInfo.Name] = new IFWTreeViewModelChildrenCollectionDescription(refPropertyInfo);
                        // Subscribes to the collection's item events and copies its current items
                        // into Children.
                        HandleChildrenCollectionPropertyChanged(refPropertyInfo.Name);
                    }
                    else
                    {
                        string strError = "'" + refPropertyInfo.Name + "' is tagged with IFWRegisterChildrenCollectionAttribute, but does not implement IIFWNotifyPropertyChanged !";
                        throw new Exception(strError);
                    }
                }
            }
            #endregion
        }

        #endregion

        #region Children Collection Changed
        /// <summary>
        /// Listens to Children itself. Only Add and Remove are acted on, each using the first item
        /// of NewItems or OldItems; other actions such as Reset pass through without touching
        /// Parent.
        /// </summary>
        private void OnChildrenCollectionItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            IFWTreeViewModel refItem = null;
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    refItem = e.NewItems[0] as IFWTreeViewModel;
                    if (refItem != null)
                    {
                        OnChildAdded(sender, refItem);
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    refItem = e.OldItems[0] as IFWTreeViewModel;
                    if (refItem != null)
                    {
                        OnChildRemoved(sender, refItem);
                    }
                    break;
            }
        }

        /// <summary>
        /// For nodes with tagged properties, Children may change only while
        /// _bAllowModifyChildrenCollection is true, and only this class's sync methods set it. An
        /// override that skips this base leaves the child's Parent unset.
        /// </summary>
        protected virtual void OnChildAdded(object sender, IFWTreeViewModel child)
        {
            if (_bHasPropertyWithChildrenAttributes && !_bAllowModifyChildrenCollection)
            {
                throw new Exception("Cannot modify the Children collection of a TreeViewModel with properties tagged as Children !");
            }
            // The Parent setter raises an exception if this item is already parented.
            child.Parent = this;
        }

        /// <summary>
        /// Mirror of OnChildAdded: clears the removed child's Parent so the child can later be
        /// added under another node.
        /// </summary>
        protected virtual void OnChildRemoved(object sender, IFWTreeViewModel child)
        {
            if (_bHasPropertyWithChildrenAttributes && !_bAllowModifyChildrenCollection)
            {
                throw new Exception("Cannot modify the Children collection of a TreeViewModel with properties tagged as Children !");
            }
            child.Parent = null;
        }

        #endregion

        #region Parent property

        protected IFWTreeViewModel _refParent;
        [Browsable(false)]
        [IstarSync(skip = true)]
        public IFWTreeViewModel Parent
        {
            get { return _refParent; }
            // Private, so only this class sets it, through OnChildAdded and OnChildRemoved of the
            // parent node.
            private set
            {
                if (_refParent != value)
                {
                    IFWTreeViewModel refOldValue = _refParent;

                    // Moving a node takes two steps: first set null by removing it from the old
                    // parent's Children, then set the new value. Going directly from one parent to
                    // another throws.
                    if (value != null && _refParent != null)
                    {
                        throw new Exception("A tree item can only have one parent !");
                    }

                    // The field is updated before the notifications, so PropertyChanged,
                    // ParentChanged and then HandleParentChanged all see the new Parent; the old
                    // one reaches only the last two, through their arguments.
                    _refParent = value;
                    NotifyPropertyChanged("Parent");
                    RaiseParentChanged(refOldValue, _refParent);
                    HandleParentChanged(refOldValue, _refParent);
                }
            }
        }

        public event EventHandler<IFWPropertyChangedEventArgs<IFWTreeViewModel>> ParentChanged;
        /// <summary>
        /// Passes the old and new parent in the event arguments; nothing is raised when there are
        /// no subscribers.
        /// </summary>
        protected void RaiseParentChanged(IFWTreeViewModel refOldValue, IFWTreeViewModel refNewValue)
        {
            if (ParentChanged != null)
            {
                ParentChanged(this, new IFWPropertyChangedEventArgs<IFWTreeViewModel>(refOldValue, refNewValue));
            }
        }
        #endregion

        #region Children property

        protected IFWObservableCollection<IFWTreeViewModel> _lstChildren;
        [Browsable(false)]
        [IstarSync(skip = true)]
        public IFWObservableCollection<IFWTreeViewModel> Children
        {
            get { return _lstChildren; }
            // Moves the item-changed subscription from the old collection to the new one, so only
            // the current collection drives Parent updates.
            protected set
            {
                if (_lstChildren != value)
                {
                    if (_lstChildren != null)
                    {
                        _lstChildren.CollectionItemsChanged -= OnChildrenCollectionItemsChanged;
                    }

                    _lstChildren = value;
                    NotifyPropertyChanged("Children");

                    if (_lstChildren != null)
                    {
                        _lstChildren.CollectionItemsChanged += OnChildrenCollectionItemsChanged;
                    }
                }
            }
        }

        // Delegates to trigger IFWTreeEventHandler
        internal IFWSimpleItemDictionary<IFWTreeEvent, Delegate> _mapEventToDelegates;

        
        // Delegate to trigger IFWTreeEventNameHandler

        internal IFWSimpleItemDictionary<string, Delegate> _mapEventNameToDelegates;

        #endregion

        #region Attributes handling
        // Nodes which contain classic IFWViewModel properties do not need a Children collection, it is handled by IFWTreeViewModel.
        readonly bool _bHasPropertyWithChildrenAttributes;
        /// <summary>
        /// True only for the span of a sync step; OnChildAdded and OnChildRemoved read it to tell
        /// sync edits from outside edits.
        /// </summary>
        bool _bAllowModifyChildrenCollection;
        /// <summary>
        /// Keyed by property name so OnPropertyChanged can route a notification straight to its
        /// description; null for types without tagged child properties.
        /// </summary>
        IFWSimpleItemDictionary<string, IFWTreeViewModelChildDescription> _mapChildrenPropertiesToDescriptions;
        /// <summary>
        /// Same for tagged collection properties; null when the type has none.
        /// </summary>
        IFWSimpleItemDictionary<string, IFWTreeViewModelChildrenCollectionDescription> _mapChildrenCollectionPropertiesToDescriptions;
        #endregion

        #region Extensions

        /// <summary>
        /// The table is created on first use. A second handler for the same event is chained into
        /// one multicast delegate with Delegate.Combine, with the new handler placed last.
        /// </summary>
        public void AddTreeEventHandler(IFWTreeEvent refTreeEvent, Delegate dlgHandler)
        {
            if (_mapEventToDelegates == null)
            {
                _mapEventToDelegates = new IFWSimpleItemDictionary<IFWTreeEvent, Delegate>();
            }

            if (!(_mapEventToDelegates.ContainsKey(refTreeEvent)))
            {
                _mapEventToDelegates[refTreeEvent] = dlgHandler;
            }
            else
            {
                Delegate newDelegate = Delegate.Combine(_mapEventToDelegates[refTreeEvent], dlgHandler);
                _mapEventToDelegates[refTreeEvent] = newDelegate;
            }
        }

        /// <summary>
        /// Same as the overload above, keyed by event name instead of event object.
        /// </summary>
        public void AddTreeEventHandler(string strTreeEventName, Delegate dlgHandler)
        {
            if (_mapEventNameToDelegates == null)
            {
                _mapEventNameToDelegates = new IFWSimpleItemDictionary<string, Delegate>();
            }

            if (!(_mapEventNameToDelegates.ContainsKey(strTreeEventName)))
            {
                _mapEventNameToDelegates[strTreeEventName] = dlgHandler;
            }
            else
            {
                Delegate newDelegate = Delegate.Combine(_mapEventNameToDelegates[strTreeEventName], dlgHandler);
                _mapEventNameToDelegates[strTreeEventName] = newDelegate;
            }
        }

        /// <summary>
        /// Delegate.Remove drops the last matching occurrence of the handler. When nothing is left,
        /// the key is removed, and an empty table is set back to null so the next add recreates it.
        /// Removing from an unknown event does nothing.
        /// </summary>
        public void RemoveTreeEventHandler(IFWTreeEvent refTreeEvent, Delegate dlgHandler)
        {
            if (_mapEventToDelegates != null)
            {
                if (_mapEventToDelegates.ContainsKey(refTreeEvent))
                {
                    Delegate eventDelegate = Delegate.Remove(_mapEventToDelegates[refTreeEvent], dlgHandler);
                    if (eventDelegate != null)
                    {
                        _mapEventToDelegates[refTreeEvent] = eventDelegate;
                    }
                    else
                    {
                        _mapEventToDelegates.Remove(refTreeEvent);
                        if (_mapEventToDelegates.Count == 0)
                        {
                            _mapEventToDelegates = null;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Name-keyed counterpart of the removal above, with the same handling of an empty table.
        /// </summary>
        public void RemoveTreeEventHandler(string strTreeEventName, Delegate dlgHandler)
        {
            if (_mapEventNameToDelegates != null)
            {
                if (_mapEventNameToDelegates.ContainsKey(strTreeEventName))
                {
                    Delegate eventDelegate = Delegate.Remove(_mapEventNameToDelegates[strTreeEventName], dlgHandler);
                    if (eventDelegate != null)
                    {
                        _mapEventNameToDelegates[strTreeEventName] = eventDelegate;
                    }
                    else
                    {
                        _mapEventNameToDelegates.Remove(strTreeEventName);
                        if (_mapEventNameToDelegates.Count == 0)
                        {
                            _mapEventNameToDelegates = null;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Leaves both tables null, the same state as a node that never registered a handler.
        /// </summary>
        public void ClearTreeEventHandlers()
        {
            if (_mapEventToDelegates != null)
            {
                // Keys are copied to a list first, so entries can be overwritten while iterating.
                List<IFWTreeEvent> lstEvents = _mapEventToDelegates.Keys.ToList();
                foreach (IFWTreeEvent refEvent in lstEvents)
                {
                    _mapEventToDelegates[refEvent] = null;
                }
                _mapEventToDelegates.Clear();
                _mapEventToDelegates = null;
            }

            if (_mapEventNameToDelegates != null)
            {
                List<string> lstEventNames = _mapEventNameToDelegates.Keys.ToList();
                foreach (string refEventName in lstEventNames)
                {
                    _mapEventNameToDelegates[refEventName] = null;
                }
                _mapEventNameToDelegates.Clear();
                _mapEventNameToDelegates = null;
            }
        }

        /// <summary>
        /// Only hands the arguments to IFWTreeEventManager; this node keeps no record of the call.
        /// </summary>
        public void RaiseEvent(IFWTreeEventArgs refArgs)
        {
            IFWTreeEventManager.TriggerTreeEvent(refArgs);
        }
        #endregion

        #region Parent/Children management

        /// <summary>
        /// Walks up from refItem through Parent links; a node counts as its own ancestor, and a
        /// null refItem gives false. Example: for root R with child A and grandchild B,
        /// R.IsTreeAncestorOf(B) checks B, then A, then R, and returns true.
        /// </summary>
        public bool IsTreeAncestorOf(IFWTreeViewModel refItem)
        {
            while (refItem != null)
            {
                if (refItem == this) return true;
                refItem = refItem.Parent;
            }

            return false;
        }
        /// <summary>
        /// Swaps the roles and calls IsTreeAncestorOf on refItem, so refItem must not be null; a
        /// node also counts as its own descendant.
        /// </summary>
        public bool IsTreeDescendantOf(IFWTreeViewModel refItem)
        {
            return refItem.IsTreeAncestorOf(this);
        }
        /// <summary>
        /// With bLookOurself true the search starts at this node, so a node of type T returns
        /// itself; otherwise it starts at Parent. Returns null when no node up to the root is a T.
        /// </summary>
        public T FindAncestor<T>(bool bLookOurself = true) where T : IFWTreeViewModel
        {
            IFWTreeViewModel refTreeViewModel = bLookOurself ? this : Parent;

            while (refTreeViewModel != null && !(refTreeViewModel is T))
            {
                refTreeViewModel = refTreeViewModel.Parent;
            }
            return refTreeViewModel as T;
        }
        #endregion

        #region IDisposable members

        /// <summary>
        /// Preconditions: the node must already be detached from its parent and have no children,
        /// otherwise it throws before releasing anything. A subtree is therefore disposed from the
        /// leaves up, removing each node from its parent first.
        /// </summary>
        public override void Dispose()
        {
            if (Parent != null)
            {
                throw new Exception("Cannot dispose an IFWTreeViewModel with a parent !");
            }
            if (Children != null && Children.Count != 0)
            {
                throw new Exception("Cannot dispose an IFWTreeViewModel with children !");
            }

            if (_mapChildrenPropertiesToDescriptions != null)
            {
                foreach (string refKeyName in _mapChildrenPropertiesToDescriptions.Keys)
                {
                    _mapChildrenPropertiesToDescriptions[refKeyName].Dispose();
                }
                _mapChildrenPropertiesToDescriptions.Clear();
            }

            if (_mapChildrenCollectionPropertiesToDescriptions != null)
            {
                foreach (string refKeyName in _mapChildrenCollectionPropertiesToDescriptions.Keys)
                {
                    _mapChildrenCollectionPropertiesToDescriptions[refKeyName].Dispose();
                }
                _mapChildrenCollectionPropertiesToDescriptions.Clear();
            }

            // Event tables, description maps and the Children reference are released here. The
            // node's own PropertyChanged hook is then removed, so no further notifications reach
            // the sync methods.
            ClearTreeEventHandlers();
            if (this.Children != null) this.Children.Clear();
            _mapEventToDelegates = null;
            _mapEventNameToDelegates = null;
            _mapChildrenPropertiesToDescriptions = null;
            _mapChildrenCollectionPropertiesToDescriptions = null;
            _lstChildren = null;
            PropertyChanged -= OnPropertyChanged;
            
            base.Dispose();
        }
        #endregion
        #region Handler actions
        /// <summary>
        /// Called after ParentChanged has been raised, with the same old and new values. The base
        /// does nothing; subclasses override it to react to attach and detach.
        /// </summary>
        protected virtual void HandleParentChanged(IFWTreeViewModel refOldParent, IFWTreeViewModel refNewParent)
        {
        }
        /// <summary>
        /// Sync for one tagged child property: reads its current value by reflection, removes the
        /// previously mirrored child from Children and adds the new one. Example: when a property
        /// changes from A to B, A leaves Children with its Parent cleared, and B joins with its
        /// Parent set to this node.
        /// </summary>
        void HandleChildPropertyChanged(string strPropertyName)
        {
            IFWTreeViewModelChildDescription refDescription = _mapChildrenPropertiesToDescriptions[strPropertyName];

            IFWTreeViewModel refNewChild = (IFWTreeViewModel)refDescription.PropertyInfo.GetValue(this, null);
            IFWTreeViewModel refOldChild = refDescription.PreviousValue;

            // Opens the window in which OnChildAdded and OnChildRemoved accept changes; it closes
            // again right after the two edits.
            _bAllowModifyChildrenCollection = true;
            if (refOldChild != null)
            {
                Children.Remove(refOldChild);
            }

            if (refNewChild != null)
            {
                Children.Add(refNewChild);
            }
            _bAllowModifyChildrenCollection = false;

            // The description is a struct copy, so the updated PreviousValue only takes effect
            // once it is written back to the dictionary.
            refDescription.PreviousValue = refNewChild;
            _mapChildrenPropertiesToDescriptions[strPropertyName] = refDescription;
        }

        /// <summary>
        /// Collection counterpart: unhooks the old collection and takes its items out of Children,
        /// then hooks the new collection and copies its items in.
        /// </summary>
        void HandleChildrenCollectionPropertyChanged(string strPropertyName)
        {
            IFWTreeViewModelChildrenCollectionDescription refDescription = _mapChildrenCollectionPropertiesToDescriptions[strPropertyName];

            IIFWNotifyCollectionChanged refNewChildrenCollection = (IIFWNotifyCollectionChanged)refDescription.PropertyInfo.GetValue(this, null);
            IIFWNotifyCollectionChanged refOldChildrenCollection = refDescription.PreviousValue;

            _bAllowModifyChildrenCollection = true;
            if (refOldChildrenCollection != null)
            {
                // Unsubscribed before the items are removed, so later changes to the old
                // collection no longer reach Children.
                refOldChildrenCollection.CollectionItemsChanged -= HandleChildrenCollectionItemsChanged;
                foreach (object refChild in refOldChildrenCollection)
                {
                    Children.Remove((IFWTreeViewModel)refChild); //we assume that collections are typed with IFWTreeViewModel.
                }
            }

            if (refNewChildrenCollection != null)
            {
                // Subscribed first and then the existing items are copied, because the
                // subscription only reports later changes.
                refNewChildrenCollection.CollectionItemsChanged += HandleChildrenCollectionItemsChanged;

                foreach (object refChild in refNewChildrenCollection)
                {
                    if (refChild is IFWTreeViewModel)
                    {
                        Children.Add((IFWTreeViewModel)refChild);
                    }
                    else
                    {
                        // Every item of a tagged collection must be an IFWTreeViewModel.
                        throw new Exception("Only IFWTreeViewModels can be added to children collections !");
                    }
                }
            }
            _bAllowModifyChildrenCollection = false;

            refDescription.PreviousValue = refNewChildrenCollection;
            _mapChildrenCollectionPropertiesToDescriptions[strPropertyName] = refDescription;

        }

        /// <summary>
        /// Forwards item changes from a tagged collection to Children. Only Add and Remove are
        /// mirrored, each using the first item of the change.
        /// </summary>
        void HandleChildrenCollectionItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    HandleChildrenCollectionItemAdded(e.NewItems[0]);
                    break;
                case NotifyCollectionChangedAction.Remove:
                    HandleChildrenCollectionItemRemoved(e.OldItems[0]);
                    break;
            }
        }

        /// <summary>
        /// Adds the item to Children inside an allowed window, so OnChildAdded parents it instead
        /// of throwing.
        /// </summary>
        void HandleChildrenCollectionItemAdded(object refItem)
        {
            if (refItem is IFWTreeViewModel)
            {
                _bAllowModifyChildrenCollection = true;
                Children.Add((IFWTreeViewModel)refItem);
                _bAllowModifyChildrenCollection = false;
            }
            else
            {
                throw new Exception("Only IFWTreeViewModels can be added to children collections !");
            }
        }

        /// <summary>
        /// Removes the item from Children inside an allowed window, which clears its Parent; a
        /// non-tree item throws.
        /// </summary>
        void HandleChildrenCollectionItemRemoved(object refItem)
        {
            if (refItem is IFWTreeViewModel)
            {
                _bAllowModifyChildrenCollection = true;
                Children.Remove((IFWTreeViewModel)refItem);
                _bAllowModifyChildrenCollection = false;
            }
            else
            {
                throw new Exception("Only IFWTreeViewModels can be added to children collections !");
            }
        }

        /// <summary>
        /// Subscribed to this node's own PropertyChanged. A tagged property stays in sync with
        /// Children only when its setter raises a notification with exactly the property's name,
        /// which is then looked up in the two description maps.
        /// </summary>
        void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            string refPropertyName = e.PropertyName;

            if (_mapChildrenPropertiesToDescriptions != null && _mapChildrenPropertiesToDescriptions.ContainsKey(refPropertyName))
            {
                HandleChildPropertyChanged(refPropertyName);
            }

            if (_mapChildrenCollectionPropertiesToDescriptions != null && _mapChildrenCollectionPropertiesToDescriptions.ContainsKey(refPropertyName))
            {
                HandleChildrenCollectionPropertyChanged(refPropertyName);
            }
        }
        #endregion
    }
}
