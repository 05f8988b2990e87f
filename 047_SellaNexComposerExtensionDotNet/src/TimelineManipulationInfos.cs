/*
 * Holds the position data of one timeline item during a manipulation, reading its "Start date",
 * "Y", "Width" and "Height" properties from the visual and getting the horizontal position by
 * asking the timeline panel for the point of the start date. The properties are looked up only
 * when a timeline is given, and change events are hooked only when all four exist. Later methods
 * check all four for null and otherwise do nothing. Reset saves the four current values and
 * removes the explicit ones, recall writes the saved values back, and release unhooks the events
 * and clears the references.
 */
using System;

using Scene.Plugin.Composer.Manipulation;

using SellaNex.Controls.ItemsCollections.Timeline;
using SellaNex.Composer.Common;
using System.Windows.Media;
using System.Windows;

namespace SellaNex.Composer.Extension.DotNet
{
    public class TimelineManipulationInfos : ManipulationInfos, IPositionManipulationInfos
    {
        public IFWTimelinePanel Timeline { get; protected set; }

        public DesignPropertyVM StartDateProperty { get; protected set; }
        public DesignPropertyVM YProperty { get; protected set; }
        public DesignPropertyVM WidthProperty { get; protected set; }
        public DesignPropertyVM HeightProperty { get; protected set; }

        public DateTime StartDate { get; protected set; }
        public double X { get; protected set; }
        public double Y { get; protected set; }
        public double Width { get; protected set; }
        public double Height { get; protected set; }
        public double Orientation { get { return 0.0; } }

        /// <summary>
        /// Current values saved by ResetPropertiesValues for RecallPropertiesValues; they stay null
        /// until a reset has run.
        /// </summary>
        protected object m_refLastStartDate;
        protected object m_refLastY;
        protected object m_refLastWidth;
        protected object m_refLastHeight;


        /// <summary>
        /// Timeline is assigned before InitializeProperties is called here, because that method
        /// looks nothing up while Timeline is null.
        /// </summary>
        public TimelineManipulationInfos(VisualManipulator refVisualManipulator, IFWTimelinePanel refTimeline)
            : base(refVisualManipulator, false)
        {
            Timeline = refTimeline;

            InitializeProperties();
        }


        protected override void InitializeProperties()
        {
            if (Timeline != null)
            {
                StartDateProperty = Visual.GetProperty("Start date");
                YProperty = Visual.GetProperty("Y");
                WidthProperty = Visual.GetProperty("Width");
                HeightProperty = Visual.GetProperty("Height");

                // Handlers are attached only when all four properties were found, which matches
                // the all-four check ReleaseProperties uses to detach them.
                if (StartDateProperty != null && YProperty != null && WidthProperty != null && HeightProperty != null)
                {
                    StartDateProperty.ValueChanged += OnAnyPropertyValueChanged;
                    YProperty.ValueChanged += OnAnyPropertyValueChanged;
                    WidthProperty.ValueChanged += OnAnyPropertyValueChanged;
                    HeightProperty.ValueChanged += OnAnyPropertyValueChanged;

                    StartDateProperty.CurrentValueChanged += OnAnyPropertyCurrentValueChanged;
                    YProperty.CurrentValueChanged += OnAnyPropertyCurrentValueChanged;
                    WidthProperty.CurrentValueChanged += OnAnyPropertyCurrentValueChanged;
                    HeightProperty.CurrentValueChanged += OnAnyPropertyCurrentValueChanged;
                }

                UpdateInitialPropertiesValues();
            }
        }

        /// <summary>
        /// Casts the current values to DateTime and double, converts the start date to an X
        /// coordinate through the timeline, and builds the initial box from them. The rotation is
        /// zero, so TransformBounds returns the rectangle unchanged: X 40, Y 10, width 100, height
        /// 20 give a box at (40, 10) sized 100 by 20. Forbidden manipulations are refreshed even
        /// when properties are missing.
        /// </summary>
        public override void UpdateInitialPropertiesValues()
        {
            if (StartDateProperty != null && YProperty != null && WidthProperty != null && HeightProperty != null)
            {
                StartDate = (DateTime)StartDateProperty.CurrentValue;
                Y = (double) YProperty.CurrentValue;
                Point refStartDatePoint = Timeline.GetPointFromDate(StartDate);
                X = refStartDatePoint.X;

                Width = (double)WidthProperty.CurrentValue;
                Height = (double)HeightProperty.CurrentValue;


                RotateTransform refRotateTransform = new RotateTransform(0.0, X, Y);
                InitialBoundingBox = refRotateTransform.TransformBounds(new Rect(new Point(X, Y), new Size(Width, Height)));
            }

            base.UpdateManipulatorForbiddenManipulations();
        }

        /// <summary>
        /// Writes each of the four values as an explicit value, leaving untouched any property
        /// whose value is a binding.
        /// </summary>
        public void SetProperties(object refStartDate, object refY, object refWidth, object refHeight)
        {
            if (StartDateProperty != null && YProperty != null && WidthProperty != null && HeightProperty != null)
            {
                if ((StartDateProperty.Value as DesignBindingValueVM) == null) { StartDateProperty.SetValue(new DesignExplicityValueVM(refStartDate)); }
                if ((YProperty.Value as DesignBindingValueVM) == null) { YProperty.SetValue(new DesignExplicityValueVM(refY)); }
                if ((WidthProperty.Value as DesignBindingValueVM) == null) { WidthProperty.SetValue(new DesignExplicityValueVM(refWidth)); }
                if ((HeightProperty.Value as DesignBindingValueVM) == null) { HeightProperty.SetValue(new DesignExplicityValueVM(refHeight)); }
            }
        }

        /// <summary>
        /// Pins the current effective values as explicit values.
        /// </summary>
        public override void ForcePropertiesValues()
        {
            if (StartDateProperty != null && YProperty != null && WidthProperty != null && HeightProperty != null)
            {
                SetProperties(StartDateProperty.CurrentValue, YProperty.CurrentValue, WidthProperty.CurrentValue, HeightProperty.CurrentValue);
            }
        }

        public override void RecallPropertiesValues()
        {
            if (StartDateProperty != null && YProperty != null && WidthProperty != null && HeightProperty != null)
            {
                SetProperties(m_refLastStartDate, m_refLastY, m_refLastWidth, m_refLastHeight);
            }
        }

        /// <summary>
        /// Runs the base reset, then saves the four current values before removing the explicit
        /// ones, since recall restores exactly these saved values.
        /// </summary>
        public override void ResetPropertiesValues()
        {
            base.ResetPropertiesValues();

            if (StartDateProperty != null && YProperty != null && WidthProperty != null && HeightProperty != null)
            {
                m_refLastStartDate = StartDateProperty.CurrentValue;
                m_refLastY = YProperty.CurrentValue;
                m_refLastWidth = WidthProperty.CurrentValue;
                m_refLastHeight = HeightProperty.CurrentValue;

                // Is the property explicity defined ? If so, remove it !
                if ((StartDateProperty.Value as DesignBindingValueVM) == null) { StartDateProperty.PerformPropertyRemoving(); }
                if ((YProperty.Value as DesignBindingValueVM) == null) { YProperty.PerformPropertyRemoving(); }
                if ((WidthProperty.Value as DesignBindingValueVM) == null) { WidthProperty.PerformPropertyRemoving(); }
                if ((HeightProperty.Value as DesignBindingValueVM) == null) { HeightProperty.PerformPropertyRemoving(); }
            }
        }


        /// <summary>
        /// Unhooks the handlers attached in InitializeProperties and nulls the references, after
        /// which every all-four check fails and the other methods do nothing.
        /// </summary>
        protected override void ReleaseProperties()
        {
            if (StartDateProperty != null && YProperty != null && WidthProperty != null && HeightProperty != null)
            {
                StartDateProperty.ValueChanged -= OnAnyPropertyValueChanged;
                YProperty.ValueChanged -= OnAnyPropertyValueChanged;
                WidthProperty.ValueChanged -= OnAnyPropertyValueChanged;
                HeightProperty.ValueChanged -= OnAnyPropertyValueChanged;

                StartDateProperty.CurrentValueChanged -= OnAnyPropertyCurrentValueChanged;
                YProperty.CurrentValueChanged -= OnAnyPropertyCurrentValueChanged;
                WidthProperty.CurrentValueChanged -= OnAnyPropertyCurrentValueChanged;
                HeightProperty.CurrentValueChanged -= OnAnyPropertyCurrentValueChanged;

                StartDateProperty = null;
                YProperty = null;
                WidthProperty = null;
                HeightProperty = null;
            }
        }

        /// <summary>
        /// Moving is forbidden when the start date or Y is missing or has a binding value; resizing
        /// below applies the same rule to width and height.
        /// </summary>
        protected override bool ComputeManipulatorIsMoveForbidden()
        {
            return StartDateProperty == null || (StartDateProperty.Value as DesignBindingValueVM) != null
                || YProperty == null || (YProperty.Value as DesignBindingValueVM) != null;
        }

        protected override bool ComputeManipulatorIsResizeForbidden()
        {
            return WidthProperty == null || (WidthProperty.Value as DesignBindingValueVM) != null
                || HeightProperty == null || (HeightProperty.Value as DesignBindingValueVM) != null;
        }

        /// <summary>
        /// Explicit interface implementation exposing the base InitialBoundingBox set in
        /// UpdateInitialPropertiesValues.
        /// </summary>
        Rect IPositionManipulationInfos.InitialBoundingBox
        {
            get { return base.InitialBoundingBox; }
        }
    }
}
