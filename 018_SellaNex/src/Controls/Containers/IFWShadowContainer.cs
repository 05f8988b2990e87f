/*
 * Moves the container by ShadowDepth in the direction LightOrientation, and recomputes the offset
 * every frame so that the direction stays fixed relative to the parent window even when the
 * container is rotated inside it. On Loaded it installs a TranslateTransform as the
 * RenderTransform and looks up the parent window. Outside design mode, OnRendering is attached to
 * CompositionTarget.Rendering while the control is visible, and IsVisibleChanged adds or removes
 * it. Dispose detaches all three handlers.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using SellaNex.Helpers;

namespace SellaNex.Controls.Containers
{
    public class IFWShadowContainer : ContentControl, IDisposable
    {
        /// <summary>
        /// Angle in degrees that is added to the window-to-container rotation; 0 offsets along +X.
        /// </summary>
        public static readonly DependencyProperty LightOrientationProperty = DependencyProperty.Register("LightOrientation",
        typeof(double), typeof(IFWShadowContainer),
        new FrameworkPropertyMetadata(0.0));

        public static readonly DependencyProperty ShadowDepthProperty = DependencyProperty.Register("ShadowDepth",
        typeof(double), typeof(IFWShadowContainer),
        new FrameworkPropertyMetadata(10.0));

        [Category("IFW ShadowContainer Properties")]
        public double LightOrientation
        {
            get { return (double)GetValue(LightOrientationProperty); }
            set { SetValue(LightOrientationProperty, value); }
        }
        [Category("IFW ShadowContainer Properties")]
        public double ShadowDepth
        {
            get { return (double)GetValue(ShadowDepthProperty); }
            set { SetValue(ShadowDepthProperty, value); }
        }

        /// <summary>
        /// Created in OnLoaded before OnRendering is attached, so OnRendering never sees it null;
        /// it is rewritten every frame.
        /// </summary>
        protected TranslateTransform m_matTranslation;
        protected Window m_refParentWindow;

        public IFWShadowContainer()
        {
            this.Loaded += OnLoaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            m_matTranslation = new TranslateTransform();
            RenderTransform = m_matTranslation;

            // May be null, in which case OnRendering does nothing.
            m_refParentWindow = IFWVisualHelper.GetWindow(this);

            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                if (IsVisible)
                {
                    CompositionTarget.Rendering += OnRendering;
                }

                IsVisibleChanged += OnIsVisibleChanged;
            }

            // Runs only once, so a later Loaded event neither replaces the transform nor
            // subscribes again.
            this.Loaded -= OnLoaded;
        }

        private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (IsVisible)
            {
                CompositionTarget.Rendering += OnRendering;
            }
            else
            {
                CompositionTarget.Rendering -= OnRendering;
            }
        }

        private void OnRendering(object sender, EventArgs e)
        {
            // TransformToDescendant needs this control to be in the window's visual tree, so a
            // detached container is skipped.
            if (m_refParentWindow != null && this.IsDescendantOf(m_refParentWindow))
            {
                var transformWindowToContainer = m_refParentWindow.TransformToDescendant(this) as Transform;

                if (transformWindowToContainer != null)
                {
                    // Get the vector indicating the up direction of the window
                    var yVector = new Vector(0, 1);

                    // Apply the window to container transformation to this vector
                    Vector newYVector = transformWindowToContainer.Value.Transform(new Vector(0, 1));

                    // Get the signed angle between the up direction vector and 
                    // the up direction vector after the window to container transformation
                    double angleWindow = Vector.AngleBetween(yVector, newYVector);

                    // Compute the angle of the shadow
                    double shadowAngle = (LightOrientation + angleWindow) * Math.PI / 180;

                    // Compute the offset of the shadow
                    m_matTranslation.X = ShadowDepth * Math.Cos(shadowAngle);
                    m_matTranslation.Y = ShadowDepth * Math.Sin(shadowAngle);
                }
            }
        }

        #region IDisposable Members

        public void Dispose()
        {
            // Removing Loaded here covers a control that is disposed before it was ever loaded.
            this.Loaded -= OnLoaded;

            this.IsVisibleChanged -= OnIsVisibleChanged;

            CompositionTarget.Rendering -= OnRendering;
        }

        #endregion
    }
}
