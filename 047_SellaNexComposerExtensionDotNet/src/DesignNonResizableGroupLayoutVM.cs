/*
 * Declares the "No resize" variant of the group layout container for the composer's design
 * surface. The class attribute supplies a container path and the constructor sets the icon set.
 * Two overrides extend lists that the base class starts. DeclareCustomAction appends seven action
 * definitions, each built from wrapper method infos looked up by name on the composite definition.
 * DeclareIgnoredGeneratedActions lists those same seven names, so the two methods must be edited
 * together.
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
    /// The first segment of the container path, "Group", matches the IconsSet.Name set in the
    /// constructor; the other group variants use "Group/Default" and "Group/Scale".
    /// </summary>
    [DesignPartContainerDefinitionAttribute(Container = "Group/No resize")]
    public class DesignNonResizableGroupLayoutVM : DesignGroupLayoutContainerVM
    {
        #region Public properties

        public override String Name
        {
            get { return "No resize"; }
        }

        public override String Description
        {
            get { return ""; }
        }

        #endregion Public properties

        #region Constructor

        /// <summary>
        /// The services locator passes straight to the base class, which exposes it as
        /// ServicesLocator for every action definition built below.
        /// </summary>
        public DesignNonResizableGroupLayoutVM(IIFWServicesLocator refServicesLocator)
            :base(refServicesLocator)
        {
            // Every normal slot uses one resource key and every hover slot uses the same key with
            // a Selected suffix, so small, big and default sizes all point at the same image pair.
            IconsSet = new IconsSetDefinition()
            {
                Name = "Group",
                SmallIcon = "IFWGroupLayoutNonResizableIcon",
                SmallIconOver = "IFWGroupLayoutNonResizableIconSelected",
                BigIcon = "IFWGroupLayoutNonResizableIcon",
                BigIconOver = "IFWGroupLayoutNonResizableIconSelected",
                Icon = "IFWGroupLayoutNonResizableIcon",
                IconOver = "IFWGroupLayoutNonResizableIconSelected"
            };
        }

        #endregion Constructor

        #region Overriden methods

        /// <summary>
        /// Starts from the list returned by the base class and appends to it, so inherited actions
        /// come first and these seven follow in the order written.
        /// </summary>
        override public List<DesignActionDefinitionVM> DeclareCustomAction(DesignCompositeDefinitionVM refCompositeDefinition)
        {
            // The base must return a non-null list; otherwise the first Add throws a
            // NullReferenceException.
            List<DesignActionDefinitionVM> ltCustomsActions = base.DeclareCustomAction(refCompositeDefinition);

            // Each lookup string names a wrapper method of Part and has a twin in
            // DeclareIgnoredGeneratedActions; renaming one without the other puts the lists out of
            // step.
            ltCustomsActions.Add(new AnimatedMoveToActionDefinition(ServicesLocator, refCompositeDefinition.GetWrapperMethodInfos(Part, "AnimatedMoveTo")));
            ltCustomsActions.Add(new AnimatedRotateToActionDefinition(ServicesLocator, refCompositeDefinition.GetWrapperMethodInfos(Part, "RotateTo")));
            ltCustomsActions.Add(new AnimatedResizeToActionDefinition(ServicesLocator, refCompositeDefinition.GetWrapperMethodInfos(Part, "Resize")));
            ltCustomsActions.Add(new AnimatedMoveRotateResizeActionDefinition(ServicesLocator, refCompositeDefinition.GetWrapperMethodInfos(Part, "MoveRotateResize")));
            // The two relative actions use the generic editor-typed definition instead of a
            // dedicated class, tagged with PartEnumType.GroupLayout and a true flag.
            ltCustomsActions.Add(new DesignMethodActionDefinitionVM<AnimatedMoveByEditorVM>(ServicesLocator, PartEnumType.GroupLayout, refCompositeDefinition.GetWrapperMethodInfos(Part, "AnimatedMoveBy"), true));
            ltCustomsActions.Add(new DesignMethodActionDefinitionVM<AnimatedRotateByEditorVM>(ServicesLocator, PartEnumType.GroupLayout, refCompositeDefinition.GetWrapperMethodInfos(Part, "RotateBy"), true));
            ltCustomsActions.Add(new ShowAtLocationActionDefinition(ServicesLocator, refCompositeDefinition.GetWrapperMethodInfos(Part, "ShowAtLocation")));
            
            return ltCustomsActions;
        }

        /// <summary>
        /// Returns the base ignore list plus the seven method names looked up in
        /// DeclareCustomAction. List.Add keeps duplicates, so a name the base already holds appears
        /// twice.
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
