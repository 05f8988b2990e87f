/*
 * Abstract named-value editor for trigger arguments that only forwards the locator and argument to
 * NamedValueEditor, giving argument editors a shared base type.
 */
using System.Runtime.CompilerServices;

using SellaNex.Composer.Extensibility;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Composer.Common
{
    public abstract class TriggerArgumentEditor : NamedValueEditor
    {
        #region TriggerArgumentEditor constructor

        public TriggerArgumentEditor(IIFWServicesLocator refServicesLocator, DesignNamedValueVM refDesignTriggerArgument)
            : base(refServicesLocator, refDesignTriggerArgument)
        {
        }

        #endregion
    }
}
