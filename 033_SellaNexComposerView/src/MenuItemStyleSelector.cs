/*
 * Picks a menu item style from flags on its view model: separators get SeparatorStyle, main menu
 * text inputs get TextInputStyle, and popup items with children get SubStyle. Everything else
 * falls back to the default StyleSelector.
 */
using System.Windows;
using System.Windows.Controls;
using SellaNex.Composer.ViewModel;

namespace SellaNex.Composer.View
{
    public class MenuItemStyleSelector : StyleSelector
    {
        #region Public properties

        public Style SeparatorStyle
        {
            get;
            set;
        }

        public Style SubStyle
        {
            get;
            set;
        }

        public Style TextInputStyle
        {
            get;
            set;
        }

        #endregion

        #region Overridden Methods

        public override Style SelectStyle(object item, DependencyObject container)
        {
            var mainMenuVm = item as MainMenuItemVM;
            var popupMenuVM = item as PopUpMenuItemVM;

            if (mainMenuVm == null && popupMenuVM == null)
                return base.SelectStyle(item, container);

            if (mainMenuVm != null)
            {
                // Separator wins over the other flags, and SeparatorStyle is returned even if it
                // is null.
                if (mainMenuVm.IsSeparator)
                    return SeparatorStyle;

                // A text input item with no TextInputStyle set falls through to the default.
                if (mainMenuVm.IsTextInput && TextInputStyle != null)
                    return TextInputStyle;
            }

            if (popupMenuVM != null)
            {
                if (popupMenuVM.IsSeparator)
                    return SeparatorStyle;

                // Items must be non-null here for any popup item that is not a separator.
                if (popupMenuVM.Items.Count > 0)
                    return SubStyle;
            }

            return base.SelectStyle(item, container);
        }


        #endregion
    }
}
