/*
 * Base for attached behaviors that hold a UIToModelPropertyBridge in a dependency property.
 * Subclasses call UpdateBridgeBinding when their own trigger fires, which pushes the bridge's UI
 * value into the model.
 */
using System.Windows;
using System.Windows.Interactivity;

namespace SellaNex.Composer.View
{
    public abstract class BaseBridgeElementBehavior : Behavior<FrameworkElement>
    {
        public static readonly DependencyProperty BridgeProperty =
            DependencyProperty.Register("Bridge",
            typeof(UIToModelPropertyBridge),
            typeof(BaseBridgeElementBehavior), new UIPropertyMetadata(null));


        public UIToModelPropertyBridge Bridge
        {
            get
            {
                return (UIToModelPropertyBridge)GetValue(BridgeProperty);
            }
            set
            {
                SetValue(BridgeProperty, value);
            }
        }

        protected void UpdateBridgeBinding()
        {
            // With no bridge set, the call does nothing, so a behavior without a Bridge is
            // harmless.
            if (Bridge != null)
            {
                Bridge.UpdateModelProperty();
            }
        }
    }
}
