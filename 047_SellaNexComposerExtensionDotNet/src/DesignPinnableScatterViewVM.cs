/*
 * Declares the "Pinnable" scatter-view container for the composer's design surface, built on the
 * manipulable scatter view base. The attribute gives it the "Pinboard/Pin" path and the
 * constructor sets its pin icons. DeclareCustomAction adds seven action definitions to the base
 * list, each tied to a wrapper method found by name. DeclareIgnoredGeneratedActions adds the same
 * seven names to the base ignore list, so the two overrides stay paired name for name.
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
    /// The "Pinboard" segment here matches the IconsSet.Name assigned in the constructor, the same
    /// category the "Pinboard/Default" container uses.
    /// </summary>
    [DesignPartContainerDefinitionAttribute(Container = "Pinboard/Pin")]
    public class DesignPinnableScatterViewVM : DesignManipulableScatterViewVM
    {
        #region Public properties

        public override String Name
        {
            get { return "Pinnable"; }
        }

        public override String Description
        {
            get { return ""; }
        }

        #endregion Public properties

        #region Constructor

        /// <summary>
        /// Hands the locator to DesignManipulableScatterViewVM, which makes it available as
        /// ServicesLocator to the action definitions below.
        /// </summary>
        public DesignPinnableScatterViewVM(IIFWServicesLocator refServicesLocator)
            :base(refServicesLocator)
        {
            // The small, big and default slots share one key, and each hover slot uses its
            // Selected counterpart.
            IconsSet = new IconsSetDefinition()
            {
                Name = "Pinboard",
                SmallIcon = "IFWScatterViewPinIcon",
                SmallIconOver = "IFWScatterViewPinIconSelected",
                BigIcon = "IFWScatterViewPinIcon",
                BigIconOver = "IFWScatterViewPinIconSelected",
                Icon = "IFWScatterViewPinIcon",
                IconOver = "IFWScatterViewPinIconSelected"
            };
        }

        #endregion Constructor

        #region Overriden methods

        /// <summary>
        /// Inherited actions stay at the front of the returned list and the seven added here follow
        /// in the written order. A null list from the base would make the first Add throw.
        /// </summary>
        override public List<DesignActionDefinitionVM> DeclareCustomAction(DesignCompositeDefinitionVM refCompositeDefinition)
        {
            List<DesignActionDefinitionVM> ltCustomsActions = base.DeclareCustomAction(refCompositeDefinition);

            // Each string passed to GetWrapperMethodInfos must equal an entry in
            // DeclareIgnoredGeneratedActions below; changing only one side leaves a custom action
            // without its ignore entry.
            ltCustomsActions.Add(new AnimatedMoveToActionDefinition(ServicesLocator, refCompositeDefinition.GetWrapperMethodInfos(Part, "AnimatedMoveTo")));
            ltCustomsActions.Add(new AnimatedRotateToActionDefinition(ServicesLocator, refCompositeDefinition.GetWrapperMethodInfos(Part, "RotateTo")));
            ltCustomsActions.Add(new AnimatedResizeToActionDefinition(ServicesLocator, refCompositeDefinition.GetWrapperMethodInfos(Part, "Resize")));
            ltCustomsActions.Add(new AnimatedMoveRotateResizeActionDefinition(ServicesLocator, refCompositeDefinition.GetWrapperMethodInfos(Part, "MoveRotateResize")));
            // The move-by and rotate-by actions go through the generic
            // DesignMethodActionDefinitionVM, with the editor view model given as the type
            // argument.
            ltCustomsActions.Add(new DesignMethodActionDefinitionVM<AnimatedMoveByEditorVM>(ServicesLocator, PartEnumType.GroupLayout, refCompositeDefinition.GetWrapperMethodInfos(Part, "AnimatedMoveBy"), true));
            ltCustomsActions.Add(new DesignMethodActionDefinitionVM<AnimatedRotateByEditorVM>(ServicesLocator, PartEnumType.GroupLayout, refCompositeDefinition.GetWrapperMethodInfos(Part, "RotateBy"), true));
            ltCustomsActions.Add(new ShowAtLocationActionDefinition(ServicesLocator, refCompositeDefinition.GetWrapperMethodInfos(Part, "ShowAtLocation")));
            
            return ltCustomsActions;
        }

        /// <summary>
        /// Extends the base ignore list with the seven names looked up in DeclareCustomAction.
        /// Duplicates are not filtered, so a name the base already returns is listed twice.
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
