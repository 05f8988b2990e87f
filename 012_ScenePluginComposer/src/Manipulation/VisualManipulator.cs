/*
 * Links a scene visual's view model to manipulation and selection. Assigning Visual sets Model,
 * which sets DesignComposite from the IDesignCompositeManager service, whose lock state is copied
 * into IsLocked. Each setter runs its Handle method, then NotifyPropertyChanged, then its typed
 * Changed event, so one assignment cascades through Visual, Model, DesignComposite and IsLocked in
 * that order, and assigning null unwinds them the same way. Locking, deselecting or forbidding a
 * move, resize or rotate switches IsEditingContent off. Click handlers use the composite's
 * selection and a 300 ms press-to-release window to request selection.
 */
using System;
using System.Linq;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.Composer.Common.Interfaces.Services;
using SellaNex.Assets.Visuals;
using SellaNex.Assets.Collections;
using SellaNex.SystemCore;
using SellaNex.MVVM.ViewModel;

namespace Scene.Plugin.Composer.Manipulation 
{
    /// <summary>
    /// Acts as its own ISelectableManipulator and IManipulationIntentClient. The last members are
    /// hooks for the manipulation host and defaults that subclasses override.
    /// </summary>
    public class VisualManipulator : Manipulator, ISelectableManipulator, IManipulationIntentClient
    {

        /// <summary>
        /// Backing field for Visual. It holds the visual whose reference was raised with
        /// AddReference(null) until that visual is replaced or cleared.
        /// </summary>
        protected IFWContainableVisualVM m_refVisual = null;

        public event IFWPropertyChangedEventHandler<IFWContainableVisualVM> VisualChanged = null;
        public IFWContainableVisualVM Visual
        {
            get
            {
                return m_refVisual;
            }
            set
            {
                // ReSharper disable ExpressionIsAlwaysNull
                // ReSharper disable ConditionIsAlwaysTrueOrFalse
                var refOldValue = m_refVisual;
                // Only a real change runs the chain, so reassigning the same visual neither adds
                // another reference nor raises events.
                if (m_refVisual != value)
                {
                    //*** Modify the Property ***//
                    m_refVisual = value;
                    // Runs before the notifications, so listeners that see the new Visual find
                    // Model and DesignComposite already updated to match it.
                    HandleVisualChanged(refOldValue, m_refVisual);
                    NotifyPropertyChanged("Visual");

                    //*** Notify that Property has Changed ***//
                    RaiseVisualChanged(refOldValue, m_refVisual);
                }
                // ReSharper restore ExpressionIsAlwaysNull
                // ReSharper restore ConditionIsAlwaysTrueOrFalse
            }
        }

        protected void RaiseVisualChanged(IFWContainableVisualVM refOldValue, IFWContainableVisualVM refNewValue)
        {
            if (this.VisualChanged != null)
            {
                this.VisualChanged(this, new IFWPropertyChangedEventArgs<IFWContainableVisualVM>(refOldValue, refNewValue));
            }
        }


        /// <summary>
        /// Model taken from the current Visual in HandleVisualChanged; setting it in turn drives
        /// DesignComposite.
        /// </summary>
        protected SellaNex.Presentation.Model.Visuals.ContainableVisualModel m_refModel = null;

        public event IFWPropertyChangedEventHandler<SellaNex.Presentation.Model.Visuals.ContainableVisualModel> ModelChanged = null;
        public SellaNex.Presentation.Model.Visuals.ContainableVisualModel Model
        {
            get
            {
                return m_refModel;
            }
            set
            {
                // ReSharper disable ExpressionIsAlwaysNull
                // ReSharper disable ConditionIsAlwaysTrueOrFalse
                var refOldValue = m_refModel;
                if (m_refModel != value)
                {
                    //*** Modify the Property ***//
                    m_refModel = value;
                    // Resolves or clears DesignComposite before listeners hear about the new
                    // model.
                    HandleModelChanged(refOldValue, m_refModel);
                    NotifyPropertyChanged("Model");

                    //*** Notify that Property has Changed ***//
                    RaiseModelChanged(refOldValue, m_refModel);
                }
                // ReSharper restore ExpressionIsAlwaysNull
                // ReSharper restore ConditionIsAlwaysTrueOrFalse
            }
        }

        protected void RaiseModelChanged(SellaNex.Presentation.Model.Visuals.ContainableVisualModel refOldValue, SellaNex.Presentation.Model.Visuals.ContainableVisualModel refNewValue)
        {
            if (this.ModelChanged != null)
            {
                this.ModelChanged(this, new IFWPropertyChangedEventArgs<SellaNex.Presentation.Model.Visuals.ContainableVisualModel>(refOldValue, refNewValue));
            }
        }



        /// <summary>
        /// Design composite for the current Model. While it is set, it holds a VisMan_DC reference
        /// and this manipulator listens to its IsLockedChanged.
        /// </summary>
        protected SellaNex.Composer.Common.DesignLocalCompositeVM m_refDesignComposite = null;

        public event IFWPropertyChangedEventHandler<SellaNex.Composer.Common.DesignLocalCompositeVM> DesignCompositeChanged = null;
        public SellaNex.Composer.Common.DesignLocalCompositeVM DesignComposite
        {
            get
            {
                return m_refDesignComposite;
            }
            set
            {
                // ReSharper disable ExpressionIsAlwaysNull
                // ReSharper disable ConditionIsAlwaysTrueOrFalse
                var refOldValue = m_refDesignComposite;
                if (m_refDesignComposite != value)
                {
                    //*** Modify the Property ***//
                    m_refDesignComposite = value;
                    // Swaps the reference and the lock subscription, and copies the lock state,
                    // before any notification goes out.
                    HandleDesignCompositeChanged(refOldValue, m_refDesignComposite);
                    NotifyPropertyChanged("DesignComposite");

                    //*** Notify that Property has Changed ***//
                    RaiseDesignCompositeChanged(refOldValue, m_refDesignComposite);
                }
                // ReSharper restore ExpressionIsAlwaysNull
                // ReSharper restore ConditionIsAlwaysTrueOrFalse
            }
        }

        protected void RaiseDesignCompositeChanged(SellaNex.Composer.Common.DesignLocalCompositeVM refOldValue, SellaNex.Composer.Common.DesignLocalCompositeVM refNewValue)
        {
            if (this.DesignCompositeChanged != null)
            {
                this.DesignCompositeChanged(this, new IFWPropertyChangedEventArgs<SellaNex.Composer.Common.DesignLocalCompositeVM>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Selection flag; each change raises the routed SelectionChanged event through
        /// HandleIsSelectedChanged.
        /// </summary>
        protected bool m_refIsSelected = false;

        public event IFWPropertyChangedEventHandler<bool> IsSelectedChanged = null;
        public bool IsSelected
        {
            get
            {
                return m_refIsSelected;
            }
            set
            {
                // ReSharper disable ExpressionIsAlwaysNull
                // ReSharper disable ConditionIsAlwaysTrueOrFalse
                var refOldValue = m_refIsSelected;
                if (m_refIsSelected != value)
                {
                    //*** Modify the Property ***//
                    m_refIsSelected = value;
                    // Runs before NotifyPropertyChanged, so editing is already off when observers
                    // see IsSelected become false.
                    HandleIsSelectedChanged(refOldValue, m_refIsSelected);
                    NotifyPropertyChanged("IsSelected");

                    //*** Notify that Property has Changed ***//
                    RaiseIsSelectedChanged(refOldValue, m_refIsSelected);
                }
                // ReSharper restore ExpressionIsAlwaysNull
                // ReSharper restore ConditionIsAlwaysTrueOrFalse
            }
        }

        protected void RaiseIsSelectedChanged(bool refOldValue, bool refNewValue)
        {
            if (this.IsSelectedChanged != null)
            {
                this.IsSelectedChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Drag flag. Unlike the other tracked properties, its setter calls no Handle method; it
        /// only notifies and raises IsDraggedChanged.
        /// </summary>
        protected bool m_refIsDragged = false;

        public event IFWPropertyChangedEventHandler<bool> IsDraggedChanged = null;
        public bool IsDragged
        {
            get
            {
                return m_refIsDragged;
            }
            set
            {
                // ReSharper disable ExpressionIsAlwaysNull
                // ReSharper disable ConditionIsAlwaysTrueOrFalse
                var refOldValue = m_refIsDragged;
                if (m_refIsDragged != value)
                {
                    //*** Modify the Property ***//
                    m_refIsDragged = value;
                    NotifyPropertyChanged("IsDragged");

                    //*** Notify that Property has Changed ***//
                    RaiseIsDraggedChanged(refOldValue, m_refIsDragged);
                }
                // ReSharper restore ExpressionIsAlwaysNull
                // ReSharper restore ConditionIsAlwaysTrueOrFalse
            }
        }

        protected void RaiseIsDraggedChanged(bool refOldValue, bool refNewValue)
        {
            if (this.IsDraggedChanged != null)
            {
                this.IsDraggedChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Starts true. Changes only raise PropertyChanged and affect no other state in this class.
        /// </summary>
        protected bool m_refIsContentManipulable = true;
        public bool IsContentManipulable
        {
            get { return m_refIsContentManipulable; }
            set
            {
                if (m_refIsContentManipulable != value)
                {
                    m_refIsContentManipulable = value;
                    NotifyPropertyChanged("IsContentManipulable");
                }
            }
        }

        /// <summary>
        /// A visual manipulator is in edit mode while its content is being edited.
        /// </summary>
        bool ISelectableManipulator.IsEdited { get { return IsEditingContent; } }

        /// <summary>
        /// Editing flag. It is forced to false when the manipulator is locked, deselected or
        /// forbidden to move, resize or rotate.
        /// </summary>
        protected bool m_refIsEditingContent = false;

        public event IFWPropertyChangedEventHandler<bool> IsEditingContentChanged = null;
        public bool IsEditingContent
        {
            get
            {
                return m_refIsEditingContent;
            }
            set
            {
                // ReSharper disable ExpressionIsAlwaysNull
                // ReSharper disable ConditionIsAlwaysTrueOrFalse
                var refOldValue = m_refIsEditingContent;
                if (m_refIsEditingContent != value)
                {
                    //*** Modify the Property ***//
                    m_refIsEditingContent = value;
                    HandleIsEditingContentChanged(refOldValue, m_refIsEditingContent);
                    NotifyPropertyChanged("IsEditingContent");

                    //*** Notify that Property has Changed ***//
                    RaiseIsEditingContentChanged(refOldValue, m_refIsEditingContent);
                }
                // ReSharper restore ExpressionIsAlwaysNull
                // ReSharper restore ConditionIsAlwaysTrueOrFalse
            }
        }

        protected void RaiseIsEditingContentChanged(bool refOldValue, bool refNewValue)
        {
            if (this.IsEditingContentChanged != null)
            {
                this.IsEditingContentChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Empty hook that runs before the notifications when IsEditingContent changes, so
        /// subclasses can react to entering or leaving edit mode.
        /// </summary>
        protected virtual void HandleIsEditingContentChanged(bool refOldValue, bool refNewValue)
        {
        }

        /// <summary>
        /// Lock flag, copied from DesignComposite and kept in step by
        /// OnDesignCompositeIsLockedChanged.
        /// </summary>
        protected bool m_refIsLocked = false;
        public bool IsLocked
        {
            get { return m_refIsLocked; }
            set
            {
                if (m_refIsLocked != value)
                {
                    m_refIsLocked = value;

                    // Locking ends any content edit, and the IsEditingContent change is notified
                    // before IsLocked itself; unlocking leaves editing off.
                    if (value)
                        IsEditingContent = false;

                    NotifyPropertyChanged("IsLocked");
                }
            }
        }

        /// <summary>
        /// Keeps its default until HandleVisualChanged finds a CollectionVM with Composer metadata.
        /// It is not reset when a later visual has none.
        /// </summary>
        protected string m_refCollectionType = "Collection";
        public string CollectionType
        {
            get { return m_refCollectionType; }
            set
            {
                if (m_refCollectionType != value)
                {
                    m_refCollectionType = value;

                    NotifyPropertyChanged("CollectionType");
                }
            }
        }

        protected bool m_refIsMoveForbidden = false;
        public bool IsMoveForbidden
        {
            get { return m_refIsMoveForbidden; }
            set
            {
                if (m_refIsMoveForbidden != value)
                {
                    m_refIsMoveForbidden = value;

                    // Same rule as IsLocked: forbidding the move ends editing, and allowing it
                    // again does not restart it.
                    if (value)
                        IsEditingContent = false;

                    NotifyPropertyChanged("IsMoveForbidden");
                }
            }
        }

        protected bool m_refIsResizeForbidden = false;
        public bool IsResizeForbidden
        {
            get { return m_refIsResizeForbidden; }
            set
            {
                if (m_refIsResizeForbidden != value)
                {
                    m_refIsResizeForbidden = value;

                    // As with moves and rotations, forbidding a resize switches editing off before
                    // the notification.
                    if (value)
                        IsEditingContent = false;

                    NotifyPropertyChanged("IsResizeForbidden");
                }
            }
        }

        protected bool m_refIsRotateForbidden = false;
        public bool IsRotateForbidden
        {
            get { return m_refIsRotateForbidden; }
            set
            {
                if (m_refIsRotateForbidden != value)
                {
                    m_refIsRotateForbidden = value;

                    if (value)
                        IsEditingContent = false;

                    NotifyPropertyChanged("IsRotateForbidden");
                }
            }
        }

        /// <summary>
        /// Handlers go into the base class's tree event registry under
        /// ManipulatorSelectionRequestedEvent, not into a delegate field, so they are reached
        /// through RaiseEvent.
        /// </summary>
        public event ManipulatorSelectionRequestedEventHandler SelectionRequested
        {
            add
            {
                AddTreeEventHandler(ManipulatorSelectionRequestedEventArgs.ManipulatorSelectionRequestedEvent, value);
            }
            remove
            {
                RemoveTreeEventHandler(ManipulatorSelectionRequestedEventArgs.ManipulatorSelectionRequestedEvent, value);
            }
        }

        public void RaiseSelectionRequested()
        {
            // Passes this as both arguments of the event args.
            RaiseEvent(new ManipulatorSelectionRequestedEventArgs(this, this));
        }

        public event ManipulatorIsSelectedChangedEventHandler SelectionChanged
        {
            add
            {
                AddTreeEventHandler(ManipulatorIsSelectedChangedEventArgs.ManipulatorIsSelectedChangedEvent, value);
            }
            remove
            {
                RemoveTreeEventHandler(ManipulatorIsSelectedChangedEventArgs.ManipulatorIsSelectedChangedEvent, value);
            }
        }
        /// <summary>
        /// Called on every IsSelected change from HandleIsSelectedChanged.
        /// </summary>
        public void RaiseSelectionChanged()
        {
            RaiseEvent(new ManipulatorIsSelectedChangedEventArgs(this, this));
        }

        /// <summary>
        /// Always returns this instance.
        /// </summary>
        public VisualManipulator ReferenceManipulator
        {
            get
            {
                return this;
            }
        }

        public VisualManipulator()
            :base()
        {
        }

        /// <summary>
        /// Does nothing here.
        /// </summary>
        public void UnselectOthers()
        {
        }

        /// <summary>
        /// Needs a non-null visual. Its ServicesLocator must initialize the base first, because
        /// HandleModelChanged resolves IDesignCompositeManager once Visual is assigned.
        /// </summary>
        public virtual void Initialize(IFWContainableVisualVM refVisual)
        {
            base.Initialize(refVisual.ServicesLocator);
            Visual = refVisual;
        }

        /// <summary>
        /// Clearing Visual first unwinds the chain: Model and DesignComposite become null, the
        /// IsLockedChanged handler is detached and both references are released, and only then does
        /// the base dispose.
        /// </summary>
        public override void Dispose()
        {
            Visual = null;
            base.Dispose();
        }

        protected virtual void HandleVisualChanged(SellaNex.Assets.Visuals.IFWContainableVisualVM refOldValue, SellaNex.Assets.Visuals.IFWContainableVisualVM refNewValue)
        {
            if (refOldValue != null)
            {
                // Clears the model, and with it the design composite, before the old visual's
                // reference is dropped.
                Model = null;
                refOldValue.RemoveReference(null);
            }

            if (refNewValue != null)
            {
                // The reference is added before the model is read. The visual must implement
                // IModelConsumer, and a model that is not a ContainableVisualModel leaves Model
                // null.
                refNewValue.AddReference(null);
                Model = (refNewValue as SellaNex.Presentation.Common.Interfaces.IModelConsumer).GetModel() as SellaNex.Presentation.Model.Visuals.ContainableVisualModel;

                if (refNewValue is SellaNex.Presentation.ViewModel.Visuals.Collection.CollectionVM)
                {
                    // Only collections whose view metadata holds a Composer entry of type
                    // IFWComposerInfo supply a display name.
                    SellaNex.SystemCore.Reflection.IFWComposerInfo lInfoT = ((refNewValue as SellaNex.Presentation.ViewModel.Visuals.Collection.CollectionVM).CollectionView.Infos.GetMetadata("Composer")) as SellaNex.SystemCore.Reflection.IFWComposerInfo;
                    if (lInfoT != null)
                    {
                        CollectionType = lInfoT.DisplayedName;
                    }
                }
            }                    
        }

        protected virtual void HandleModelChanged(SellaNex.Presentation.Model.Visuals.ContainableVisualModel refOldValue, SellaNex.Presentation.Model.Visuals.ContainableVisualModel refNewValue)
        {
            if (refOldValue != null)
            {
                DesignComposite = null;
            }

            if (refNewValue != null)
            {
                // Looks the composite up with the ViMa_HVC tag. By the time that tag is released
                // below, the DesignComposite setter has already added the VisMan_DC reference.
                DesignComposite = ServicesLocator.Resolve<IDesignCompositeManager>().GetDesignComposite(refNewValue, "ViMa_HVC");

                if (DesignComposite != null)
                {
                    DesignComposite.RemoveReference("ViMa_HVC");
                }
            }
        }

        protected virtual void HandleDesignCompositeChanged(SellaNex.Composer.Common.DesignLocalCompositeVM refOldValue, SellaNex.Composer.Common.DesignLocalCompositeVM refNewValue)
        {
            if (refOldValue != null)
            {
                refOldValue.RemoveReference("VisMan_DC");
                // Unsubscribes, so a composite that is no longer current cannot change IsLocked.
                refOldValue.IsLockedChanged -= OnDesignCompositeIsLockedChanged;
            }

            if (refNewValue != null)
            {
                refNewValue.AddReference("VisMan_DC");
                refNewValue.IsLockedChanged += OnDesignCompositeIsLockedChanged;
                // Syncs at once, because IsLockedChanged only reports later changes; a true value
                // also ends editing.
                IsLocked = refNewValue.IsLocked;
            }
            
        }

        /// <summary>
        /// Mirrors the composite's lock changes; locking from here also ends content editing
        /// through IsLocked.
        /// </summary>
        protected void OnDesignCompositeIsLockedChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            IsLocked = args.NewValue;
        }

        protected virtual void HandleIsSelectedChanged(bool refOldValue, bool refNewValue)
        {
            RaiseSelectionChanged();

            // Deselecting ends an edit; selecting never starts one.
            if (IsEditingContent && refNewValue == false)
            {
                IsEditingContent = false;
            }
        }

        /// <summary>
        /// Returns null when no HostManager is attached or when its ViewControl is not a
        /// FrameworkElement.
        /// </summary>
        public System.Windows.FrameworkElement GetManipulationReference()
        {
            if (this.HostManager == null)
                return null;

            return this.HostManager.ViewControl as System.Windows.FrameworkElement;
        }

        /// <summary>
        /// Returns null when no HostManager is attached.
        /// </summary>
        public ManipulationProcessor GetManipulationProcessor()
        {
            if (this.HostManager == null)
                return null;

            return this.HostManager.ManipulationProcessor;
        }

        /// <summary>
        /// The three manipulation callbacks pass the intent unchanged to the matching base class
        /// Raise methods.
        /// </summary>
        public void HandleManipulationStarted(IManipulationIntent refManipulationIntent)
        {
            RaiseManipulationStarted(refManipulationIntent);
        }

        public void HandleManipulationIntended(IManipulationIntent refManipulationIntent)
        {
            RaiseManipulationIntended(refManipulationIntent);
        }

        public void HandleManipulationCompleted(IManipulationIntent refManipulationIntent)
        {
            RaiseManipulationCompleted(refManipulationIntent);
        }

        /// <summary>
        /// Time of the last press and whether the composite was selected then.
        /// HandleClickReleasedInteraction reads both to detect a quick click on an item that was
        /// already selected.
        /// </summary>
        protected DateTime m_timLastClickPressedTime = DateTime.Now;
        protected bool m_bWasSelectedOnLastClick = false;

        /// <summary>
        /// With no DesignComposite, ignores the click, leaves the stored press data as it was and
        /// returns false. Otherwise it records the press and returns true, even when no selection
        /// is requested.
        /// </summary>
        public bool HandleClickPressedInteraction()
        {
            // do not respond to Clicked messages coming from current/past frame contents
            if (DesignComposite != null)
            {
                m_timLastClickPressedTime = DateTime.Now;
                m_bWasSelectedOnLastClick = DesignComposite.IsSelected;

                // Selection is requested only for an unselected composite while content is not
                // being edited; an already selected one is handled on release.
                if (!IsEditingContent && !DesignComposite.IsSelected)
                {
                    RaiseSelectionRequested();
                }

                return true;
            }
            return false;
        }

        public bool HandleClickReleasedInteraction()
        {
            if (m_bWasSelectedOnLastClick) //the timespan between mouse up & down are very small when a double click occurs
            {
                // Example: a press on a selected composite at t followed by a release at t+120 ms
                // raises SelectionRequested and returns true; a release at t+350 ms returns false.
                // Timing uses the wall-clock DateTime.Now.
                if ((DateTime.Now - m_timLastClickPressedTime).TotalMilliseconds < 300)
                {
                    RaiseSelectionRequested();
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns false without a DesignComposite. Otherwise the composite must be a
        /// DesignLocalVisualVM, and its HandleDoubleClickedOnScene result is returned.
        /// </summary>
        public bool HandleDoubleClickInteraction()
        {
            // do not respond to Clicked messages coming from current/past frame contents
            return ((DesignComposite != null) && ((DesignComposite as SellaNex.Composer.Common.DesignLocalVisualVM).HandleDoubleClickedOnScene()));
        }

        /// <summary>
        /// Default for manipulators without content; subclasses override it.
        /// </summary>
        public virtual ContentManipulator GetContent()
        {
            return null;
        }

        /// <summary>
        /// No adorner controller by default.
        /// </summary>
        public virtual Scene.Plugin.Composer.Controls.VisualAdornerController GetAdornerController()
        {
            return null;
        }
    }
}
