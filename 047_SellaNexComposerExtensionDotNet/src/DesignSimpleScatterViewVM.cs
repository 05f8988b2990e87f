/*
 * Declares the "Free" scatter-view container for the composer's design surface on top of the
 * manipulable scatter view base, registered under "Pinboard/Default" with its default icons.
 * DeclareCustomAction appends seven action definitions to the base list, each made from wrapper
 * method infos looked up by name. DeclareIgnoredGeneratedActions appends the same seven names to
 * the base ignore list, so a change to either method needs the same change in the other.
 */
using SellaNex.Composer.Common;
using SellaNex.Composer.Common.Infos;
using SellaNex.Composer.Extensibility;
using SellaNex.Composer.Extensibility.Attributes;
using SellaNex.Composer.Extension.DotNet.Actions;
using SellaNex.Composer.Extension.DotNet.Editors;
using SellaNex.Presentation.Model.Common;
using SellaNex.ServicesLocator.Interfaces;
using System;
using System.Collections.Generic;

namespace SellaNex.Composer.Extension.DotNet
{
    #region VM

    /// <summary>
    /// This is the Default entry in the "Pinboard" category, beside "Pinboard/Pin"; the category
    /// name matches IconsSet.Name below.
    /// </summary>
    [DesignPartContainerDefinitionAttribute(Container = "Pinboard/Default")]
    public class DesignSimpleScatterViewVM : DesignManipulableScatterViewVM
    {
        #region Public properties

        public override String Name
        {
            get { return "Free"; }
        }

        public override String Description
        {
            get { return ""; }
        }

        #endregion Public properties

        #region Constructor

        /// <summary>
        /// The locator is passed to DesignManipulableScatterViewVM, which exposes it as
        /// ServicesLocator to the action definitions.
        /// </summary>
        public DesignSimpleScatterViewVM(IIFWServicesLocator refServicesLocator)
            :base(refServicesLocator)
        {
            // The normal slots for all three sizes share one key and the hover slots share its
            // Selected form.
            IconsSet = new IconsSetDefinition()
            {
                Name = "Pinboard",
                SmallIcon = "IFWScatterViewDefaultIcon",
                SmallIconOver = "IFWScatterViewDefaultIconSelected",
                BigIcon = "IFWScatterViewDefaultIcon",
                BigIconOver = "IFWScatterViewDefaultIconSelected",
                Icon = "IFWScatterViewDefaultIcon",
                IconOver = "IFWScatterViewDefaultIconSelected"
            };
        }

        #endregion Constructor

        #region Overriden methods

        /// <summary>
        /// The seven definitions are appended after the base actions in the written order. The base
        /// must return a non-null list, or the first Add throws.
        /// </summary>
        override public List<DesignActionDefinitionVM> DeclareCustomAction(DesignCompositeDefinitionVM refCompositeDefinition)
        {
            List<DesignActionDefinitionVM> ltCustomsActions = base.DeclareCustomAction(refCompositeDefinition);

            // Each string given to GetWrapperMethodInfos is a wrapper method name on Part and is
            // repeated in DeclareIgnoredGeneratedActions; the two spellings must match.
            ltCustomsActions.Add(new AnimatedMoveToActionDefinition(ServicesLocator, refCompositeDefinition.GetWrapperMethodInfos(Part, "AnimatedMoveTo")));
            ltCustomsActions.Add(new AnimatedRotateToActionDefinition(ServicesLocator, refCompositeDefinition.GetWrapperMethodInfos(Part, "RotateTo")));
            ltCustomsActions.Add(new AnimatedResizeToActionDefinition(ServicesLocator, refCompositeDefinition.GetWrapperMethodInfos(Part, "Resize")));
            ltCustomsActions.Add(new AnimatedMoveRotateResizeActionDefinition(ServicesLocator, refCompositeDefinition.GetWrapperMethodInfos(Part, "MoveRotateResize")));
            // Move-by and rotate-by are built with the generic DesignMethodActionDefinitionVM,
            // with the editor view model as type argument and true as the last argument.
            ltCustomsActions.Add(new DesignMethodActionDefinitionVM<AnimatedMoveByEditorVM>(ServicesLocator, PartEnumType.GroupLayout, refCompositeDefinition.GetWrapperMethodInfos(Part, "AnimatedMoveBy"), true));
            ltCustomsActions.Add(new DesignMethodActionDefinitionVM<AnimatedRotateByEditorVM>(ServicesLocator, PartEnumType.GroupLayout, refCompositeDefinition.GetWrapperMethodInfos(Part, "RotateBy"), true));
            ltCustomsActions.Add(new ShowAtLocationActionDefinition(ServicesLocator, refCompositeDefinition.GetWrapperMethodInfos(Part, "ShowAtLocation")));
            
            return ltCustomsActions;
        }

        /// <summary>
        /// Extends the base ignore list with exactly the seven names used in DeclareCustomAction;
        /// no duplicate check is made, so a name already in the base list appears twice.
        /// </summary>
        public override List<String> DeclareIgnoredGeneratedActions(DesignCompositeDefinitionVM refCompositeDefinition)
        {
            List<String> ltIgnoredGeneratedActions = base.DeclareIgnoredGeneratedActions(refCompositeDefinition);

            ltIgnoredGeneratedActions.Add("AnimatedMoveTo");
            ltIgnoredGeneratedActions.Add("AnimatedMoveBy");
            ltIgnoredGeneratedActions.Add("RotateTo");
            ltIgnoredGeneratedActions.Add("RotateBy");
            ltIgnoredGeneratedActions.Add("Resize");
            ltIgnoredGeneratedActions.Add("MoveRotateResize");
            ltIgnoredGeneratedActions.Add("ShowAtLocation");

            return ltIgnoredGeneratedActions;
        }

        #endregion Overriden methods
    }

    #endregion VM
}
