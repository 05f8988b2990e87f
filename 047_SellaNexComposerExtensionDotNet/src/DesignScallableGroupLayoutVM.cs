/*
 * Declares the "Scale" variant of the group layout container for the composer's design surface. It
 * carries the "Group/Scale" container path and sets its scalable-group icons in the constructor.
 * DeclareCustomAction adds seven action definitions to the list returned by the base, each built
 * from a wrapper method found by name. DeclareIgnoredGeneratedActions adds the same seven names to
 * the base ignore list, so the two overrides mirror each other name by name.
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
    /// Uses the short attribute name, which C# resolves to DesignPartContainerDefinitionAttribute;
    /// "Group" matches the IconsSet.Name set below.
    /// </summary>
    [DesignPartContainerDefinition(Container = "Group/Scale")]
    public class DesignScallableGroupLayoutVM : DesignGroupLayoutContainerVM
    {
        #region Public properties

        public override String Name
        {
            get { return "Scale"; }
        }

        public override String Description
        {
            get { return ""; }
        }

        #endregion Public properties

        #region Constructor

        /// <summary>
        /// The locator goes to DesignGroupLayoutContainerVM, which exposes it as ServicesLocator
        /// for each action definition created later.
        /// </summary>
        public DesignScallableGroupLayoutVM(IIFWServicesLocator refServicesLocator)
            :base(refServicesLocator)
        {
            // One key fills every normal slot and its Selected form fills every hover slot, for
            // small, big and default sizes alike.
            IconsSet = new IconsSetDefinition()
            {
                Name = "Group",
                SmallIcon = "IFWGroupLayoutScallableIcon",
                SmallIconOver = "IFWGroupLayoutScallableIconSelected",
                BigIcon = "IFWGroupLayoutScallableIcon",
                BigIconOver = "IFWGroupLayoutScallableIconSelected",
                Icon = "IFWGroupLayoutScallableIcon",
                IconOver = "IFWGroupLayoutScallableIconSelected"
            };
        }

        #endregion Constructor

        #region Overriden methods

        /// <summary>
        /// Base actions keep their positions and these seven are appended in the written order. A
        /// null list from the base would throw at the first Add.
        /// </summary>
        override public List<DesignActionDefinitionVM> DeclareCustomAction(DesignCompositeDefinitionVM refCompositeDefinition)
        {
            List<DesignActionDefinitionVM> ltCustomsActions = base.DeclareCustomAction(refCompositeDefinition);

            // Every name string passed to GetWrapperMethodInfos appears again in
            // DeclareIgnoredGeneratedActions; a rename must touch both places.
            ltCustomsActions.Add(new AnimatedMoveToActionDefinition(ServicesLocator, refCompositeDefinition.GetWrapperMethodInfos(Part, "AnimatedMoveTo")));
            ltCustomsActions.Add(new AnimatedRotateToActionDefinition(ServicesLocator, refCompositeDefinition.GetWrapperMethodInfos(Part, "RotateTo")));
            ltCustomsActions.Add(new AnimatedResizeToActionDefinition(ServicesLocator, refCompositeDefinition.GetWrapperMethodInfos(Part, "Resize")));
            ltCustomsActions.Add(new AnimatedMoveRotateResizeActionDefinition(ServicesLocator, refCompositeDefinition.GetWrapperMethodInfos(Part, "MoveRotateResize")));
            // Move-by and rotate-by have no dedicated definition class here; they use the generic
            // editor-typed definition with PartEnumType.GroupLayout and true.
            ltCustomsActions.Add(new DesignMethodActionDefinitionVM<AnimatedMoveByEditorVM>(ServicesLocator, PartEnumType.GroupLayout, refCompositeDefinition.GetWrapperMethodInfos(Part, "AnimatedMoveBy"), true));
            ltCustomsActions.Add(new DesignMethodActionDefinitionVM<AnimatedRotateByEditorVM>(ServicesLocator, PartEnumType.GroupLayout, refCompositeDefinition.GetWrapperMethodInfos(Part, "RotateBy"), true));
            ltCustomsActions.Add(new ShowAtLocationActionDefinition(ServicesLocator, refCompositeDefinition.GetWrapperMethodInfos(Part, "ShowAtLocation")));
            
            return ltCustomsActions;
        }

        /// <summary>
        /// Adds to the base ignore list the seven method names looked up in DeclareCustomAction.
        /// Nothing removes duplicates, so a name the base already supplies is repeated.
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
