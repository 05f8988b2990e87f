/*
 * Ties the pinboard input host view model to the scatterview collection control; it adds no
 * members and keeps all of that control's behavior.
 */
using SellaNex.Assets.Attributes;
using SellaNex.Assets.Controls;
using SellaNex.Assets.Collections.CollectionViews;
using System.Windows;
using System.Windows.Controls;

namespace SellaNex.Assets.Collections.CollectionViewControls
{
    [IFWViewControlDefinition(InterfaceType = typeof(IFWPinboardInputHostViewVM))]
    public class IFWPinboardInputHostViewControl : IFWScatterViewCollectionViewControl
    {
    }
}
