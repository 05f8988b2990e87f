using SellaNex.Composer.Common.Dialogs;
using SellaNex.Events;
using SellaNex.Presentation.Common.Services.Dialogs;

namespace SellaNex.Composer.Common.States
{
	///<summary>
	/// A state showing the credits window, in the way of AboutState; closing it returns to the
	/// previous state.
	///</summary>
	public class CreditsState : ComposerState
	{
		protected CreditsDialogVM m_refCreditsDialog = null;
		/// <summary>
		/// Held only while the state is active: created on enter, released on exit.
		/// </summary>
		public CreditsDialogVM CreditsDialog
		{
			get { return m_refCreditsDialog; }
			set
			{
				if (m_refCreditsDialog != value)
				{
					if (m_refCreditsDialog != null)
					{
						m_refCreditsDialog.CancelEvent -= OnCreditsDialogExit;
						m_refCreditsDialog.SubmitEvent -= OnCreditsDialogExit;
					}
					m_refCreditsDialog = value;
					if (m_refCreditsDialog != null)
					{
						m_refCreditsDialog.CancelEvent += OnCreditsDialogExit;
						m_refCreditsDialog.SubmitEvent += OnCreditsDialogExit;
					}
					NotifyPropertyChanged("CreditsDialog");
				}
			}
		}

		protected override void Initialize()
		{
		}

		protected override void EnterOverride()
		{
			CreditsDialog = new CreditsDialogVM();
		}

		public override void ExecuteState()
		{
			ServicesLocator.Resolve<IDialogService>().ShowDialog(CreditsDialog, true, true);
		}

		protected override bool ExitOverride()
		{
			CreditsDialog = null;
			return true;
		}

		protected override void IdleOverride()
		{
		}

		public override void Dispose()
		{
			CreditsDialog = null;
			base.Dispose();
		}

		private void OnCreditsDialogExit(object sender, IFWGenericEventArgs<object> args)
		{
			RequestGoToPrevious(false);
		}
	}
}
