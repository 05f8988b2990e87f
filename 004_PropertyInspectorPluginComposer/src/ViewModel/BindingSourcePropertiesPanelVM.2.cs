#region using directives
using System.Windows;
using System.Windows.Controls;
using SellaNex.Composer.Common.Workspace.Toolbar;
using SellaNex.Composer.Contracts.Behaviors;
using SellaNex.Composer.Contracts.Platforms;
using SellaNex.Composer.Contracts.Services;
using PropertyInspector.Plugin.Composer.Controls.TypeEditors;
using SellaNex.Modelisation.Models.Connection.Interfaces;
using SellaNex.Modelisation.Models.Value.Interfaces;
using SellaNex.MVVM.ViewModel;
using System.ComponentModel.Composition;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Composer.Common.Services.Events;
using SellaNex.Composer.Common.Services.Localization;
using SellaNex.Permissions;
using SellaNex.Permissions.Interfaces;
using SellaNex.Composer.Common.Notifications;
#endregion

namespace PropertyInspector.Plugin.Composer.ViewModel
{
    /// <summary>
    /// Picks which help caption the binding source properties panel shows for the current
    /// selection.
    /// </summary>
    public enum BindingSourcePropertiesPanelHelpCaptionTypes
    {
        // no item selected or selected item doesn't offer any binding source or binding target
        eNoSourceOrTargetSelectedProperty,
        // binding source property selected
        eBindingSourcePropertySelected,
        // binding target property selected, but selected binding target does not have a binding property and 
        //     main selected item does not allow to create new binding properties
        eBindingTargetWithoutBindingPropertySelected,
        // binding target property selected, but selected binding target has a binding property that has been selected
        eBindingTargetWithBindingPropertySelected
    }

    /// <summary>
    /// Opening state of the binding source properties panel; eFetching lies between closed and
    /// opened.
    /// </summary>
    public enum BindingSourcePropertiesPanelOpeningStates
    {
        eClosed,
        eOpened,
        eFetching
    }

}
