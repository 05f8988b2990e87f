/*
 * Base for editors bound to a design property: after each edition value change, it refreshes the
 * binding state, the undeterminate flag and the converter flag through inherited updates.
 */
using SellaNex.ServicesLocator.Interfaces;

using SellaNex.Composer.Extensibility.Helpers;

using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Model;

namespace SellaNex.Composer.Common
{
    public abstract class PropertyEditor : NamedValueEditor
    {
        protected PropertyEditor()
        { }

        public PropertyEditor(IIFWServicesLocator refServicesLocator, DesignPropertyVM refDesignProperty)
            : base(refServicesLocator, refDesignProperty)
        { }

        /// <summary>
        /// An override that does not call this one, such as DefaultPropertyEditor's, skips these
        /// three refreshes.
        /// </summary>
        protected override void HandleEditionValueChanged(object refOldValue, object refNewValue)
        {
            UpdateBindingState();
            UpdateIsUndeterminate();
            UpdateHasConverter();
        }
    }
}
