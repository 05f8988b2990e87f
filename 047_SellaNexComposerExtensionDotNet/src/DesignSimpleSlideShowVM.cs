/*
 * Declares the default slide-show container for the composer's design surface under the
 * "FlipChart/Default" path, with slide-show icons set in the constructor. Its one override extends
 * the base list of ignored generated properties with Width and Height.
 */
using SellaNex.Composer.Common;
using SellaNex.Composer.Common.Infos;
using SellaNex.Composer.Extensibility;
using SellaNex.Composer.Extensibility.Attributes;
using System;
using System.Collections.Generic;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Composer.Extension.DotNet
{
    #region VM

    /// <summary>
    /// The path's first segment, "FlipChart", differs from the icon set name "Slide Show" assigned
    /// in the constructor.
    /// </summary>
    [DesignPartContainerDefinition(Container = "FlipChart/Default")]
    public class DesignSimpleSlideShowVM : DesignPartContainerDefinitionVM
    {
        #region Public properties

        public override String Name
        {
            get { return "Default"; }
        }

        public override String Description
        {
            get { return ""; }
        }

        #endregion Public properties

        #region Constructor

        public DesignSimpleSlideShowVM(IIFWServicesLocator refServicesLocator)
            :base(refServicesLocator)
        {
            // Separate Small, Big and plain keys cover the three sizes, each with an Over key for
            // hover.
            IconsSet = new IconsSetDefinition()
            {
                Name = "Slide Show",
                SmallIcon = "SmallIFWSlideshowIcon",
                SmallIconOver = "SmallIFWSlideshowIconOver",
                BigIcon = "BigIFWSlideshowIcon",
                BigIconOver = "BigIFWSlideshowIconOver",
                Icon = "IFWSlideshowIcon",
                IconOver = "IFWSlideshowIconOver"
            };
        }

        #endregion Constructor

        /// <summary>
        /// Returns the base list with "Width" and "Height" appended. A null base list would throw
        /// at the first Add, and duplicates are kept.
        /// </summary>
        override public List<String> DeclareIgnoredGeneratedProperties(DesignCompositeDefinitionVM refCompositeDefinition)
        {
            List<String> ltIgnoredGeneratedProperties = base.DeclareIgnoredGeneratedProperties(refCompositeDefinition);

            ltIgnoredGeneratedProperties.Add("Width");
            ltIgnoredGeneratedProperties.Add("Height");

            return ltIgnoredGeneratedProperties;
        }
    }

    #endregion VM
}
