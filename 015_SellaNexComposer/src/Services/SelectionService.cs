/*
 * Keeps the editor's current selection as an observable collection of selectable view objects and
 * derives everything else from it: the collection that owns the selected composites, whether they
 * span several layers, a multi-composite aggregate, the properties provider, and the selected
 * sequence or space. Select and Unselect change the collection, and Select then narrows it with
 * ConsolidateSelectionConsistancy. They then run UpdateSelectionOwner, RaiseSelectionChanged,
 * UpdateSelectionAgregate, UpdatePropertiesProvider and UpdateSelectedSequenceOrSpace in that
 * order. Public changing methods open an undo action only when none is recording and close only
 * the one they opened, so nested calls merge into a single action. Items entering or leaving the
 * collection get their IsSelected flag, an event and a tagged reference through the collection's
 * ItemAdded and ItemRemoved handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SellaNex.Services;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Events;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.Presentation.Model.CollectionItemProviders;
using SellaNex.Presentation.Model.Properties;
using SellaNex.Composer.Common;
using SellaNex.Presentation.XmlModel.Interfaces;
using SellaNex.SystemCore;
using SellaNex.Composer.Contracts.Services;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Sequences;
using SellaNex.Presentation.Model.Triggers;
using SellaNex.Presentation.Model.Actions;
using SellaNex.Presentation.Model.CMS;
using SellaNex.Composer.Common.Interfaces.Services;
using SellaNex.Composer.Extensibility.Helpers;
using SellaNex.Composer.Common.Interfaces.Providers;

namespace SellaNex.Composer.Services
{
    /// <summary>
    /// Derives from IFWViewModel, so property changes reach bindings through NotifyPropertyChanged
    /// and teardown goes through the Dispose override below.
    /// </summary>
    public class SelectionService : IFWViewModel, ISelectionService, IIFWService
    {
        private INamedModel m_refSelectedItemParent = null;
        /// <summary>
        /// Holds the sequence or space last derived from the selection by
        /// UpdateSelectedSequenceOrSpace. It survives a selection that holds no sequence item
        /// unless the caller asks to unset it, and it is what GetSelectedSequenceOrSpace returns.
        /// </summary>
        private INamedModel m_refSelectedSequenceOrSpace = null;
        private INamedModel m_refLastAddedItem = null;

        #region Constructor/destructor

        public SelectionService(IIFWServicesLocator refServicesLocator)
            : base()
        {
            ServicesLocator = refServicesLocator;

            // Assigned through the property setter rather than the field, so
            // HandleSelectionChanged hooks ItemAdded and ItemRemoved. Without that, added items
            // would never get IsSelected set, their reference taken or ItemSelected raised.
            Selection = new IFWObservableCollection<ISelectableObject>();

            // Both subscriptions need IPresentationService to be registered already. Clearing the
            // presentation resets the space and the selection through
            // PresentationService_ClearedEvent.
            ServicesLocator.Resolve<IPresentationService>().ClearedEvent += PresentationService_ClearedEvent;
            ServicesLocator.Resolve<IPresentationService>().DeserializedEvent += PresentationService_DeserializedEvent;
        }

        #endregion

        #region Members

        #region Selection Part

        protected IFWObservableCollection<ISelectableObject> m_refSelection = null;
        public IFWObservableCollection<ISelectableObject> Selection
        {
            get
            {
                return m_refSelection;
            }

            // Swapping the collection moves the ItemAdded and ItemRemoved subscriptions from the
            // old collection to the new one. Items already in the new collection do not pass
            // through OnSelectionItemAdded, so they keep whatever IsSelected state they had.
            set
            {
                // Compares references, so assigning the same collection again does nothing and
                // raises no notification.
                if (m_refSelection != value)
                {
                    IFWObservableCollection<ISelectableObject> refOldValue = m_refSelection;

                    m_refSelection = value;

                    HandleSelectionChanged(refOldValue, m_refSelection);
                    NotifyPropertyChanged("Selection");
                }
            }
        }

        protected CollectionModel m_refSelectionOwner = null;    // Le conteneur de la slection comme il faut
        /// <summary>
        /// Set only by UpdateSelectionOwner. It is the single collection containing every selected
        /// containable composite, or null when those composites sit in different collections, when
        /// one of them is not containable, or when no composite is selected.
        /// </summary>
        public CollectionModel SelectionOwner
        {
            get
            {
                return m_refSelectionOwner;
            }

            set
            {
                if (m_refSelectionOwner != value)
                {
                    CollectionModel refOldValue = m_refSelectionOwner;

                    m_refSelectionOwner = value;

                    HandleSelectionOwnerChanged(refOldValue, m_refSelectionOwner);
                    NotifyPropertyChanged("SelectionOwner");
                }
            }
        }

        // NEW SPREAD OVER LAYERS
        protected bool m_refIsSelectionSpreadOverLayers = false;
        /// <summary>
        /// True when the nearest CollectionModel ancestor of every selected composite is a
        /// LayerModel, even if those layers differ. It is false for a selection without composites
        /// and is computed together with SelectionOwner.
        /// </summary>
        public bool IsSelectionSpreadOverLayers
        {
            get
            {
                return this.m_refIsSelectionSpreadOverLayers;
            }
            set
            {
                if (this.m_refIsSelectionSpreadOverLayers != value)
                {
                    bool refOldValue = this.m_refIsSelectionSpreadOverLayers;

                    this.m_refIsSelectionSpreadOverLayers = value;

                    this.HandleIsSelectionSpreadOverLayersChanged(refOldValue, this.m_refIsSelectionSpreadOverLayers);
                    this.NotifyPropertyChanged("IsSelectionSpreadOverLayers");
                }
            }
        }
        protected SelectionAgregateVM m_refSelectionAgregate = null;
        public SelectionAgregateVM SelectionAgregate
        {
            get
            {
                return this.m_refSelectionAgregate;
            }

            // Replaced only by UpdateSelectionAgregate. The setter moves the tagged reference from
            // the old aggregate to the new one, then notifies bindings, then raises
            // SelectionAgregateChanged with both values.
            protected set
            {
                if (this.m_refSelectionAgregate != value)
                {
                    SelectionAgregateVM refOldValue = this.m_refSelectionAgregate;

                    this.m_refSelectionAgregate = value;

                    this.HandleSelectionAgregateChanged(refOldValue, this.m_refSelectionAgregate);
                    this.NotifyPropertyChanged("SelectionAgregate");

                    // Raised after the reference transfer and NotifyPropertyChanged, so listeners
                    // already find the new aggregate in place when they read the property.
                    this.RaiseSelectionAgregateChanged(refOldValue, this.m_refSelectionAgregate);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<SelectionAgregateVM> SelectionAgregateChanged;
        protected void RaiseSelectionAgregateChanged(SelectionAgregateVM refOldValue, SelectionAgregateVM refNewValue)
        {
            if (this.SelectionAgregateChanged != null)
            {
                this.SelectionAgregateChanged(this, new IFWPropertyChangedEventArgs<SelectionAgregateVM>(refOldValue, refNewValue));
            }
        }

        protected IPropertiesProvider m_refPropertiesProvider = null;
        public IPropertiesProvider PropertiesProvider
        {
            get
            {
                return this.m_refPropertiesProvider;
            }

            // Holds the object whose properties describe the current selection, as chosen by
            // UpdatePropertiesProvider. Like the aggregate, the setter transfers its tagged
            // reference before raising PropertiesProviderChanged.
            protected set
            {
                if (this.m_refPropertiesProvider != value)
                {
                    IPropertiesProvider refOldValue = this.m_refPropertiesProvider;

                    this.m_refPropertiesProvider = value;

                    this.HandlePropertiesProviderChanged(refOldValue, this.m_refPropertiesProvider);
                    this.NotifyPropertyChanged("PropertiesProvider");

                    this.RaisePropertiesProviderChanged(refOldValue, this.m_refPropertiesProvider);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<IPropertiesProvider> PropertiesProviderChanged;
        protected void RaisePropertiesProviderChanged(IPropertiesProvider refOldValue, IPropertiesProvider refNewValue)
        {
            if (this.PropertiesProviderChanged != null)
            {
                this.PropertiesProviderChanged(this, new IFWPropertyChangedEventArgs<IPropertiesProvider>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// When enabled, no aggregate or properties provider is kept, so selection changes skip
        /// building them. Toggling the flag recomputes the owner, aggregate and provider inside one
        /// undo action.
        /// </summary>
        protected bool m_refIsFastSelectionModeEnabled = false;
        public bool IsFastSelectionModeEnabled
        {
            get
            {
                return this.m_refIsFastSelectionModeEnabled;
            }
            set
            {
                if (this.m_refIsFastSelectionModeEnabled != value)
                {
                    bool refOldValue = this.m_refIsFastSelectionModeEnabled;

                    this.m_refIsFastSelectionModeEnabled = value;

                    // The handler runs before listeners are notified, so by the time
                    // IsFastSelectionModeEnabledChanged fires, the aggregate and provider already
                    // match the new mode.
                    this.HandleIsFastSelectionModeEnabledChanged(refOldValue, this.m_refIsFastSelectionModeEnabled);
                    this.NotifyPropertyChanged("IsFastSelectionModeEnabled");

                    this.RaiseIsFastSelectionModeEnabledChanged(refOldValue, this.m_refIsFastSelectionModeEnabled);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<bool> IsFastSelectionModeEnabledChanged;
        protected void RaiseIsFastSelectionModeEnabledChanged(bool refOldValue, bool refNewValue)
        {
            if (this.IsFastSelectionModeEnabledChanged != null)
            {
                this.IsFastSelectionModeEnabledChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Raised from the collection's ItemAdded handler, once for each item that enters
        /// Selection, after the item's IsSelected flag is set.
        /// </summary>
        public event EventHandler<IFWGenericEventArgs<ISelectableObject>> ItemSelected;
        protected void RaiseItemSelected(ISelectableObject refSelectableObject)
        {
            if (ItemSelected != null)
            {
                ItemSelected(this, new IFWGenericEventArgs<ISelectableObject>(refSelectableObject));
            }
        }

        /// <summary>
        /// Raised from the ItemRemoved handler before the item's selection reference is released,
        /// so handlers run while that reference is still held.
        /// </summary>
        public event EventHandler<IFWGenericEventArgs<ISelectableObject>> ItemUnselected;
        protected void RaiseItemUnselected(ISelectableObject refSelectableObject)
        {
            if (ItemUnselected != null)
            {
                ItemUnselected(this, new IFWGenericEventArgs<ISelectableObject>(refSelectableObject));
            }
        }

        /// <summary>
        /// Raised once per Select or Unselect call, after SelectionOwner is updated but before the
        /// aggregate and properties provider are. Handlers that read those two therefore still see
        /// their previous values.
        /// </summary>
        public event EventHandler SelectionChanged;
        public void RaiseSelectionChanged()
        {
            if (SelectionChanged != null)
            {
                SelectionChanged(this, new EventArgs());
            }
        }

        #endregion

        #region Selected space related Part


        protected SpaceModel m_refSelectedSpace = null;
        public SpaceModel SelectedSpace
        {
            get
            {
                return m_refSelectedSpace;
            }

            // A change of space moves the composites-tree cache from the old space to the new one
            // through HandleSelectedSpaceChanged, and only then tells listeners.
            set
            {
                if (m_refSelectedSpace != value)
                {
                    SpaceModel refOldValue = m_refSelectedSpace;

                    m_refSelectedSpace = value;

                    HandleSelectedSpaceChanged(refOldValue, m_refSelectedSpace);
                    NotifyPropertyChanged("SelectedSpace");

                    RaiseSelectedSpaceChanged(refOldValue, m_refSelectedSpace);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<SpaceModel> SelectedSpaceChanged;
        protected void RaiseSelectedSpaceChanged(SpaceModel refOldValue, SpaceModel refNewValue)
        {
            if (SelectedSpaceChanged != null)
            {
                SelectedSpaceChanged(this, new IFWPropertyChangedEventArgs<SpaceModel>(refOldValue, refNewValue));
            }
        }
        #endregion

        #region Selected SEQUENCE or SPACE related Part

        /// <summary>
        /// Resolves the design composite manager, the presentation service and the undo helper's
        /// recorder on every selection change.
        /// </summary>
        public IIFWServicesLocator ServicesLocator { get; set; }

        /// <summary>
        /// Occurs when a sequence or space is selected (dispatches the sequence model or space model concerned)
        /// </summary>
        public event EventHandler<SelectionEventArgs> SelectedSequenceOrSpaceChanged;

        /// <summary>
        /// Raises the <see cref="E:SelectedSequenceOrSpaceChanged"/> event.
        /// </summary>
        /// <param name="newItem">The new item.</param>
        protected void RaiseSelectedSequenceOrSpaceChanged(INamedModel oldItem, INamedModel newItem)
        {
            // Fires only when the value actually changed. A null NewValue means the selection no
            // longer names a sequence or space, which happens only when unsetting is requested.
            if (SelectedSequenceOrSpaceChanged != null)
            {
                SelectionEventArgs args = new SelectionEventArgs();
                args.OldValue = oldItem;
                args.NewValue = newItem;
                SelectedSequenceOrSpaceChanged(this, args);
            }
        }

        /// <summary>
        /// Occurs when we exit the old selected space or we exit the space selection mode
        /// </summary>
        public event EventHandler<SelectionEventArgs> SelectedSpaceLeave;

        /// <summary>
        /// Raises the <see cref="E:SelectedSpaceLeave"/> event.
        /// </summary>
        /// <param name="oldItem">The old item.</param>
        /// <param name="newItem">The new item.</param>
        protected void RaiseSelectedSpaceLeave(INamedModel oldItem, INamedModel newItem)
        {
            // Raised only by UpdateSelectedSequenceOrSpace when there was a previous sequence or
            // space. It comes before SelectedSpace and SelectedSequenceOrSpaceChanged are updated.
            if (SelectedSpaceLeave != null)
            {
                SelectionEventArgs args = new SelectionEventArgs();
                args.OldValue = oldItem;
                args.NewValue = newItem;
                SelectedSpaceLeave(this, args);
            }
        }

        /// <summary>
        /// Keeps a cached composites tree only for the selected space: the old space's tree is
        /// uncached and the new one's is cached. A null on either side skips that half, so clearing
        /// the space only uncaches.
        /// </summary>
        protected virtual void HandleSelectedSpaceChanged(SpaceModel refOldValue, SpaceModel refNewValue)
        {
            if (refOldValue != null)
            {
                this.ServicesLocator.Resolve<IDesignCompositeManager>().UncacheCompositesTree(refOldValue);
            }

            if (refNewValue != null)
            {
                this.ServicesLocator.Resolve<IDesignCompositeManager>().CacheCompositesTree(refNewValue);
            }
        }

        /// <summary>
        /// Derives the selected sequence or space from the first IDesignLocalSequenceItem in
        /// Selection. With bUnsetWhenUnselected false, a selection without such an item keeps the
        /// previous value; with true it resets to null. Example: selecting a composite after a
        /// space keeps the space, while UnselectAll(true) raises SelectedSpaceLeave for the old
        /// space and then SelectedSequenceOrSpaceChanged with (old, null).
        /// </summary>
        protected void UpdateSelectedSequenceOrSpace(bool bUnsetWhenUnselected = false)
        {
            IDesignLocalSequenceItem refDesignSequenceItem = Selection.
                Where((item) => item is IDesignLocalSequenceItem).
                Select((item) => item as IDesignLocalSequenceItem).FirstOrDefault();
            if (refDesignSequenceItem != null || bUnsetWhenUnselected)
            {
                INamedModel refSequenceOrSpace = (refDesignSequenceItem == null) ? null : refDesignSequenceItem.GetNamedModel();

                if (m_refSelectedSequenceOrSpace != refSequenceOrSpace)
                {
                    INamedModel refOldParent = m_refSelectedSequenceOrSpace;
                    m_refSelectedSequenceOrSpace = refSequenceOrSpace;

                    // The leave event comes first, so listeners see the old value being left
                    // before SelectedSpace switches and re-caches.
                    if (refOldParent != null)
                        RaiseSelectedSpaceLeave(refOldParent, refSequenceOrSpace);

                    // A sequence is not a SpaceModel, so selecting one sets SelectedSpace to null
                    // while the sequence-or-space field keeps the sequence.
                    SelectedSpace = refSequenceOrSpace as SpaceModel;
                    RaiseSelectedSequenceOrSpaceChanged(refOldParent, m_refSelectedSequenceOrSpace);
                }
            }
        }

        /// <summary>
        /// Returns the current selected sequence or space
        /// </summary>
        /// <returns>
        ///     The select space or null is no space is currently selected
        /// </returns>
        public INamedModel GetSelectedSequenceOrSpace()
        {
            return m_refSelectedSequenceOrSpace;
        }

        /// <summary>
        /// Returns the current selected space
        /// </summary>
        public SpaceModel GetSelectedSpace()
        {
            return SelectedSpace;
        }
        #endregion

        #endregion




        /// <summary>
        /// Runs for each item added to the current Selection collection. It marks the item selected
        /// and takes a reference under a tag that OnSelectionItemRemoved releases with the same
        /// value.
        /// </summary>
        protected void OnSelectionItemAdded(object sender, IFWGenericEventArgs<object> e)
        {
            ISelectableObject refSelectableObject = e.Param as ISelectableObject;

            refSelectableObject.IsSelected = true;
            refSelectableObject.AddReference("SelS_I");

            RaiseItemSelected(refSelectableObject);
        }

        /// <summary>
        /// Mirrors OnSelectionItemAdded: clears the flag, notifies listeners, and only then drops
        /// the reference taken on add.
        /// </summary>
        protected void OnSelectionItemRemoved(object sender, IFWGenericEventArgs<object> e)
        {
            ISelectableObject refSelectableObject = e.Param as ISelectableObject;

            refSelectableObject.IsSelected = false;

            RaiseItemUnselected(refSelectableObject);
            refSelectableObject.RemoveReference("SelS_I");


        }

        /// <summary>
        /// Method used to trap when the Selection has changed
        /// </summary>
        protected virtual void HandleSelectionChanged(IFWObservableCollection<ISelectableObject> refOldValue, IFWObservableCollection<ISelectableObject> refNewValue)
        {
            // Unsubscribing from the old collection first means a replaced collection no longer
            // drives IsSelected, selection events or references.
            if (refOldValue != null)
            {
                refOldValue.ItemAdded -= OnSelectionItemAdded;
                refOldValue.ItemRemoved -= OnSelectionItemRemoved;
            }

            if (refNewValue != null)
            {
                refNewValue.ItemAdded += OnSelectionItemAdded;
                refNewValue.ItemRemoved += OnSelectionItemRemoved;
            }
        }

        /// <summary>
        /// Method used to trap when the Selection Owner has changed
        /// </summary>
        protected virtual void HandleSelectionOwnerChanged(CollectionModel refOldValue, CollectionModel refNewValue)
        {
        }

        /// <summary>
        /// Method used to trap when IsSelectionSpreadOverLayers has changed
        /// </summary>
        protected virtual void HandleIsSelectionSpreadOverLayersChanged(bool refOldValue, bool refNewValue)
        {
        }

        /// <summary>
        /// Method used to trap when the SelectionAgregate has changed
        /// </summary>
        protected virtual void HandleSelectionAgregateChanged(SelectionAgregateVM refOldValue, SelectionAgregateVM refNewValue)
        {
            // Pairs the aggregate held in SelectionAgregate with one tagged reference, which is
            // released when the aggregate is replaced or set to null.
            if (refOldValue != null)
            {
                refOldValue.RemoveReference("SelS_A");
            }

            if (refNewValue != null)
            {
                refNewValue.AddReference("SelS_A");
            }
        }

        /// <summary>
        /// Method used to trap when the PropertiesProvider has changed
        /// </summary>
        protected virtual void HandlePropertiesProviderChanged(IPropertiesProvider refOldValue, IPropertiesProvider refNewValue)
        {
            // Uses the same reference pairing as the aggregate, with a separate tag, so an object
            // that is both aggregate and provider holds one reference for each role.
            if (refOldValue != null)
            {
                refOldValue.RemoveReference("SelS_PP");
            }

            if (refNewValue != null)
            {
                refNewValue.AddReference("SelS_PP");
            }
        }

        /// <summary>
        /// Method used to trap when the FastSelectionMode has changed
        /// </summary>
        protected virtual void HandleIsFastSelectionModeEnabledChanged(bool refOldValue, bool refNewValue)
        {
            //record action in undo
            bool actionRecording = false;
            // Starts an undo action only if none is open. actionRecording records whether this
            // call opened it, so that only this call stops it at the end.
            if (!UndoHelper.IsRecordingAction(this.ServicesLocator))
            {
                actionRecording = UndoHelper.TryStartActionRecording(this.ServicesLocator, "Selection changed");
            }

            // The owner, aggregate and provider are recomputed under the new mode. The selection
            // collection itself is left unchanged.
            this.UpdateSelectionOwner();
            this.UpdateSelectionAgregate();
            this.UpdatePropertiesProvider();

            if (actionRecording)
                UndoHelper.TryStopActionRecording(this.ServicesLocator);
        }

        /// <summary>
        /// Each selectable view object exposes its own model; the model queries below go through
        /// this helper.
        /// </summary>
        protected AbstractModel GetModelForSelectable(ISelectableObject refSelectableObject)
        {
            return refSelectableObject.GetModel();
        }

        /// <summary>
        /// Maps the model to its selectable view object, selects that object, then releases the
        /// temporary reference the lookup took. When the model is null or has no selectable,
        /// bUnselectOthers still clears the whole selection; otherwise nothing changes. The undo
        /// action opened here wraps the nested Select, which finds recording active and does not
        /// open its own.
        /// </summary>
        public void Select(AbstractModel refSelectedModel, bool bUnselectOthers = false)
        {
            //record action in undo
            bool actionRecording = false;
            if (!UndoHelper.IsRecordingAction(this.ServicesLocator))
            {
                actionRecording = UndoHelper.TryStartActionRecording(ServicesLocator, "Selection changed");
            }

            if (refSelectedModel != null)
            {
                ISelectableObject refSelectableObject = this.GetSelectableForModel(refSelectedModel, "SelS_Sel");
                if (refSelectableObject != null)
                {
                    this.Select(refSelectableObject, bUnselectOthers);

                    refSelectableObject.RemoveReference("SelS_Sel");
                }
                else if (bUnselectOthers)
                {
                    this.UnselectAll();
                }
            }
            else if (bUnselectOthers)
            {
                this.UnselectAll();
            }

            if (actionRecording)
                UndoHelper.TryStopActionRecording(ServicesLocator);
        }

        /// <summary>
        /// Selects one item. A null or disposed item is ignored before any undo action starts.
        /// Example: with Selection [A, B] and bUnselectOthers true, selecting composite C gives
        /// [C]; with false it gives [A, B, C], which ConsolidateSelectionConsistancy may still
        /// narrow.
        /// </summary>
        public void Select(ISelectableObject refSelectableObject, bool bUnselectOthers = false)
        {
            if (!this.IsSelectableValid(refSelectableObject))
            {
                return;
            }

            bool bSelectionChanged = false;

            //record action in undo
            bool actionRecording = false;

            if (!UndoHelper.IsRecordingAction(this.ServicesLocator))
            {
                actionRecording = UndoHelper.TryStartActionRecording(ServicesLocator, "Selection changed");
            }


            // 1) Update the 'Selection'
            if (!Selection.Contains(refSelectableObject))
            {
                // Adding fires OnSelectionItemAdded at once, so IsSelected is set and ItemSelected
                // is raised before the consistency rules run.
                Selection.Add(refSelectableObject);
                bSelectionChanged = true;
            }

            if (bUnselectOthers)
            {
                // The others are copied into a list first, because removing items while
                // enumerating Selection itself would change the collection under the loop.
                List<ISelectableObject> okLst = Selection.Where(item => item != refSelectableObject).Select(item => item).ToList();
                


                
                foreach (ISelectableObject lstItems in okLst)
                {
                    Selection.Remove(lstItems);
                    bSelectionChanged = true;
                }
            }

            // The consistency rules are driven by the item just requested, not by what was
            // selected before.
            List<ISelectableObject> lstSelectedObject = new List<ISelectableObject>();
            lstSelectedObject.Add(refSelectableObject);
            this.ConsolidateSelectionConsistancy(lstSelectedObject);

            // Order matters here: the owner and aggregate read the final Selection, and the
            // properties provider reads the aggregate, so UpdatePropertiesProvider must follow
            // UpdateSelectionAgregate.
            this.UpdateSelectionOwner();
            this.RaiseSelectionChanged();

            this.UpdateSelectionAgregate();

            this.UpdatePropertiesProvider();

            // 2) Update the sequence/space and associated design model

            this.UpdateSelectedSequenceOrSpace(); 

            // RECORD ACTION LOGIC
            if (actionRecording)
                UndoHelper.TryStopActionRecording(ServicesLocator);
        }

        /// <summary>
        /// Resolves each model to its selectable, skipping models that have none, and selects them
        /// as one batch. The lookup references are released only after the batch, so each object
        /// stays referenced while it is being added.
        /// </summary>
        public void Select(List<AbstractModel> lstSelectedModels, bool bUnselectOthers = false)
        {
            //record action in undo
            bool actionRecording = false;
            if (!UndoHelper.IsRecordingAction(this.ServicesLocator))
            {
                actionRecording = UndoHelper.TryStartActionRecording(ServicesLocator, "Selection changed");
            }

            List<ISelectableObject> lstSelectableObjects = new List<ISelectableObject>();
            foreach (AbstractModel refSelectedModel in lstSelectedModels)
            {
                ISelectableObject refSelectableObject = this.GetSelectableForModel(refSelectedModel, "SelS_Sel");
                if (refSelectableObject != null)
                    lstSelectableObjects.Add(refSelectableObject);
            }

            this.Select(lstSelectableObjects, bUnselectOthers);

            foreach (ISelectableObject refSelectableObject in lstSelectableObjects)
            {
                refSelectableObject.RemoveReference("SelS_Sel");
            }

            if (actionRecording)
                UndoHelper.TryStopActionRecording(ServicesLocator);
        }

        /// <summary>
        /// If any item is null or disposed, the whole call returns without changing anything.
        /// Unlike the single-item overload, the owner, aggregate, provider and sequence/space
        /// updates run only when this method added or removed an item; removals done only by
        /// ConsolidateSelectionConsistancy do not set the flag.
        /// </summary>
        public void Select(List<ISelectableObject> lstSelectableObject, bool bUnselectOthers = false)
        {
            foreach(ISelectableObject item in lstSelectableObject)
            {
                if(!this.IsSelectableValid(item))
                {
                    return;
                }
            }
            
            //record action in undo
            bool actionRecording = false;
            if (!UndoHelper.IsRecordingAction(this.ServicesLocator))
            {
                actionRecording = UndoHelper.TryStartActionRecording(ServicesLocator, "Selection changed");
            }

            bool bSelectionChanged = false;

            // 1) Update the 'Selection'
            if (bUnselectOthers)
            {
                // The list is copied so removals do not disturb the enumeration. Requested items
                // that are already selected stay in place instead of being removed and re-added,
                // so they raise no unselect or select events.
                List<ISelectableObject> lstCurrentSelection = Selection.ToList();
                foreach (ISelectableObject item in lstCurrentSelection)
                {
                    if (!lstSelectableObject.Contains(item))
                    {
                        Selection.Remove(item);
                        bSelectionChanged = true;
                    }
                }
            }

            foreach (ISelectableObject item in lstSelectableObject)
            {
                if (!Selection.Contains(item))
                {
                    Selection.Add(item);
                    bSelectionChanged = true;
                }
            }

            // Example: requesting [T1, A1], where T1 is a trigger and A1 an action, applies the
            // action rule, because actions take precedence over triggers.
            this.ConsolidateSelectionConsistancy(lstSelectableObject);

            if (bSelectionChanged)
            {
                this.UpdateSelectionOwner();
                this.RaiseSelectionChanged();

                this.UpdateSelectionAgregate();

                this.UpdatePropertiesProvider();
                // 2) Update the sequence/space and associated design model

                this.UpdateSelectedSequenceOrSpace();
            }

            // RECORD ACTION LOGIC
            if (actionRecording)
                UndoHelper.TryStopActionRecording(ServicesLocator);
        }

        /// <summary>
        /// Removes one item only if its IsSelected flag is set, then runs the full update chain
        /// even when nothing was removed. The item must not be null, because its flag is read
        /// directly.
        /// </summary>
        public void Unselect(ISelectableObject refSelectableObject)
        {
            //record action in undo
            bool actionRecording = false;
            if (!UndoHelper.IsRecordingAction(this.ServicesLocator))
            {
                actionRecording = UndoHelper.TryStartActionRecording(ServicesLocator, "Selection changed");
            }

            if (refSelectableObject.IsSelected)
                Selection.Remove(refSelectableObject);

            this.UpdateSelectionOwner();
            this.RaiseSelectionChanged();

            this.UpdateSelectionAgregate();

            this.UpdatePropertiesProvider();

            // 2) Update the sequence/space and associated design model

            this.UpdateSelectedSequenceOrSpace();

            if (actionRecording)
                UndoHelper.TryStopActionRecording(ServicesLocator);
        }

        /// <summary>
        /// Removes every selected item that the predicate accepts. Matches are collected into a
        /// list first so removal does not disturb enumeration. The sequence or space stays unless a
        /// remaining item supplies a new one.
        /// </summary>
        public void Unselect(Predicate<ISelectableObject> dlgUnselectionPredicate)
        {
            //record action in undo
            bool actionRecording = false;
            if (!UndoHelper.IsRecordingAction(this.ServicesLocator))
            {
                actionRecording = UndoHelper.TryStartActionRecording(ServicesLocator, "Unselect many");
            }

            List<ISelectableObject> okLst = Selection.Where(item => dlgUnselectionPredicate.Invoke(item)).Select(item => item).ToList();
            foreach (ISelectableObject lstItems in okLst)
            {
                Selection.Remove(lstItems);
            }

            this.UpdateSelectionOwner();
            this.RaiseSelectionChanged();

            this.UpdateSelectionAgregate();

            this.UpdatePropertiesProvider();

            // 2) Update the sequence/space and associated design model

            this.UpdateSelectedSequenceOrSpace();

            if (actionRecording)
                UndoHelper.TryStopActionRecording(ServicesLocator);
        }

        /// <summary>
        /// Empties the collection and runs the update chain. With bUnsetSpace false the selected
        /// sequence or space survives; with true it is reset and the leave and change events are
        /// raised.
        /// </summary>
        public void UnselectAll(bool bUnsetSpace = false)
        {
            //record action in undo
            bool actionRecording = false;
            if (!UndoHelper.IsRecordingAction(this.ServicesLocator))
            {
                actionRecording = UndoHelper.TryStartActionRecording(ServicesLocator, "Unselect all");
            }

            this.Selection.Clear();

            this.UpdateSelectionOwner();
            this.RaiseSelectionChanged();

            this.UpdateSelectionAgregate();

            this.UpdatePropertiesProvider();

            // 2) Update the sequence/space and associated design model

            this.UpdateSelectedSequenceOrSpace(bUnsetSpace);

            if (actionRecording)
                UndoHelper.TryStopActionRecording(ServicesLocator);
        }

        /// <summary>
        /// Returns the last selected item of type T
        /// </summary>
        /// <typeparam name="T">Criteria type</typeparam>
        /// <returns>The last item of type T found in the selection</returns>
        public T GetLastSelectedItem<T>() where T : ISelectableObject
        {
            // Filters by runtime type and takes the last match in collection order. Returns
            // default(T) when nothing matches.
            return this.Selection.Where((item) => item is T).
                                  Select((item) => (T)item).LastOrDefault();
        }

        /// <summary>
        /// Walks Selection from the end and returns the model of the first item whose model is a T.
        /// Returns null when no selected item has such a model.
        /// </summary>
        public T GetLastSelectedModel<T>() where T : class
        {
            var revSelection = this.Selection.Reverse();
            foreach (ISelectableObject selection in revSelection)
            {
                var mod = this.GetModelForSelectable(selection);
                if (mod != null && mod is T)
                {
                    return mod as T;
                }
            }

            return default(T);
        }

        /// <summary>
        /// Items whose model is null are skipped, so the result can be shorter than Selection.
        /// </summary>
        public List<AbstractModel> GetSelectedModels()
        {
            List<AbstractModel> lstSelectedModels = new List<AbstractModel>();

            foreach (ISelectableObject refSelectableObject in this.Selection)
            {
                AbstractModel refSelectedModel = this.GetModelForSelectable(refSelectableObject);
                if (refSelectedModel != null)
                {
                    lstSelectedModels.Add(refSelectedModel);
                }
            }

            return lstSelectedModels;
        }

        /// <summary>
        /// Answers from the selectable's own IsSelected flag rather than searching Selection. A
        /// model without a selectable counts as not selected, and the lookup's reference is
        /// released before returning.
        /// </summary>
        public bool IsModelSelected(AbstractModel refModel)
        {
            bool bIsModelSelected = false;

            ISelectableObject refSelectable = this.GetSelectableForModel(refModel, "SelS_IsMoSe");
            if (refSelectable != null)
            {
                bIsModelSelected = refSelectable.IsSelected;

                refSelectable.RemoveReference("SelS_IsMoSe");
            }

            return bIsModelSelected;
        }

        /// <summary>
        /// Maps a model to its selectable view object by type: composites through the design
        /// composite manager, sequences and CMS models through the presentation, triggers and
        /// actions through their owning design composite, and data sources through their visual
        /// collection's design composite. The tag is passed to the composite and sequence lookups
        /// and added directly for triggers, actions and data sources; callers release it with
        /// RemoveReference. Other types, or a null locator, give null.
        /// </summary>
        public ISelectableObject GetSelectableForModel(AbstractModel refModel, string strSelectableReferenceTag)
        {
            if (this.ServicesLocator != null)
            {
                if ((refModel is CompositeModel) && (ServicesLocator.HasService<IDesignCompositeManager>()))
                    return ServicesLocator.Resolve<IDesignCompositeManager>().GetDesignComposite(refModel as CompositeModel, strSelectableReferenceTag);
                else if ((refModel is SequenceModel) && (ServicesLocator.HasService<IPresentationService>()) && ServicesLocator.Resolve<IPresentationService>().Presentation != null)
                {
                    return ServicesLocator.Resolve<IPresentationService>().Presentation.GetDesignSequence(refModel as SequenceModel, strSelectableReferenceTag);
                }
                else if (refModel is TriggerModel)
                {
                    DesignTriggerVM refDesignTrigger = null;

                    // Triggers have no direct lookup. The nearest CompositeModel ancestor is
                    // resolved to its design composite, which then hands out the trigger view.
                    CompositeModel refComposite = (refModel as TriggerModel).FindAncestor<CompositeModel>();
                    if (refComposite != null && ServicesLocator.HasService<IDesignCompositeManager>())
                    {
                        DesignLocalCompositeVM refLocalComposite = ServicesLocator.Resolve<IDesignCompositeManager>().GetDesignComposite(refComposite, "SelS_GSFM");
                        if (refLocalComposite != null)
                        {
                            refDesignTrigger = refLocalComposite.GetTriggerFromModel(refModel as TriggerModel);
                            if (refDesignTrigger != null)
                                refDesignTrigger.AddReference(strSelectableReferenceTag);

                            // The composite was needed only for the lookup, so its temporary
                            // reference is released whether or not a trigger was found.
                            refLocalComposite.RemoveReference("SelS_GSFM");
                        }
                    }

                    return refDesignTrigger;
                }
                else if (refModel is ActionModel)
                {
                    DesignActionVM refDesignAction = null;

                    // An action is reached through its parent trigger, in this chain: trigger
                    // model, composite model, design composite, trigger view, action view. A null
                    // at any step returns null.
                    TriggerModel refParentTriggerModel = (refModel as ActionModel).Parent as TriggerModel;
                    if (refParentTriggerModel != null)
                    {
                        CompositeModel refComposite = refParentTriggerModel.FindAncestor<CompositeModel>();
                        if (refComposite != null)
                        {
                            DesignLocalCompositeVM refLocalComposite = ServicesLocator.Resolve<IDesignCompositeManager>().GetDesignComposite(refComposite, "SelS_GSFM");
                            if (refLocalComposite != null)
                            {
                                DesignTriggerVM refDesignTrigger = refLocalComposite.GetTriggerFromModel(refParentTriggerModel);
                                if (refDesignTrigger != null)
                                {
                                    refDesignAction = refDesignTrigger.GetActionFromModel(refModel as ActionModel);
                                    if (refDesignAction != null)
                                        refDesignAction.AddReference(strSelectableReferenceTag);
                                }

                                refLocalComposite.RemoveReference("SelS_GSFM");
                            }
                        }
                    }

                    return refDesignAction;
                }
                else if (refModel is CMSModel)
                {
                    return ServicesLocator.Resolve<IPresentationService>().Presentation.GetCmsDataStore(refModel as CMSModel);
                }
                else if (refModel is DataSourceCollectionItemProviderModel && refModel.Parent is Presentation.Model.Visuals.CollectionModel)
                {   
                    // The data source's parent collection is looked up as a design composite and
                    // has to be a DesignLocalCollectionVM; otherwise no data source view is
                    // returned.
                    var visualCollectionoupProviderModel = refModel.Parent as Presentation.Model.Visuals.CollectionModel;
                    
                    if (visualCollectionoupProviderModel != null)
                    {
                        DesignCollectionDataSourceVM designDataSource = null;
                        DesignLocalCollectionVM refLocalCollection = ServicesLocator.Resolve<IDesignCompositeManager>().GetDesignComposite(visualCollectionoupProviderModel, "SelS_GSFM") as DesignLocalCollectionVM;
                        if (refLocalCollection != null)
                        {
                            designDataSource = refLocalCollection.GetDataSourceFromModel(refModel as DataSourceCollectionItemProviderModel);
                            if (designDataSource != null)
                                designDataSource.AddReference(strSelectableReferenceTag);

                            refLocalCollection.RemoveReference("SelS_GSFM");
                        }
                        return designDataSource;
                    }
                }
            }

            return null;
        }
        /// <summary>
        /// Narrows Selection to one coherent kind using the first action, trigger, sequence, data
        /// store and data source in lstSelectables, checked in that order of precedence. An action
        /// or trigger keeps its owning design composite selected, adding it if needed. Sequences,
        /// data stores and data sources are exclusive, and otherwise only design composites remain.
        /// </summary>
        protected void ConsolidateSelectionConsistancy(List<ISelectableObject> lstSelectables)
        {
            DesignTriggerVM refTrigger = lstSelectables.OfType<DesignTriggerVM>().FirstOrDefault<DesignTriggerVM>();
            DesignActionVM refAction = lstSelectables.OfType<DesignActionVM>().FirstOrDefault<DesignActionVM>();
            DesignLocalSequenceVM refSequence = lstSelectables.OfType<DesignLocalSequenceVM>().FirstOrDefault<DesignLocalSequenceVM>();
            DesignLocalDataStoreVM refDataStore = lstSelectables.OfType<DesignLocalDataStoreVM>().FirstOrDefault<DesignLocalDataStoreVM>();
            DesignCollectionDataSourceVM refDataSource = lstSelectables.OfType<DesignCollectionDataSourceVM>().FirstOrDefault<DesignCollectionDataSourceVM>();

            // The snapshot is taken before any change. A composite added below is not in it, so
            // the loops never remove that composite.
            var refOtherSelection = Selection.ToList();
            if (refAction != null)
            {
                // The nearest CompositeModel ancestor of the action's model decides which design
                // composite must stay selected.
                CompositeModel refCompositeModel = refAction.Model.FindAncestor<CompositeModel>();
                if (refCompositeModel != null)
                {
                    var refDesignComposite = ServicesLocator.Resolve<IDesignCompositeManager>().GetDesignComposite(refCompositeModel, "SelS_CnSeCo_1");

                    if (!refOtherSelection.Contains(refDesignComposite))
                        this.Selection.Add(refDesignComposite);

                    foreach (var item in refOtherSelection)
                    {
                        if (item != refAction && item != refDesignComposite)
                        {
                            // Other actions survive only if they share this action's trigger, so
                            // several actions of one trigger can stay selected together. Triggers,
                            // sequences and other composites are removed.
                            if (!(item is DesignActionVM) || ((item as DesignActionVM).Trigger != refAction.Trigger))
                                Selection.Remove(item);
                        }
                    }

                    // Selection now holds its own reference through OnSelectionItemAdded, so the
                    // reference taken by the lookup is released.
                    if (refDesignComposite != null)
                        refDesignComposite.RemoveReference("SelS_CnSeCo_1");
                }
                else
                {
                    // An action without a CompositeModel ancestor is removed instead of being kept
                    // on its own.
                    Selection.Remove(refAction);
                }
            }
            else if (refTrigger != null)
            {
                CompositeModel refCompositeModel = refTrigger.Model.FindAncestor<CompositeModel>();
                if (refCompositeModel != null)
                {
                    var refDesignComposite = ServicesLocator.Resolve<IDesignCompositeManager>().GetDesignComposite(refCompositeModel, "SelS_CnSeCo_2");

                    if (!refOtherSelection.Contains(refDesignComposite))
                        Selection.Add(refDesignComposite);
                    foreach (var item in refOtherSelection)
                    {
                        // Triggers of the same composite stay, while triggers of other composites
                        // and every non-trigger item other than this composite are removed.
                        // Example: [C1, T1 and T2 of C1, T3 of C2], with T1 requested, keeps C1,
                        // T1 and T2.
                        if (item is DesignTriggerVM && ((item as DesignTriggerVM).OwnerModel != refDesignComposite.Model))
                            Selection.Remove(item);
                        else if(!(item is DesignTriggerVM) && item != refTrigger && item != refDesignComposite)
                            Selection.Remove(item);
                    }

                    if (refDesignComposite != null)
                        refDesignComposite.RemoveReference("SelS_CnSeCo_2");
                }
                else
                {
                    Selection.Remove(refTrigger);
                }
            }
            else if (refSequence != null)
            {
                // A requested sequence becomes the only selected item. Data stores and data
                // sources below follow the same rule.
                foreach (var item in refOtherSelection)
                {
                    if (item != refSequence)
                        Selection.Remove(item);
                }
            }
            else if (refDataStore != null)
            {
                foreach (var item in refOtherSelection)
                {
                    if (item != refDataStore)
                        Selection.Remove(item);
                }
            }
            else if (refDataSource != null)
            {
                foreach (var item in refOtherSelection)
                {
                    if (item != refDataSource)
                        Selection.Remove(item);
                }
            }
            else
            {
                // With no special item requested, anything that is not a DesignLocalCompositeVM is
                // removed, so plain composite selection never mixes with those other kinds.
                foreach (var item in refOtherSelection)
                {
                    if(!(item is DesignLocalCompositeVM))
                        Selection.Remove(item);
                }
            }
        }

        /// <summary>
        /// Scans the selected design composites once to derive SelectionOwner and
        /// IsSelectionSpreadOverLayers; other item kinds are ignored. Examples: two composites
        /// under the same layer give that layer and true; under two different layers, null and
        /// true; under a layer and a non-layer collection, null and false; a non-containable
        /// composite gives null and false.
        /// </summary>
        protected void UpdateSelectionOwner()
        {
            // Update the SelectionOwner

            CollectionModel refPotentialCollection = null;
            bool bHasNotSameCollOwner = false;
            bool bCanSelectionBeSpreadOverLayers = false;

            foreach (DesignLocalCompositeVM refLocalComposite in Selection.OfType<DesignLocalCompositeVM>())
            {
                // A non-containable composite ends the scan with no owner and no spread, whatever
                // was found before it.
                if (refLocalComposite is DesignLocalContainableVisualVM == false)
                {
                    // La slection contient des compositions non contenables dans une collection : ce n'est pas possible
                    refPotentialCollection = null;
                    bCanSelectionBeSpreadOverLayers = false;
                    break;
                }
                else
                {
                    // Each composite's nearest CollectionModel ancestor is its candidate owner.
                    CollectionModel refCurrentCollection = refLocalComposite.GetModel().FindAncestor<CollectionModel>(false);

                    if (!bHasNotSameCollOwner)
                    {
                        if (refPotentialCollection == null)
                        {
                            refPotentialCollection = refCurrentCollection;
                            bCanSelectionBeSpreadOverLayers = refCurrentCollection is LayerModel;
                        }
                        else if (refPotentialCollection != refCurrentCollection)
                        {
                            // Differing owners rule out a common SelectionOwner for good; the flag
                            // stops later items from setting a candidate again.
                            refPotentialCollection = null;
                            bHasNotSameCollOwner = true;
                        }
                    }                    
                    
                    // Spread requires every composite's collection to be a layer, so this is ANDed
                    // for each item, even after the owners have differed.
                    bCanSelectionBeSpreadOverLayers = bCanSelectionBeSpreadOverLayers && (refCurrentCollection is LayerModel);

                    // Once owners differ and spread is already false, no later item can change
                    // either result, so the loop stops.
                    if (bHasNotSameCollOwner && !bCanSelectionBeSpreadOverLayers)
                        break;
                }
            }

            this.SelectionOwner = refPotentialCollection;
            this.IsSelectionSpreadOverLayers = bCanSelectionBeSpreadOverLayers;
        }

        /// <summary>
        /// Builds a composites aggregate only when fast mode is off, the selection has more than
        /// one item, and every item is a DesignLocalCompositeVM. Example: three composites give an
        /// aggregate of three; two composites plus a trigger (2 of 3), or a single composite, clear
        /// the aggregate and drop it. An existing composites aggregate is reused and given the new
        /// list.
        /// </summary>
        protected void UpdateSelectionAgregate()
        {
            if (!this.IsFastSelectionModeEnabled)
            {
                // Update the SelectionAgregate
                int iSelectionCount = Selection.Count();
                int iDesignLocalSelectionCount = Selection.Where((item) => (item as DesignLocalCompositeVM != null)).Select((item) => item).Count();

                if (iDesignLocalSelectionCount == iSelectionCount && iDesignLocalSelectionCount > 1)
                {
                    // Everything in the Selection is a Composite => we can manage a CompositesSelectionAgregate

                    // if necessary, change the kind of selection agregate...
                    if (this.SelectionAgregate != null)
                    {
                        // Only a CompositesSelectionAgregateVM takes a composites list, so an
                        // aggregate of any other type is cleared and dropped before a new one is
                        // created.
                        if (!(this.SelectionAgregate is CompositesSelectionAgregateVM))
                        {
                            // Clear the Selection Agregate 
                            this.SelectionAgregate.ClearAgregate();

                            // new Selection Agregate is required
                            this.SelectionAgregate = null;
                        }
                    }

                    // if [still] necessary, create the CompositesSelectionAgregate
                    if (this.SelectionAgregate == null)
                    {
                        // Setting the property transfers the reference and raises
                        // SelectionAgregateChanged before the composite list is pushed in.
                        this.SelectionAgregate = new CompositesSelectionAgregateVM(ServicesLocator);
                    }

                    // push the list of selected composites in the CompositesSelectionAgregateVM
                    List<DesignLocalCompositeVM> refCompositeList = Selection.Where((item) => (item as DesignLocalCompositeVM != null)).Select((item) => (item as DesignLocalCompositeVM)).ToList();
                    ((CompositesSelectionAgregateVM)this.SelectionAgregate).SetAgregatedComposites(refCompositeList);
                }
                else if (this.SelectionAgregate != null)
                {
                    // ClearAgregate runs before the property is set to null, so the aggregate is
                    // emptied while this service still holds its reference.
                    this.SelectionAgregate.ClearAgregate();
                    this.SelectionAgregate = null;
                }
            }
            else if (this.SelectionAgregate != null)
            {
                this.SelectionAgregate.ClearAgregate();
                this.SelectionAgregate = null;
            }
        }

        /// <summary>
        /// Prefers the aggregate when there is one; otherwise it takes the first selected item, in
        /// collection order, that implements IPropertiesProvider. Fast mode gives no provider. It
        /// must run after UpdateSelectionAgregate so that it sees the current aggregate.
        /// </summary>
        protected void UpdatePropertiesProvider()
        {
            if (!this.IsFastSelectionModeEnabled)
            {
                // Update the property provider used to display properties of the current selection
                if (this.SelectionAgregate != null)
                {
                    // The as cast gives null when the aggregate does not implement
                    // IPropertiesProvider, and then no provider is set.
                    this.PropertiesProvider = this.SelectionAgregate as IPropertiesProvider;
                }
                else
                {
                    this.PropertiesProvider = Selection.OfType<IPropertiesProvider>().FirstOrDefault<IPropertiesProvider>();
                }
            }
            else
            {
                this.PropertiesProvider = null;
            }
        }

        /// <summary>
        /// Produces the synchronized views' items by a plain cast, so view items are the
        /// selection's own objects and not copies.
        /// </summary>
        protected T CreateSelectionViewItem<T>(ISelectableObject refSelectableObject) where T : ISelectableObject
        {
            return (T)refSelectableObject;
        }

        /// <summary>
        /// Passed to the synchronized view as its finalizer. Its body is empty, because view items
        /// are only the selection's objects cast to T.
        /// </summary>
        protected void FinalizeSelectionViewItem<T>(T refSelectionViewObject) where T : ISelectableObject
        {
        }

        /// <summary>
        /// Rejects null and view models whose HasBeenDisposed flag is set; every other object is
        /// accepted.
        /// </summary>
        protected bool IsSelectableValid(ISelectableObject refSelectableObject)
        {
            if (refSelectableObject == null)
                return false;

            if (refSelectableObject is IFWViewModel)
            {
                if ((refSelectableObject as IFWViewModel).HasBeenDisposed)
                    return false;
            }

            return true;
        }

        public IFWObservableCollection<T> CreateSelectionView<T>()
            where T : ISelectableObject
        {
            // The default filter keeps only items that are T, so the cast in
            // CreateSelectionViewItem cannot fail.
            return this.CreateSelectionView<T>((x) => { return x is T; });
        }

        /// <summary>
        /// The filter chooses which selection items appear in the view. CreateSelectionViewItem
        /// casts each accepted item to T, so a custom filter that accepts a non-T item makes that
        /// cast throw InvalidCastException.
        /// </summary>
        public IFWObservableCollection<T> CreateSelectionView<T>(ItemEvaluationDelegate<ISelectableObject> dlgViewFilter)
            where T : ISelectableObject
        {
            IFWSynchronizedCollection<ISelectableObject, T> refFilteredSelectableCollection = new IFWSynchronizedCollection<ISelectableObject, T>(
                                                                                                    Selection,
                                                                                                    dlgViewFilter,
                                                                                                    this.CreateSelectionViewItem<T>,                                                                                                   
                                                                                                    this.FinalizeSelectionViewItem);

            return refFilteredSelectableCollection;
        }

        public override void Dispose()
        {
            // Going through the setter unsubscribes from the collection's ItemAdded and
            // ItemRemoved events before the base dispose runs.
            this.Selection = null;

            base.Dispose();
        }

        #region Extended Selection Management Part

        /// <summary>
        /// Same as UnselectAll with the default argument, so the selected sequence or space is
        /// kept.
        /// </summary>
        public void Clear()
        {
            this.UnselectAll();
        }

        #endregion

        #region Event Handlers
        /// <summary>
        /// Subscribed in the constructor; its body is empty, so deserializing leaves the selection
        /// as it was.
        /// </summary>
        private void PresentationService_DeserializedEvent(object sender, EventArgs e)
        {

        }

        private void PresentationService_ClearedEvent(object sender, EventArgs e)
        {
            // Clearing SelectedSpace first uncaches its composites tree. The UnselectAll that
            // follows passes no unset flag, so the sequence-or-space field is left as it was.
            this.SelectedSpace = null;

            this.UnselectAll();
        }

        /// <summary>
        /// Finds the named model an asset belongs to. Under an item provider it returns the
        /// provider's parent if that parent is named. Under a VisualPropertyValueModel it climbs to
        /// the nearest CollectionModel and recurses on it. Otherwise it casts the direct parent to
        /// INamedModel, which throws if the parent is not one. It returns null when there is no
        /// parent or no match.
        /// </summary>
        private INamedModel FindINamedParent(AbstractModel refAssetModel)
        {
            if (refAssetModel.Parent != null)
            {
                if (refAssetModel.Parent is VisualCollectionItemProviderModel ||
                    refAssetModel.Parent is DataSourceCollectionItemProviderModel)
                {
                    IFWTreeViewModel refItemProvider = refAssetModel.Parent;
                    if (refItemProvider.Parent is INamedModel)
                        return refItemProvider.Parent as INamedModel;
                }
                //parent is VisualPropertyValueModel or ResourcePropertyValueModel
                //goto grand parent
                else if (refAssetModel.Parent is VisualPropertyValueModel)
                {
                    AbstractModel newAssetModel = refAssetModel.Parent as AbstractModel;

                    //search the parent visual or sequence parent
                    while (!(newAssetModel is CollectionModel) && newAssetModel != null)
                    {
                        newAssetModel = newAssetModel.Parent as AbstractModel;
                    }

                    // If no CollectionModel ancestor exists, the method falls through and returns
                    // null.
                    if (newAssetModel != null)
                        return FindINamedParent(newAssetModel);
                }
                else
                    return (INamedModel)refAssetModel.Parent;
            }

            return null;
        }

        #endregion
    }
}
