using System;
using System.Collections.Generic;
using System.Linq;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.Presentation.Model.ModelListeners;
using SellaNex.Presentation.Model.MashUp;
using SellaNex.Presentation.Model.Model.ReferenceContext;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore;

namespace SellaNex.Presentation.Model.Common
{
    /// <summary>
    /// Root of all classes who knows handling models properties such as IModelListener in the Presentation.Model project
    /// </summary>
    public abstract class AbstractModel : IFWTreeViewModel, IIFWServicesClient
    {
        #region Properties

        #region ModelsTreeRootProperty

        /// <summary>
        /// Root model_Technical attribute. Do not use !
        /// </summary>
        protected AbstractModel m_refModelsTreeRoot;

        /// <summary>
        /// Occurs when the ModelsTreeRoot property changes.
        /// </summary>
        public event IFWPropertyChangedEventHandler<AbstractModel> ModelsTreeRootChanged;

        /// <summary>
        /// Root model_Technical property. Set by the base class. No need to implement
        /// </summary>
        public virtual AbstractModel ModelsTreeRoot
        {
            get
            {
                return m_refModelsTreeRoot;
            }

            set
            {
                AbstractModel refOldValue = m_refModelsTreeRoot;

                // Reference inequality only: setting the same root again fires no handler and no
                // events, which also stops the recursive push to children once a subtree already
                // has the new root.
                if (m_refModelsTreeRoot != value)
                {
                    m_refModelsTreeRoot = value;
                    // Children are updated before this model's own notifications fire, so
                    // listeners of this event see a subtree whose roots are already consistent.
                    HandleModelsTreeRootChanged(refOldValue, m_refModelsTreeRoot);
                    NotifyPropertyChanged("ModelsTreeRoot");
                    RaiseModelsTreeRootChanged(refOldValue, m_refModelsTreeRoot);
                }
            }
        }

        protected void RaiseModelsTreeRootChanged(AbstractModel refOldValue, AbstractModel refNewValue)
        {
            if (null != ModelsTreeRootChanged)
            {
                ModelsTreeRootChanged(this, new IFWPropertyChangedEventArgs<AbstractModel>(refOldValue,
                                                                                           refNewValue));
            }
        }

        #endregion

        #region InheritedReferenceContextProperty

        /// <summary>
        /// Reference context technical attribute (do not use)
        /// </summary>
        protected ReferenceContext m_refInheritedReferenceContext;

        /// <summary>
        /// Occurs when the InheritedReferenceContext property changes.
        /// </summary>
        public event IFWPropertyChangedEventHandler<ReferenceContext> InheritedReferenceContextChanged;

        /// <summary>
        /// Reference context technical property. Set by the root model only
        /// </summary>
        public virtual ReferenceContext InheritedReferenceContext
        {
            get
            {
                return m_refInheritedReferenceContext;
            }

            set
            {
                ReferenceContext refOldValue = m_refInheritedReferenceContext;
                if (m_refInheritedReferenceContext != value)
                {
                    m_refInheritedReferenceContext = value;
                    HandleInheritedReferenceContextChanged(refOldValue, m_refInheritedReferenceContext);
                    NotifyPropertyChanged("InheritedReferenceContext");
                    RaiseInheritedReferenceContextChanged(refOldValue, m_refInheritedReferenceContext);
                }
            }
        }

        protected void RaiseInheritedReferenceContextChanged(ReferenceContext refOldValue, ReferenceContext refNewValue)
        {
            if (null != InheritedReferenceContextChanged)
            {
                InheritedReferenceContextChanged(this, new IFWPropertyChangedEventArgs<ReferenceContext>(refOldValue,
                                                                                           refNewValue));
            }
        }

        #endregion

        #region LocalReferenceContextProperty

        /// <summary>
        /// Reference context technical attribute (do not use)
        /// </summary>
        protected ReferenceContext m_refLocalReferenceContext;

        /// <summary>
        /// Occurs when the LocalReferenceContext property changes.
        /// </summary>
        public event IFWPropertyChangedEventHandler<ReferenceContext> LocalReferenceContextChanged;

        /// <summary>
        /// Reference context technical property. Set by the root model only
        /// </summary>
        public virtual ReferenceContext LocalReferenceContext
        {
            get
            {
                return m_refLocalReferenceContext;
            }

            set
            {
                ReferenceContext refOldValue = m_refLocalReferenceContext;
                if (m_refLocalReferenceContext != value)
                {
                    m_refLocalReferenceContext = value;
                    HandleLocalReferenceContextChanged(refOldValue, m_refLocalReferenceContext);
                    NotifyPropertyChanged("LocalReferenceContext");
                    RaiseLocalReferenceContextChanged(refOldValue, m_refLocalReferenceContext);
                }
            }
        }

        protected void RaiseLocalReferenceContextChanged(ReferenceContext refOldValue, ReferenceContext refNewValue)
        {
            if (null != LocalReferenceContextChanged)
            {
                LocalReferenceContextChanged(this, new IFWPropertyChangedEventArgs<ReferenceContext>(refOldValue,
                                                                                           refNewValue));
            }
        }

        #endregion

        #region ReferenceContextProperty

        /// <summary>
        /// Reference context technical attribute (do not use)
        /// </summary>
        protected ReferenceContext m_refReferenceContext;

        /// <summary>
        /// Occurs when the ReferenceContext property changes.
        /// </summary>
        public event IFWPropertyChangedEventHandler<ReferenceContext> ReferenceContextChanged;

        /// <summary>
        /// Reference context technical property. Set by the root model only
        /// </summary>
        public virtual ReferenceContext ReferenceContext
        {
            get
            {
                return m_refReferenceContext;
            }

            set
            {
                ReferenceContext refOldValue = m_refReferenceContext;
                if (m_refReferenceContext != value)
                {
                    m_refReferenceContext = value;
                    HandleReferenceContextChanged(refOldValue, m_refReferenceContext);
                    NotifyPropertyChanged("ReferenceContext");
                    RaiseReferenceContextChanged(refOldValue, m_refReferenceContext);
                }
            }
        }

        protected void RaiseReferenceContextChanged(ReferenceContext refOldValue, ReferenceContext refNewValue)
        {
            if (null != ReferenceContextChanged)
            {
                ReferenceContextChanged(this, new IFWPropertyChangedEventArgs<ReferenceContext>(refOldValue,
                                                                                           refNewValue));
            }
        }

        #endregion


        #region ReferencerModelsProperty
        
        /// <summary>
        /// Referencer models ; usefull to know :
        /// - unreference an element
        /// - where an element is required
        /// This is a list of objects in C# .Net i.e. 
        /// represented by their adress in memory.
        /// 
        /// The reference mechanism to update links consists in providing an instance to reference 
        /// and also to pass through the model tree to update each link.
        /// </summary>
        protected IFWObservableCollectionEx<AbstractModel> m_lstReferencerModels;

        /// <summary>
        /// Occurs when the ReferencerModels property changes.
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWObservableCollectionEx<AbstractModel>> ReferencerModelsChanged;

        /// <summary>
        /// Referencer models ; usefull to know :
        /// - unreference an element
        /// - where an element is required
        /// This is a list of objects in C# .Net i.e. 
        /// represented by their adress in memory.
        /// 
        /// The reference mechanism to update links consists in providing an instance to reference 
        /// and also to pass through the model tree to update each link.
        /// </summary>
        public IFWObservableCollectionEx<AbstractModel> ReferencerModels
        {
            get
            { 
                return m_lstReferencerModels;
            }

            set
            {
                IFWObservableCollectionEx<AbstractModel> refOldValue = m_lstReferencerModels;

                if (ValidateReferencerModelsChange(refOldValue, value))
                {
                    m_lstReferencerModels = value;
                    HandleReferencerModelsChanged(refOldValue, m_lstReferencerModels);
                    NotifyPropertyChanged("ReferencerModels");
                    RaiseReferencerModelsChanged(refOldValue, m_lstReferencerModels);
                }
            }
        }

        protected void RaiseReferencerModelsChanged(IFWObservableCollectionEx<AbstractModel> refOldValue, IFWObservableCollectionEx<AbstractModel> refNewValue)
        {
            if (null != ReferencerModelsChanged)
            {
                ReferencerModelsChanged(this, new IFWPropertyChangedEventArgs<IFWObservableCollectionEx<AbstractModel>>(refOldValue,
                                                                                           refNewValue));
            }
        }

        #endregion

        #region ServicesLocatorProperty

        /// <summary>
        /// Services locator technical attribute (do not use)
        /// </summary>
        protected IIFWServicesLocator m_refServicesLocator;

        /// <summary>
        /// Services locator ; propagated to the children services clients
        /// </summary>
        public IIFWServicesLocator ServicesLocator
        {
            get { return m_refServicesLocator; }
            set
            {
                if (value != m_refServicesLocator)
                {
                    var refOldValue = m_refServicesLocator;
                    m_refServicesLocator = value;
                    // No property-change events are raised for ServicesLocator; only the
                    // propagation to the children runs.
                    OnServicesLocatorChanged(refOldValue, m_refServicesLocator);
                }
            }
        }

        #endregion

        /// <summary>
        /// Reference context technical attribute (do not use)
        /// </summary>
        protected bool m_bIgnoreReferenceContextChanged;

        #region ModelListenerProperty

        public IModelListener ModelListener { get; set; }

        #endregion

        #endregion

        #region Events

        #region Events routing

        /// <summary>
        /// ModelPropertyModified tree event
        /// </summary>
        public static IFWTreeEvent ModelPropertyModifiedTreeEvent = new IFWTreeEvent("ModelPropertyModified", IFWRoutingMode.Direct);

        /// <summary>
        /// ModelPropertyModified handler
        /// </summary>
        public event ModelPropertyModifiedEventHandler ModelPropertyModified
        {
            add { AddTreeEventHandler(ModelPropertyModifiedTreeEvent, value); }
            remove { RemoveTreeEventHandler(ModelPropertyModifiedTreeEvent, value); }
        }

        /// <summary>
        /// Launches management of modification of a model property
        /// </summary>
        /// <param name="strPropertyName">The property name</param>
        /// <param name="refOldValue">The old value</param>
        /// <param name="refNewValue">The new value</param>
        protected void RaiseModelPropertyModified(string strPropertyName, object refOldValue, object refNewValue)
        {
            // The routing mode is Direct, so the event is raised for handlers attached to this
            // model, then to its parents.
            RaiseEvent(new ModelPropertyModifiedEventArgs(this, strPropertyName, refOldValue, refNewValue));
        }


        /// <summary>
        /// ModelCollectionItemAdded tree event
        /// </summary>
        public static IFWTreeEvent ModelCollectionItemAddedTreeEvent = new IFWTreeEvent("ModelCollectionItemAdded", IFWRoutingMode.Direct);

        /// <summary>
        /// ModelCollectionItemAdded handler
        /// </summary>
        public event ModelCollectionItemAddedEventHandler ModelCollectionItemAdded
        {
            add { AddTreeEventHandler(ModelCollectionItemAddedTreeEvent, value); }
            remove { RemoveTreeEventHandler(ModelCollectionItemAddedTreeEvent, value); }
        }

        /// <summary>
        /// Launches management of adding item in the model collection property
        /// </summary>
        /// <param name="strPropertyName">The property name</param>
        /// <param name="refItemAdded">The item inserted in the collection</param>
        /// <param name="nPosition">The position of inserted item in collection</param>
        protected void RaiseModelCollectionItemAdded(string strPropertyName, object refItemAdded, int nPosition)
        {
            RaiseEvent(new ModelCollectionItemAddedEventArgs(this, strPropertyName, refItemAdded, nPosition));
        }


        /// <summary>
        /// ModelCollectionItemRemoved tree event
        /// </summary>
        public static IFWTreeEvent ModelCollectionItemRemovedTreeEvent = new IFWTreeEvent("ModelCollectionItemRemoved", IFWRoutingMode.Direct);

        /// <summary>
        /// ModelCollectionItemRemoved handler
        /// </summary>
        public event ModelCollectionItemRemovedEventHandler ModelCollectionItemRemoved
        {
            add { AddTreeEventHandler(ModelCollectionItemRemovedTreeEvent, value); }
            remove { RemoveTreeEventHandler(ModelCollectionItemRemovedTreeEvent, value); }
        }

        /// <summary>
        /// Launches management of removing item from the model collection property
        /// </summary>
        /// <param name="strPropertyName">The property name</param>
        /// <param name="refItemRemoved">The item removed from the collection</param>
        /// <param name="nPosition">The position of removed item in collection</param>
        protected void RaiseModelCollectionItemRemoved(string strPropertyName, object refItemRemoved, int nPosition)
        {
            RaiseEvent(new ModelCollectionItemRemovedEventArgs(this, strPropertyName, refItemRemoved, nPosition));
        }

        #endregion

        #endregion

        public AbstractModel()
        {
            // A fresh model is its own root until HandleParentChanged attaches it under another
            // AbstractModel.
            ModelsTreeRoot = this;
        }

        #region Referencers management

        /// <summary>
        /// Unreference a model and scans the model tree to look for a reference and to ask it to unreference this model
        /// </summary>
        public virtual void RequestUnreferenceModel(IIFWServicesLocator refServicesLocator = null)
        {
            //Take all childrens tree view models
            var childrens = Children.ToList();

            //Do operation for each child
            foreach (var child in childrens)
            {
                var modelChild = child as AbstractModel;
                if (modelChild != null)
                    modelChild.RequestUnreferenceModel(refServicesLocator);
            }


            // Copy all models referencing this in case of
            // deletion of one of referencers can unreference this model
            if (ReferencerModels != null)
            {
                // The referencers are copied to an array because UnreferenceModel may call
                // RemoveReferencer, which can change or even dispose and null the collection
                // during the loop.
                AbstractModel[] referencerModels = ReferencerModels.ToArray();
                foreach (AbstractModel refReferencerModel in referencerModels)
                {
                    // The subtree is unreferenced before this model, so descendants drop their
                    // links first.
                    refReferencerModel.UnreferenceModel(this);
                }
            }
        }

        /// <summary>
        /// Add a referencer model
        /// </summary>
        /// <param name="refModel">The model</param>
        public void AddReferencer(AbstractModel refModel)
        {
            if (ReferencerModels == null)
            {
                // The collection is created lazily, so a model with no referencers keeps
                // ReferencerModels null; the setter raises the change events.
                ReferencerModels = new IFWObservableCollectionEx<AbstractModel>();
            }

            // Duplicates are not checked: adding the same model twice records two references, and
            // it then needs two RemoveReferencer calls.
            ReferencerModels.Add(refModel);
        }

        /// <summary>
        /// Removes a referencer model
        /// </summary>
        /// <param name="refModel">The model</param>
        public void RemoveReferencer(AbstractModel refModel)
        {
            // Removing a referencer that was never added is treated as a caller error, not as a
            // no-op.
            if (ReferencerModels == null || !ReferencerModels.Contains(refModel))
            {
                throw new InvalidOperationException("Removing a referencer although it was NOT added as a referencer");
            }

            if (ReferencerModels != null)
            {
                ReferencerModels.Remove(refModel);

                // The collection is disposed and reset to null once it is empty, so null and "no
                // referencers" always mean the same state; HasReferencers relies on this but still
                // checks the count.
                if (ReferencerModels.Count == 0)
                {
                    ReferencerModels.Dispose();
                    ReferencerModels = null;
                }
            }

        }

        /// <summary>
        /// Request knowing whether there remains some referencers ; if so, when deleting, do not remove the model
        /// </summary>
        /// <returns>True if there is at least one referencer, else False</returns>
        public bool HasReferencers()
        {
            return ReferencerModels != null && (ReferencerModels.Count() != 0);
        }

        /// <summary>
        /// Do not use ! Reference handling is based on : AddReferencer(), RemoveReferencer(),
        /// HasReferencers(), RequestUnreference().
        /// </summary>
        /// <param name="strReferenceTag">Not used</param>
        public override void AddReference(string strReferenceTag = null)
        {
            // Models are tracked through their referencers, so the inherited tag-based reference
            // counting is always disabled.
            throw new Exception("Model cannot be referenced !");
        }

        /// <summary>
        /// Do not use ! Reference handling is based on : AddReferencer(), RemoveReferencer(),
        /// HasReferencers(), RequestUnreference().
        /// </summary>
        /// <param name="strReferenceTag">Not used</param>
        public override void RemoveReference(string strReferenceTag = null)
        {
            // This is the counterpart of AddReference; it is always disabled as well.
            throw new Exception("Model cannot be unreferenced !");
        }

        #endregion

        #region Deletion management

        /// <summary>
        /// Perform some operations to visual part just before removing model
        /// </summary>
        public virtual void PrepareRemoving()
        {
            //Nothing, because there is only visual to handle to simplify "on delete"
        }

        #endregion

        #region Event handling

        /// <summary>
        /// Validates the value for ...ReferencerModels
        /// </summary>
        /// <param name="refOldValue">Current value</param>
        /// <param name="refRequestedValue">The value set by the user</param>
        /// <returns>True if and only if the value is accepted</returns>
        protected virtual bool ValidateReferencerModelsChange(IFWObservableCollectionEx<AbstractModel> refOldValue,
                                                              IFWObservableCollectionEx<AbstractModel> refRequestedValue)
        {
            // By default a change is accepted only when a different collection instance is
            // assigned; reassigning the same instance is ignored.
            return refOldValue != refRequestedValue;
        }

        #region Model Tree Root management

        /// <summary>
        /// Handles a ModelsTreeRoot modification
        /// </summary>
        /// <param name="refOldValue">The old ModelsTreeRoot value</param>
        /// <param name="refNewValue">The new value for ModelsTreeRoot</param>
        protected virtual void HandleModelsTreeRootChanged(AbstractModel refOldValue, AbstractModel refNewValue)
        {
            //model_Technical branch management
            foreach (AbstractModel refChild in Children.OfType<AbstractModel>())
            {
                // Assigns this model's root, which is refNewValue here, to each child; the setter
                // on each child recurses further down.
                refChild.ModelsTreeRoot = ModelsTreeRoot;
            }
        }

        #endregion

        /// <summary>
        /// Handles a InheritedReferenceContext modification
        /// </summary>
        /// <param name="refOldValue">The old InheritedReferenceContext value</param>
        /// <param name="refNewValue">The new value for InheritedReferenceContext</param>
        protected virtual void HandleInheritedReferenceContextChanged(ReferenceContext refOldValue, ReferenceContext refNewValue)
        {
            if (null != LocalReferenceContext)
            {
                if (refOldValue != null)
                {
                    // The local context is moved from the old inherited context to the new one, so
                    // a context is never registered under two parents at once.
                    refOldValue.UnregisterChildContext(LocalReferenceContext);
                }

                if (refNewValue != null)
                {
                    refNewValue.RegisterChildContext(LocalReferenceContext);
                }
            }

            // The effective ReferenceContext is recomputed after the registration change so it
            // reflects the new inherited value when no local context exists.
            UpdateReferenceContext();
        }

        /// <summary>
        /// Handles a LocalReferenceContext modification
        /// </summary>
        /// <param name="refOldValue">The old LocalReferenceContext value</param>
        /// <param name="refNewValue">The new value for LocalReferenceContext</param>
        protected virtual void HandleLocalReferenceContextChanged(ReferenceContext refOldValue, ReferenceContext refNewValue)
        {
            if (null != InheritedReferenceContext)
            {
                if (refOldValue != null)
                {
                    // Keeps the inherited context's child registrations in step with the local
                    // context, one entry for each model that has a local context.
                    InheritedReferenceContext.UnregisterChildContext(refOldValue);
                }

                if (refNewValue != null)
                {
                    InheritedReferenceContext.RegisterChildContext(refNewValue);
                }
            }

            UpdateReferenceContext();
        }

        /// <summary>
        /// Handles a ReferenceContext modification
        /// </summary>
        /// <param name="refOldValue">The old ReferenceContext value</param>
        /// <param name="refNewValue">The new value for ReferenceContext</param>
        protected virtual void HandleReferenceContextChanged(ReferenceContext refOldValue, ReferenceContext refNewValue)
        {
            
        }

        /// <summary>
        /// Handles the ReferencerModels Changed
        /// Override me to propagate the change if needed
        /// Called after the ReferencerModels's property updated
        /// </summary>
        /// <param name="refOldValue">The old ReferencerModels value</param>
        /// <param name="refNewValue">The new value for ReferencerModels</param>
        protected virtual void HandleReferencerModelsChanged(IFWObservableCollectionEx<AbstractModel> refOldValue, IFWObservableCollectionEx<AbstractModel> refNewValue)
        {
            
        }

        /// <summary>
        /// Handles a Parent modification
        /// </summary>
        /// <param name="refOldParent">The old parent value</param>
        /// <param name="refNewParent">The new value for the Parent</param>
        protected override void HandleParentChanged(IFWTreeViewModel refOldParent, IFWTreeViewModel refNewParent)
        {
            base.HandleParentChanged(refOldParent, refNewParent);
            // A parent that is not an AbstractModel makes this model a root again, so the model
            // tree can be embedded in a tree view of other node types.
            ModelsTreeRoot = (refNewParent != null) && (refNewParent is AbstractModel) ? ((refNewParent as AbstractModel).ModelsTreeRoot) : this;

            // Runs after the root is updated, so overrides along the subtree already see the new
            // ModelsTreeRoot.
            HandleAnyAncestorChanged();
        }

        protected virtual void HandleAnyAncestorChanged()
        {
            // The notification travels to every AbstractModel descendant, but it stops at any
            // child that is not a model.
            foreach (AbstractModel model in Children.OfType<AbstractModel>())
            {
                model.HandleAnyAncestorChanged();
            }
        }
        #endregion

        #region To Override defined for any Model object

        /// <summary>
        /// Get the number of referencer models
        /// </summary>
        /// <returns>The number of referencer models</returns>
        public virtual int GetModelReferenceCount()
        {
            int nCount = 0;
            if (ReferencerModels != null)
                nCount = ReferencerModels.Count;
            return nCount;
        }

        /// <summary>
        /// Unreferences a model in the list of referencers
        /// </summary>
        /// <param name="refModel">The model</param>
        protected virtual void UnreferenceModel(AbstractModel refModel)
        {
            //Nothing to do because we define here much generic ; to work at component level in function of specific logic
        }

        /// <summary>
        /// Name of the property that the given expression reads, as in GetPropertyName(() => Value).
        /// </summary>
        protected string GetPropertyName<T>(System.Linq.Expressions.Expression<Func<T>> refPropertyExpression)
        {
            return ((System.Linq.Expressions.MemberExpression)refPropertyExpression.Body).Member.Name;
        }

        /// <summary>
        /// Method called when a property is modified.
        /// Handles specifics for models.
        /// </summary>
        /// <param name="strPropertyName">The property name</param>
        /// <param name="refOldValue">The old value</param>
        /// <param name="refNewValue">The new value</param>
        protected void NotifyPropertyChanged(string strPropertyName, object refOldValue, object refNewValue)
        {
            //Notify ModelPropertyModified having been changed via RoutedEvent mechanism. i.e. Launch model's property changing event
            RaiseModelPropertyModified(strPropertyName, refOldValue, refNewValue);

            //Notify UI that the model's property has been changed (DataBinging in xaml targeting the property "strPropertyName" will be called to update views)
            base.NotifyPropertyChanged(strPropertyName);
        }

        /// <summary>
        /// Method called when an element is inserted in the model collection
        /// </summary>
        /// <param name="strCollectionName">The collection name</param>
        /// <param name="objItem">The item inserted in the collection</param>
        /// <param name="nPosition">The position of the inserted item in the collection</param>
        protected void NotifyItemAddedInCollection(string strCollectionName, object objItem, int nPosition)
        {
            //Notify ModelCollectionItemAdded having been modified via RoutedEvent mechanism. i.e. Launch model's collection property handled item adding event
            RaiseModelCollectionItemAdded(strCollectionName, objItem, nPosition);
        }

        /// <summary>
        /// Method called when an element is removed in the model collection
        /// </summary>
        /// <param name="strCollectionName">The collection name</param>
        /// <param name="objItem">The item removed from the collection</param>
        /// <param name="nPosition">The position of the removed item from the collection</param>
        protected void NotifyItemRemovedFromCollection(string strCollectionName, object objItem, int nPosition)
        {
            //Notify ModelCollectionItemRemoved having been modified via RoutedEvent mechanism. i.e. Launch model's collection property handled item removing event	
            RaiseModelCollectionItemRemoved(strCollectionName, objItem, nPosition);
        }

        /// <summary>
        /// Handles the OnChildAdded
        /// Add ServicesClient if needed
        /// </summary>
        /// <param name="sender">The sender</param>
        /// <param name="e">The param</param>
        protected override void OnChildAdded(object sender, IFWTreeViewModel e)
        {
            base.OnChildAdded(sender, e);
            // A newly attached child is given this model's services locator, so the whole subtree
            // shares one registry.
            if (e is IIFWServicesClient)
            {
                (e as IIFWServicesClient).ServicesLocator = ServicesLocator;
            }
        }

        /// <summary>
        /// Handles the OnChildRemoved
        /// Reset ServicesClient if needed
        /// </summary>
        /// <param name="sender">The sender</param>
        /// <param name="e">The param</param>
        protected override void OnChildRemoved(object sender, IFWTreeViewModel e)
        {
            base.OnChildRemoved(sender, e);
            if (e is IIFWServicesClient)
            {
                (e as IIFWServicesClient).ServicesLocator = null;
            }
        }

        /// <summary>
        /// Updates the LocalReferenceContext technical property
        /// </summary>
        protected virtual void UpdateLocalReferenceContext()
        {
            // The base class never has its own local context; setting null removes any earlier
            // registration under the inherited context.
            LocalReferenceContext = null;
        }

        /// <summary>
        /// Updates the ReferenceContext technical property
        /// </summary>
        protected virtual void UpdateReferenceContext()
        {
            if (LocalReferenceContext != null)
            {
                // The local context takes precedence; the inherited one applies only while the
                // local one is null.
                ReferenceContext = LocalReferenceContext;
            }
            else
            {
                ReferenceContext = InheritedReferenceContext;
            }
        }
         
        /// <summary>
        /// Handles the ServicesLocatorChanged event
        /// </summary>
        /// <param name="oldServicesLocator">the services locator</param>
        /// <param name="newServicesLocator">the new services locator</param>
        protected virtual void OnServicesLocatorChanged(IIFWServicesLocator oldServicesLocator,
            IIFWServicesLocator newServicesLocator)
        {
            // Each child's setter recurses through OnServicesLocatorChanged, so a new locator
            // reaches every services client below this model.
            foreach (var child in Children)
            {
                if (child is IIFWServicesClient)
                {
                    (child as IIFWServicesClient).ServicesLocator = newServicesLocator;
                }
            }
        }

        /// <summary>
        /// Fills properties from another object. 
        /// </summary>
        /// <param name="refObj">The source object</param>
        /// <param name="refServicesLocator">The Service locatore</param>
        /// <remarks>MUST be overriden in derived classes to fill the derived properties</remarks>
        protected virtual void FillPropertiesFrom(object refObj, IIFWServicesLocator refServicesLocator)
        {
            if (refObj is AbstractModel)
            {
                var refModel = refObj as AbstractModel;

                // An explicit locator passed to Clone overrides the one copied from the source
                // model.
                ServicesLocator = refServicesLocator ?? refModel.ServicesLocator;
            }
        }

        /// <summary>
        /// Updates links
        /// Recursive method
        /// 
        /// Before Mashup : 
        ///     - UpdateLinks is called on each model at the end of parsing
        /// After Mashup :
        ///     - UpdateLinks is called on all parsed model
        /// </summary>
        /// <param name="refPresentationModel">Builded PresentationModel</param>
        internal virtual void UpdateLinks(PresentationModel refPresentationModel)
        {
            // Handle  all childrens tree view models
            foreach (var child in Children)
            {
                var abstractModel = child as AbstractModel;
                if (abstractModel != null)
                    abstractModel.UpdateLinks(refPresentationModel);
            }
        }

        internal virtual void FinalizeMashupBuilderProcessing(MashupBuilderProcessingContext refContext )
        {
            // Handle  all childrens tree view models
            foreach (var child in Children)
            {
                var abstractModel = child as AbstractModel;
                if (abstractModel != null)
                    abstractModel.FinalizeMashupBuilderProcessing(refContext);
            }
        }

        internal virtual void FinalizeMashupInjectorProcessing(MashupInjectorProcessingContext refContext)
        {
            // Handle  all childrens tree view models
            foreach (var child in Children)
            {
                var abstractModel = child as AbstractModel;
                if (abstractModel != null)
                    abstractModel.FinalizeMashupInjectorProcessing(refContext);
            }
        }


        /// <summary>
        /// Sets the inherited context
        /// </summary>
        /// <param name="refReferenceContext">The new inherited ReferenceContext</param>
        internal void SetInheritedReferenceContext(ReferenceContext refReferenceContext)
        {
            // The model inherits the bottom of the given context's relative chain, not the given
            // context itself; null clears the inherited context.
            InheritedReferenceContext = refReferenceContext != null ? refReferenceContext.BottomRelativeChainContext : null;            
        }

        /// <summary>
        /// Unsets the inherited context
        /// </summary>
        internal void UnsetInheritedReferenceContext()
        {
            InheritedReferenceContext = null;
        }

        /// <summary>
        /// Clones the model
        /// </summary>
        /// <param name="refServicesLocator">The services locator</param>
        /// <returns>The cloned model</returns>
        public virtual object Clone(IIFWServicesLocator refServicesLocator = null)
        {
            AbstractModel refNewModel = null;

            // Create a default object
            var refCtor = GetType().GetConstructor(Type.EmptyTypes);
            if (refCtor != null)
            {
                // Because the constructor runs, the clone starts as its own tree root with no
                // parent and no referencers; only what FillPropertiesFrom copies is carried over.
                refNewModel = refCtor.Invoke(null) as AbstractModel;
                // Fill the new object, using the current one (use service locator if parameter is specified)
                if (refNewModel != null)
                {
                    // Derived types must override FillPropertiesFrom and call the base version,
                    // otherwise their properties are not copied and the locator is not set.
                    refNewModel.FillPropertiesFrom(this, refServicesLocator);
                }
            }
            
            return refNewModel;
        }
        #endregion
    }
}
