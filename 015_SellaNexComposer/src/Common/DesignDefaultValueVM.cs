/*
 * Marks a value as the default with no data of its own: every two instances compare equal, and
 * other objects fall back to base equality.
 */
using System;
using SellaNex.SystemCore;
using SellaNex.Presentation.Model.Common;

namespace SellaNex.Composer.Common
{
	public class DesignDefaultValueVM : DesignValueVM
	{
		#region Constructors

		public DesignDefaultValueVM()
		{
		}

		#endregion




		#region Methods

		public override bool Equals(object obj)
		{
			if (obj != null && obj is DesignDefaultValueVM)
			{
				return true;
			}

			return base.Equals(obj);
		}

		#endregion
	}
}
