namespace SellaNex.Composer.Common.States
{
	/// <summary>
	/// The composer's first state, entered by the application once the context (IsFirstRun) is set.
	/// Running it hands on to the login screen, where the licence check starts.
	/// </summary>
	public class InitializingState : ComposerState
	{
		protected override void Initialize()
		{
		}

		protected override void EnterOverride()
		{
		}

		public override void ExecuteState()
		{
			RequestSwitchState(typeof(LoginState), false);
		}

		protected override bool ExitOverride()
		{
			return true;
		}

		protected override void IdleOverride()
		{
		}
	}
}
