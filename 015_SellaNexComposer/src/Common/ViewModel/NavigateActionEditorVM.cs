/*
 * Edits a navigate action. It exposes the spaces of the current presentation, a fixed list of
 * transition view models and a remote target string, and mirrors the action model's Target,
 * Transition and RemoteTarget into SelectedSpace, SelectedTransition and RemoteTarget. Data flows
 * both ways: model change events call the Update helpers, which assign the view properties, and
 * the setters of those properties call Handle methods that set the model property by name through
 * IPresentationService inside an undo recording. The reference checks in the SelectedSpace and
 * SelectedTransition setters keep a value that is already selected from being written again. The
 * constructor must create Transitions before InitializeTransitions fills it.
 */
namespace SellaNex.Composer.Common.ViewModel
{
    using System;
    using System.Linq;
    using InteractivityPanel.Plugin.Composer.ViewModels.ActionEditors.Transitions;
    using SellaNex.Composer.Contracts.Services;
    using SellaNex.Composer.Extensibility.Helpers;
    using SellaNex.MVVM.ViewModel;
    using SellaNex.Presentation.Model.Actions;
    using SellaNex.Presentation.Model.Common;
    using SellaNex.Presentation.Model.Properties;
    using SellaNex.Presentation.Model.Transitions;
    using SellaNex.Presentation.Model.Visuals;
    using SellaNex.ServicesLocator.Interfaces;
    using SellaNex.SystemCore;

    /// <summary>
    /// Class used as View Model for Navigation actions with transition effect
    /// </summary>
    public class NavigateActionEditorVM : ActionEditorVM<NavigateModel>
    {
        #region Spaces

        #region Spaces Property

        /// <summary>
        /// Access spaces
        /// </summary>
        protected IFWObservableCollection<SpaceModel> m_refSpaces;

        /// <summary>
        /// Get or set spaces
        /// </summary>
        public IFWObservableCollection<SpaceModel> Spaces
        {
            get { return m_refSpaces; }

            set
            {
                // The old reference is captured before assignment so the handler, the notification
                // and the SpacesChanged event all receive both the old and the new collection.
                var refOldValue = m_refSpaces;
                // This is a reference comparison: assigning the same collection does nothing,
                // while a different collection with the same items still counts as a change.
                if (m_refSpaces == value)
                {
                    return;
                }

                m_refSpaces = value;
                // The virtual HandleSpacesChanged runs first, then bound views are notified, and
                // only then do SpacesChanged subscribers hear of the change.
                this.HandleSpacesChanged(refOldValue, m_refSpaces);
                this.NotifyPropertyChanged("Spaces");
                this.RaiseSpacesChanged(refOldValue, m_refSpaces);
            }
        }

        #endregion

        #region SpacesChanged Event

        /// <summary>
        /// Raised after each real change of Spaces with the previous and new collections, and never
        /// when the same reference is assigned again.
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWObservableCollection<SpaceModel>> SpacesChanged;

        protected void RaiseSpacesChanged(IFWObservableCollection<SpaceModel> refOldValue, IFWObservableCollection<SpaceModel> refNewValue)
        {
            // The null check skips raising when nobody has subscribed, because invoking a null
            // delegate would throw.
            if (this.SpacesChanged != null)
            {
                this.SpacesChanged(this, new IFWPropertyChangedEventArgs<IFWObservableCollection<SpaceModel>>(refOldValue, refNewValue));
            }
        }

        #endregion

        #endregion

        #region SelectedSpaceProperty

        /// <summary>
        /// Access selected space
        /// </summary>
        protected SpaceModel m_refSelectedSpace;

        /// <summary>
        /// Get or set selected space
        /// </summary>
        public SpaceModel SelectedSpace
        {
            get { return m_refSelectedSpace; }

            set
            {
                var refOldValue = m_refSelectedSpace;
                // Reference comparison, which stops UpdateSelectedSpace from writing the model
                // Target again when it assigns the space that is already selected.
                if (m_refSelectedSpace == value)
                {
                    return;
                }

                m_refSelectedSpace = value;
                // HandleSelectedSpaceChanged writes the new space into the action model's Target
                // before bindings and event listeners are told of the change.
                this.HandleSelectedSpaceChanged(refOldValue, m_refSelectedSpace);
                this.NotifyPropertyChanged("SelectedSpace");
                this.RaiseSelectedSpaceChanged(refOldValue, m_refSelectedSpace);
            }
        }

        #endregion

        #region SelectedSpaceChanged Event

        /// <summary>
        /// Selected space changed event
        /// </summary>
        public event IFWPropertyChangedEventHandler<SpaceModel> SelectedSpaceChanged;

        /// <summary>
        /// Selected space changed event raising method
        /// </summary>
        /// <param name="refOldValue">The old value of the property</param>
        /// <param name="refNewValue">The new value of the property</param>
        protected void RaiseSelectedSpaceChanged(SpaceModel refOldValue, SpaceModel refNewValue)
        {
            if (this.SelectedSpaceChanged != null)
            {
                this.SelectedSpaceChanged(this, new IFWPropertyChangedEventArgs<SpaceModel>(refOldValue, refNewValue));
            }
        }

        #endregion

        #region Transitions Info

        #region Transitions Info Property

        /// <summary>
        /// Access transitions
        /// </summary>
        protected IFWObservableCollection<TransitionVM> m_refTransitions;

        /// <summary>
        /// Get or set transitions
        /// </summary>
        public IFWObservableCollection<TransitionVM> Transitions
        {
            get { return m_refTransitions; }

            set
            {
                var refOldValue = m_refTransitions;
                if (m_refTransitions == value)
                {
                    return;
                }

                m_refTransitions = value;
                this.HandleTransitionsChanged(refOldValue, m_refTransitions);
                this.NotifyPropertyChanged("Transitions");
                this.RaiseTransitionsChanged(refOldValue, m_refTransitions);
            }
        }

        #endregion

        #region TransitionsChanged Event

        /// <summary>
        /// Transitions changed event
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWObservableCollection<TransitionVM>> TransitionsChanged;

        /// <summary>
        /// Transitions changed event raising method
        /// </summary>
        /// <param name="refOldValue">The old value of the property</param>
        /// <param name="refNewValue">The new value of the property</param>
        protected void RaiseTransitionsChanged(IFWObservableCollection<TransitionVM> refOldValue, IFWObservableCollection<TransitionVM> refNewValue)
        {
            if (this.TransitionsChanged != null)
            {
                this.TransitionsChanged(this, new IFWPropertyChangedEventArgs<IFWObservableCollection<TransitionVM>>(refOldValue, refNewValue));
            }
        }

        #endregion

        #region Selected Transition

        /// <summary>
        /// Access Selected Transition Info
        /// </summary>
        protected TransitionVM m_refSelectedTransitionInfo;

        /// <summary>
        /// Get or set the selected transition info
        /// </summary>
        public TransitionVM SelectedTransition
        {
            get { return this.m_refSelectedTransitionInfo; }
            set
            {
                // Only a different reference goes further. Unlike Spaces and SelectedSpace, no
                // typed changed event exists here: the write-back handler runs and then bindings
                // are notified.
                if (this.m_refSelectedTransitionInfo != value)
                {
                    var oldValue = m_refSelectedTransitionInfo;
                    this.m_refSelectedTransitionInfo = value;
                    this.HandleSelectedTransitionInfoChanged(oldValue, this.m_refSelectedTransitionInfo);
                    this.NotifyPropertyChanged("SelectedTransition");
                }
            }
        }

        #endregion

        #endregion
        #region Remote Panels info

        #region IsRemote info

        /// <summary>
        /// Access IsRemote information
        /// </summary>
        protected Boolean m_refIsRemote;

        /// <summary>
        /// Get or set IsRemote information
        /// </summary>
        public Boolean IsRemote
        {
            get { return m_refIsRemote; }
            set
            {
                // There is no equality check, so every assignment, even of the same value, raises
                // the notification. The flag is view state only and is not written to the action
                // model.
                m_refIsRemote = value;
                this.NotifyPropertyChanged("IsRemote");
            }
        }

        #endregion

        #region RemoteTarget info

        /// <summary>
        /// Access RemoteTarget information
        /// </summary>
        protected String m_refRemoteTarget = "";

        /// <summary>
        /// Get or set RemoteTarget information
        /// </summary>
        public String RemoteTarget
        {
            get { return m_refRemoteTarget; }
            set
            {
                // Unlike the other setters, this one has no equality check and notifies before
                // calling its handler. Every assignment, including each one made by
                // UpdateRemoteTarget, therefore reaches HandleRemoteTargetChanged.
                var oldValue = m_refRemoteTarget;
                this.m_refRemoteTarget = value;
                this.NotifyPropertyChanged("RemoteTarget");
                this.HandleRemoteTargetChanged(oldValue, this.m_refRemoteTarget);
            }
        }

        #endregion

        #endregion

        #region Target Space info

        #region CanSelectTarget Info

        /// <summary>
        /// Access CanSelectTarget information
        /// </summary>
        protected Boolean m_refCanSelectTarget;

        /// <summary>
        /// Get or set CanSelectTarget information
        /// </summary>
        public Boolean CanSelectTarget
        {
            get { return this.m_refCanSelectTarget; }
            set
            {
                // Notifies only on an actual change. Like IsRemote, this flag never reaches the
                // action model.
                if (this.m_refCanSelectTarget != value)
                {
                    this.m_refCanSelectTarget = value;
                    this.NotifyPropertyChanged("CanSelectTarget");
                }
            }
        }

        #endregion

        #endregion


        #region Constructors

        /// <summary>
        /// Default public constructor
        /// </summary>
        /// <param name="refServicesLocator">ServicesLocator reference</param>
        /// <param name="bCanSelectTargetSpace">A value specifying if the target space can be selected for opening</param>
        /// <param name="bIsRemote">A value specifying if this is a remote navigation view</param>
        public NavigateActionEditorVM(IIFWServicesLocator refServicesLocator, Boolean bCanSelectTargetSpace = false, Boolean bIsRemote = false)
            : base(refServicesLocator)
        {
            this.CanSelectTarget = bCanSelectTargetSpace;
            this.IsRemote = bIsRemote;
            // Transitions must exist before InitializeTransitions runs, because that method adds
            // to it directly. Spaces gets a placeholder collection here that is replaced below.
            this.Transitions = new IFWObservableCollection<TransitionVM>();
            this.Spaces = new IFWObservableCollection<SpaceModel>();
            // This ends by selecting a transition, which runs HandleSelectedTransitionInfoChanged.
            // Its write-back is skipped when ActionModel is null or no IPresentationService is
            // registered.
            this.InitializeTransitions();

            // Unlike the Handle methods, this Resolve call has no HasService guard in front of it.
            var refPresentationService = this.ServicesLocator.Resolve<IPresentationService>();
            // Spaces now refers to the collection returned by the presentation model. Because that
            // collection differs from the placeholder above, HandleSpacesChanged runs, the
            // property is notified and SpacesChanged is raised.
            this.Spaces = refPresentationService.PresentationModel.Spaces;
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Called when action target property has changed
        /// </summary>
        protected void OnActionModelTargetChanged(object sender, IFWPropertyChangedEventArgs<PropertyValueModel> args)
        {
            // Re-reads the target space. If the model returns a different reference, the
            // SelectedSpace setter writes it back as Target.
            this.UpdateSelectedSpace();
        }

        /// <summary>
        /// Called when action remote target property has changed
        /// </summary>
        protected void OnActionModelRemoteTargetChanged(object sender, IFWPropertyChangedEventArgs<String> args)
        {
            this.UpdateRemoteTarget();
        }

        /// <summary>
        /// Called when action transition property has changed
        /// </summary>
        protected void OnActionModelTransitionChanged(object sender, IFWPropertyChangedEventArgs<TransitionModel> args)
        {
            // Matches the transition list against the model again and reinitializes the chosen
            // entry from it.
            this.UpdateSelectedTransition();
        }

        #endregion

        #region HandlePropertiesValueChanged

        /// <summary>
        /// Called when action model changes
        /// </summary>
        protected override void HandleActionModelChanged(NavigateModel refOldValue, NavigateModel refNewValue)
        {
            // Detaching from the previous model first means its later changes no longer move this
            // editor's selections.
            if (refOldValue != null)
            {
                refOldValue.TargetChanged -= this.OnActionModelTargetChanged;
                refOldValue.RemoteTargetChanged -= this.OnActionModelRemoteTargetChanged;
                refOldValue.TransitionChanged -= this.OnActionModelTransitionChanged;
            }

            if (refNewValue != null)
            {
                // The same three handlers are attached to the new model, so edits made elsewhere
                // flow into the view properties.
                refNewValue.TargetChanged += this.OnActionModelTargetChanged;
                refNewValue.RemoteTargetChanged += this.OnActionModelRemoteTargetChanged;
                refNewValue.TransitionChanged += this.OnActionModelTransitionChanged;
            }

            // All three view properties are refreshed from ActionModel. With a null model, the
            // space falls back to the first entry of Spaces, the transition to null and the remote
            // target to an empty string.
            this.UpdateSelectedSpace();
            this.UpdateSelectedTransition();
            this.UpdateRemoteTarget();

        }

        /// <summary>
        /// Virtual method for Spaces changed
        /// </summary>
        /// <param name="refOldValue">The old value of the property</param>
        /// <param name="refNewValue">The new value of the property</param>
        protected virtual void HandleSpacesChanged(IFWObservableCollection<SpaceModel> refOldValue, IFWObservableCollection<SpaceModel> refNewValue)
        {
            ////Do nothing
        }

        /// <summary>
        /// Virtual method for SelectedSPace changed
        /// </summary>
        /// <param name="refOldValue">The old value of the property</param>
        /// <param name="refNewValue">The new value of the property</param>
        protected virtual void HandleSelectedSpaceChanged(SpaceModel refOldValue, SpaceModel refNewValue)
        {
            // The write-back needs both a model to write to and a registered presentation service;
            // otherwise only the view property changes.
            if (this.ActionModel != null && this.ServicesLocator.HasService<IPresentationService>())
            {
                bool createUndoUnit = false;
                // If an undo recording is already open, this change joins it. Otherwise a new
                // recording with this label is attempted, and createUndoUnit records whether this
                // call owns it.
                if (!UndoHelper.IsRecordingAction(ServicesLocator))
                {
                    createUndoUnit = UndoHelper.TryStartActionRecording(ServicesLocator, "Change Target Space");
                }
                // The new space, which may be null, is wrapped as the Composite of a
                // VisualPropertyValueModel and set as the model's Target property by name.
                this.ServicesLocator.Resolve<IPresentationService>().SetModelPropertyValueByName(this.ActionModel, "Target", new VisualPropertyValueModel { ServicesLocator = ServicesLocator, Composite = refNewValue });
                // Only the call that started the recording stops it, so an outer recording stays
                // open for its owner to close.
                if (createUndoUnit)
                {
                    UndoHelper.TryStopActionRecording(ServicesLocator);
                }
            }
        }

        /// <summary>
        /// Virtual method for Transitions changed
        /// </summary>
        /// <param name="refOldValue">The old value of the property</param>
        /// <param name="refNewValue">The new value of the property</param>
        protected virtual void HandleTransitionsChanged(IFWObservableCollection<TransitionVM> refOldValue, IFWObservableCollection<TransitionVM> refNewValue)
        {
            ////Do nothing
        }

        /// <summary>
        ///  Virtual method for SelectedTransitionInfo changed
        /// </summary>
        /// <param name="refOldValue">The old value of the property</param>
        /// <param name="refNewValue">The new value of the property</param>
        protected virtual void HandleSelectedTransitionInfoChanged(TransitionVM refOldValue, TransitionVM refNewValue)
        {
            if (this.ActionModel != null && this.ServicesLocator.HasService<IPresentationService>())
            {
                bool createUndoUnit = false;
                if (!UndoHelper.IsRecordingAction(ServicesLocator))
                {
                    createUndoUnit = UndoHelper.TryStartActionRecording(ServicesLocator, "Set transition");
                }

                // SelectedTransition already equals refNewValue here, because the setter assigns
                // the field before calling this method. Only a VisualTransitionVM supplies a
                // TransitionModel; for null or any other TransitionVM, the model's Transition is
                // set to null.
                if (this.SelectedTransition != null && this.SelectedTransition is VisualTransitionVM)
                {
                    this.ServicesLocator.Resolve<IPresentationService>().SetModelPropertyValueByName(this.ActionModel, "Transition", (this.SelectedTransition as VisualTransitionVM).TransitionModel);
                }
                else
                {
                    this.ServicesLocator.Resolve<IPresentationService>().SetModelPropertyValueByName(this.ActionModel, "Transition", null);
                }

                if (createUndoUnit)
                {
                    UndoHelper.TryStopActionRecording(ServicesLocator);
                }
            }
        }

        /// <summary>
        /// Writes the new string to the model's RemoteTarget property, following the same guard and
        /// undo-recording rule as the other write-backs.
        /// </summary>
        protected virtual void HandleRemoteTargetChanged(String refOldValue, String refNewValue)
        {
            if (this.ActionModel != null && this.ServicesLocator.HasService<IPresentationService>())
            {
                bool createUndoUnit = false;
                if (!UndoHelper.IsRecordingAction(ServicesLocator))
                {
                    createUndoUnit = UndoHelper.TryStartActionRecording(ServicesLocator, "Change Remote Target");
                }
                this.ServicesLocator.Resolve<IPresentationService>().SetModelPropertyValueByName(this.ActionModel, "RemoteTarget", refNewValue);
                if (createUndoUnit)
                {
                    UndoHelper.TryStopActionRecording(ServicesLocator);
                }
            }
        }

        #endregion

        #region Helper methods

        /// <summary>
        /// Takes the space from the model's target. With no model, it takes the first entry of
        /// Spaces, or null when Spaces is empty.
        /// </summary>
        protected void UpdateSelectedSpace()
        {
            if (null != this.ActionModel)
            {
                this.SelectedSpace = this.ActionModel.GetTargetSpace();
            }
            else
            {
                this.SelectedSpace = Spaces.FirstOrDefault();
            }
        }

        protected void UpdateSelectedTransition()
        {
            if (null != this.ActionModel)
            {
                // The first transition in list order that reports a match for this action is
                // chosen, so when two entries match, the one added earlier by
                // InitializeTransitions wins.
                var transition = this.Transitions.Where((element) => element.IsTransitionForNavigate(this.ActionModel)).FirstOrDefault<TransitionVM>();
                if (null == transition)
                {
                    // With no match, the current selection is kept and is then initialized from
                    // the model.
                    transition = this.SelectedTransition;
                }
                // Initialize runs before the assignment, so the entry is loaded from the model
                // first. If the reference equals the current selection, the setter does nothing
                // and no write-back happens.
                transition.Initialize(this.ActionModel);
                this.SelectedTransition = transition;
            }
            else
            {
                // Clearing the selection writes nothing back, since the handler requires
                // ActionModel.
                this.SelectedTransition = null;
            }
        }

        /// <summary>
        /// Copies the model's RemoteTarget into the view, or an empty string when there is no
        /// model.
        /// </summary>
        protected void UpdateRemoteTarget()
        {
            if (null != this.ActionModel)
            {
                // Each call assigns RemoteTarget even when the value is unchanged, and that setter
                // always calls the write-back handler.
                this.RemoteTarget = this.ActionModel.RemoteTarget;
            }
            else
            {
                this.RemoteTarget = "";
            }
        }

        /// <summary>
        /// Builds the fixed list of eight transitions in a set order. That order decides both which
        /// match UpdateSelectedTransition finds first and which entry index 2 refers to.
        /// </summary>
        protected void InitializeTransitions()
        {
            TransitionVM transition = null;

            transition = new SimpleTransitionVM(this.ServicesLocator);
            this.Transitions.Add(transition);

            // Every transition after the simple one gets a duration of 0.5 seconds. The simple one
            // keeps whatever its constructor gives it.
            transition = new BlackFadeTransitionVM(this.ServicesLocator);
            (transition as BlackFadeTransitionVM).Duration = TimeSpan.FromSeconds(0.5);
            this.Transitions.Add(transition);
            transition = new CircularTransitionVM(this.ServicesLocator);
            (transition as CircularTransitionVM).Duration = TimeSpan.FromSeconds(0.5);
            this.Transitions.Add(transition);
            transition = new CrossFadeTransitionVM(this.ServicesLocator);
            (transition as CrossFadeTransitionVM).Duration = TimeSpan.FromSeconds(0.5);
            this.Transitions.Add(transition);
            transition = new SlideTransitionVM(this.ServicesLocator);
            (transition as SlideTransitionVM).Duration = TimeSpan.FromSeconds(0.5);
            this.Transitions.Add(transition);
            transition = new ZoomInTransitionVM(this.ServicesLocator);
            (transition as ZoomInTransitionVM).Duration = TimeSpan.FromSeconds(0.5);
            this.Transitions.Add(transition);
            transition = new ZoomOutTransitionVM(this.ServicesLocator);
            (transition as ZoomOutTransitionVM).Duration = TimeSpan.FromSeconds(0.5);
            this.Transitions.Add(transition);
            transition = new WipeTransitionVM(this.ServicesLocator);
            (transition as WipeTransitionVM).Duration = TimeSpan.FromSeconds(0.5);
            this.Transitions.Add(transition);

            // Index 2 is the CircularTransitionVM, the third one added, which becomes the initial
            // selection.
            this.SelectedTransition = this.Transitions[2];
        }

        #endregion
    }
}
