/*
 * Adapts the properties panel for a web view. The "Show navigation bar" flag drives the control
 * experience-style editor and the navigation-bar and address-bar styling editors, and the keyboard
 * editor is narrowed to a single allowed value. Initialize calls the base, subscribes to the flag,
 * applies its current value and then restricts the keyboard choices. Clear runs the base cleanup
 * and then detaches the flag's handler.
 */
using System;
using System.Collections.Generic;
using SellaNex.Assets.Inputs.InputViews;
using SellaNex.Composer.Common;
using SellaNex.Composer.Common.Impactors;
using SellaNex.Composer.Common.Interfaces;
using SellaNex.Presentation.Model.Services;

namespace SellaNex.Composer.Extension.DotNet.Impactors
{
    public class DefaultWebViewEditionImpactor : TitleAndToolsAndControlsPropertiesViewImpactor
    {
        /// <summary>
        /// This is null when the composite has no such property; the keyboard restriction below
        /// still runs in that case.
        /// </summary>
        public DesignPropertyVM ShowNavigationBarProperty
        {
            get;
            set;
        }

        #region IPropertiesViewImpactor Members

        public override void Initialize(DesignLocalCompositeVM refComposite, PropertiesViewVM refPropertiesView)
        {
            base.Initialize(refComposite, refPropertiesView);

            this.ShowNavigationBarProperty = Composite.GetProperty("Visual", "Show navigation bar");
            if (this.ShowNavigationBarProperty != null)
            {
                this.ShowNavigationBarProperty.ValueChanged += OnShowNavigationBarValueChanged;

                // Applying the flag once here makes the editors match the stored value at startup.
                UpdateShowNavigationBarDependencies();
            }

            NamedValueViewVM keyboardView = this.PropertiesView.GetPropertyEditor("Keyboard");
            if (null != keyboardView)
            {
                // Only an EnumPropertyEditor offers UpdateAllowedValues; with any other editor
                // type the keyboard choices stay as they are.
                EnumPropertyEditor keyboardEditor = keyboardView.Editor as EnumPropertyEditor;
                if (null != keyboardEditor)
                {
                    // The allowed set has one entry, ALPHANUMERIC.
                    var uriKeyboardValues = new List<Enum>
                    {
                        IFWKeyboardType.ALPHANUMERIC
                    };

                    keyboardEditor.UpdateAllowedValues(uriKeyboardValues);
                }
            }
        }

        public override void Clear()
        {
            base.Clear();

            if (this.ShowNavigationBarProperty != null)
            {
                this.ShowNavigationBarProperty.ValueChanged -= OnShowNavigationBarValueChanged;
                this.ShowNavigationBarProperty = null;
            }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Unlike the other handlers in these impactors, this one does not check NewValue for null;
        /// every change reruns the update.
        /// </summary>
        protected void OnShowNavigationBarValueChanged(object sender, MVVM.ViewModel.IFWPropertyChangedEventArgs<DesignValueVM> args)
        {
            UpdateShowNavigationBarDependencies();
        }

        protected void UpdateShowNavigationBarDependencies(bool bShowProperties = true)
        {
            if (this.ShowNavigationBarProperty != null)
            {
                // The cast requires the flag's value to be a boolean.
                bool visible = (bool)this.ShowNavigationBarProperty.CurrentValue;
                NamedValueViewVM useExperienceStyleView = null;
                // Adding the enum to a string uses the member's name, so the key becomes
                // "UseExperienceStyle" followed by the name of the Control member.
                useExperienceStyleView = this.PropertiesView.GetPropertyEditor("UseExperienceStyle" + StylablePropertyType.Control);
                if (useExperienceStyleView != null && useExperienceStyleView.Editor != null)
                {
                    useExperienceStyleView.IsVisible = visible;
                    // The flag is also passed to the inherited controls-style update, but only
                    // when the experience-style editor exists and has an editor.
                    UpdateControlsStyleDependencies(visible);
                }

                // Nine editors follow here: four for the navigation bar and five for the address
                // bar. Each one follows the flag directly, and any editor the panel does not have
                // is skipped.
                NamedValueViewVM NavigationBarFlatView = this.PropertiesView.GetPropertyEditor("NavigationBarFlat");
                if (NavigationBarFlatView != null)
                {
                    NavigationBarFlatView.IsVisible = visible;
                }
                NamedValueViewVM NavigationBarRadiusView = this.PropertiesView.GetPropertyEditor("NavigationBarRadius");
                if (NavigationBarRadiusView != null)
                {
                    NavigationBarRadiusView.IsVisible = visible;
                }
                NamedValueViewVM NavigationBarFillColorView = this.PropertiesView.GetPropertyEditor("NavigationBarFillColor");
                if (NavigationBarFillColorView != null)
                {
                    NavigationBarFillColorView.IsVisible = visible;
                }
                NamedValueViewVM NavigationBarOutlineColorView = this.PropertiesView.GetPropertyEditor("NavigationBarOutlineColor");
                if (NavigationBarOutlineColorView != null)
                {
                    NavigationBarOutlineColorView.IsVisible = visible;
                }
                NamedValueViewVM AddressBarFlatView = this.PropertiesView.GetPropertyEditor("AddressBarFlat");
                if (AddressBarFlatView != null)
                {
                    AddressBarFlatView.IsVisible = visible;
                }
                NamedValueViewVM AddressBarRadiusView = this.PropertiesView.GetPropertyEditor("AddressBarRadius");
                if (AddressBarRadiusView != null)
                {
                    AddressBarRadiusView.IsVisible = visible;
                }
                NamedValueViewVM AddressBarFillColorView = this.PropertiesView.GetPropertyEditor("AddressBarFillColor");
                if (AddressBarFillColorView != null)
                {
                    AddressBarFillColorView.IsVisible = visible;
                }
                NamedValueViewVM AddressBarOutlineColorView = this.PropertiesView.GetPropertyEditor("AddressBarOutlineColor");
                if (AddressBarOutlineColorView != null)
                {
                    AddressBarOutlineColorView.IsVisible = visible;
                }
                NamedValueViewVM AddressBarFontColorView = this.PropertiesView.GetPropertyEditor("AddressBarFontColor");
                if (AddressBarFontColorView != null)
                {
                    AddressBarFontColorView.IsVisible = visible;
                }
            }
        }
        #endregion
    }
}
