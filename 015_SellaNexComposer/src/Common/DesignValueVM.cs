/*
 * Base view model for every design value. Its only addition is a `ValueUpdated` event, which
 * subclasses raise when their content changes.
 */
using SellaNex.MVVM.ViewModel;
using System;

namespace SellaNex.Composer.Common
{
    public abstract class DesignValueVM : IFWViewModel
    {
        public event EventHandler<EventArgs> ValueUpdated;

        protected void RaiseValueUpdated()
        {
            if (ValueUpdated != null)
            {
                ValueUpdated(this, new EventArgs());
            }
        }

        protected DesignValueVM()
            : base()
        {
        }
    }
}
