using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace SellaNex.Helpers
{
    /// <summary>
    /// Sizing helpers for visuals.
    /// </summary>
    public static class IFWVisualHelper
    {
        /// <summary>
        /// The scale, the same on both axes, that fits the size inside the target (uniform
        /// stretch): 1000x200 into 500x500 gives 0.5.
        /// </summary>
        public static Size ComputeUniformRatio(this Size size, Size target)
        {
            double ratio = Math.Min(target.Width / size.Width, target.Height / size.Height);
            return new Size(ratio, ratio);
        }

        /// <summary>
        /// The scale, the same on both axes, that makes the size cover the target (uniform to
        /// fill stretch): 1000x200 onto 500x500 gives 2.5.
        /// </summary>
        public static Size ComputeUniformToFillRatio(this Size size, Size target)
        {
            double ratio = Math.Max(target.Width / size.Width, target.Height / size.Height);
            return new Size(ratio, ratio);
        }
    

        /// <summary>
        /// The window that hosts the element, null when it is in none.
        /// </summary>
        public static Window GetWindow(this DependencyObject element)
        {
            return element != null ? Window.GetWindow(element) : null;
        }

        /// <summary>
        /// True when the point, given relative to the element, lies inside its rendered bounds.
        /// </summary>
        public static bool IsWithinElementBounds(this FrameworkElement element, Point ptRelativeToElement)
        {
            return element != null
                && ptRelativeToElement.X >= 0 && ptRelativeToElement.X <= element.ActualWidth
                && ptRelativeToElement.Y >= 0 && ptRelativeToElement.Y <= element.ActualHeight;
        }

        /// <summary>
        /// The parent of an element: its visual parent, else its logical parent (content elements
        /// included).
        /// </summary>
        public static DependencyObject GetParentObject(this DependencyObject child)
        {
            if (child == null)
                return null;
            ContentElement contentElement = child as ContentElement;
            if (contentElement != null)
            {
                DependencyObject parent = ContentOperations.GetParent(contentElement);
                if (parent != null)
                    return parent;
                FrameworkContentElement frameworkContentElement = contentElement as FrameworkContentElement;
                return frameworkContentElement != null ? frameworkContentElement.Parent : null;
            }
            if (child is Visual || child is System.Windows.Media.Media3D.Visual3D)
            {
                DependencyObject visualParent = VisualTreeHelper.GetParent(child);
                if (visualParent != null)
                    return visualParent;
            }
            FrameworkElement frameworkElement = child as FrameworkElement;
            return frameworkElement != null ? frameworkElement.Parent : null;
        }

        /// <summary>
        /// The nearest ancestor of the element (the element itself excluded) that is a T, null when
        /// none is.
        /// </summary>
        public static T FindAncestor<T>(this DependencyObject element) where T : class
        {
            DependencyObject current = GetParentObject(element);
            while (current != null)
            {
                T typed = current as T;
                if (typed != null)
                    return typed;
                current = GetParentObject(current);
            }
            return null;
        }

        /// <summary>
        /// The first descendant of the element (the element itself excluded), breadth first in the
        /// visual tree, that is a T; null when none is.
        /// </summary>
        public static T FindDescendants<T>(this DependencyObject element) where T : class
        {
            if (element == null)
                return null;
            Queue<DependencyObject> pending = new Queue<DependencyObject>();
            pending.Enqueue(element);
            while (pending.Count > 0)
            {
                DependencyObject current = pending.Dequeue();
                if (!(current is Visual || current is System.Windows.Media.Media3D.Visual3D))
                    continue;
                int count = VisualTreeHelper.GetChildrenCount(current);
                for (int i = 0; i < count; i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(current, i);
                    T typed = child as T;
                    if (typed != null)
                        return typed;
                    pending.Enqueue(child);
                }
            }
            return null;
        }

        /// <summary>
        /// A point in screen pixels turned into device-independent units of the main window's
        /// screen (the point itself when there is no window to read the DPI from).
        /// </summary>
        public static Point GetDpiSafeLocation(this Point ptScreenPixels)
        {
            Window window = Application.Current != null ? Application.Current.MainWindow : null;
            PresentationSource source = window != null ? PresentationSource.FromVisual(window) : null;
            if (source == null || source.CompositionTarget == null)
                return ptScreenPixels;
            return source.CompositionTarget.TransformFromDevice.Transform(ptScreenPixels);
        }

        /// <summary>
        /// The rotation of the element relative to the given ancestor, in degrees.
        /// </summary>
        public static double GetOrientation(UIElement element, Visual relativeTo)
        {
            Transform refTransform = element.TransformToAncestor(relativeTo) as Transform;
            Matrix m = refTransform != null ? refTransform.Value : Matrix.Identity;
            return Math.Atan2(m.M12, m.M11) * 180.0 / Math.PI;
        }

        /// <summary>
        /// The panning deceleration (device-independent pixels per squared millisecond) of a
        /// scroll viewer for a soft move speed between 0 and 1: 0 stops a flick almost at once,
        /// 1 lets it glide ten times longer than WPF's default.
        /// </summary>
        public static double GetPanningDeceleration(double dSoftMoveSpeed)
        {
            const double dFastestStop = 0.01;
            const double dLongestGlide = 0.0001;
            double dSpeed = Math.Max(0.0, Math.Min(1.0, dSoftMoveSpeed));
            return dFastestStop + (dLongestGlide - dFastestStop) * dSpeed;
        }
    }
}
