/*
 * Declares the designer properties of rich-text parts. These are one rich-text property, virtual
 * toggles for bold, italic, underline, alignment, lists and script positions, virtual font, color,
 * size, plain-text and selection values, and a font-list property wrapping FontFamiliesList. Only
 * FontFamiliesList is tied to a property of the Part through GetWrapperPropertyInfos; the other
 * definitions are made from the locator with a name and type alone. The ignore list is built from
 * scratch with Text and FontFamiliesList rather than extended from the base list.
 */
using SellaNex.Assets.Medias.AssetViews;
using SellaNex.Assets.Medias.DomainComponents;
using SellaNex.Composer.Common;
using SellaNex.Composer.Extensibility;
using SellaNex.Composer.Extensibility.Attributes;
using SellaNex.Helpers;
using SellaNex.ServicesLocator.Interfaces;
using System.Collections.Generic;
using System.Windows.Media;

namespace SellaNex.Composer.Extension.DotNet
{
    [DesignPartDomainDefinition(Domain = "RichText")]
    public class DesignRichTextDCVM : DesignPartDomainDefinitionVM
    {
        #region Constructors
        /// <summary>
        /// Passes the locator to the base class, which exposes it as ServicesLocator.
        /// </summary>
        public DesignRichTextDCVM(IIFWServicesLocator refServicesLocator) : base(refServicesLocator)
        {
        }
        #endregion

        #region Methods

        /// <summary>
        /// Returns eighteen definitions, built anew on each call: one rich-text property, eleven
        /// boolean virtual toggles, five typed virtual values and one font-list property. The
        /// virtual values use IFWTypeface for Font, the WPF Color type for FontColor, double for
        /// FontSize, string for ClearText and SelectionState for Selection. Their names are plain
        /// strings, so a rename must be made here.
        /// </summary>
        public override List<DesignPropertyDefinitionVM> DeclareCustomProperties(DesignCompositeDefinitionVM refCompositeDefinition)
        {
            return new List<DesignPropertyDefinitionVM> {
                new Composer.Common.DesignRichTextPropertyDefinitionVM(ServicesLocator),

                new Composer.Common.DesignVirtualPropertyDefinitionVM(ServicesLocator, "Bold", typeof(bool)),

                new Composer.Common.DesignVirtualPropertyDefinitionVM(ServicesLocator, "Italic", typeof(bool)),

                new Composer.Common.DesignVirtualPropertyDefinitionVM(ServicesLocator, "Underline", typeof(bool)),

                new Composer.Common.DesignVirtualPropertyDefinitionVM(ServicesLocator, "IsAlignCenter", typeof(bool)),

                new Composer.Common.DesignVirtualPropertyDefinitionVM(ServicesLocator, "IsAlignJustify", typeof(bool)),

                new Composer.Common.DesignVirtualPropertyDefinitionVM(ServicesLocator, "IsAlignLeft", typeof(bool)),

                new Composer.Common.DesignVirtualPropertyDefinitionVM(ServicesLocator, "IsAlignRight", typeof(bool)),

                new Composer.Common.DesignVirtualPropertyDefinitionVM(ServicesLocator, "IsNumbering", typeof(bool)),

                new Composer.Common.DesignVirtualPropertyDefinitionVM(ServicesLocator, "IsBullets", typeof(bool)),

                new Composer.Common.DesignVirtualPropertyDefinitionVM(ServicesLocator, "IsSubScript", typeof(bool)),

                new Composer.Common.DesignVirtualPropertyDefinitionVM(ServicesLocator, "IsSuperScript", typeof(bool)),

                new Composer.Common.DesignVirtualPropertyDefinitionVM(ServicesLocator, "Font", typeof(IFWTypeface)),

                new Composer.Common.DesignVirtualPropertyDefinitionVM(ServicesLocator, "FontColor", typeof(Color)),

                new Composer.Common.DesignVirtualPropertyDefinitionVM(ServicesLocator, "FontSize", typeof(double)),

                new Composer.Common.DesignVirtualPropertyDefinitionVM(ServicesLocator, "ClearText", typeof(string)),

                new Composer.Common.DesignVirtualPropertyDefinitionVM(ServicesLocator, "Selection", typeof(SelectionState)),

                new Composer.Common.DesignFontListModelPropertyDefinitionVM(ServicesLocator,
                                                                            Part,
                                                                            refCompositeDefinition.GetWrapperPropertyInfos(Part, "FontFamiliesList"))
            };
        }

        public override List<string> DeclareIgnoredGeneratedProperties(DesignCompositeDefinitionVM refCompositeDefinition)
        {
            // Does not call the base method, so no base entries are carried over and only these
            // two names come back. FontFamiliesList is also the one property wrapped by the
            // font-list definition.
            return new List<string>
                {
                    "Text",
                    "FontFamiliesList"
                };
        }
        #endregion
    }
}
