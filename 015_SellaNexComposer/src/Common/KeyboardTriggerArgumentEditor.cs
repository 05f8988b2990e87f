/*
 * Trigger argument editor for keyboard triggers that inherits all of
 * DefaultTriggerArgumentEditor's two-way syncing and undo behaviour without changing anything.
 */
using System.Runtime.CompilerServices;

using SellaNex.Composer.Extensibility.Helpers;
using SellaNex.MVVM.ViewModel;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Composer.Common
{
    public class KeyboardTriggerArgumentEditor : DefaultTriggerArgumentEditor
    {
        public KeyboardTriggerArgumentEditor(IIFWServicesLocator refServicesLocator, DesignNamedValueVM refDesignTriggerArgument)
            : base(refServicesLocator, refDesignTriggerArgument)
        {
        }
    }
}
