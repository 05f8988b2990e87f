/*
 * Holds the position, size and orientation of one collection item while it is being manipulated,
 * converting between the model's units and the manipulation view through two scale ratios. The
 * constructor stores the ratios and then calls InitializeProperties, which looks up five design
 * properties, subscribes to their change events and captures original and scaled values plus a
 * rotated bounding box. SetProperties is the single write path used by force, recall and the
 * processor, and it skips any bound property. ResetPropertiesValues snapshots the current values
 * into the m_refLast fields that RecallPropertiesValues later writes back. Move, resize and rotate
 * are reported forbidden when their properties are missing or bound.
 */
using SellaNex.Composer.Common;
using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Model.Visuals;
using Scene.Plugin.Composer.Manipulation;
using System.Windows;
using System.Windows.Media;
using Scene.Plugin.Composer.Manipulation.Managers;

namespace SellaNex.Composer.Extension.DotNet
{
    public class CartesianCollectionManipulationInfos : ManipulationInfos, IPositionManipulationInfos
    {
        public DesignPropertyVM XProperty { get; protected set; }
        public DesignPropertyVM YProperty { get; protected set; }
        public DesignPropertyVM WidthProperty { get; protected set; }
        public DesignPropertyVM HeightProperty { get; protected set; }
        public DesignPropertyVM OrientationProperty { get; protected set; }

        public double OriginalX { get; protected set; }
        public double OriginalY { get; protected set; }
        public double OriginalWidth { get; protected set; }
        public double OriginalHeight { get; protected set; }
        public double OriginalOrientation { get; protected set; }

        public double X { get; protected set; }
        public double Y { get; protected set; }
        public double Width { get; protected set; }
        public double Height { get; protected set; }
        public double Orientation { get; protected set; }

        /// <summary>
        /// Scale factors from model units to manipulation units, defaulting to 1.0; for example
        /// OriginalX 200 with a horizontal ratio of 0.5 gives X 100.
        /// </summary>
        protected double m_dHorizontalRatio = 1.0;
        protected double m_dVerticalRatio = 1.0;

        /// <summary>
        /// Snapshot of the current values taken by ResetPropertiesValues and written back by
        /// RecallPropertiesValues; they stay null until a reset has run.
        /// </summary>
        protected object m_refLastX;
        protected object m_refLastY;
        protected object m_refLastWidth;
        protected object m_refLastHeight;
        protected object m_refLastOrientation;

        public CartesianCollectionManipulationInfos(VisualManipulator refVisualManipulator, double dHorizontalRatio, double dVerticalRatio)
            : base(refVisualManipulator, false)
        {
            // The ratios must be stored before InitializeProperties, because it ends by computing
            // the scaled X, Y, Width and Height from them.
            m_dHorizontalRatio = dHorizontalRatio;
            m_dVerticalRatio = dVerticalRatio;

            InitializeProperties();
        }

        protected override void InitializeProperties()
        {            
            XProperty = Visual.GetProperty("X");
            YProperty = Visual.GetProperty("Y");
            WidthProperty = Visual.GetProperty("Width");
            HeightProperty = Visual.GetProperty("Height");
            // Orientation is looked up with two names, unlike the four geometry properties.
            OrientationProperty = Visual.GetProperty("Container", "Orientation");

            // Events are wired only when all five properties exist; every other method uses the
            // same all-or-nothing guard, so a visual missing any one of them is never read or
            // written.
            if (XProperty != null && YProperty != null && WidthProperty != null && HeightProperty != null && OrientationProperty != null)
            {
                XProperty.ValueChanged += OnAnyPropertyValueChanged;
                YProperty.ValueChanged += OnAnyPropertyValueChanged;
                WidthProperty.ValueChanged += OnAnyPropertyValueChanged;
                HeightProperty.ValueChanged += OnAnyPropertyValueChanged;
                OrientationProperty.ValueChanged += OnAnyPropertyValueChanged;

                XProperty.CurrentValueChanged += OnAnyPropertyCurrentValueChanged;
                YProperty.CurrentValueChanged += OnAnyPropertyCurrentValueChanged;
                WidthProperty.CurrentValueChanged += OnAnyPropertyCurrentValueChanged;
                HeightProperty.CurrentValueChanged += OnAnyPropertyCurrentValueChanged;
                OrientationProperty.CurrentValueChanged += OnAnyPropertyCurrentValueChanged;
            }

            // Runs even when the lookup failed, so the forbidden-manipulation flags are still
            // refreshed.
            UpdateInitialPropertiesValues();
        }

        public override void UpdateInitialPropertiesValues()
        {
            if (XProperty != null && YProperty != null && WidthProperty != null && HeightProperty != null && OrientationProperty != null)
            {
                // Each CurrentValue is unboxed straight to double, so the properties must hold
                // boxed doubles or the cast throws.
                OriginalX = (double)XProperty.CurrentValue;
                OriginalY = (double)YProperty.CurrentValue;
                OriginalWidth = (double)WidthProperty.CurrentValue;
                OriginalHeight = (double)HeightProperty.CurrentValue;
                OriginalOrientation = (double)OrientationProperty.CurrentValue;

                // When the item's container is a group container, any NaN coordinate or size falls
                // back to the container's own value; for example OriginalWidth NaN with container
                // Width 300 becomes 300. Orientation gets no such fallback.
                if (Manipulator != null && Manipulator.Visual != null && Manipulator.Visual.ContainerInterface != null && Manipulator.Visual.ContainerInterface is SellaNex.Assets.Containers.IFWAbstractGroupContainerVM)
                {
                    OriginalX = !double.IsNaN(OriginalX) ? OriginalX : (Manipulator.Visual.ContainerInterface as SellaNex.Assets.Containers.IFWAbstractGroupContainerVM).X;
                    OriginalY = !double.IsNaN(OriginalY) ? OriginalY : (Manipulator.Visual.ContainerInterface as SellaNex.Assets.Containers.IFWAbstractGroupContainerVM).Y;
                    OriginalWidth = !double.IsNaN(OriginalWidth) ? OriginalWidth : (Manipulator.Visual.ContainerInterface as SellaNex.Assets.Containers.IFWAbstractGroupContainerVM).Width;
                    OriginalHeight = !double.IsNaN(OriginalHeight) ? OriginalHeight : (Manipulator.Visual.ContainerInterface as SellaNex.Assets.Containers.IFWAbstractGroupContainerVM).Height;                    
                }
                
                // Horizontal values scale by the horizontal ratio and vertical ones by the
                // vertical ratio, while orientation is left in degrees; for example OriginalWidth
                // 80 at ratio 0.5 gives Width 40.
                X = OriginalX * m_dHorizontalRatio;
                Y = OriginalY * m_dVerticalRatio;
                Width = OriginalWidth * m_dHorizontalRatio;
                Height = OriginalHeight * m_dVerticalRatio;
                Orientation = (double)OrientationProperty.CurrentValue;
                
                // X and Y are treated as the centre: the rectangle is centred on them and rotated
                // about them. For X 100, Y 50, Width 40, Height 20 and Orientation 90, the
                // rectangle (80,40)-(120,60) has axis-aligned bounds (90,30)-(110,70).
                RotateTransform rotation = new RotateTransform(Orientation, X, Y);                                
                InitialBoundingBox = rotation.TransformBounds(new Rect(new Point(X - Width / 2.0, Y - Height / 2.0),
                                                                                 new Size(Width, Height)));
            }
            // Refreshed on every call, including when the properties were not found.
            UpdateManipulatorForbiddenManipulations();
        }

        /// <summary>
        /// Writes each value as an explicit value, except on properties that hold a binding, which
        /// are left untouched so the binding survives; the arguments pass through as objects,
        /// unconverted.
        /// </summary>
        public void SetProperties(object refX, object refY, object refWidth, object refHeight, object refOrientation)
        {
            if (XProperty != null && YProperty != null && WidthProperty != null && HeightProperty != null && OrientationProperty != null)
            {
                if (!(XProperty.Value is DesignBindingValueVM))
                {
                    XProperty.SetValue(new DesignExplicityValueVM(refX));
                }
                if (!(YProperty.Value is DesignBindingValueVM))
                {
                    YProperty.SetValue(new DesignExplicityValueVM(refY));
                }
                if (!(WidthProperty.Value is DesignBindingValueVM))
                {
                    WidthProperty.SetValue(new DesignExplicityValueVM(refWidth));
                }
                if (!(HeightProperty.Value is DesignBindingValueVM))
                {
                    HeightProperty.SetValue(new DesignExplicityValueVM(refHeight));
                }
                if (!(OrientationProperty.Value is DesignBindingValueVM))
                {
                    OrientationProperty.SetValue(new DesignExplicityValueVM(refOrientation));
                }                
            }
        }

        public override void ForcePropertiesValues()
        {
            if (XProperty != null && YProperty != null && WidthProperty != null && HeightProperty != null && OrientationProperty != null)
            {
                // Rewrites each unbound property's current value as an explicit value.
                SetProperties(XProperty.CurrentValue, YProperty.CurrentValue, WidthProperty.CurrentValue, HeightProperty.CurrentValue, OrientationProperty.CurrentValue);
            }
        }

        public override void RecallPropertiesValues()
        {
            if (XProperty != null && YProperty != null && WidthProperty != null && HeightProperty != null && OrientationProperty != null)
            {
                // Restores the snapshot from the last ResetPropertiesValues; if no reset has run,
                // the snapshot fields are still null and those nulls are what get written.
                SetProperties(m_refLastX, m_refLastY, m_refLastWidth, m_refLastHeight, m_refLastOrientation);
            }
        }

        public override void ResetPropertiesValues()
        {
            // The base reset runs first, then the snapshot is taken before any property is
            // removed, so RecallPropertiesValues restores the values that were in effect before
            // removal.
            base.ResetPropertiesValues();

            if (XProperty != null && YProperty != null && WidthProperty != null && HeightProperty != null && OrientationProperty != null)
            {
                m_refLastX = XProperty.CurrentValue;
                m_refLastY = YProperty.CurrentValue;
                m_refLastWidth = WidthProperty.CurrentValue;
                m_refLastHeight = HeightProperty.CurrentValue;
                m_refLastOrientation = OrientationProperty.CurrentValue;

                if (!(XProperty.Value is DesignBindingValueVM))
                {
                    XProperty.PerformPropertyRemoving();
                }
                if (!(YProperty.Value is DesignBindingValueVM))
                {
                    YProperty.PerformPropertyRemoving();
                }
                if (!(WidthProperty.Value is DesignBindingValueVM))
                {
                    WidthProperty.PerformPropertyRemoving();
                }
                if (!(HeightProperty.Value is DesignBindingValueVM))
                {
                    HeightProperty.PerformPropertyRemoving();
                }
                if (!(OrientationProperty.Value is DesignBindingValueVM))
                {
                    OrientationProperty.PerformPropertyRemoving();
                }
            }
        }

        protected override void ReleaseProperties()
        {
            if (XProperty != null && YProperty != null && WidthProperty != null && HeightProperty != null && OrientationProperty != null)
            {
                // Unsubscribes the same handlers that InitializeProperties attached.
                XProperty.ValueChanged -= OnAnyPropertyValueChanged;
                YProperty.ValueChanged -= OnAnyPropertyValueChanged;
                WidthProperty.ValueChanged -= OnAnyPropertyValueChanged;
                HeightProperty.ValueChanged -= OnAnyPropertyValueChanged;
                OrientationProperty.ValueChanged -= OnAnyPropertyValueChanged;

                XProperty.CurrentValueChanged -= OnAnyPropertyCurrentValueChanged;
                YProperty.CurrentValueChanged -= OnAnyPropertyCurrentValueChanged;
                WidthProperty.CurrentValueChanged -= OnAnyPropertyCurrentValueChanged;
                HeightProperty.CurrentValueChanged -= OnAnyPropertyCurrentValueChanged;
                OrientationProperty.CurrentValueChanged -= OnAnyPropertyCurrentValueChanged;

                // With the properties nulled, every guarded method becomes a no-op and all three
                // Compute methods report the manipulation as forbidden.
                XProperty = null;
                YProperty = null;
                WidthProperty = null;
                HeightProperty = null;
                OrientationProperty = null;
            }
        }

        protected override bool ComputeManipulatorIsMoveForbidden()
        {
            // Null checks come before each Value access, so a missing property short-circuits to
            // forbidden instead of throwing.
            return XProperty == null || XProperty.Value is DesignBindingValueVM || YProperty == null || YProperty.Value is DesignBindingValueVM;
        }

        protected override bool ComputeManipulatorIsResizeForbidden()
        {
            return WidthProperty == null || WidthProperty.Value is DesignBindingValueVM || HeightProperty == null || HeightProperty.Value is DesignBindingValueVM;
        }

        protected override bool ComputeManipulatorIsRotateForbidden()
        {
            return OrientationProperty == null || OrientationProperty.Value is DesignBindingValueVM;
        }


        #region interface IPositionManipulationInfos

        System.Windows.Rect IPositionManipulationInfos.InitialBoundingBox
        {
            get
            {
                // Exposes the rotated bounds computed in UpdateInitialPropertiesValues.
                return InitialBoundingBox;
            }
        }
        #endregion

    }
}
