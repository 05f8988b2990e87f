using SellaNex.Composer.Common.Dialogs;
using SellaNex.Events;

namespace SellaNex.Composer.Common.States
{
	/// <summary>
	/// Shows the intro video (FirstTimeVideoVM) while active; closing the video returns to the
	/// previous state.
	/// </summary>
	public class FirstTimeVideoState : ComposerState
	{
		protected FirstTimeVideoVM m_refFirstTimeVideo = null;
		/// <summary>
		/// Held only while the state is active: created on enter, released on exit.
		/// </summary>
		public FirstTimeVideoVM FirstTimeVideo
		{
			get { return m_refFirstTimeVideo; }
			set
			{
				if (m_refFirstTimeVideo != value)
				{
					if (m_refFirstTimeVideo != null)
						m_refFirstTimeVideo.CancelEvent -= OnFirstTimeVideoClosed;
					m_refFirstTimeVideo = value;
					if (m_refFirstTimeVideo != null)
						m_refFirstTimeVideo.CancelEvent += OnFirstTimeVideoClosed;
					NotifyPropertyChanged("FirstTimeVideo");
				}
			}
		}

		protected override void Initialize()
		{
		}

		protected override void EnterOverride()
		{
			FirstTimeVideo = new FirstTimeVideoVM(ServicesLocator);
		}

		public override void ExecuteState()
		{
		}

		protected override bool ExitOverride()
		{
			FirstTimeVideo = null;
			return true;
		}

		protected override void IdleOverride()
		{
		}

		public override void Dispose()
		{
			FirstTimeVideo = null;
			base.Dispose();
		}

		private void OnFirstTimeVideoClosed(object sender, IFWGenericEventArgs<object> args)
		{
			RequestGoToPrevious(false);
		}
	}
}
