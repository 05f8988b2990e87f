using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Interactivity;
using SellaNex.Composer.ViewModel;

namespace SellaNex.Composer.View
{
    /// <summary>
    /// Binding two way property from model to UI elements is not possible because TwoWay binding only can have 
    /// one source property and one target property.
    /// Bridge element behaviors call UpdateBridgeBinding(), which calls UpdateModelProperty() on the bridge
    /// to push the UI element value into the model.
    /// </summary>
    public class UIToModelPropertyBridge : FrameworkElement
    {
        public static readonly DependencyProperty ModelValueProperty =
            DependencyProperty.Register("ModelValue",
            typeof(object),
            typeof(UIToModelPropertyBridge),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        /// <summary>
        /// Explicit trigger keeps values typed into UIBridgeValue from reaching ModelValue until
        /// UpdateModelProperty runs.
        /// </summary>
        public static readonly DependencyProperty UIBridgeValueProperty =
            DependencyProperty.Register("UIBridgeValue",
            typeof(object),
            typeof(UIToModelPropertyBridge),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault) { DefaultUpdateSourceTrigger = UpdateSourceTrigger.Explicit });

        public object ModelValue
        {
            get
            {
                return GetValue(ModelValueProperty);
            }
            set
            {
                SetValue(ModelValueProperty, value);
            }
        }

        public object UIBridgeValue
        {
            get
            {
                return GetValue(UIBridgeValueProperty);
            }
            set
            {
                SetValue(UIBridgeValueProperty, value);
            }
        }

        public UIToModelPropertyBridge()
        {
            // UIBridgeValue is bound to this element's own ModelValue and is two-way by default.
            // Model changes reach the UI at once; UI edits wait for an explicit UpdateSource.
            var binding = new Binding();
            binding.Path = new PropertyPath("ModelValue");
            binding.Source = this;
            SetBinding(UIBridgeValueProperty, binding);
        }

        /// <summary>
        /// Copies the pending UI value into ModelValue, whose own two-way binding then carries it
        /// to the model. Does nothing when UIBridgeValue has no binding.
        /// </summary>
        public void UpdateModelProperty()
        {
            BindingExpression bindExpr = GetBindingExpression(UIBridgeValueProperty);
            if (bindExpr != null)
                bindExpr.UpdateSource();
        }

    }
}
