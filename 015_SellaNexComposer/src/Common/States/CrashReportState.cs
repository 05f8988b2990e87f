/*
 * A composer state whose lifecycle hooks have no effect: entering, executing and idling change
 * nothing, and leaving is always allowed because ExitOverride returns true.
 */
using SellaNex.Composer.Common.Dialogs;
using SellaNex.Composer.Common.Services;
using SellaNex.Presentation.Common.Services.Dialogs;
using System;
using System.Xml.Serialization;

namespace SellaNex.Composer.Common.States
{
	public class CrashReportState : ComposerState
	{
		#region ComposerState methods

		protected override void Initialize()
		{
		}

		protected override void EnterOverride()
		{
		}

		public override void ExecuteState()
		{
		}

		protected override bool ExitOverride()
		{
			return true;
		}

		protected override void IdleOverride()
		{
		}

		#endregion // ComposerState methods

		#region IDisposable members

		public override void Dispose()
		{
			base.Dispose();
		}

		#endregion // IDisposable members
	}
}
