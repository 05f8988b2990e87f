/*
 * Shows the new-presentation dialog and turns its result into a state switch. EnterOverride
 * creates a fresh dialog view model, and assigning it through the property subscribes this state
 * to the dialog's submit and cancel events. ExecuteState then shows it through the IDialogService
 * resolved from ServicesLocator. On submit, the state requests WorkspaceState with arguments built
 * from the dialog and from any CreateProjectArguments. On cancel, it goes either to XPPanelState
 * or back to the previous state. ExitOverride and Dispose set the property to null, which
 * unsubscribes the handlers.
 */
using System;

using SellaNex.Presentation.Common.Services.Dialogs;
using SellaNex.Composer.Common.Dialogs;
using SellaNex.Composer.Common.States.Arguments;
using SellaNex.Composer.Common.Services;
using SellaNex.MVVM.ViewModel;

namespace SellaNex.Composer.Common.States
{
	public class CreateProjectState : ComposerState
	{
		#region Fields

		/// <summary>
		/// Assign this through the property; a direct write would skip subscribing and
		/// unsubscribing the dialog events.
		/// </summary>
		protected NewPresentationDialogVM m_refNewExperienceDialog;

		#endregion // Fields

		#region Properties

		public NewPresentationDialogVM NewExperienceDialog
		{
			get { return this.m_refNewExperienceDialog; }
			set
			{
				var refOldValue = this.m_refNewExperienceDialog;
				if (this.ValidateNewExperienceDialogChange(refOldValue, value))
				{
					this.m_refNewExperienceDialog = value;
					this.HandleNewExperienceDialogChanged(refOldValue, this.m_refNewExperienceDialog);
					this.NotifyPropertyChanged("NewExperienceDialog");
					this.RaiseNewExperienceDialogChanged(refOldValue, this.m_refNewExperienceDialog);
				}
			}
		}

		#endregion // Properties

		#region Events

		#region NewExperienceDialogChanged event

		public event IFWPropertyChangedEventHandler<NewPresentationDialogVM> NewExperienceDialogChanged;

		protected void RaiseNewExperienceDialogChanged(NewPresentationDialogVM refOldValue, NewPresentationDialogVM refNewValue)
		{
			if (this.NewExperienceDialogChanged != null)
			{
				this.NewExperienceDialogChanged(this, new IFWPropertyChangedEventArgs<NewPresentationDialogVM>(refOldValue, refNewValue));
			}
		}

		protected virtual bool ValidateNewExperienceDialogChange(NewPresentationDialogVM refOldValue, NewPresentationDialogVM refRequestedValue) { return (refOldValue != refRequestedValue); }
		protected virtual void HandleNewExperienceDialogChanged(NewPresentationDialogVM refOldValue, NewPresentationDialogVM refNewValue)
		{
			// Moves the submit and cancel subscriptions from the old dialog to the new one, so at
			// most one dialog drives this state. Assigning null only unsubscribes.
			if (refOldValue != null)
			{
				refOldValue.SubmitEvent -= this.OnCreateNewXPSubmitEvent;
				refOldValue.CancelEvent -= this.OnCancelCreateNewXPEvent;
			}
			if (refNewValue != null)
			{
				refNewValue.SubmitEvent += this.OnCreateNewXPSubmitEvent;
				refNewValue.CancelEvent += this.OnCancelCreateNewXPEvent;
			}
		}

		#endregion // NewExperienceDialogChanged event

		#endregion // Events

		#region ComposerState methods

		protected override void Initialize()
		{
		}

		protected override void EnterOverride()
		{
			// Each entry builds a new dialog instance rather than reusing the one from an earlier
			// visit.
			this.NewExperienceDialog = new NewPresentationDialogVM(this.ServicesLocator);
		}

		public override void ExecuteState()
		{
			this.ServicesLocator.Resolve<IDialogService>().ShowDialog(this.NewExperienceDialog, true);
		}

		protected override bool ExitOverride()
		{
			// Unsubscribing here stops a dialog that is still referenced elsewhere from triggering
			// switches after this state has exited.
			this.NewExperienceDialog = null;
			return true;
		}

		protected override void IdleOverride() { }

		#endregion // ComposerState methods

		#region IDisposable members

		public override void Dispose()
		{
			this.NewExperienceDialog = null;
			base.Dispose();
		}

		#endregion // IDisposable members

		#region Event handlers

		private void OnCancelCreateNewXPEvent(object sender, SellaNex.Events.IFWGenericEventArgs<object> args)
		{
			// A missing argument object, or one of another type, leads to the previous state.
			var projArgs = this.Arguments as CreateProjectArguments;
			// For example, a PowerPoint import or a non-null folder source sends a cancel to
			// XPPanelState instead of the previous state.
			if (projArgs != null && (projArgs.ImportPowerpointMode || projArgs.FolderSourcePath != null))
			{
				this.RequestSwitchState(typeof(XPPanelState), false);
			}
			else
			{
				this.RequestGoToPrevious(false);
			}
		}

		private void OnCreateNewXPSubmitEvent(object sender, SellaNex.Events.IFWGenericEventArgs<object> args)
		{
			// Without CreateProjectArguments, the workspace gets import mode off and both source
			// paths set to null. The path, size and platform always come from the dialog's current
			// selection.
			var projArgs = this.Arguments as CreateProjectArguments;
			this.RequestSwitchState(typeof(WorkspaceState), false,
				new WorkspaceArguments()
				{
					IsNewExperience = true,
					ImportPowerpointMode = projArgs != null ? projArgs.ImportPowerpointMode : false,
					PowerPointSourcePath = projArgs != null ? projArgs.PowerPointSourcePath : null,
					FolderSourcePath = projArgs != null ? projArgs.FolderSourcePath : null,
					IsReadOnly = false,
					ProjectPath = this.NewExperienceDialog.PresentationPath,
					ExperienceWidth = this.NewExperienceDialog.SelectedPresentationType.PresentationWidth,
					ExperienceHeight = this.NewExperienceDialog.SelectedPresentationType.PresentationHeight,
                    Platform = this.NewExperienceDialog.SelectedPresentationType.Platform
				});
		}

		#endregion // Event handlers
	}
}
