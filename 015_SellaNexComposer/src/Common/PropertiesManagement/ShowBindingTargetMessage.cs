/*
 * Event message that carries one design property view model; the constructor stores the given
 * reference without checking it, so null is accepted.
 */
using SellaNex.Composer.Common.Services.Events;

namespace SellaNex.Composer.Common.PropertiesManagement
{
	public class ShowBindingTargetMessage : IMessage
	{
		#region Accessors

		public DesignPropertyVM		Property		{ get; protected set; }

		#endregion
		#region Ctor

		public ShowBindingTargetMessage (DesignPropertyVM refProperty)
		{
			Property = refProperty;
		}

		#endregion
	}
}
