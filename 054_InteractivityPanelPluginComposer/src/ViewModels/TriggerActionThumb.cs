/*
 * Shows one design trigger as a selectable thumb in a tree, with the trigger's first action, its
 * icons and a count of the other actions. The constructor subscribes to the shared selection
 * service and assigns the edition, composite and trigger through their setters. Each setter stores
 * the field, runs its Handle*Changed hook to move event subscriptions and references from the old
 * value to the new one, then notifies. Setting DesignTrigger picks the first action as
 * DesignAction, and that setter copies the action's display fields. IsSelected is recomputed from
 * the selection service, and Dispose nulls the properties so each hook unhooks what it attached.
 */
using InteractivityPanel.Plugin.Composer.ViewModels.Panel.EventArgs;
using SellaNex.Composer.Common;
using SellaNex.Composer.Common.ViewModel;
using SellaNex.Composer.Contracts.Services;
using SellaNex.Composer.Extensibility.Services;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.Presentation.Model.Remoting;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore;
using System;
using System.Collections.Specialized;
using System.Linq;

namespace InteractivityPanel.Plugin.Composer.ViewModels
{
	/// <summary>
	/// Tree view model for a single trigger thumb. It owns event subscriptions on the selection
	/// service, the trigger's Actions collection, the current action and the edition view model,
	/// and releases them in Dispose.
	/// </summary>
	public class TriggerActionThumb : IFWTreeViewModel, IDisposable
	{
		#region ctor

		public IIFWServicesLocator ServicesLocator { get; protected set; }

        /// <summary>
        /// The order of steps matters. The selection service is resolved before UpdateIsSelected
        /// runs, because that method does nothing while the field is null. DesignTrigger is
        /// assigned after the service exists, so its handler can resolve services through
        /// ServicesLocator.
        /// </summary>
        public TriggerActionThumb(IIFWServicesLocator refServicesLocator, TriggerActionsEditionVM refTriggerActionsEdition, DesignLocalCompositeVM refDesignLocalCompositeVM, DesignTriggerVM refDesignTrigger)
        {
            this.ServicesLocator = refServicesLocator;

            this.TriggerActionsEdition = refTriggerActionsEdition;

			this.m_refSelectionService = this.ServicesLocator.Resolve<ISelectionService>();
			// This handler is detached again in Dispose. Without that, the selection service would
			// keep calling into a disposed thumb.
			this.m_refSelectionService.SelectionChanged += this.OnSelectionChanged;

            this.DesignComposite = refDesignLocalCompositeVM;
            this.DesignTrigger = refDesignTrigger;

            // Delete can always execute. Executing it only raises a deletion-request event, so
            // removing the thumb is left to whoever handles that event.
            this.Delete = new IFWDelegateCommand(this.ExecuteDelete, this.CanExecuteDelete);

			// Sets the initial IsSelected from the current selection. Later values come from
			// OnSelectionChanged and from IsEditingNewActionChanged.
			this.UpdateIsSelected();
        }

        /// <summary>
        /// Works out whether the thumb counts as selected. While the edition view model is editing
        /// a new action for this same trigger, the thumb is forced to selected. Otherwise it is
        /// selected if the selection contains the trigger itself or any DesignActionVM whose
        /// Trigger is this trigger. This method expects TriggerActionsEdition to be set whenever
        /// the selection service is.
        /// </summary>
        protected void UpdateIsSelected()
        {
            if (this.m_refSelectionService != null)
            {
                if (this.TriggerActionsEdition.IsEditingNewAction &&
                    this.TriggerActionsEdition.Trigger == this.DesignTrigger)
                {
                    this.IsSelected = true;
                    return;
                }
                
				var selectedItems = from item
									in this.m_refSelectionService.Selection
									where item == this.DesignTrigger
									   || (item is DesignActionVM && ((item as DesignActionVM).Trigger == this.DesignTrigger))
									select item;

				// Example: with a selection of {other trigger, an action of this trigger}, one
				// item matches, so IsSelected becomes true.
				this.IsSelected = selectedItems.Count() != 0;
            }
        }

        /// <summary>
        /// Keeps the two finer flags in step with the selection. TriggerIsSelected mirrors the
        /// trigger's own IsSelected. OneActionIsSelected is true when at least one of its actions
        /// is selected, and a null Actions collection counts as having none selected. The overall
        /// IsSelected is refreshed afterwards.
        /// </summary>
        protected void OnSelectionChanged( object sender, EventArgs e )
        {
            if( this.DesignTrigger != null )
            {
				this.TriggerIsSelected = this.DesignTrigger.IsSelected;

				var selectedActionItems = from item
										  in this.DesignTrigger.Actions ?? Enumerable.Empty<DesignActionVM>()
										  where item.IsSelected == true
										  select item;

				this.OneActionIsSelected = selectedActionItems.Count() != 0;
            }

            this.UpdateIsSelected();
        }

		protected virtual void ExecuteDelete( object objParameter )
		{
			RaiseDeletionRequestedEvent();
		}

        protected virtual bool CanExecuteDelete(object objParameter)
        {
            return true;
        }

        /// <summary>
        /// Starting or stopping the editing of a new action can force the thumb to selected, so
        /// IsSelected is recomputed here.
        /// </summary>
        protected void OnTriggerActionsEditionIsEditingNewActionChanged( object sender, IFWPropertyChangedEventArgs<bool> args )
        {
            this.UpdateIsSelected();
        }

        /// <summary>
        /// Any change to the trigger's actions re-points DesignAction to the first action, which
        /// may now be null. Example: actions [A, B, C] with A removed makes DesignAction B and
        /// AdditionalActionsCount 1. The DesignAction setter ignores an unchanged value, so edits
        /// that keep the same first action do not refresh the display fields.
        /// </summary>
        protected void OnTriggerActionsCollectionChanged( object sender, NotifyCollectionChangedEventArgs e )
        {
            this.DesignAction = this.DesignTrigger.Actions.FirstOrDefault();

            this.UpdateAdditionalActionsInfos();
        }

        /// <summary>
        /// Keeps ActionInfo in step with the current action's Infos after the action is first
        /// shown.
        /// </summary>
        protected void OnDesignActionInfosChanged( object sender, IFWPropertyChangedEventArgs<string> args )
        {
            this.ActionInfo = args.NewValue;
        }

        /// <summary>
        /// Moves the IsEditingNewActionChanged subscription from the old edition view model to the
        /// new one. This keeps the thumb subscribed to exactly one edition view model at a time.
        /// </summary>
        protected virtual void HandleTriggerActionsEditionChanged(TriggerActionsEditionVM refOldValue, TriggerActionsEditionVM refNewValue)
        {
            if (refOldValue != null)
            {
                refOldValue.IsEditingNewActionChanged -= this.OnTriggerActionsEditionIsEditingNewActionChanged;
            }

            if (refNewValue != null)
            {
                refNewValue.IsEditingNewActionChanged += this.OnTriggerActionsEditionIsEditingNewActionChanged;
            }
        }

        /// <summary>
        /// Adds and removes a reference under the same tag, so every AddReference on a composite is
        /// matched by a RemoveReference when it is replaced or the thumb is disposed.
        /// </summary>
        protected virtual void HandleDesignCompositeChanged(DesignLocalCompositeVM refOldValue, DesignLocalCompositeVM refNewValue)
        {
            this.UpdateAdditionalActionsInfos();

            if (refOldValue != null)
            {
                refOldValue.RemoveReference("TAcT_DC");
            }

            if (refNewValue != null)
            {
                refNewValue.AddReference("TAcT_DC");
            }
        }

        /// <summary>
        /// The old trigger is released before the new one is attached. That release clears
        /// DesignAction and the trigger's name and icon, detaches from its Actions collection and
        /// drops the "TAcT_DT" reference. The additional-actions count is recomputed at the end in
        /// both cases, including when the new value is null.
        /// </summary>
        protected virtual void HandleDesignTriggerChanged(DesignTriggerVM refOldValue, DesignTriggerVM refNewValue)
        {
            if (refOldValue != null)
            {
                this.DesignAction = null;

                this.TriggerName = null;
                this.TriggerIcon = null;

                if (refOldValue.Actions != null)
                {
                    refOldValue.Actions.CollectionChanged -= this.OnTriggerActionsCollectionChanged;
                }

                refOldValue.RemoveReference("TAcT_DT");
            }

            if (refNewValue != null)
            {
                refNewValue.AddReference("TAcT_DT");

                var attachmentDesignLibrary = this.ServicesLocator.Resolve<IAttachmentDesignLibrary>();

                // Reading this.DesignTrigger gives the new value here because the setter stores
                // the field before calling this handler.
                this.TriggerName = this.DesignTrigger.Definition.Name;
                this.TriggerIcon = this.DesignTrigger.Definition.Icon;

                // A trigger with a null Actions collection gets no collection subscription, and
                // DesignAction stays null.
                if (refNewValue.Actions != null)
                {
                    refNewValue.Actions.CollectionChanged += this.OnTriggerActionsCollectionChanged;

                    this.DesignAction = refNewValue.Actions.FirstOrDefault();
                }
            }

            this.UpdateAdditionalActionsInfos();
        }

        /// <summary>
        /// Moves the InfosChanged subscription to the new action and copies its name, icon, info
        /// text and target icon for display. If there is no new action, or no
        /// IAttachmentDesignLibrary service is registered, no subscription is made and the four
        /// display strings are cleared.
        /// </summary>
        protected virtual void HandleDesignActionChanged(DesignActionVM refOldValue, DesignActionVM refNewValue)
        {
            if (refOldValue != null)
            {
                refOldValue.InfosChanged -= this.OnDesignActionInfosChanged;
            }

            if (refNewValue != null && this.ServicesLocator.HasService<IAttachmentDesignLibrary>())
            {
				var attachmentDesignLibrary = this.ServicesLocator.Resolve<IAttachmentDesignLibrary>();

                refNewValue.InfosChanged += this.OnDesignActionInfosChanged;

                this.ActionName = refNewValue.Definition.Name;
                this.ActionIcon = refNewValue.Definition.Icon;
                this.ActionInfo = refNewValue.Infos;

				this.TargetIcon = refNewValue.TargetIcon;

				// The remote indicator is shown only when the action's Target is a
				// RemoteCompositeModel.
				this.DisplayRemoteIndicator = refNewValue.Target != null && refNewValue.Target is RemoteCompositeModel;
            }
            else
            {
				this.ActionName = null;
				this.ActionIcon = null;
				this.ActionInfo = null;

				this.TargetIcon = null;
            }
        }

        /// <summary>
        /// Empty virtual hook that subclasses can override.
        /// </summary>
        protected virtual void HandleDesignActionDefinitionChanged(DesignActionDefinitionVM refOldValue, DesignActionDefinitionVM refNewValue)
        {
            
        }

        /// <summary>
        /// Empty virtual hook. It runs before the thumb's IsSelected event and the property
        /// notification.
        /// </summary>
        protected virtual void HandleIsSelectedChanged(bool refOldValue, bool refNewValue)
        {

        }
	
        /// <summary>
        /// Counts the actions beyond the first one shown on the thumb. Both values are reset first,
        /// so a null trigger, a null collection, or one or zero actions all give false and 0.
        /// Example: 3 actions gives DisplayAdditionalActionsCount true and AdditionalActionsCount
        /// 2.
        /// </summary>
        private void UpdateAdditionalActionsInfos()
        {
            this.DisplayAdditionalActionsCount = false;
            this.AdditionalActionsCount = 0;

            if (this.DesignTrigger != null &&
				this.DesignTrigger.Actions != null &&
				this.DesignTrigger.Actions.Count > 1 )
            {
                this.DisplayAdditionalActionsCount = true;
				this.AdditionalActionsCount = this.DesignTrigger.Actions.Count - 1;
            }
        }
		#endregion
        
		/// <summary>
		/// Passes this thumb as both arguments of ThumbDeletionRequestedEventArgs and raises it
		/// through the base class's RaiseEvent.
		/// </summary>
		protected virtual void RaiseDeletionRequestedEvent()
		{
			base.RaiseEvent(new ThumbDeletionRequestedEventArgs(this, this));
		}

		/// <summary>
		/// Selects the first action when there is one, otherwise the trigger itself.
		/// bUnselectOthers is passed straight to the selection service, so false adds to the
		/// current selection.
		/// </summary>
		public void SelectAssociatedTrigger( bool bUnselectOthers = true )
		{
            if (this.DesignAction != null)
            {
                this.m_refSelectionService.Select(this.DesignAction, bUnselectOthers);
            }
            else
            {
                this.m_refSelectionService.Select(this.DesignTrigger, bUnselectOthers);
            }
		}

		/// <summary>
		/// Flips the thumb's selection state. When the thumb is not selected, the trigger is added
		/// without clearing other items. When it is selected, the trigger and every selected action
		/// of this trigger are removed, so UpdateIsSelected will then find no match.
		/// </summary>
		public void ToggleAssociatedTriggerSelection()
		{
			if (!this.IsSelected)
			{
				this.m_refSelectionService.Select(this.DesignTrigger, false);
				return;
			}

			var toUnSelect = from item
							 in this.m_refSelectionService.Selection
							 where item == this.DesignTrigger
								|| (item is DesignActionVM && (item as DesignActionVM).Trigger == this.DesignTrigger)
							 select item;

			// ToList fills the list before the loop starts, so the query does not read the
			// selection while Unselect is changing it.
			foreach (var item in toUnSelect.ToList())
				this.m_refSelectionService.Unselect(item);
		}

		#region NotifyProperty


		#region Property TriggerActionsEdition (TriggerActionsEditionVM)

        protected TriggerActionsEditionVM m_refTriggerActionsEdition;
        /// <summary>
        /// Setting this moves the IsEditingNewActionChanged subscription through
        /// HandleTriggerActionsEditionChanged. Assigning the current value again does nothing.
        /// </summary>
        public TriggerActionsEditionVM TriggerActionsEdition
        {
            get
            {
                return this.m_refTriggerActionsEdition;
            }
            set
            {
                TriggerActionsEditionVM refOldValue = this.m_refTriggerActionsEdition;

                if( this.m_refTriggerActionsEdition != value )
                {
                    this.m_refTriggerActionsEdition = value;

                    this.HandleTriggerActionsEditionChanged(refOldValue, this.m_refTriggerActionsEdition);

                    this.NotifyPropertyChanged( "TriggerActionsEdition" );

                    this.RaiseTriggerActionsEditionChanged( refOldValue, this.m_refTriggerActionsEdition );
                }
            }
        }


        public event IFWPropertyChangedEventHandler< TriggerActionsEditionVM > TriggerActionsEditionChanged;

        protected void RaiseTriggerActionsEditionChanged( TriggerActionsEditionVM refOldValue, TriggerActionsEditionVM refNewValue )
        {
            if( this.TriggerActionsEditionChanged != null )
            {
                this.TriggerActionsEditionChanged( this, new IFWPropertyChangedEventArgs<TriggerActionsEditionVM>( refOldValue, refNewValue ) );
            }
        }


		#endregion
	
		#region Property DesignComposite (DesignLocalCompositeVM)

        protected DesignLocalCompositeVM m_refDesignComposite;
        /// <summary>
        /// A change runs HandleDesignCompositeChanged, which moves the reference and recomputes the
        /// additional-actions count, then notifies and raises DesignCompositeChanged.
        /// </summary>
        public DesignLocalCompositeVM DesignComposite
        {
            get
            {
                return this.m_refDesignComposite;
            }
            set
            {
                DesignLocalCompositeVM refOldValue = this.m_refDesignComposite;

                if( this.m_refDesignComposite != value )
                {
                    this.m_refDesignComposite = value;

                    this.HandleDesignCompositeChanged(refOldValue, this.m_refDesignComposite);

                    this.NotifyPropertyChanged( "DesignComposite" );

                    this.RaiseDesignCompositeChanged( refOldValue, this.m_refDesignComposite );
                }
            }
        }


        public event IFWPropertyChangedEventHandler< DesignLocalCompositeVM > DesignCompositeChanged;

        protected void RaiseDesignCompositeChanged( DesignLocalCompositeVM refOldValue, DesignLocalCompositeVM refNewValue )
        {
            if( this.DesignCompositeChanged != null )
            {
                this.DesignCompositeChanged( this, new IFWPropertyChangedEventArgs<DesignLocalCompositeVM>( refOldValue, refNewValue ) );
            }
        }


		#endregion

		#region Property DesignTrigger (DesignTriggerVM)

        protected DesignTriggerVM m_refDesignTrigger;
        /// <summary>
        /// The central property. Setting it runs HandleDesignTriggerChanged, which in turn sets
        /// DesignAction, so DesignActionChanged fires before DesignTriggerChanged.
        /// </summary>
        public DesignTriggerVM DesignTrigger
        {
            get
            {
                return this.m_refDesignTrigger;
            }
            set
            {
                DesignTriggerVM refOldValue = this.m_refDesignTrigger;

                if( this.m_refDesignTrigger != value )
                {
                    this.m_refDesignTrigger = value;

                    this.HandleDesignTriggerChanged(refOldValue, this.m_refDesignTrigger);

                    this.NotifyPropertyChanged( "DesignTrigger" );

                    this.RaiseDesignTriggerChanged( refOldValue, this.m_refDesignTrigger );
                }
            }
        }


        public event IFWPropertyChangedEventHandler< DesignTriggerVM > DesignTriggerChanged;

        protected void RaiseDesignTriggerChanged( DesignTriggerVM refOldValue, DesignTriggerVM refNewValue )
        {
            if( this.DesignTriggerChanged != null )
            {
                this.DesignTriggerChanged( this, new IFWPropertyChangedEventArgs<DesignTriggerVM>( refOldValue, refNewValue ) );
            }
        }


		#endregion
	
		#region Property DesignAction (DesignActionVM)

        protected DesignActionVM m_refDesignAction;
        /// <summary>
        /// Usually set from the trigger's Actions collection rather than by callers. A change runs
        /// HandleDesignActionChanged to refresh the display fields.
        /// </summary>
        public DesignActionVM DesignAction
        {
            get
            {
                return this.m_refDesignAction;
            }
            set
            {
                DesignActionVM refOldValue = this.m_refDesignAction;

                if( this.m_refDesignAction != value )
                {
                    this.m_refDesignAction = value;

                    this.HandleDesignActionChanged(refOldValue, this.m_refDesignAction);

                    this.NotifyPropertyChanged( "DesignAction" );

                    this.RaiseDesignActionChanged( refOldValue, this.m_refDesignAction );
                }
            }
        }


        public event IFWPropertyChangedEventHandler< DesignActionVM > DesignActionChanged;

        protected void RaiseDesignActionChanged( DesignActionVM refOldValue, DesignActionVM refNewValue )
        {
            if( this.DesignActionChanged != null )
            {
                this.DesignActionChanged( this, new IFWPropertyChangedEventArgs<DesignActionVM>( refOldValue, refNewValue ) );
            }
        }


		#endregion

		#region Property IsSelected (bool)

        protected bool m_refIsSelected;
        /// <summary>
        /// Set only when the value changes. It raises the thumb's ThumbIsSelectedChangedEventArgs
        /// event before the ordinary property notification.
        /// </summary>
        public bool IsSelected
        {
            get
            {
                return this.m_refIsSelected;
            }
            set
            {
                bool refOldValue = this.m_refIsSelected;

                if( this.m_refIsSelected != value )
                {
                    this.m_refIsSelected = value;

                    this.HandleIsSelectedChanged(refOldValue, this.m_refIsSelected);

                    this.RaiseThumbIsSelectedChanged();

                    this.NotifyPropertyChanged("IsSelected");
                }
            }
        }


		protected void RaiseThumbIsSelectedChanged()
		{
			base.RaiseEvent(new ThumbIsSelectedChangedEventArgs(this, this));
		}

		#endregion

		#region Property TriggerIsSelected (bool)

        protected bool m_refTriggerIsSelected;
		/// <summary>
		/// Mirrors the trigger's own IsSelected. It is updated only in OnSelectionChanged.
		/// </summary>
		public bool TriggerIsSelected
		{
			get
			{
                return this.m_refTriggerIsSelected;
			}
			set
			{
                if (this.m_refTriggerIsSelected != value)
				{
                    this.m_refTriggerIsSelected = value;
					this.NotifyPropertyChanged( "TriggerIsSelected" );
				}
			}
		}


		#endregion

		#region Property OneActionIsSelected (bool)

        protected bool m_refOneActionIsSelected;
		/// <summary>
		/// True while at least one of the trigger's actions is selected. It is updated only in
		/// OnSelectionChanged.
		/// </summary>
		public bool OneActionIsSelected
		{
			get
			{
                return this.m_refOneActionIsSelected;
			}
			set
			{
                if (this.m_refOneActionIsSelected != value)
				{
                    this.m_refOneActionIsSelected = value;
					this.NotifyPropertyChanged( "OneActionIsSelected" );
				}
			}
		}


		#endregion

		#region Property TriggerName (string)

        private string m_refTriggerName = "";
        /// <summary>
        /// Unlike the guarded setters, this and the other string setters below notify on every
        /// assignment, even when the value is unchanged.
        /// </summary>
        public string TriggerName
        {
            get
            {
                return this.m_refTriggerName;
            }
            protected set
            {
                this.m_refTriggerName = value;

                this.NotifyPropertyChanged("TriggerName");
            }
        }


		#endregion

		#region Property ActionName (string)

        private string m_refActionName;
        public string ActionName
        {
            get
            {
                return this.m_refActionName;
            }
            protected set
            {
                this.m_refActionName = value;

                this.NotifyPropertyChanged("ActionName");
            }
        }


		#endregion

		#region Property DisplayAdditionalActionsCount (bool)

        protected bool m_refDisplayAdditionalActionsCount;
        /// <summary>
        /// Notifies only on a real change. UpdateAdditionalActionsInfos sets it to false and back
        /// on each call, so unchanged results stay silent here.
        /// </summary>
        public bool DisplayAdditionalActionsCount
        {
            get
            {
                return this.m_refDisplayAdditionalActionsCount;
            }
            protected set
            {
                if( this.m_refDisplayAdditionalActionsCount != value )
                {
                    this.m_refDisplayAdditionalActionsCount = value;

                    this.NotifyPropertyChanged("DisplayAdditionalActionsCount");
                }
            }
        }


		#endregion

		#region Property AdditionalActionsCount (int)

        private int m_refAdditionalActionsCount;
        /// <summary>
        /// Always notifies, so each UpdateAdditionalActionsInfos call raises this notification at
        /// least once.
        /// </summary>
        public int AdditionalActionsCount
        {
            get
            {
                return this.m_refAdditionalActionsCount;
            }
            protected set
            {
                this.m_refAdditionalActionsCount = value;

                this.NotifyPropertyChanged("AdditionalActionsCount");
            }
        }


		#endregion

		#region Property TriggerIcon (string)

        private string m_refTriggerIcon;
        public string TriggerIcon
        {
            get
            {
                return this.m_refTriggerIcon;
            }
            protected set
            {
                this.m_refTriggerIcon = value;

                this.NotifyPropertyChanged( "TriggerIcon" );
            }
        }


		#endregion

		#region Property ActionIcon (string)

        private string m_refActionIcon;
        public string ActionIcon
        {
            get
            {
                return this.m_refActionIcon;
            }
            protected set
            {
                this.m_refActionIcon = value;

                this.NotifyPropertyChanged( "ActionIcon" );
            }
        }


		#endregion

		#region Property ActionInfo (string)

        private string m_refActionInfo;
        public string ActionInfo
        {
            get
            {
                return this.m_refActionInfo;
            }
            protected set
            {
                this.m_refActionInfo = value;

                this.NotifyPropertyChanged("ActionInfo");
            }
        }


		#endregion

		#region Property TargetIcon (string)

        private string m_refTargetIcon;
        public string TargetIcon
        {
            get
            {
                return this.m_refTargetIcon;
            }
            protected set
            {
                this.m_refTargetIcon = value;

                this.NotifyPropertyChanged("TargetIcon");
            }
        }


		#endregion
	
		#region Property DisplayRemoteIndicator (bool)

        protected bool m_refDisplayDisplayRemoteIndicator;
        /// <summary>
        /// Set from the current action's Target in HandleDesignActionChanged.
        /// </summary>
        public bool DisplayRemoteIndicator
        {
            get
            {
                return this.m_refDisplayDisplayRemoteIndicator;
            }
            protected set
            {
                if( this.m_refDisplayDisplayRemoteIndicator != value )
                {
                    this.m_refDisplayDisplayRemoteIndicator = value;

                    this.NotifyPropertyChanged("DisplayRemoteIndicator");
                }
            }
        }


		#endregion

		#region Property Delete (IFWDelegateCommand)

        protected IFWDelegateCommand m_refDelete;
        /// <summary>
        /// Holds the command created in the constructor. Dispose sets it to null, which raises
        /// DeleteChanged with the old command.
        /// </summary>
        public IFWDelegateCommand Delete
        {
            get
            {
                return this.m_refDelete;
            }
            set
            {
                IFWDelegateCommand refOldValue = this.m_refDelete;

                if( this.m_refDelete != value )
                {
                    this.m_refDelete = value;

					this.NotifyPropertyChanged("Delete");

                    this.RaiseDeleteChanged(refOldValue, this.m_refDelete);
                }
            }
        }


        public event IFWPropertyChangedEventHandler< IFWDelegateCommand > DeleteChanged;

        protected void RaiseDeleteChanged( IFWDelegateCommand refOldValue, IFWDelegateCommand refNewValue )
        {
            if( this.DeleteChanged != null )
            {
                this.DeleteChanged( this, new IFWPropertyChangedEventArgs<IFWDelegateCommand>( refOldValue, refNewValue ) );
            }
        }


        #endregion
	
		/// <summary>
		/// Shared selection service resolved once in the constructor. It is set to null in Dispose,
		/// after which UpdateIsSelected stops reading it.
		/// </summary>
		protected ISelectionService m_refSelectionService;
		SellaNex.Presentation.Model.Actions.ActionModel m_refFirstActionModel;
		#endregion

		#region implemented abstract members of IFWDisposableObject

        /// <summary>
        /// Order of teardown: clearing TriggerActionsEdition drops the editing subscription.
        /// Clearing DesignAction drops InfosChanged and blanks the display strings. Clearing
        /// DesignTrigger detaches from Actions and releases its reference. Clearing DesignComposite
        /// releases its reference and resets the count to 0. Setting the null values skips the
        /// HasService call, so ServicesLocator can be cleared afterwards.
        /// </summary>
        public override void Dispose()
        {
            this.TriggerActionsEdition = null;
            this.DesignAction = null;
            this.DesignTrigger = null;
            this.DesignComposite = null;
            
            this.Delete = null;

            if (this.m_refSelectionService != null)
            {
                this.m_refSelectionService.SelectionChanged -= this.OnSelectionChanged;

				this.m_refSelectionService = null;
            }

			this.ServicesLocator = null;

            base.Dispose();
        }
		#endregion
	}
}
