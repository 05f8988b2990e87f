/*
 * Describes the DefaultWebBrowser asset view. A shared static layout puts the home page settings
 * and the navigation bar and address bar styling under Appearance, and scrolling, zooming,
 * navigation and form-entry options under Behavior. DeclareCustomProperties keeps the base
 * properties and adds a label style option, and GetEditionImpactor returns a new
 * DefaultWebViewEditionImpactor each time. DesignCefSharpWebPageViewVM is tagged for the CefSharp
 * view and adds nothing but a constructor, so it inherits the layout, properties and impactor
 * unchanged.
 */
using System.Collections.Generic;
using SellaNex.Composer.Common;
using SellaNex.Composer.Common.Interfaces;
using SellaNex.Composer.Extensibility;
using SellaNex.Presentation.Model.Services;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Composer.Extensibility.Attributes;
using SellaNex.Composer.Extension.DotNet.Impactors;
using SellaNex.Composer.PropertiesManagement;
using SellaNex.Composer.Common.Rational;

namespace SellaNex.Composer.Extension.DotNet
{
    [DesignPartAssetViewDefinition(View = "DefaultWebBrowser")]
    public class DesignDefaultWebPageViewVM : DesignPartAssetViewDefinitionVM
    {
        #region PROPERTIES DEFINITION

        /// <summary>
        /// Created once for the type and shared by every instance. It is protected and static, and
        /// the CefSharp subclass does not override GetStructureDefinition, so that subclass returns
        /// this very instance too. Subcategory titles here mix shared constants with literal
        /// strings such as "Navigation bar style" and "Forms &amp; URL entry".
        /// </summary>
        protected static PropertiesStructureDefinition s_refStructure = new PropertiesStructureDefinition(
            new CategoryStructureDefinition(
                PropertyPanelRational.POS_APPEARANCE,
                PropertyPanelRational.TITLE_APPEARANCE,
                PropertyPanelRational.ICON_APPEARANCE,
                new SubCategoryStructureDefinition(
                    0,
                    PropertyPanelRational.TITLE_WEB_BROWSER,
                    new PropertyStructureDefinition(0, "HomePage"),
                    new PropertyStructureDefinition(2, "ShowNavigationBar"),
                    new PropertyStructureDefinition(8, "RenderWidth"),
                    new PropertyStructureDefinition(9, "ZoomFactor")),
                    new SubCategoryStructureDefinition(
                        3,
                        "Navigation bar style",
                        new PropertyStructureDefinition(0, "NavigationBarFillColor"),
                        new PropertyStructureDefinition(1, "NavigationBarOutlineColor"),
                        new PropertyStructureDefinition(2, "NavigationBarRadius"),
                        new PropertyStructureDefinition(3, "NavigationBarFlat")),
                    new SubCategoryStructureDefinition(
                        4,
                        "Address bar style",
                        new PropertyStructureDefinition(1, "AddressBarFillColor"),
                        new PropertyStructureDefinition(2, "AddressBarOutlineColor"),
                        new PropertyStructureDefinition(3, "AddressBarFontColor"),
                        new PropertyStructureDefinition(4, "AddressBarRadius"),
                        new PropertyStructureDefinition(5, "AddressBarFlat"))
                ),
            new CategoryStructureDefinition(
                PropertyPanelRational.POS_BEHAVIOR,
                PropertyPanelRational.TITLE_BEHAVIOR,
                PropertyPanelRational.ICON_BEHAVIOR,
                new SubCategoryStructureDefinition(
                    1,
                    PropertyPanelRational.TITLE_WEB_BROWSER,
                    new PropertyStructureDefinition(0, "AllowScroll"),
                    new PropertyStructureDefinition(1, "AllowZoom"),
                    new PropertyStructureDefinition(3, "AllowNavigation"),
                    new PropertyStructureDefinition(6, "InteractionMode"),
                    new PropertyStructureDefinition(7, "NavigationWhitelist")
                ),
                new SubCategoryStructureDefinition(
                    2,
                    "Forms & URL entry",
                    new PropertyStructureDefinition(4, "AllowWebEdition"),
                    new PropertyStructureDefinition(5, "AllowUrlEdition"),
                    new PropertyStructureDefinition(6, "InputHostIsEnabled"),
                    new PropertyStructureDefinition(7, "Keyboard")
                ))
        );

        /// <summary>
        /// Only forwards the locator; the subclass constructor chains through here.
        /// </summary>
        public DesignDefaultWebPageViewVM(IIFWServicesLocator refServicesLocator)
            : base(refServicesLocator)
        {
        }

        #endregion

        #region IPROPERTIESVIEWDEFINITION METHODS

        /// <summary>
        /// Returns the shared instance, not a copy, for this class and DesignCefSharpWebPageViewVM
        /// alike.
        /// </summary>
        public override PropertiesStructureDefinition GetStructureDefinition()
        {
            return s_refStructure;
        }

        /// <summary>
        /// Appends one style entry for LABEL after every property from the base, and adds no
        /// BACKGROUND entry. The locator is read from the composite.
        /// </summary>
        public override List<DesignPropertyDefinitionVM> DeclareCustomProperties(
            DesignCompositeDefinitionVM refComposite)
        {
            List<DesignPropertyDefinitionVM> refPropertyList = base.DeclareCustomProperties(refComposite);
            refPropertyList.Add(new DesignUseExperienceStylePropertyDefinitionVM(refComposite.ServicesLocator,
                StylablePropertyType.LABEL));
            return refPropertyList;
        }

        /// <summary>
        /// Returns a fresh impactor on each call; the CefSharp subclass gets the same type.
        /// </summary>
        public override IPropertiesViewImpactor GetEditionImpactor()
        {
            return new DefaultWebViewEditionImpactor();

        }

        #endregion
    }

    /// <summary>
    /// Inherits every override from DesignDefaultWebPageViewVM, so the CefSharp view shows the same
    /// panel, custom properties and impactor as the default web browser view. Any change to the
    /// parent class applies here too.
    /// </summary>
    [DesignPartAssetViewDefinition(View = "CefSharp")]
public class DesignCefSharpWebPageViewVM : DesignDefaultWebPageViewVM
    {
        public DesignCefSharpWebPageViewVM(IIFWServicesLocator refServicesLocator)
            : base(refServicesLocator)
        {
        }
    }
}
