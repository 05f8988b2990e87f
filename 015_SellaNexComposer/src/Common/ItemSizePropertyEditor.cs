/*
 * Adds no behavior to DefaultPropertyEditor: both constructors only forward to the base class.
 */
using System.Windows;

namespace SellaNex.Composer.Common
{
    using Extensibility.Librairies;

    using Helpers;

    using SellaNex.Presentation.Common.Services.Dialogs;
    using SellaNex.Presentation.Model.Common;
    using SellaNex.Presentation.Common.Interfaces.Dialogs;
    using SellaNex.Presentation.Model.Resources;
    using SellaNex.Presentation.Model.Visuals;

    using Interfaces.Services;


    using SellaNex.MVVM.ViewModel;
    using SellaNex.ServicesLocator.Interfaces;
    using SellaNex.SystemCore.Reflection;
    using SellaNex.SystemCore;
    using SellaNex.Composer.Common.Services;
    using SellaNex.Helpers;



    using SellaNex.Composer.Extensibility.Helpers;
    using SellaNex.ServicesLocator;

    public class ItemSizePropertyEditor : DefaultPropertyEditor
    {
        public ItemSizePropertyEditor() : base()
        {
        }

        /// <summary>
        /// Passes the service locator and property straight to DefaultPropertyEditor, which
        /// supplies all of the editing behavior.
        /// </summary>
        public ItemSizePropertyEditor(IIFWServicesLocator refServicesLocator, DesignPropertyVM refProperty) : 
            base(refServicesLocator, refProperty)
        {
        }

    }
}
