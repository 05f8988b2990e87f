/*
 * Declares a list view container control that is bound to IFWListViewContainerVM and requires a
 * PART_VisualHost template part.
 */
using SellaNex.Assets.Controls;
using System;

namespace SellaNex.Assets.Containers.ContainerControls
{
    [Attributes.IFWViewControlDefinition(InterfaceType = typeof(IFWListViewContainerVM))]
    [System.Windows.TemplatePart(Name = "PART_VisualHost", Type = typeof(IFWVisualHostControl))]
    public class IFWListViewContainerControl : IFWDefaultSelectableContainerControl
    {
    }
}
