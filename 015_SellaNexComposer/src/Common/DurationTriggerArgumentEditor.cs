/*
 * Provides a trigger argument editor that adds no behaviour of its own, inheriting everything from
 * DefaultTriggerArgumentEditor.
 */
using System.Windows;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Composer.Common
{
    public class DurationTriggerArgumentEditor : DefaultTriggerArgumentEditor
    {
        /// <summary>
        /// Both arguments pass unchanged to the base constructor; no further setup happens here.
        /// </summary>
        public DurationTriggerArgumentEditor(IIFWServicesLocator refServicesLocator, DesignTriggerArgumentVM refDesignTriggerArgument)
            : base(refServicesLocator, refDesignTriggerArgument)
        { }
    }
}
