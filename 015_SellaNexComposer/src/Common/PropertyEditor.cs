using SellaNex.ServicesLocator.Extensions;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.ServicesLocator.Interfaces.ObjectDesigner;
using SellaNex.ServicesLocator.Interfaces.Persistence;

using SellaNex.Composer.Extensibility.Helpers;
using SellaNex.Composer.Extensibility.Extensions;

using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Model;

namespace SellaNex.Composer.Common
{
    /// <summary>
    /// Base for editors of a design property. A change to the edited value only refreshes the
    /// binding, indeterminate and converter state.
    /// </summary>
    public abstract class PropertyEditor : NamedValueEditor
    {
        protected PropertyEditor()
        { }

        public PropertyEditor(IIFWServicesLocator refServicesLocator, DesignPropertyVM refDesignProperty)
            : base(refServicesLocator, refDesignProperty)
        { }

        protected override void HandleEditionValueChanged(object refOldValue, object refNewValue)
        {
            UpdateBindingState();
            UpdateIsUndeterminate();
            UpdateHasConverter();
        }
    }
}
