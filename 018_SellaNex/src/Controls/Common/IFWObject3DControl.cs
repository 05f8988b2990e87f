#region Using Directives

using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Windows.Input;
using System.Windows.Media.Animation;
using SellaNex.Events;
using SellaNex.MGRE.Gestures;
using SellaNex.Helpers;
using System.IO;
using Assimp.Configs;
using SellaNex.Input;
using System.ComponentModel;
using System.Windows.Threading;
using SellaNex.Maths;
using SellaNex.Controls.Common.Events;

#endregion Using Directives

namespace SellaNex.Controls.Common
{
    /// <summary>
    /// IFWObject3DControl is used to visualize 3D meshes
    /// </summary>
    [Description("IFWObject3DControl is used to visualize 3D meshes")]
    [TemplatePart(Name = "PART_Viewport3D", Type = typeof(Viewport3D))]
    [TemplatePart(Name = "PART_MainContainer", Type = typeof(ModelVisual3D))]
    public class IFWObject3DControl : Control, IDisposable
    {
        #region Constants

        const double c_pixelToAngleTransformRatio = 0.5;
        const double c_radiansToDegreesCoeff = 57.2957795130823208767981548141052;
        #endregion Constants

        #region Fields

        // Template parts
        Viewport3D m_viewport3D;
        ModelVisual3D m_mainContainer;

        // Object to visualize
        readonly ModelVisual3D m_content3D;

        // Resources from mesh file needed to access materials
        ResourceDictionary m_meshResources;

        // For gesture transforms
        readonly Transform3DGroup m_mainTransform;
        readonly Transform3DGroup m_rotationGroup;
        readonly ScaleTransform3D m_scaleTransform;

        readonly RotateTransform3D m_rotationTransformX;
        readonly RotateTransform3D m_rotationTransformY;
        readonly RotateTransform3D m_rotationTransformZ;

        readonly AxisAngleRotation3D m_rotationX;
        readonly AxisAngleRotation3D m_rotationY;
        readonly AxisAngleRotation3D m_rotationZ;

        bool m_isInternalAnglesUpdateFlag;
        bool m_bIsViewportAnimationRunning;

        DoubleAnimation m_aXAnimation;
        DoubleAnimation m_aYAnimation;
        DoubleAnimation m_aZAnimation;
        DoubleAnimation m_zoomAnimation;
        
        int m_leftAnimationsCounter;
        bool m_bIsViewportResetting;

        Camera m_defaultCamera;
        Camera m_resourceCamera;

        // Model size proportionality coefficient
        double transformCoeff = 1.0;

        #endregion Fields

        #region Dependency Properties

        private static readonly DependencyPropertyKey IsManipulatingPropertyKey =
            DependencyProperty.RegisterReadOnly("IsManipulating", typeof(bool), typeof(IFWObject3DControl),
                                    new FrameworkPropertyMetadata(false,
                                        OnIsManipulatingChanged));

        public static readonly DependencyProperty IsManipulatingProperty = IsManipulatingPropertyKey.DependencyProperty;

        public bool IsManipulating
        {
            get { return (bool)GetValue(IsManipulatingProperty); }
        }

        protected void SetIsManipulating(bool value)
        {
			SetValue(IsManipulatingPropertyKey, value);
        }

        private static void OnIsManipulatingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
			var spinner = (IFWObject3DControl)d;
			var oldIsManipulating = (bool)e.OldValue;
			var newIsManipulating = spinner.IsManipulating;
			spinner.OnIsManipulatingChanged(oldIsManipulating, newIsManipulating);
		}

		protected virtual void OnIsManipulatingChanged(bool oldIsManipulating, bool newIsManipulating)
        {
			RaiseIsManipulatingChangedEvent(oldIsManipulating, newIsManipulating);
		}

        /// <summary>
        /// Gets or sets the Source DependencyProperty.
        /// This dependency property indicates path of 3D model.
        /// </summary>
        /// <remarks>
        /// Property is of type <see cref="System.String"/>.
        /// </remarks>
        public static readonly DependencyProperty SourceProperty = DependencyProperty.Register("Source",
                typeof(string), typeof(IFWObject3DControl),
                new FrameworkPropertyMetadata(null,
                    OnSourceChanged));

        /// <summary>
        /// Source dependency property accessor.
        /// </summary>
        public string Source
        {
             get { return (string)GetValue(SourceProperty); }
             set { SetValue(SourceProperty, value); }
        }

        private static void OnSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWObject3DControl control = (IFWObject3DControl)d;
            var oldValue = (string)e.OldValue;
            string newValue = control.Source;
            control.OnSourceChanged(oldValue, newValue);
        }

        /// <summary>
        /// <see cref="SourceProperty"/> default value property changed handler.
        /// </summary>
        /// <param name="oldSource">Source old value.</param>
        /// <param name="newSource">Source new value.</param>
        protected virtual void OnSourceChanged(string oldSource, string newSource)
        {
            // A new source stops any reset in progress. The failure flag is cleared so a load can
            // set it again. A null or empty source leaves the current content in place.
            StopResetAnimations();

            IsLoadingFailed = false;
            if (!string.IsNullOrEmpty(newSource))
            {
                LoadModel3D(newSource);
            }
        }

        /// <summary>
        /// Gets or sets the IsLoadingFailed dependency property.
        /// This dependency property indicates the loading of 3D model failed or not.
        /// </summary>
        /// <remarks>
        /// Property is of type <see cref="System.Boolean"/>.
        /// </remarks>
        public static readonly DependencyProperty IsLoadingFailedProperty =
            DependencyProperty.Register("IsLoadingFailed",
                                        typeof(bool),
                                        typeof(IFWObject3DControl),
                                        new FrameworkPropertyMetadata(false));

        public bool IsLoadingFailed
        {
            get { return (bool)GetValue(IsLoadingFailedProperty); }
            set { SetValue(IsLoadingFailedProperty, value); }
        }
        /// <summary>
        /// Gets or sets the Model3D DependencyProperty.
        /// This dependency property indicates the 3D model to visualize using path.
        /// </summary>
        /// <remarks>
        /// Property is of type <see cref="System.Windows.Media.Media3D.Visual3D"/>.
        /// </remarks>
        public static readonly DependencyProperty Model3DProperty = DependencyProperty.Register("Model3D",
                typeof(Visual3D), typeof(IFWObject3DControl),
                new FrameworkPropertyMetadata(null,
                    OnModel3DChanged));

        /// <summary>
        /// Model3D dependency property accessor.
        /// </summary>
        public Visual3D Model3D
        {
             get { return (Visual3D)GetValue(Model3DProperty); }
             set { SetValue(Model3DProperty, value); }
        }

        private static void OnModel3DChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWObject3DControl control = (IFWObject3DControl)d;
            var oldValue = (Visual3D)e.OldValue;
            Visual3D newValue = control.Model3D;
            control.OnModel3DChanged(oldValue, newValue);
        }

        /// <summary>
        /// <see cref="Model3DProperty"/> default value property changed handler.
        /// </summary>
        /// <param name="oldModel3D">Model3D old value.</param>
        /// <param name="newModel3D">Model3D new value.</param>
        protected virtual void OnModel3DChanged(Visual3D oldModel3D, Visual3D newModel3D)
        {
        }

        /// <summary>
        /// Gets or sets the IsUsingCameraSpaceTransformations DependencyProperty.
        /// This dependency property indicates the rotations inside shape will be interpreted
        /// in camera space or global space.
        /// </summary>
        /// <remarks>
        /// Property is of type <see cref="System.Boolean"/>.
        /// </remarks>
        public static readonly DependencyProperty IsUsingCameraSpaceTransformationsProperty =
            DependencyProperty.Register("IsUsingCameraSpaceTransformations",
                                        typeof(bool), typeof(IFWObject3DControl),
                                        new FrameworkPropertyMetadata(true, OnIsUsingCameraSpaceTransformationsChanged));

        /// <summary>
        /// IsUsingCameraSpaceTransformations dependency property accessor.
        /// </summary>
        public bool IsUsingCameraSpaceTransformations
        {
            get { return (bool)GetValue(IsUsingCameraSpaceTransformationsProperty); }
            set { SetValue(IsUsingCameraSpaceTransformationsProperty, value); }
        }

        private static void OnIsUsingCameraSpaceTransformationsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWObject3DControl control = (IFWObject3DControl)d;
            var oldIsUsingCameraSpaceTransformations = (bool)e.OldValue;
            bool newIsUsingCameraSpaceTransformations = control.IsUsingCameraSpaceTransformations;
            control.OnIsUsingCameraSpaceTransformationsChanged(oldIsUsingCameraSpaceTransformations, newIsUsingCameraSpaceTransformations);
        }

        /// <summary>
        /// <see cref="IsUsingCameraSpaceTransformationsProperty"/> default value property changed handler.
        /// </summary>
        /// <param name="oldIsUsingCameraSpaceTransformations">IsUsingCameraSpaceTransformations old value.</param>
        /// <param name="newIsUsingCameraSpaceTransformations">IsUsingCameraSpaceTransformations new value.</param>
        protected virtual void OnIsUsingCameraSpaceTransformationsChanged(bool oldIsUsingCameraSpaceTransformations,
                                                                          bool newIsUsingCameraSpaceTransformations)
        {
            // Init m_rotationGroup content to update correctly
            // axis angle rotations when object space transformations are used.
            if (!newIsUsingCameraSpaceTransformations)
            {
                // Switching to object space rebuilds the X, Y, Z axis transforms so the angle
                // properties drive the model directly again.
                InitObjectSpaceRotation();
            }
        }

        /// <summary>
        /// Gets or sets the RotationX DependencyProperty.
        /// This dependency property indicates the 3D model rotation for X-axis.
        /// </summary>
        /// <remarks>
        /// Property is of type <see cref="System.Double"/>.
        /// </remarks>
        public static readonly DependencyProperty RotationXProperty = DependencyProperty.Register("RotationX",
                typeof(double), typeof(IFWObject3DControl),
                new FrameworkPropertyMetadata(0.0,
                    OnRotationXChanged));

        /// <summary>
        /// RotationX dependency property accessor.
        /// </summary>
        public double RotationX
        {
             get { return (double)GetValue(RotationXProperty); }
             set { SetValue(RotationXProperty, value); }
        }

        private static void OnRotationXChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWObject3DControl control = (IFWObject3DControl)d;
            var oldValue = (double)e.OldValue;
            double newValue = control.RotationX;
            control.OnRotationXChanged(oldValue, newValue);
        }

        /// <summary>
        /// <see cref="RotationXProperty"/> default value property changed handler.
        /// </summary>
        /// <param name="oldRotationX">RotationX old value.</param>
        /// <param name="newRotationX">RotationX new value.</param>
        protected virtual void OnRotationXChanged(double oldRotationX, double newRotationX)
        {
            // Update X-axis rotation angle
            m_rotationX.Angle = newRotationX;
            
            // Init m_rotationGroup content to update correctly
            // axis angle rotations when IsUsingCameraSpaceTransformations is true.
            if (IsUsingCameraSpaceTransformations && !m_isInternalAnglesUpdateFlag)
            {
                InitObjectSpaceRotation();
            }

			RaiseRotationXChangedEvent(oldRotationX, newRotationX);
		}

        /// <summary>
        /// Gets or sets the RotationY DependencyProperty.
        /// This dependency property indicates the 3D model rotation for Y-axis.
        /// </summary>
        /// <remarks>
        /// Property is of type <see cref="System.Double"/>.
        /// </remarks>
        public static readonly DependencyProperty RotationYProperty = DependencyProperty.Register("RotationY",
                typeof(double), typeof(IFWObject3DControl),
                new FrameworkPropertyMetadata(0.0,
                    OnRotationYChanged));

        /// <summary>
        /// RotationY dependency property accessor.
        /// </summary>
        public double RotationY
        {
             get { return (double)GetValue(RotationYProperty); }
             set { SetValue(RotationYProperty, value); }
        }

        private static void OnRotationYChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWObject3DControl control = (IFWObject3DControl)d;
            var oldValue = (double)e.OldValue;
            double newValue = control.RotationY;
            control.OnRotationYChanged(oldValue, newValue);
        }

        /// <summary>
        /// <see cref="RotationYProperty"/> default value property changed handler.
        /// </summary>
        /// <param name="oldRotationY">RotationY old value.</param>
        /// <param name="newRotationY">RotationY new value.</param>
        protected virtual void OnRotationYChanged(double oldRotationY, double newRotationY)
        {
            // Update Y-axis rotation angle
            m_rotationY.Angle = newRotationY;

            // Init m_rotationGroup content to update correctly
            // axis angle rotations when IsUsingCameraSpaceTransformations is true.
            if (IsUsingCameraSpaceTransformations && !m_isInternalAnglesUpdateFlag)
            {
                InitObjectSpaceRotation();
            }

			RaiseRotationYChangedEvent(oldRotationY, newRotationY);
		}

        /// <summary>
        /// Gets or sets the RotationZ DependencyProperty.
        /// This dependency property indicates the 3D model rotation for Z-axis.
        /// </summary>
        /// <remarks>
        /// Property is of type <see cref="System.Double"/>.
        /// </remarks>
        public static readonly DependencyProperty RotationZProperty = DependencyProperty.Register("RotationZ",
                typeof(double), typeof(IFWObject3DControl),
                new FrameworkPropertyMetadata(0.0,
                    OnRotationZChanged));

        /// <summary>
        /// RotationZ dependency property accessor.
        /// </summary>
        public double RotationZ
        {
             get { return (double)GetValue(RotationZProperty); }
             set { SetValue(RotationZProperty, value); }
        }

        private static void OnRotationZChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWObject3DControl control = (IFWObject3DControl)d;
            var oldValue = (double)e.OldValue;
            double newValue = control.RotationZ;
            control.OnRotationZChanged(oldValue, newValue);
        }

        /// <summary>
        /// <see cref="RotationZProperty"/> default value property changed handler.
        /// </summary>
        /// <param name="oldRotationZ">RotationZ old value.</param>
        /// <param name="newRotationZ">RotationZ new value.</param>
        protected virtual void OnRotationZChanged(double oldRotationZ, double newRotationZ)
        {
            // Update Z-axis rotation angle
            m_rotationZ.Angle = newRotationZ;

            // Init m_rotationGroup content to update correctly
            // axis angle rotations when IsUsingCameraSpaceTransformations is true.
            if (IsUsingCameraSpaceTransformations && !m_isInternalAnglesUpdateFlag)
            {
                InitObjectSpaceRotation();
            }

			RaiseRotationZChangedEvent(oldRotationZ, newRotationZ);
		}

        /// <summary>
        /// Gets or sets the MinZoom DependencyProperty.
        /// This dependency property indicates the minimum allowed value of the 3D model Zoom.
        /// </summary>
        /// <remarks>
        /// Property is of type <see cref="System.Double"/>.
        /// </remarks>
        public static readonly DependencyProperty MinZoomProperty = DependencyProperty.Register("MinZoom",
                typeof(double), typeof(IFWObject3DControl),
                new FrameworkPropertyMetadata(0.1,
                    OnMinZoomChanged));

        /// <summary>
        /// MinZoom dependency property accessor.
        /// </summary>
        public double MinZoom
        {
             get { return (double)GetValue(MinZoomProperty); }
             set { SetValue(MinZoomProperty, value); }
        }

        private static void OnMinZoomChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWObject3DControl control = (IFWObject3DControl)d;
            var oldValue = (double)e.OldValue;
            double newValue = control.MinZoom;
            control.OnMinZoomChanged(oldValue, newValue);
        }

        /// <summary>
        /// <see cref="MinZoomProperty"/> default value property changed handler.
        /// </summary>
        /// <param name="oldMinZoom">MinZoom old value.</param>
        /// <param name="newMinZoom">MinZoom new value.</param>
        protected virtual void OnMinZoomChanged(double oldMinZoom, double newMinZoom)
        {
        }

        /// <summary>
        /// Gets or sets the MaxZoom DependencyProperty.
        /// This dependency property indicates the maximum allowed value of the 3D model Zoom.
        /// </summary>
        /// <remarks>
        /// Property is of type <see cref="System.Double"/>.
        /// </remarks>
        public static readonly DependencyProperty MaxZoomProperty = DependencyProperty.Register("MaxZoom",
                typeof(double), typeof(IFWObject3DControl),
                new FrameworkPropertyMetadata(5.0,
                    OnMaxZoomChanged));

        /// <summary>
        /// MaxZoom dependency property accessor.
        /// </summary>
        public double MaxZoom
        {
             get { return (double)GetValue(MaxZoomProperty); }
             set { SetValue(MaxZoomProperty, value); }
        }

        private static void OnMaxZoomChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWObject3DControl control = (IFWObject3DControl)d;
            var oldValue = (double)e.OldValue;
            double newValue = control.MaxZoom;
            control.OnMaxZoomChanged(oldValue, newValue);
        }

        /// <summary>
        /// <see cref="MaxZoomProperty"/> default value property changed handler.
        /// </summary>
        /// <param name="oldMaxZoom">MaxZoom old value.</param>
        /// <param name="newMaxZoom">MaxZoom new value.</param>
        protected virtual void OnMaxZoomChanged(double oldMaxZoom, double newMaxZoom)
        {
        }

        /// <summary>
        /// Gets or sets the Zoom DependencyProperty.
        /// This dependency property indicates the zoom for the 3D model.
        /// </summary>
        /// <remarks>
        /// Property is of type <see cref="System.Double"/>.
        /// </remarks>
        public static readonly DependencyProperty ZoomProperty = DependencyProperty.Register("Zoom",
                typeof(double), typeof(IFWObject3DControl),
                new FrameworkPropertyMetadata(1.0,
                    OnZoomChanged));

        /// <summary>
        /// Zoom dependency property accessor.
        /// </summary>
        public double Zoom
        {
             get { return (double)GetValue(ZoomProperty); }
             set { SetValue(ZoomProperty, value); }
        }

        private static void OnZoomChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((IFWObject3DControl)d).OnZoomChanged(e);
        }

        /// <summary>
        /// <see cref="ZoomProperty"/> default value property changed handler.
        /// </summary>
        /// <param name="e">Zoom old and new values.</param>
        protected virtual void OnZoomChanged(DependencyPropertyChangedEventArgs e)
        {
            ScaleXYZ((double)e.NewValue);

            RaiseZoomChangedEvent((double)e.OldValue, (double)e.NewValue);
        }

        /// <summary>
        /// Gets or sets the DefaultRotationX DependencyProperty.
        /// This dependency property indicates the default rotation for X-axis.
        /// </summary>
        /// <remarks>
        /// Property is of type <see cref="System.Double"/>.
        /// </remarks>
        public static readonly DependencyProperty DefaultRotationXProperty = DependencyProperty.Register("DefaultRotationX",
                typeof(double), typeof(IFWObject3DControl),
                new FrameworkPropertyMetadata(0.0,
                    OnDefaultRotationXChanged));

        /// <summary>
        /// DefaultRotationX dependency property accessor.
        /// </summary>
        public double DefaultRotationX
        {
             get { return (double)GetValue(DefaultRotationXProperty); }
             set { SetValue(DefaultRotationXProperty, value); }
        }

        private static void OnDefaultRotationXChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWObject3DControl control = (IFWObject3DControl)d;
            var oldValue = (double)e.OldValue;
            double newValue = control.DefaultRotationX;
            control.OnDefaultRotationXChanged(oldValue, newValue);
        }

        /// <summary>
        /// <see cref="DefaultRotationXProperty"/> default value property changed handler.
        /// </summary>
        /// <param name="oldDefaultRotationX">DefaultRotationX old value.</param>
        /// <param name="newDefaultRotationX">DefaultRotationX new value.</param>
        protected virtual void OnDefaultRotationXChanged(double oldDefaultRotationX, double newDefaultRotationX)
        {
            // Changing a default applies it immediately as the current value, with no animation.
            RotationX = newDefaultRotationX;
        }

        /// <summary>
        /// Gets or sets the DefaultRotationY DependencyProperty.
        /// This dependency property indicates the default rotation for Y-axis.
        /// </summary>
        /// <remarks>
        /// Property is of type <see cref="System.Double"/>.
        /// </remarks>
        public static readonly DependencyProperty DefaultRotationYProperty = DependencyProperty.Register("DefaultRotationY",
                typeof(double), typeof(IFWObject3DControl),
                new FrameworkPropertyMetadata(0.0,
                    OnDefaultRotationYChanged));

        /// <summary>
        /// DefaultRotationY dependency property accessor.
        /// </summary>
        public double DefaultRotationY
        {
             get { return (double)GetValue(DefaultRotationYProperty); }
             set { SetValue(DefaultRotationYProperty, value); }
        }

        private static void OnDefaultRotationYChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWObject3DControl control = (IFWObject3DControl)d;
            var oldValue = (double)e.OldValue;
            double newValue = control.DefaultRotationY;
            control.OnDefaultRotationYChanged(oldValue, newValue);
        }

        /// <summary>
        /// <see cref="DefaultRotationYProperty"/> default value property changed handler.
        /// </summary>
        /// <param name="oldDefaultRotationY">DefaultRotationY old value.</param>
        /// <param name="newDefaultRotationY">DefaultRotationY new value.</param>
        protected virtual void OnDefaultRotationYChanged(double oldDefaultRotationY, double newDefaultRotationY)
        {
            RotationY = newDefaultRotationY;
        }

        /// <summary>
        /// Gets or sets the DefaultRotationZ DependencyProperty.
        /// This dependency property indicates the default rotation for Z-axis.
        /// </summary>
        /// <remarks>
        /// Property is of type <see cref="System.Double"/>.
        /// </remarks>
        public static readonly DependencyProperty DefaultRotationZProperty = DependencyProperty.Register("DefaultRotationZ",
                typeof(double), typeof(IFWObject3DControl),
                new FrameworkPropertyMetadata(0.0,
                    OnDefaultRotationZChanged));

        /// <summary>
        /// DefaultRotationZ dependency property accessor.
        /// </summary>
        public double DefaultRotationZ
        {
             get { return (double)GetValue(DefaultRotationZProperty); }
             set { SetValue(DefaultRotationZProperty, value); }
        }

        private static void OnDefaultRotationZChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWObject3DControl control = (IFWObject3DControl)d;
            var oldValue = (double)e.OldValue;
            double newValue = control.DefaultRotationZ;
            control.OnDefaultRotationZChanged(oldValue, newValue);
        }

        /// <summary>
        /// <see cref="DefaultRotationZProperty"/> default value property changed handler.
        /// </summary>
        /// <param name="oldDefaultRotationZ">DefaultRotationZ old value.</param>
        /// <param name="newDefaultRotationZ">DefaultRotationZ new value.</param>
        protected virtual void OnDefaultRotationZChanged(double oldDefaultRotationZ, double newDefaultRotationZ)
        {
            RotationZ = newDefaultRotationZ;
        }

        /// <summary>
        /// Gets or sets the DefaultZoom DependencyProperty.
        /// This dependency property indicates the default zoom for 3D model.
        /// </summary>
        /// <remarks>
        /// Property is of type <see cref="System.Double"/>.
        /// </remarks>
        public static readonly DependencyProperty DefaultZoomProperty = DependencyProperty.Register("DefaultZoom",
                typeof(double), typeof(IFWObject3DControl),
                new FrameworkPropertyMetadata(1.0,
                    OnDefaultZoomChanged));

        /// <summary>
        /// DefaultZoom dependency property accessor.
        /// </summary>
        public double DefaultZoom
        {
             get { return (double)GetValue(DefaultZoomProperty); }
             set { SetValue(DefaultZoomProperty, value); }
        }

        private static void OnDefaultZoomChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWObject3DControl control = (IFWObject3DControl)d;
            var oldValue = (double)e.OldValue;
            double newValue = control.DefaultZoom;
            control.OnDefaultZoomChanged(oldValue, newValue);
        }

        /// <summary>
        /// <see cref="DefaultZoomProperty"/> default value property changed handler.
        /// </summary>
        /// <param name="oldDefaultZoom">DefaultZoom old value.</param>
        /// <param name="newDefaultZoom">DefaultZoom new value.</param>
        protected virtual void OnDefaultZoomChanged(double oldDefaultZoom, double newDefaultZoom)
        {
            Zoom = newDefaultZoom;
        }

        /// <summary>
        /// [Deprecated]
        /// Gets or sets the ResetAnimationSpeed DependencyProperty.
        /// This dependency property indicates speed of camera reset animation in degrees/second.
        /// </summary>
        /// <remarks>
        /// Property is of type <see cref="System.Double"/>.
        /// </remarks>
        public static readonly DependencyProperty ResetAnimationSpeedProperty =
            DependencyProperty.Register("ResetAnimationSpeed",
                                         typeof(double),
                                         typeof(IFWObject3DControl),
                                         new FrameworkPropertyMetadata(180.0));

        /// <summary>
        /// [Deprecated]
        /// ResetAnimationSpeed dependency property accessor.
        /// </summary>
        [Obsolete("'ResetAnimationSpeed' property is deprecated. You muse use 'AnimationSpeed' property instead.")]
        public double ResetAnimationSpeed
        {
            get { return AnimationSpeed; }
            set { AnimationSpeed = value; }
        }

        /// <summary>
        /// Gets or sets the AnimationSpeed DependencyProperty.
        /// This dependency property indicates speed of camera reset and camera preset animations in degrees/second.
        /// </summary>
        /// <remarks>
        /// Property is of type <see cref="System.Double"/>.
        /// </remarks>
        public static readonly DependencyProperty AnimationSpeedProperty =
            DependencyProperty.Register("AnimationSpeed",
                                         typeof(double),
                                         typeof(IFWObject3DControl),
                                         new FrameworkPropertyMetadata(180.0));
        
        /// <summary>
        /// AnimationSpeed dependency property accessor.
        /// </summary>
        public double AnimationSpeed
        {
            get { return (double)GetValue(AnimationSpeedProperty); }
            set { SetValue(AnimationSpeedProperty, value); }
        }

        /// <summary>
        /// Gets or sets the IsRotationXEnabled DependencyProperty.
        /// This dependency property indicates the rotation around
        /// X-axis is enabled or not.
        /// </summary>
        /// <remarks>
        /// Property is of type <see cref="System.Boolean"/>.
        /// </remarks>
        public static readonly DependencyProperty IsRotationXEnabledProperty =
            DependencyProperty.Register("IsRotationXEnabled",
                                         typeof(bool),
                                         typeof(IFWObject3DControl),
                                         new FrameworkPropertyMetadata(true));

        /// <summary>
        /// IsRotationXEnabled dependency property accessor.
        /// </summary>
        public bool IsRotationXEnabled
        {
            get { return (bool)GetValue(IsRotationXEnabledProperty); }
            set { SetValue(IsRotationXEnabledProperty, value); }
        }

        /// <summary>
        /// Gets or sets the IsRotationYEnabled DependencyProperty.
        /// This dependency property indicates the rotation around
        /// Y-axis is enabled or not.
        /// </summary>
        /// <remarks>
        /// Property is of type <see cref="System.Boolean"/>.
        /// </remarks>
        public static readonly DependencyProperty IsRotationYEnabledProperty =
            DependencyProperty.Register("IsRotationYEnabled",
                                        typeof(bool),
                                        typeof(IFWObject3DControl),
                                        new FrameworkPropertyMetadata(true));

        /// <summary>
        /// IsRotationYEnabled dependency property accessor.
        /// </summary>
        public bool IsRotationYEnabled
        {
            get { return (bool)GetValue(IsRotationYEnabledProperty); }
            set { SetValue(IsRotationYEnabledProperty, value); }
        }

        /// <summary>
        /// Gets or sets the IsRotationZEnabled DependencyProperty.
        /// This dependency property indicates the rotation around
        /// Z-axis is enabled or not.
        /// </summary>
        /// <remarks>
        /// Property is of type <see cref="System.Boolean"/>.
        /// </remarks>
        public static readonly DependencyProperty IsRotationZEnabledProperty =
            DependencyProperty.Register("IsRotationZEnabled",
                                        typeof(bool),
                                        typeof(IFWObject3DControl),
                                        new FrameworkPropertyMetadata(true));

        /// <summary>
        /// IsRotationZEnabled dependency property accessor.
        /// </summary>
        public bool IsRotationZEnabled
        {
            get { return (bool)GetValue(IsRotationZEnabledProperty); }
            set { SetValue(IsRotationZEnabledProperty, value); }
        }

        /// <summary>
        /// Gets or sets the IsZoomEnabled DependencyProperty.
        /// This dependency property indicates the 3D model can be zoomed or not.
        /// </summary>
        /// <remarks>
        /// Property is of type <see cref="System.Boolean"/>.
        /// </remarks>
        public static readonly DependencyProperty IsZoomEnabledProperty =
           DependencyProperty.Register("IsZoomEnabled",
                                       typeof(bool),
                                       typeof(IFWObject3DControl),
                                       new FrameworkPropertyMetadata(true));

        /// <summary>
        /// IsZoomEnabled dependency property accessor.
        /// </summary>
        [Category("IFWObject3DControl Properties")]
        [Description("Gets or sets the IsZoomEnabled property. This dependency property indicates the 3D model can be zoomed or not.")]
        public bool IsZoomEnabled
        {
            get { return (bool)GetValue(IsZoomEnabledProperty); }
            set { SetValue(IsZoomEnabledProperty, value); }
        }

        /// <summary>
        /// Gets or sets the IsLightEnabled DependencyProperty.
        /// This dependency property indicates the lights are enabled or not.
        /// </summary>
        /// <remarks>
        /// Property is of type <see cref="System.Boolean"/>.
        /// </remarks>
        public static readonly DependencyProperty IsLightEnabledProperty =
            DependencyProperty.Register("IsLightEnabled",
                                        typeof(bool),
                                        typeof(IFWObject3DControl),
                                        new FrameworkPropertyMetadata(false, OnIsLightEnabledChanged));

        private static void OnIsLightEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((IFWObject3DControl)d).EnableLights((bool)e.NewValue);
        }

        /// <summary>
        /// IsLightEnabled dependency property accessor.
        /// </summary>
        [Description("Gets or sets the IsLightEnabled property. This dependency property indicates the lights are enabled or not.")]
        [Category("IFWObject3DControl Properties")]
        public bool IsLightEnabled
        {
            get { return (bool)GetValue(IsLightEnabledProperty); }
            set { SetValue(IsLightEnabledProperty, value); }
        }

        /// <summary>
        /// Gets or sets the IsCameraEnabled DependencyProperty.
        /// This dependency property indicates the cameras are enabled or not.
        /// </summary>
        /// <remarks>
        /// Property is of type <see cref="System.Boolean"/>.
        /// </remarks>
        public static readonly DependencyProperty IsCameraEnabledProperty =
            DependencyProperty.Register("IsCameraEnabled",
                                        typeof(bool),
                                        typeof(IFWObject3DControl),
                                        new FrameworkPropertyMetadata(false, OnIsCameraEnabledChanged));

        private static void OnIsCameraEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((IFWObject3DControl)d).EnableCameras((bool)e.NewValue);
        }

        /// <summary>
        /// IsCameraEnabled dependency property accessor.
        /// </summary>
        [Description("Gets or sets the IsCameraEnabled property. This dependency property indicates the cameras are enabled or not.")]
        [Category("IFWObject3DControl Properties")]
        public bool IsCameraEnabled
        {
            get { return (bool)GetValue(IsCameraEnabledProperty); }
            set { SetValue(IsCameraEnabledProperty, value); }
        }


        #endregion Dependency Properties

        #region Events
		/// <summary>
		/// AddRotationXChanged routed event.
		/// </summary>
		public static readonly RoutedEvent RotationXChangedEvent = EventManager.RegisterRoutedEvent("RotationXChanged", RoutingStrategy.Bubble,
			typeof(EventHandler<IFWGenericRoutedEventArgs<double, double>>), typeof(IFWObject3DControl));

		/// <summary>
		/// Occurs when an <see cref="RotationXChanged"/> occurs.
		/// </summary>
		public event EventHandler<IFWGenericRoutedEventArgs<double, double>> RotationXChanged
		{
			add { AddHandler(RotationXChangedEvent, value); }
			remove { RemoveHandler(RotationXChangedEvent, value); }
		}

		/// <summary>
		/// Adds a handler for the <see cref="IFWObject3DControl.RotationXChanged"/> attached event on an <see cref="DependencyObject"/>.
		/// </summary>
		/// <param name="element">The element where this listener will be added.</param>
		/// <param name="handler">
		/// An <see cref="EventHandler{IFWGenericRoutedEventArgs{T1,T2}}"/>
		/// that will handle events of this type.
		/// </param>
		public static void AddRotationXChangedHandler(DependencyObject element, EventHandler<IFWGenericRoutedEventArgs<double, double>> handler)
		{
			IFWRoutedEventHelper.AddHandler(element, RotationXChangedEvent, handler);
		}

		/// <summary>
		/// Removes a handler for the <see cref="IFWObject3DControl.RotationXChanged"/> attached event on an <see cref="DependencyObject"/>.
		/// </summary>
		/// <param name="element">The element where the listener will be removed.</param>
		/// <param name="handler">
		/// The handler that will be removed.
		/// </param>
		public static void RemoveRotationXChangedHandler(DependencyObject element, EventHandler<IFWGenericRoutedEventArgs<double, double>> handler)
		{
			IFWRoutedEventHelper.RemoveHandler(element, RotationXChangedEvent, handler);
		}

		/// <summary>
		/// Promotes the <see cref="RotationXChanged"/> routed event
		/// from a source object.
		/// </summary>
		/// <remarks>
		/// The event is promoted and routed with the <see cref="RoutingStrategy.Bubble"/> routing strategy.
		/// </remarks>
		/// <param name="refOldValue">The first argument of the routed event to be launched.</param>
		/// <param name="refNewValue">The second argument of the routed event to be launched.</param>
		/// <returns>Promoted event.</returns>
		protected IFWGenericRoutedEventArgs<double, double> RaiseRotationXChangedEvent(double refOldValue, double refNewValue)
		{
			return RaiseRotationXChangedEvent(this, refOldValue, refNewValue);
		}

		/// <summary>
		/// Promotes the <see cref="RotationXChanged"/> routed event
		/// from a source object.
		/// </summary>
		/// <remarks>
		/// The event is promoted and routed with the <see cref="RoutingStrategy.Bubble"/> routing strategy.
		/// </remarks>
		/// <param name="target">The element where the event handler will be called.</param>
		/// <param name="refOldValue">The first argument of the routed event to be launched.</param>
		/// <param name="refNewValue">The second argument of the routed event to be launched.</param>
		/// <returns>Promoted event.</returns>
		internal static IFWGenericRoutedEventArgs<double, double> RaiseRotationXChangedEvent(DependencyObject target, double refOldValue, double refNewValue)
		{
			if (target == null)
			{
				return null;
			}

			IFWGenericRoutedEventArgs<double, double> eventArg = new IFWGenericRoutedEventArgs<double, double>(refOldValue, refNewValue)
			{
				RoutedEvent = RotationXChangedEvent
			};

			IFWRoutedEventHelper.RaiseEvent(target, eventArg);

			return eventArg;
		}
		/// <summary>
		/// AddRotationYChanged routed event.
		/// </summary>
		public static readonly RoutedEvent RotationYChangedEvent = EventManager.RegisterRoutedEvent("RotationYChanged", RoutingStrategy.Bubble,
			typeof(EventHandler<IFWGenericRoutedEventArgs<double, double>>), typeof(IFWObject3DControl));

		/// <summary>
		/// Occurs when an <see cref="RotationYChanged"/> occurs.
		/// </summary>
		public event EventHandler<IFWGenericRoutedEventArgs<double, double>> RotationYChanged
		{
			add { AddHandler(RotationYChangedEvent, value); }
			remove { RemoveHandler(RotationYChangedEvent, value); }
		}

		/// <summary>
		/// Adds a handler for the <see cref="IFWObject3DControl.RotationYChanged"/> attached event on an <see cref="DependencyObject"/>.
		/// </summary>
		/// <param name="element">The element where this listener will be added.</param>
		/// <param name="handler">
		/// An <see cref="EventHandler{IFWGenericRoutedEventArgs{T1,T2}}"/>
		/// that will handle events of this type.
		/// </param>
		public static void AddRotationYChangedHandler(DependencyObject element, EventHandler<IFWGenericRoutedEventArgs<double, double>> handler)
		{
			IFWRoutedEventHelper.AddHandler(element, RotationYChangedEvent, handler);
		}

		/// <summary>
		/// Removes a handler for the <see cref="IFWObject3DControl.RotationYChanged"/> attached event on an <see cref="DependencyObject"/>.
		/// </summary>
		/// <param name="element">The element where the listener will be removed.</param>
		/// <param name="handler">
		/// The handler that will be removed.
		/// </param>
		public static void RemoveRotationYChangedHandler(DependencyObject element, EventHandler<IFWGenericRoutedEventArgs<double, double>> handler)
		{
			IFWRoutedEventHelper.RemoveHandler(element, RotationYChangedEvent, handler);
		}

		/// <summary>
		/// Promotes the <see cref="RotationYChanged"/> routed event
		/// from a source object.
		/// </summary>
		/// <remarks>
		/// The event is promoted and routed with the <see cref="RoutingStrategy.Bubble"/> routing strategy.
		/// </remarks>
		/// <param name="refOldValue">The first argument of the routed event to be launched.</param>
		/// <param name="refNewValue">The second argument of the routed event to be launched.</param>
		/// <returns>Promoted event.</returns>
		protected IFWGenericRoutedEventArgs<double, double> RaiseRotationYChangedEvent(double refOldValue, double refNewValue)
		{
			return RaiseRotationYChangedEvent(this, refOldValue, refNewValue);
		}

		/// <summary>
		/// Promotes the <see cref="RotationYChanged"/> routed event
		/// from a source object.
		/// </summary>
		/// <remarks>
		/// The event is promoted and routed with the <see cref="RoutingStrategy.Bubble"/> routing strategy.
		/// </remarks>
		/// <param name="target">The element where the event handler will be called.</param>
		/// <param name="refOldValue">The first argument of the routed event to be launched.</param>
		/// <param name="refNewValue">The second argument of the routed event to be launched.</param>
		/// <returns>Promoted event.</returns>
		internal static IFWGenericRoutedEventArgs<double, double> RaiseRotationYChangedEvent(DependencyObject target, double refOldValue, double refNewValue)
		{
			if (target == null)
			{
				return null;
			}

			IFWGenericRoutedEventArgs<double, double> eventArg = new IFWGenericRoutedEventArgs<double, double>(refOldValue, refNewValue)
			{
				RoutedEvent = RotationYChangedEvent
			};

			IFWRoutedEventHelper.RaiseEvent(target, eventArg);

			return eventArg;
		}
		/// <summary>
		/// AddRotationZChanged routed event.
		/// </summary>
		public static readonly RoutedEvent RotationZChangedEvent = EventManager.RegisterRoutedEvent("RotationZChanged", RoutingStrategy.Bubble,
			typeof(EventHandler<IFWGenericRoutedEventArgs<double, double>>), typeof(IFWObject3DControl));

		/// <summary>
		/// Occurs when an <see cref="RotationZChanged"/> occurs.
		/// </summary>
		public event EventHandler<IFWGenericRoutedEventArgs<double, double>> RotationZChanged
		{
			add { AddHandler(RotationZChangedEvent, value); }
			remove { RemoveHandler(RotationZChangedEvent, value); }
		}

		/// <summary>
		/// Adds a handler for the <see cref="IFWObject3DControl.RotationZChanged"/> attached event on an <see cref="DependencyObject"/>.
		/// </summary>
		/// <param name="element">The element where this listener will be added.</param>
		/// <param name="handler">
		/// An <see cref="EventHandler{IFWGenericRoutedEventArgs{T1,T2}}"/>
		/// that will handle events of this type.
		/// </param>
		public static void AddRotationZChangedHandler(DependencyObject element, EventHandler<IFWGenericRoutedEventArgs<double, double>> handler)
		{
			IFWRoutedEventHelper.AddHandler(element, RotationZChangedEvent, handler);
		}

		/// <summary>
		/// Removes a handler for the <see cref="IFWObject3DControl.RotationZChanged"/> attached event on an <see cref="DependencyObject"/>.
		/// </summary>
		/// <param name="element">The element where the listener will be removed.</param>
		/// <param name="handler">
		/// The handler that will be removed.
		/// </param>
		public static void RemoveRotationZChangedHandler(DependencyObject element, EventHandler<IFWGenericRoutedEventArgs<double, double>> handler)
		{
			IFWRoutedEventHelper.RemoveHandler(element, RotationZChangedEvent, handler);
		}

		/// <summary>
		/// Promotes the <see cref="RotationZChanged"/> routed event
		/// from a source object.
		/// </summary>
		/// <remarks>
		/// The event is promoted and routed with the <see cref="RoutingStrategy.Bubble"/> routing strategy.
		/// </remarks>
		/// <param name="refOldValue">The first argument of the routed event to be launched.</param>
		/// <param name="refNewValue">The second argument of the routed event to be launched.</param>
		/// <returns>Promoted event.</returns>
		protected IFWGenericRoutedEventArgs<double, double> RaiseRotationZChangedEvent(double refOldValue, double refNewValue)
		{
			return RaiseRotationZChangedEvent(this, refOldValue, refNewValue);
		}

		/// <summary>
		/// Promotes the <see cref="RotationZChanged"/> routed event
		/// from a source object.
		/// </summary>
		/// <remarks>
		/// The event is promoted and routed with the <see cref="RoutingStrategy.Bubble"/> routing strategy.
		/// </remarks>
		/// <param name="target">The element where the event handler will be called.</param>
		/// <param name="refOldValue">The first argument of the routed event to be launched.</param>
		/// <param name="refNewValue">The second argument of the routed event to be launched.</param>
		/// <returns>Promoted event.</returns>
		internal static IFWGenericRoutedEventArgs<double, double> RaiseRotationZChangedEvent(DependencyObject target, double refOldValue, double refNewValue)
		{
			if (target == null)
			{
				return null;
			}

			IFWGenericRoutedEventArgs<double, double> eventArg = new IFWGenericRoutedEventArgs<double, double>(refOldValue, refNewValue)
			{
				RoutedEvent = RotationZChangedEvent
			};

			IFWRoutedEventHelper.RaiseEvent(target, eventArg);

			return eventArg;
		}
		/// <summary>
		/// AddZoomChanged routed event.
		/// </summary>
		public static readonly RoutedEvent ZoomChangedEvent = EventManager.RegisterRoutedEvent("ZoomChanged", RoutingStrategy.Bubble,
			typeof(EventHandler<IFWGenericRoutedEventArgs<double, double>>), typeof(IFWObject3DControl));

		/// <summary>
		/// Occurs when an <see cref="ZoomChanged"/> occurs.
		/// </summary>
		public event EventHandler<IFWGenericRoutedEventArgs<double, double>> ZoomChanged
		{
			add { AddHandler(ZoomChangedEvent, value); }
			remove { RemoveHandler(ZoomChangedEvent, value); }
		}

		/// <summary>
		/// Adds a handler for the <see cref="IFWObject3DControl.ZoomChanged"/> attached event on an <see cref="DependencyObject"/>.
		/// </summary>
		/// <param name="element">The element where this listener will be added.</param>
		/// <param name="handler">
		/// An <see cref="EventHandler{IFWGenericRoutedEventArgs{T1,T2}}"/>
		/// that will handle events of this type.
		/// </param>
		public static void AddZoomChangedHandler(DependencyObject element, EventHandler<IFWGenericRoutedEventArgs<double, double>> handler)
		{
			IFWRoutedEventHelper.AddHandler(element, ZoomChangedEvent, handler);
		}

		/// <summary>
		/// Removes a handler for the <see cref="IFWObject3DControl.ZoomChanged"/> attached event on an <see cref="DependencyObject"/>.
		/// </summary>
		/// <param name="element">The element where the listener will be removed.</param>
		/// <param name="handler">
		/// The handler that will be removed.
		/// </param>
		public static void RemoveZoomChangedHandler(DependencyObject element, EventHandler<IFWGenericRoutedEventArgs<double, double>> handler)
		{
			IFWRoutedEventHelper.RemoveHandler(element, ZoomChangedEvent, handler);
		}

		/// <summary>
		/// Promotes the <see cref="ZoomChanged"/> routed event
		/// from a source object.
		/// </summary>
		/// <remarks>
		/// The event is promoted and routed with the <see cref="RoutingStrategy.Bubble"/> routing strategy.
		/// </remarks>
		/// <param name="refOldValue">The first argument of the routed event to be launched.</param>
		/// <param name="refNewValue">The second argument of the routed event to be launched.</param>
		/// <returns>Promoted event.</returns>
		protected IFWGenericRoutedEventArgs<double, double> RaiseZoomChangedEvent(double refOldValue, double refNewValue)
		{
			return RaiseZoomChangedEvent(this, refOldValue, refNewValue);
		}

		/// <summary>
		/// Promotes the <see cref="ZoomChanged"/> routed event
		/// from a source object.
		/// </summary>
		/// <remarks>
		/// The event is promoted and routed with the <see cref="RoutingStrategy.Bubble"/> routing strategy.
		/// </remarks>
		/// <param name="target">The element where the event handler will be called.</param>
		/// <param name="refOldValue">The first argument of the routed event to be launched.</param>
		/// <param name="refNewValue">The second argument of the routed event to be launched.</param>
		/// <returns>Promoted event.</returns>
		internal static IFWGenericRoutedEventArgs<double, double> RaiseZoomChangedEvent(DependencyObject target, double refOldValue, double refNewValue)
		{
			if (target == null)
			{
				return null;
			}

			IFWGenericRoutedEventArgs<double, double> eventArg = new IFWGenericRoutedEventArgs<double, double>(refOldValue, refNewValue)
			{
				RoutedEvent = ZoomChangedEvent
			};

			IFWRoutedEventHelper.RaiseEvent(target, eventArg);

			return eventArg;
		}
        /// <summary>
        /// AddCameraResetted routed event.
        /// </summary>
        public static readonly RoutedEvent CameraResettedEvent = EventManager.RegisterRoutedEvent("CameraResetted", RoutingStrategy.Bubble,
            typeof(RoutedEventHandler), typeof(IFWObject3DControl));

        /// <summary>
        /// Occurs when an <see cref="CameraResetted"/> occurs.
        /// </summary>
        public event RoutedEventHandler CameraResetted
        {
            add { AddHandler(CameraResettedEvent, value); }
            remove { RemoveHandler(CameraResettedEvent, value); }
        }

        /// <summary>
        /// Promotes the <see cref="CameraResetted"/> routed event
        /// from a source object.
        /// </summary>
        /// <remarks>
        /// The event is promoted and routed with the <see cref="RoutingStrategy.Bubble"/> routing strategy.
        /// </remarks>
        /// <returns>Promoted event.</returns>
        protected RoutedEventArgs RaiseCameraResettedEvent()
        {
            return RaiseCameraResettedEvent(this);
        }

        /// <summary>
        /// Promotes the <see cref="CameraResetted"/> routed event
        /// from a source object.
        /// </summary>
        /// <remarks>
        /// The event is promoted and routed with the <see cref="RoutingStrategy.Bubble"/> routing strategy.
        /// </remarks>
        /// <param name="target">The element where the event handler will be called.</param>
        /// <returns>Promoted event.</returns>
        internal static RoutedEventArgs RaiseCameraResettedEvent(DependencyObject target)
        {
            if (target == null)
            {
                return null;
            }

            RoutedEventArgs eventArg = new RoutedEventArgs()
            {
                RoutedEvent = CameraResettedEvent
            };

            IFWRoutedEventHelper.RaiseEvent(target, eventArg);

            return eventArg;
        }
		/// <summary>
		/// AddCameraViewportChanged routed event.
		/// </summary>
		public static readonly RoutedEvent CameraViewportChangedEvent = EventManager.RegisterRoutedEvent("CameraViewportChanged", RoutingStrategy.Bubble,
			typeof(IFWCameraViewportChangedRoutedEventHandler), typeof(IFWObject3DControl));

		/// <summary>
		/// Occurs when an <see cref="CameraViewportChanged"/> occurs.
		/// </summary>
		public event IFWCameraViewportChangedRoutedEventHandler CameraViewportChanged
		{
			add { AddHandler(CameraViewportChangedEvent, value); }
			remove { RemoveHandler(CameraViewportChangedEvent, value); }
		}

		/// <summary>
		/// Promotes the <see cref="CameraViewportChanged"/> routed event
		/// from a source object.
		/// </summary>
		/// <remarks>
		/// The event is promoted and routed with the <see cref="RoutingStrategy.Bubble"/> routing strategy.
		/// </remarks>
        /// <param name="dX">The X-value of the camera rotation.</param>
        /// <param name="dY">The Y-value of the camera rotation.</param>
        /// <param name="dZ">The Z-value of the camera rotation.</param>
        /// <param name="dZoom">The Zoom value of the camera zoom.</param>
		/// <returns>Promoted event.</returns>
		protected IFWCameraViewportChangedRoutedEventArgs RaiseCameraViewportChangedEvent(double dX, double dY, double dZ, double dZoom)
        {
            return RaiseCameraViewportChangedEvent(this, dX, dY, dZ, dZoom);
        }

		/// <summary>
		/// Promotes the <see cref="CameraViewportChanged"/> routed event
		/// from a source object.
		/// </summary>
		/// <remarks>
		/// The event is promoted and routed with the <see cref="RoutingStrategy.Bubble"/> routing strategy.
		/// </remarks>
		/// <param name="target">The element where the event handler will be called.</param>
        /// <param name="dX">The X-value of the camera rotation.</param>
        /// <param name="dY">The Y-value of the camera rotation.</param>
        /// <param name="dZ">The Z-value of the camera rotation.</param>
        /// <param name="dZoom">The Zoom value of the camera zoom.</param>
		/// <returns>Promoted event.</returns>
		internal static IFWCameraViewportChangedRoutedEventArgs RaiseCameraViewportChangedEvent(DependencyObject target, double dX, double dY,
                                                                                                double dZ, double dZoom)
        {
            if (target == null)
            {
                return null;
            }

            IFWCameraViewportChangedRoutedEventArgs eventArg = new IFWCameraViewportChangedRoutedEventArgs(CameraViewportChangedEvent, dX, dY, dZ, dZoom);

            IFWRoutedEventHelper.RaiseEvent(target, eventArg);

            return eventArg;
        }
		/// <summary>
		/// AddIsManipulatingChanged routed event.
		/// </summary>
		public static readonly RoutedEvent IsManipulatingChangedEvent = EventManager.RegisterRoutedEvent("IsManipulatingChanged", RoutingStrategy.Bubble,
			typeof(IFWGenericRoutedEventHandler<bool,bool>), typeof(IFWObject3DControl));

		/// <summary>
		/// Occurs when an <see cref="IsManipulatingChanged"/> occurs.
		/// </summary>
		public event IFWGenericRoutedEventHandler<bool, bool> IsManipulatingChanged
		{
			add { AddHandler(IsManipulatingChangedEvent, value); }
			remove { RemoveHandler(IsManipulatingChangedEvent, value); }
		}

		/// <summary>
		/// Promotes the <see cref="IsManipulatingChanged"/> routed event
		/// from a source object.
		/// </summary>
		/// <remarks>
		/// The event is promoted and routed with the <see cref="RoutingStrategy.Bubble"/> routing strategy.
		/// </remarks>
		/// <param name="arg">The first argument of the routed event to be launched.</param>
		/// <param name="arg2">The second argument of the routed event to be launched.</param>
		/// <returns>Promoted event.</returns>
		protected IFWGenericRoutedEventArgs<bool, bool> RaiseIsManipulatingChangedEvent(bool arg, bool arg2)
		{
			return RaiseIsManipulatingChangedEvent(this, arg, arg2);
		}

		/// <summary>
		/// Promotes the <see cref="IsManipulatingChanged"/> routed event
		/// from a source object.
		/// </summary>
		/// <remarks>
		/// The event is promoted and routed with the <see cref="RoutingStrategy.Bubble"/> routing strategy.
		/// </remarks>
		/// <param name="target">The element where the event handler will be called.</param>
		/// <param name="arg">The first argument of the routed event to be launched.</param>
		/// <param name="arg2">The second argument of the routed event to be launched.</param>
		/// <returns>Promoted event.</returns>
		internal static IFWGenericRoutedEventArgs<bool, bool> RaiseIsManipulatingChangedEvent(DependencyObject target, bool arg, bool arg2)
		{
			if (target == null)
			{
				return null;
			}

			IFWGenericRoutedEventArgs<bool, bool> eventArg = new IFWGenericRoutedEventArgs<bool, bool>(arg, arg2)
			{
				RoutedEvent = IsManipulatingChangedEvent
			};

			IFWRoutedEventHelper.RaiseEvent(target, eventArg);

			return eventArg;
		}

        #endregion


        static IFWObject3DControl()
        {
            // Initialize the routed commands
            ResetCameraCommand = new RoutedUICommand("ResetCameraCommand", "ResetCameraCommand", typeof(IFWObject3DControl));
            // Initialize the style dependency property
            DefaultStyleKeyProperty.OverrideMetadata(typeof(IFWObject3DControl),
                                                     new FrameworkPropertyMetadata(typeof(IFWObject3DControl)));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="IFWObject3DControl"/> class.
        /// </summary>
        public IFWObject3DControl()
        {
            m_mainTransform = new Transform3DGroup();
            m_rotationGroup = new Transform3DGroup();
            // Order matters: rotation is applied before scale within the main transform, and the
            // scale transform is appended after it below.
            m_mainTransform.Children.Add(m_rotationGroup);

            m_rotationTransformX = new RotateTransform3D();
            m_rotationX = new AxisAngleRotation3D(new Vector3D(1, 0, 0), 0);
            m_rotationTransformX.Rotation = m_rotationX;

            m_rotationTransformY = new RotateTransform3D();
            m_rotationY = new AxisAngleRotation3D(new Vector3D(0, 1, 0), 0);
            m_rotationTransformY.Rotation = m_rotationY;

            m_rotationTransformZ = new RotateTransform3D();
            m_rotationZ = new AxisAngleRotation3D(new Vector3D(0, 0, 1), 0);
            m_rotationTransformZ.Rotation = m_rotationZ;

            m_scaleTransform = new ScaleTransform3D();
            m_mainTransform.Children.Add(m_scaleTransform);

            m_content3D = new ModelVisual3D();

            // Bind Command to Command Source
            CommandBinding cbTranslate = new CommandBinding(MultitouchGestureCommands.Translate,
                                                            ExecuteTranslateGestureCommand);
            CommandBinding cbRotate = new CommandBinding(MultitouchGestureCommands.Rotate,
                                                         ExecuteRotateGestureCommand);
            CommandBinding cbScale = new CommandBinding(MultitouchGestureCommands.Scale,
                                                        ExecuteScaleGestureCommand);

            CommandBindings.Add(cbTranslate);
            CommandBindings.Add(cbRotate);
            CommandBindings.Add(cbScale);

            // ResetCamera Command
            CommandBinding cbResetCamera = new CommandBinding(ResetCameraCommand, ExecuteResetCamera);
            CommandBindings.Add(cbResetCamera);
        }

        #region Properties

        #region Commands

        public static RoutedUICommand ResetCameraCommand;

        #endregion Commands

        #endregion Properties

        #region Overriden Methods

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Reset m_content3D before setting another m_mainContainer
            if (m_mainContainer != null && m_content3D != null)
            {
                // The shared transform and content are detached from a container left by a
                // previous template before the new template parts are taken.
                m_mainContainer.Transform = null;
                if (m_mainContainer.Children.Contains(m_content3D))
                {
                    m_mainContainer.Children.Remove(m_content3D);
                }
            }
            
            // Reset viewport content
            if (m_content3D != null && m_content3D.Children.Contains(Model3D))
            {
                m_content3D.Children.Remove(Model3D);
            }

            m_viewport3D = (Viewport3D)GetTemplateChild("PART_Viewport3D");

            MergeResources();

            m_mainContainer = (ModelVisual3D)GetTemplateChild("PART_MainContainer");

            // Lights present in the template are recorded before any file content is added, so
            // EnableLights can tell template lights from file lights. Repeated template
            // applications add them to the list again.
            SaveDefaultLights(m_viewport3D);

            if (m_mainContainer != null)
            {
                m_mainContainer.Transform = m_mainTransform;
                if (m_content3D != null)
                {
                    m_mainContainer.Children.Add(m_content3D);
                }
            }

            if (Model3D != null && m_content3D != null)
            {
                m_content3D.Children.Add(Model3D);
            }

            // When we create viewport3D in the app (not with xaml), the lights are not added automatically
            // With this, if we hide a light (for example), it becomes visible again.
            EnableCameras(IsCameraEnabled);
            EnableLights(IsLightEnabled);

            InitializeCameraParameters();

            if (!string.IsNullOrEmpty(Source) && !IsLoadingFailed)
            {
                // Fitting is deferred to Background priority so the viewport has its layout size.
                // Calling it here directly would see zero or NaN sizes and use a ratio of 1.
                this.Dispatcher.BeginInvoke(new Action(AdaptMeshSize), DispatcherPriority.Background);
            }
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            // IsManipulating follows touch or mouse capture, so it is true from press until
            // release.
            if (e.Property.Name == "AreAnyTouchesCaptured" || e.Property.Name == "IsMouseCaptured")
            {
                if (AreAnyTouchesCaptured || IsMouseCaptured)
                    SetIsManipulating(true);
                else
                    SetIsManipulating(false);
             }
        }

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);
            if (e.ChangedButton == MouseButton.Left &&
                e.LeftButton == MouseButtonState.Pressed &&
                 IFWInputHelpers.MouseEventIsNotATouch(e))
                CaptureMouse();
            // Mouse events are marked handled in every case so they do not bubble to parents while
            // over the control.
            e.Handled = true;
        }

        protected override void OnGotMouseCapture(MouseEventArgs e)
        {
            base.OnGotMouseCapture(e);
            if (e.LeftButton == MouseButtonState.Pressed &&
                IFWInputHelpers.MouseEventIsNotATouch(e))
                MultitouchGestureManager.ProcessTouchDown(this, e.Device);
            e.Handled = true;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            if (IsMouseCaptured &&
                e.LeftButton == MouseButtonState.Pressed &&
                IFWInputHelpers.MouseEventIsNotATouch(e))
                MultitouchGestureManager.ProcessTouchMove(this, e.Device);
            e.Handled = true;
        }

        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);
            if (e.ChangedButton == MouseButton.Left &&
                e.LeftButton == MouseButtonState.Released &&
                IFWInputHelpers.MouseEventIsNotATouch(e))
                ReleaseMouseCapture();
            e.Handled = true;
        }

        protected override void OnLostMouseCapture(MouseEventArgs e)
        {
            // This runs before the base call so the gesture manager ends the contact that
            // OnGotMouseCapture started.
            if (IFWInputHelpers.MouseEventIsNotATouch(e))
                MultitouchGestureManager.ProcessTouchUp(this, e.Device);
            base.OnLostMouseCapture(e);
            e.Handled = true;
        }

        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            base.OnMouseWheel(e);
            if (!IsZoomEnabled)
            {
                e.Handled = true;
                return;
            }
            // A wheel step is a short manipulation. IsManipulating goes true and back to false
            // around the zoom change, so both transitions are raised.
            SetIsManipulating(true);
            double v = Zoom;
            if (e.Delta > 0)
            {
                // Each wheel notch changes zoom by 0.05 whatever the size of Delta, and the result
                // is kept within MinZoom and MaxZoom.
                v += 0.05;
            }
            else
            {
                v -= 0.05;
            }
            // A running reset animation would otherwise override the new local value.
            StopResetAnimations();
            Zoom = ClampValue(v, MinZoom, MaxZoom);
            e.Handled = true;
            SetIsManipulating(false);
        }
        
        #endregion Overriden Methods

        #region Event Handlers

        private void ExecuteTranslateGestureCommand(object source, ExecutedRoutedEventArgs e)
        {
            MultitouchGestureEventArgs eventArgs = e.Parameter as MultitouchGestureEventArgs;

            if (eventArgs != null && eventArgs.EventType == MultitouchGestureEventType.Move &&
                eventArgs.HasMatrix2D())
            {
                // A disabled axis zeroes the translation that drives it: horizontal drag feeds the
                // Y rotation and vertical drag the X rotation.
                double dx = IsRotationYEnabled ? eventArgs.AffineTransformation2D.fTx : 0;
                double dy = IsRotationXEnabled ? eventArgs.AffineTransformation2D.fTy : 0;
                RotateXY(dx, dy);
            }
        }

        private void ExecuteRotateGestureCommand(object source, ExecutedRoutedEventArgs e)
        {
            MultitouchGestureEventArgs eventArgs = e.Parameter as MultitouchGestureEventArgs;

            if (eventArgs != null && eventArgs.EventType == MultitouchGestureEventType.Move &&
                eventArgs.HasMatrix2D() && IsRotationZEnabled)
            {
                RotateZ(eventArgs.AffineTransformation2D.fRotationAngle);
            }
        }

        private void ExecuteScaleGestureCommand(object source, ExecutedRoutedEventArgs e)
        {
            if (IsZoomEnabled)
            {
                MultitouchGestureEventArgs eventArgs =
                    e.Parameter as MultitouchGestureEventArgs;

                if (eventArgs != null && eventArgs.EventType == MultitouchGestureEventType.Move &&
                    eventArgs.HasMatrix2D())
                {
                    double averageScale = (eventArgs.AffineTransformation2D.fScaleX +
                                           eventArgs.AffineTransformation2D.fScaleY) / 2;

                    // The pinch scale is multiplied onto the current scale transform, not onto
                    // Zoom, so it builds on any animated value shown. It is then clamped.
                    double zoom = ClampValue(m_scaleTransform.ScaleX * averageScale,
                                             MinZoom, MaxZoom);

                    // Any running reset animation is stopped before Zoom is set, because an active
                    // animation would otherwise override the local value.
                    StopResetAnimations();

                    Zoom = zoom;
                }
            }
        }

        private void ExecuteResetCamera(object source, ExecutedRoutedEventArgs e)
        {
            // A bool parameter chooses animation. Any other parameter, including none, resets with
            // no animation.
            if (e.Parameter is bool)
            {
                ResetCamera((bool)e.Parameter);
            }
            else
            {
                ResetCamera(false);
            }
            
        }

        #endregion Event Handlers

        #region Public Methods


        /// <summary>
        /// Resets camera to default value
        /// If all default values are 0, camera will be reset to origin position
        /// </summary>
        /// <param name="aX">Rotation X (deprecated => Use Default Rotyation X)</param>
        /// <param name="aY">Rotation Y (deprecated => Use Default Rotyation Y)</param>
        /// <param name="aZ">Rotation Z (deprecated => Use Default Rotyation Z)</param>
        /// <param name="zoom">Camera zoom (deprecated => Use Default Zoom)</param>
        /// <param name="useAnimation">Flag to signify if transition should be animated</param>
        [Obsolete("'ResetCamera' method with parameters is deprecated. You must use 'ResetCamera' without parameters instead.")]
        public void ResetCamera(double aX, double aY, double aZ, double zoom, bool useAnimation)
        {
            SetCameraViewport(aX, aY, aZ, zoom, useAnimation, true);
        }

        /// <summary>
        /// Resets camera to default value
        /// If all default values are 0, camera will be reset to origin position
        /// </summary>
        /// <param name="bUseAnimation">Flag to signify if transition should be animated</param>
        public void ResetCamera(bool bUseAnimation = true)
        {
            SetCameraViewport(DefaultRotationX, DefaultRotationY, DefaultRotationZ, DefaultZoom, bUseAnimation, true);
        }

        /// <summary>
        /// Sets camera to some value
        /// </summary>
        /// <param name="dX">Rotation X</param>
        /// <param name="dY">Rotation Y</param>
        /// <param name="dZ">Rotation Z</param>
        /// <param name="dZoom">Camera zoom</param>
        /// <param name="bUseAnimation">Flag to signify if transition should be animated</param>
        public void SetCameraViewport(double dX, double dY, double dZ, double dZoom, bool bUseAnimation = true)
        {
            SetCameraViewport(dX, dY, dZ, dZoom, bUseAnimation, false);
        }

        #endregion Public Methods

        #region Private Methods

        // Init m_rotationGroup content to update correctly
        // axis angle rotations.
        private void InitObjectSpaceRotation()
        {
            // don't add a different transform if a new one has just been added
            // this method should do something only when its the first time applying transform on the ifwObject3d
            if (m_rotationGroup.Children.Count != 3)
            {
                m_rotationGroup.Children.Clear();
                m_rotationGroup.Children.Add(m_rotationTransformX);
                m_rotationGroup.Children.Add(m_rotationTransformY);
                m_rotationGroup.Children.Add(m_rotationTransformZ);
            }
        }

        private void LoadModel3D(string source)
        {
            // Reset object content
            m_content3D.Content = null;
            // Old content is cleared first, so a failed load leaves the control empty rather than
            // showing the previous model.
            m_content3D.Children.Clear();

            try
            {
                // Relative paths are resolved against the process working directory. An overlong
                // path or one with invalid characters or format marks the loading as failed.
                source = Path.GetFullPath(source);
            }
            catch (PathTooLongException)
            {
                IFWLoggerHelper.WriteWarningEntry(null, "Path is too long " + source);
                IsLoadingFailed = true;
                return;
            }
            catch (Exception ex) when (ex is ArgumentException || ex is NotSupportedException)
            {
                IFWLoggerHelper.WriteWarningEntry(null, "Path is invalid " + source);
                IsLoadingFailed = true;
                return;
            }

            if (!File.Exists(source))
            {
                IsLoadingFailed = true;
                return;
            }

            object model3D = null;
            try
            {
                string extensionFile = Path.GetExtension(source);
                // Files ending in .xaml, in any letter case, are parsed as XAML. All other
                // extensions go through Assimp.
                if (extensionFile.ToLower() == ".xaml")
                {
                    model3D = IFWXamlHelper.Read(source);
                }
                else
                {
                    Assimp.AssimpImporter assimpImporter = new Assimp.AssimpImporter();
                    assimpImporter.SetConfig(new TerragenComputeTexCoordsConfig(true));
                    assimpImporter.SetConfig(new NormalSmoothingAngleConfig(80));
                    assimpImporter.SetConfig(new MeasureTimeConfig(true));

                    Assimp.Scene assimpScene = assimpImporter.ImportFile(source, Assimp.PostProcessSteps.JoinIdenticalVertices
                                                                          | Assimp.PostProcessSteps.Triangulate
                                                                          | Assimp.PostProcessSteps.GenerateSmoothNormals
                                                                          | Assimp.PostProcessSteps.SplitLargeMeshes
                                                                          | Assimp.PostProcessSteps.SortByPrimitiveType);

                    Model3DGroup group = new Model3DGroup();
                    Model3DGroup model = IFWAssimpHelper.FromAssimpScene(assimpScene, source, true);
                    if (model != null)
                    {
                        group.Children.Add(model);
                        // The file camera is replaced only when the import produced a model.
                        // Otherwise the previous file's camera stays.
                        m_resourceCamera = IFWAssimpHelper.GetCamera(assimpScene);
                    }
                    model3D = group;
                }
            }
            catch (Exception ex)
            {
                IFWLoggerHelper.WriteErrorEntry(null, "Unable to open 3D file " + source, ex);
                IsLoadingFailed = true;
                return;
            }

            if (model3D == null)
            {
                IsLoadingFailed = true;
                return;
            }

            if (model3D is Visual3D)
            {
                Visual3D visual3D = model3D as Visual3D;
                m_content3D.Children.Add(visual3D);
            }
            else if (model3D is Model3D)
            {
                Model3D Model3D = model3D as Model3D;
                m_content3D.Content = Model3D;
            }
            else if (model3D is Viewport3D)
            {
                Viewport3D viewport3D = model3D as Viewport3D;
               
                //Recovering resources
                m_meshResources = viewport3D.Resources;
                MergeResources();

                //Recovering children
                while (viewport3D.Children.Count > 0)
                {
                    var child = viewport3D.Children[0];
                    viewport3D.Children.RemoveAt(0);
                    m_content3D.Children.Add(child);
                }

                m_resourceCamera = viewport3D.Camera;
            }

            //If the mesh file has changed while control is laoded, need to adapt existing viewport and content3d
            if (m_mainContainer != null && m_mainContainer.Children.Contains(m_content3D))
            {
                // This clears every container child, not only the content, then puts the content
                // back.
                m_mainContainer.Children.Clear();
                m_mainContainer.Children.Add(m_content3D);
            }

            // Fitting runs right away here. If no template is applied yet, m_viewport3D is null
            // and OnApplyTemplate fits later.
            AdaptMeshSize();

            EnableCameras(IsCameraEnabled);
            EnableLights(IsLightEnabled);
        }

        /// <summary>
        /// Initializes transformCoeff, which will be used for model size fitting and gesture
        /// coefficient calculation.
        /// </summary>
        private void InitializeCameraParameters()
        {
            if (m_viewport3D != null && m_viewport3D.Camera != null &&
                m_mainContainer != null)
            {
                if (m_viewport3D.Camera is PerspectiveCamera)
                {

                    // Coefficient of multiplication must correspond to the following
                    // considerations:
                    // * 1 gesture spin unit (at rotation speed coefficient == 1.0)
                    //   shows to move to the angle on 180 degrees
                    //   for the window of same size as the viewport and propor-
                    //   tional cases (when we don't care about proportions)
                    // Thus, 0.5 of normalized size must correspond to
                    //   (180 / (2 * pi)) of radians, i.e. 360 / (2 * pi) degrees

                    // 1 Disable the environment proportional resizing to stabilize
                    // the gesture feedback. The mesh appear such that its bigger side
                    // is 0.5 normalized size

                    // 2 Calculate the view angle of the field radiosity and setting
                    // of coordinates of the viewpoint along the axis X

                    double d = 0.5 / Math.Tan(((PerspectiveCamera)m_viewport3D.Camera).FieldOfView / 360 *
                                              Math.PI);

                    // 3 Calculate the distance from the camera to the main container
                    // and setting of modifcation coefficients

                    double dist = 1.0;

                    // - the case when inherits viewport 
                    if (m_viewport3D.Children.Contains(m_mainContainer))
                    {
                        // If the container is a direct child of the viewport, the distance is
                        // taken from the camera position to the origin.
                        dist = new Vector3D(((PerspectiveCamera)m_viewport3D.Camera).Position.X,
                                            ((PerspectiveCamera)m_viewport3D.Camera).Position.Y,
                                            ((PerspectiveCamera)m_viewport3D.Camera).Position.Z).Length;
                    }
                    // otherwise
                    else
                    {
                        int indexChild = 0;
                        GeneralTransform3D m_generalTransform = null;
                        bool bChildIsAncestorOfMainContainer = false;
                        // Otherwise the code looks for the top-level child that contains the
                        // container and measures the distance to the container's origin,
                        // transformed into viewport space.
                        while ((!bChildIsAncestorOfMainContainer) && (indexChild < m_viewport3D.Children.Count))
                        {
                            bChildIsAncestorOfMainContainer =
                                m_viewport3D.Children[indexChild++].IsAncestorOf(m_mainContainer);
                        }
                        if (bChildIsAncestorOfMainContainer)
                        {
                            indexChild--;
                            m_generalTransform = m_mainContainer.TransformToAncestor(m_viewport3D.Children[indexChild]);
                            if (m_generalTransform != null)
                            {
                                Point3D pMainContainer = m_generalTransform.Transform(new Point3D());
                                pMainContainer = m_viewport3D.Children[indexChild].Transform.Transform(pMainContainer);
                                dist = (((PerspectiveCamera)m_viewport3D.Camera).Position - pMainContainer).Length;
                            }
                            else
                            {
                                Console.WriteLine(GetType() + "::OnApplyTemplate: could not get GeneralTransform3DD of main container");
                            }
                        }
                    }
                    //  - chenge the model size proportionality coefficient
                    transformCoeff = dist / d;
                }
            }
        }

        /// <summary>
        /// Resizes and moves mesh to fit the viewport
        /// Resizing coefficient is multiplied by transformCoeff
        /// because of rotation.
        /// </summary>
        private void AdaptMeshSize()
        {
            if (m_viewport3D != null && m_content3D != null)
            {
                // Resizing
                Rect3D descendantBounds = VisualTreeHelper.GetDescendantBounds(m_content3D);

                double diagonalMeshSize = Math.Sqrt(descendantBounds.SizeX*descendantBounds.SizeX +
                                                    descendantBounds.SizeY*descendantBounds.SizeY +
                                                    descendantBounds.SizeZ*descendantBounds.SizeZ);

                // Zero or NaN sizes before layout fall back to a ratio of 1.
                double heightWidthRate = double.IsNaN(m_viewport3D.ActualHeight) || m_viewport3D.ActualHeight.Equal(0, 1) ||
                                                double.IsNaN(m_viewport3D.ActualWidth) || m_viewport3D.ActualWidth.Equal(0, 1)
                                                ? 1
                                                : m_viewport3D.ActualHeight / m_viewport3D.ActualWidth;

                // The model is fitted so that its bounding-box diagonal becomes transformCoeff
                // scaled by the shorter viewport side ratio. For a diagonal of 10, transformCoeff
                // 2 and a 0.5 height/width ratio, scale = 0.5 / 10 * 2 = 0.1. An empty model with
                // diagonal 0 divides by zero.
                double scale = Math.Min(1, heightWidthRate)/diagonalMeshSize*transformCoeff;

                // Applying transformations
                Transform3DGroup transformation = new Transform3DGroup();
                // The bounding box is centred on the origin before scaling, so rotations spin the
                // model about its own middle.
                transformation.Children.Add(
                    new TranslateTransform3D(-descendantBounds.SizeX / 2 - descendantBounds.X,
                                             -descendantBounds.SizeY / 2 - descendantBounds.Y,
                                             -descendantBounds.SizeZ / 2 - descendantBounds.Z));

                transformation.Children.Add(new ScaleTransform3D(scale, scale, scale));

                m_content3D.Transform = transformation;
            }
        }

        private void MergeResources()
        {
            if (m_viewport3D != null && m_meshResources != null)
            {
                m_viewport3D.Resources.MergedDictionaries.Add(m_meshResources);
            }

        }

        private void RotateXY(double dx, double dy)
        {
            StopResetAnimations();
            if (IsUsingCameraSpaceTransformations)
            {
                RotateTransform3D rotateTransformX = new RotateTransform3D();
                AxisAngleRotation3D rotationX = new AxisAngleRotation3D { Axis = new Vector3D(1, 0, 0) };
                rotateTransformX.Rotation = rotationX;

                RotateTransform3D rotateTransformY = new RotateTransform3D();
                AxisAngleRotation3D rotationY = new AxisAngleRotation3D { Axis = new Vector3D(0, 1, 0) };
                rotateTransformY.Rotation = rotationY;

                // Camera-space drag builds each pixel delta as a fresh rotation applied on top of
                // the current orientation. Horizontal movement (dx) turns about Y and vertical
                // movement (dy) about X, at 0.5° per pixel, so 100 px gives 50°.
                rotationX.Angle = dy * c_pixelToAngleTransformRatio;
                rotationY.Angle = dx * c_pixelToAngleTransformRatio;
                AddTransform(rotateTransformX);
                AddTransform(rotateTransformY);
                UpdateAnglesFromTransform();
            }
            else
            {
                // In object space the raw deltas are added to the angles with no 0.5 ratio, so 100
                // px adds 100°.
                RotationX += dy;
                RotationY += dx;
            }
        }

        private void RotateZ(double da)
        {
            StopResetAnimations();
            if (IsUsingCameraSpaceTransformations)
            {
                RotateTransform3D rotateTransformZ = new RotateTransform3D();
                AxisAngleRotation3D rotationZ = new AxisAngleRotation3D { Axis = new Vector3D(0, 0, 1) };
                rotateTransformZ.Rotation = rotationZ;

                // The gesture angle arrives in radians and is converted to degrees with its sign
                // flipped, so 0.1 rad becomes about -5.73°.
                rotationZ.Angle = -da/Math.PI*180;
                AddTransform(rotateTransformZ);
                UpdateAnglesFromTransform();
            }
            else
            {
                // The object-space path converts the gesture angle the same way. Z is the last
                // rotation applied, so this turns the object as the camera-space path does.
                RotationZ += -da/Math.PI*180;
            }
        }

        private void ScaleXYZ(double zoom)
        {
            m_scaleTransform.ScaleX = zoom;
            m_scaleTransform.ScaleY = zoom;
            m_scaleTransform.ScaleZ = zoom;
        }

        /// <summary>
        /// Adds new transformation to m_rotationGroup object
        /// </summary>
        /// <param name="newTransform">3d dimension transform, could be rotate, scale or translate</param>
        public void AddTransform(Transform3D newTransform)
        {
            // This collapses everything accumulated so far into one matrix and then appends the
            // new step. The group therefore always holds exactly two children after this call, so
            // InitObjectSpaceRotation's "Count != 3" check rebuilds it on the next external angle
            // set.
            MatrixTransform3D transform = new MatrixTransform3D(m_rotationGroup.Value);
            m_rotationGroup.Children.Clear();
            m_rotationGroup.Children.Add(transform);
            m_rotationGroup.Children.Add(newTransform);
        }

        /// <summary>
        /// Extractes rotation angles from m_rotationGroup transform.
        /// More or less correct extraction is impossible, because we're using 3 angles. However,
        /// we could get 2 of them correct and 1 incorrect. We need one particular axis to have
        /// approximately zero angle, because it will enter the formula in which we
        /// divide on cosinus.
        /// </summary>
        private void UpdateAnglesFromTransform()
        {
            // Reads Euler angles back from the accumulated rotation matrix. Three angles cannot
            // represent every drag sequence exactly, so the result is approximate. When cos(y) is
            // close to zero, as at y = ±90°, X is forced to 0 and only Z is solved from M22 and
            // M21.
            Matrix3D mat = m_rotationGroup.Value;
            double x, y, cx, sx, cy, z;

            // The Y angle comes from M13. For example, M13 = -0.5 gives y = asin(0.5), about
            // 0.5236 rad, which is 30°.
            y = -Math.Asin(mat.M13);
            cy = Math.Cos(y);
            // This guards the divisions by cy below. Under 0.0005 the X and Z terms would blow up
            // near gimbal lock.
            if (Math.Abs(cy)>0.0005)
            {
                cx = mat.M33/cy;
                sx = mat.M23/cy;
                x = Math.Atan2(sx, cx);

                cx = mat.M11/cy;
                sx = mat.M12/cy;
                z = Math.Atan2(sx, cx);
            } else
            {
                x = 0;
                cx = mat.M22;
                sx = mat.M21;
                z = Math.Atan2(sx, cx);
            }

            // StopResetAnimations will be called by event handler, so animations
            // will not be interrupted by setting internal angle values
            m_isInternalAnglesUpdateFlag = true;

            // Install rotation angles
            RotationX = x*c_radiansToDegreesCoeff;
            RotationY = y*c_radiansToDegreesCoeff;
            RotationZ = z*c_radiansToDegreesCoeff;

            // StopResetAnimations was waiting for these variables
            m_isInternalAnglesUpdateFlag = false;
        }

        private void StopResetAnimations()
        {
            // Removing an animation makes a property fall back to its base value. The current
            // animated values are captured first and written back afterwards, so the view stays
            // where it is.
            if (m_bIsViewportAnimationRunning)
            {
                // Remember current values
                double currentX = RotationX;
                double currentY = RotationY;
                double currentZ = RotationZ;
                double currentZoom = Zoom;

                // Stop animations
                BeginAnimation(RotationXProperty, null);
                BeginAnimation(RotationYProperty, null);
                BeginAnimation(RotationZProperty, null);
                BeginAnimation(ZoomProperty, null);

                // Set new values
                RotationX = currentX;
                RotationY = currentY;
                RotationZ = currentZ;
                Zoom = currentZoom;

                m_bIsViewportAnimationRunning = false;
            }

            if (m_aXAnimation != null)
            {
                // Handlers are detached so that an abandoned animation completing later cannot
                // decrement the counter of a newer one.
                m_aXAnimation.Completed -= OnResetAnimationCompleted;
                m_aXAnimation = null;
            }

            if (m_aYAnimation != null)
            {
                m_aYAnimation.Completed -= OnResetAnimationCompleted;
                m_aYAnimation = null;
            }

            if (m_aZAnimation != null)
            {
                m_aZAnimation.Completed -= OnResetAnimationCompleted;
                m_aZAnimation = null;
            }
            if (m_zoomAnimation != null)
            {
                m_zoomAnimation.Completed -= OnResetAnimationCompleted;
                m_zoomAnimation = null;
            }
        }

        private void ManageEventsRaising()
        {
            if (m_bIsViewportResetting)
            {
                m_bIsViewportResetting = false;
                RaiseCameraResettedEvent();
            }
            else
            {
                RaiseCameraViewportChangedEvent(RotationX, RotationY, RotationZ, Zoom);
            }
        }
            

        protected void SetCameraViewport(double dX, double dY, double dZ, double dZoom, bool bUseAnimation, bool bResetViewport)
        {
            // Set before StopResetAnimations so ManageEventsRaising later knows whether to raise
            // CameraResetted or CameraViewportChanged.
            m_bIsViewportResetting = bResetViewport;

            StopResetAnimations();

            // Check for avoiding rotating on huge angles
            if (bUseAnimation)
            {
                // Each target is shifted by ±360 so the animation takes the shorter way round. For
                // example, if the current angle is 10 and the target is 350, the target becomes
                // -10. Only one wrap is applied, so gaps over 540° still take a long path.
                if (dX - RotationX > 180)
                {
                    dX -= 360;
                }
                else if (dX - RotationX < -180)
                {
                    dX += 360;
                }

                if (dY - RotationY > 180)
                {
                    dY -= 360;
                }
                else if (dY - RotationY < -180)
                {
                    dY += 360;
                }

                if (dZ - RotationZ > 180)
                {
                    dZ -= 360;
                }
                else if (dZ - RotationZ < -180) 
                {
                    dZ += 360;
                }

                // Determine the pixel size of longest way
                double largestDifference = Math.Max(Math.Abs(dX - RotationX), Math.Max(Math.Abs(dY - RotationY),
                                                                                       Math.Abs(dZ - RotationZ)));
                // Consider situations of high zoom change and small rotation changes or vice versa
                double fChangeTime = Math.Max(largestDifference / AnimationSpeed * 1000, Math.Abs(dZoom - Zoom) * 180000 / AnimationSpeed);

                m_aXAnimation = new DoubleAnimation(dX, new Duration(TimeSpan.FromMilliseconds(fChangeTime)));
                m_aXAnimation.Completed += OnResetAnimationCompleted;

                m_aYAnimation = new DoubleAnimation(dY, new Duration(TimeSpan.FromMilliseconds(fChangeTime)));
                m_aYAnimation.Completed += OnResetAnimationCompleted;

                m_aZAnimation = new DoubleAnimation(dZ, new Duration(TimeSpan.FromMilliseconds(fChangeTime)));
                m_aZAnimation.Completed += OnResetAnimationCompleted;

                m_zoomAnimation = new DoubleAnimation(dZoom, new Duration(TimeSpan.FromMilliseconds(fChangeTime)));
                m_zoomAnimation.Completed += OnResetAnimationCompleted;

                // There are four animations, one per property. OnResetAnimationCompleted counts
                // down and finishes only after the last one ends.
                m_leftAnimationsCounter = 4;

                BeginAnimation(RotationXProperty, m_aXAnimation);
                BeginAnimation(RotationYProperty, m_aYAnimation);
                BeginAnimation(RotationZProperty, m_aZAnimation);
                BeginAnimation(ZoomProperty, m_zoomAnimation);
                m_bIsViewportAnimationRunning = true;
            }
            else
            {
                RotationX = dX;
                RotationY = dY;
                RotationZ = dZ;
                Zoom = dZoom;

                ManageEventsRaising();
            }
        }

        /// <summary>
        /// Enables or disables all lights, contained inside viewport3D children
        /// or directly in content
        /// </summary>
        /// <param name="enabled">Light enabled flag</param>
        private void EnableLights(bool enabled)
        {
            if (m_viewport3D != null)
            {
                foreach (var child in m_viewport3D.Children)
                {
                    if (child is ModelVisual3D)
                    {
                        EnableLights((ModelVisual3D)child,enabled);
                    }
                }
            }
            // if viewport was not created from xaml, content is not contained inside it but in the model control
            else if (m_content3D != null)
            {
                EnableLights(m_content3D, enabled);
            }
        }

        private readonly Dictionary<Light, Color> m_lightColorMap = new Dictionary<Light, Color>();

        private void EnableLights(ModelVisual3D model, bool enabled)
        {
            if (model != null)
            {
                if (model.Content != null)
                {
                    EnableLights(model.Content, enabled);
                }
                foreach (var child in model.Children)
                {
                    if (child is ModelVisual3D)
                    {
                        EnableLights((ModelVisual3D)child,enabled);
                    }
                }
            }
        }

        private void EnableLights(Model3D model, bool enabled)
        {
            if (model is Light)
            {
                Light light = (Light) model;
                // keep colors in storage, if not present
                bool isDefaultLight = m_defaultLights.Contains(light);
                // A light ends up dark when enabled matches whether it is a default template
                // light. Turning lighting on therefore dims the template lights and restores the
                // file's lights, and turning it off does the reverse.
                if (enabled != isDefaultLight)
                {
                    if (m_lightColorMap.ContainsKey(light))
                    {
                        Color color = m_lightColorMap[light];
                        light.Color = color;
                    }
                }
                else
                {
                    // The original colour is stored only the first time, so repeated disabling
                    // never overwrites it with the transparent black.
                    if (!m_lightColorMap.ContainsKey(light))
                    {
                        m_lightColorMap[light] = light.Color;
                    }
                    // Lights are switched off by zeroing their colour rather than removing them,
                    // which keeps the scene graph unchanged.
                    light.Color = Color.FromArgb(0, 0, 0, 0);
                }
            }
            else if (model is Model3DGroup)
            {
                Model3DGroup group = (Model3DGroup) model;
                foreach (var child in group.Children)
                {
                    EnableLights(child, enabled);
                }
            }
        }

        /// <summary>
        /// Enable or disable all cameras, contained inside viewport3D
        /// </summary>
        /// <param name="enabled"></param>
        private void EnableCameras(bool enabled)
        {
            if (m_viewport3D != null)
            {
                if (enabled)
                {
                    // Nothing changes unless the loaded file supplied a camera. The template's
                    // camera is kept the first time only, so a later file camera never replaces it
                    // and disabling can restore it.
                    if (m_resourceCamera != null)
                    {
                        //save old camera
                        if (m_defaultCamera == null)
                            m_defaultCamera = m_viewport3D.Camera;
                        //set camera received from file
                        m_viewport3D.Camera = m_resourceCamera;
                        //To update parameters inside camera
                        InitializeCameraParameters();
                        AdaptMeshSize();
                    }
                }
                else
                {
                    //if selected camera is old default, do nothing
                    if (m_defaultCamera  != null)
                    {
                        m_viewport3D.Camera = m_defaultCamera;
                        //To update parameters inside camera
                        InitializeCameraParameters();
                        AdaptMeshSize();
                    }
                    
                }
            }
        }

        private void OnResetAnimationCompleted(object sender, EventArgs e)
        {
            m_leftAnimationsCounter--;

            // Stops the animations first so the final values become local values, and only then
            // raises the event.
            if (m_leftAnimationsCounter <= 0)
            {
                StopResetAnimations();
                ManageEventsRaising();
            }
        }

        #region Gesture Calculation Helpers

        private double ClampValue(double v, double min, double max)
        {
            if (v > max)
            {
                return max;
            }
            if (v < min)
            {
                return min;
            }
            return v;
        }

        private void SaveDefaultLights(Viewport3D viewport)
        {
            foreach (var child in viewport.Children)
            {
                if (child is ModelVisual3D)
                {
                    SaveDefaultLights((ModelVisual3D)child);
                }
            }
        }

        private readonly List<Light> m_defaultLights = new List<Light>();

        private void SaveDefaultLights(ModelVisual3D model)
        {
            if (model != null)
            {
                if (model.Content != null)
                {
                    SaveDefaultLights(model.Content);
                }
                foreach (var child in model.Children)
                {
                    if (child is ModelVisual3D)
                    {
                        SaveDefaultLights((ModelVisual3D)child);
                    }
                }
            }
        }

        private void SaveDefaultLights(Model3D model)
        {
            if (model is Light)
            {
                Light light = (Light)model;
                m_defaultLights.Add(light);
            }
            else if (model is Model3DGroup)
            {
                Model3DGroup group = (Model3DGroup)model;
                foreach (var child in group.Children)
                {
                    SaveDefaultLights(child);
                }
            }
        }

        #endregion Gesture Calculation Helpers

        #endregion Private Methods

        #region IDisposable

        /// <summary>
        /// Release management resources.
        /// </summary>
        public virtual void Dispose()
        {
            this.DisposeGeneric();

            // Animations are stopped and their completion handlers detached before the template
            // references are dropped.
            StopResetAnimations();

            m_mainContainer = null;
            m_viewport3D = null;
        }

        #endregion
    }
}
