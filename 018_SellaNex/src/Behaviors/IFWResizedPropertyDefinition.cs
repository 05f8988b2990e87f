#region Using directives
using System;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Media;
#endregion // Using directives


namespace SellaNex.Behaviors
{
    /// <summary>
    /// Property definition of an element resized
    /// </summary>
    internal class IFWResizedPropertyDefinition
    {
        /// <summary>
        /// Chooses which animation type is created and how the value in SetPropertyValue is cast.
        /// </summary>
        public ValueTypes ValueType { get; set; }

        /// <summary>
        /// Name of the Target Element
        /// </summary>
        public string TargetName { get; set; }

        /// <summary>
        /// Path of the property to animate
        /// </summary>
        public PropertyPath PropertyPath { get; set; }

        /// <summary>
        /// Name of the property to animate
        /// </summary>
        public string PropertyName { get; set; }

        /// <summary>
        /// Story board connected to the property of the target element
        /// </summary>
        public Storyboard InterpolationStoryboard { get; set; }

        /// <summary>
        /// The desired animation between the size when the expantion starts and the size when the expansion stops
        /// </summary>
        public Timeline InterpolationAnimation { get; set; }

        /// <summary>
        /// Construtor which initialyse the animation and the stroyboard depending type of the property to animate
        /// </summary>
        /// <param name="strTargetName">Name of the element to resize</param>
        /// <param name="refPath">Property to animate (ex : Width)</param>
        /// <param name="strPath">Name of the property (ex : Width)</param>
        /// <param name="eValueType">Type of the property (ex : Double)</param>
        public IFWResizedPropertyDefinition(string strTargetName, PropertyPath refPath, string strPath, ValueTypes eValueType)
        {
            TargetName = strTargetName;
            PropertyPath = refPath;
            PropertyName = strPath;
            ValueType = eValueType;

            // A ValueTypes value other than these three leaves InterpolationAnimation null, and
            // the next line then throws.
            if (ValueType == ValueTypes.Double)
                InterpolationAnimation = new DoubleAnimation();
            else if (ValueType == ValueTypes.Point)
                InterpolationAnimation = new PointAnimation();
            else if (ValueType == ValueTypes.Color)
                InterpolationAnimation = new ColorAnimation();

            // A zero duration makes the animation jump straight to its To value, so the storyboard
            // acts as a setter that still works where the property is already animated.
            InterpolationAnimation.Duration = new Duration(TimeSpan.FromMilliseconds(0));
            // Targeting by name means the element is resolved in the name scope of the container
            // passed to Begin.
            Storyboard.SetTargetName(InterpolationAnimation, TargetName);
            Storyboard.SetTargetProperty(InterpolationAnimation, PropertyPath);

            InterpolationStoryboard = new Storyboard();
            InterpolationStoryboard.Children.Add(InterpolationAnimation);
        }

        /// <summary>
        /// Connects the storyboard and the animation with the target element of the ScrollView
        /// </summary>
        /// <param name="refContainer">The element which contains the target</param>
        /// <param name="objValue">The value to apply to the property</param>
        public void SetPropertyValue(FrameworkElement refContainer, Object objValue)
        {
            // A null value leaves the property as it is.
            if (objValue != null)
            {
                // This lookup result is never used; only Begin resolves the target by name.
                FrameworkElement refTargetFE = (FrameworkElement)refContainer.FindName(TargetName);

                // objValue must box exactly the matching type, for example a double for Double, or
                // the unboxing cast throws.
                if (ValueType == ValueTypes.Double)
                    ((DoubleAnimation)InterpolationAnimation).To = (double)objValue;
                else if (ValueType == ValueTypes.Point)
                    ((PointAnimation)InterpolationAnimation).To = (Point)objValue;
                else if (ValueType == ValueTypes.Color)
                    ((ColorAnimation)InterpolationAnimation).To = (Color)objValue;

                // Stopping first restarts the storyboard on this container so the new To value is
                // applied.
                InterpolationStoryboard.Stop(refContainer);
                InterpolationStoryboard.Begin(refContainer);
            }
        }
    }
}
