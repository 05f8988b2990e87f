using System;
using System.Windows.Controls.Primitives;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;

namespace SellaNex.Presentation.View
{
    /// <summary>
    /// Represents a custom progress bar which can contain a transition state
    /// </summary>
    public class StateProgressBar : ProgressBar
    {
        #region Public members

        /// <summary>
        /// Brush shown below the threshold; while it is null, the bar never enters the low state.
        /// </summary>
        public static readonly DependencyProperty LowStateBrushProperty =
           DependencyProperty.Register("LowStateBrush", typeof(Brush), typeof(StateProgressBar), new UIPropertyMetadata(null));

        /// <summary>
        /// Threshold, compared directly with Value in the range's own units rather than as a share
        /// of Minimum and Maximum. Default 10.
        /// </summary>
        public static readonly DependencyProperty LowStatePercentageProperty =
           DependencyProperty.Register("LowStatePercentage", typeof(Int32), typeof(StateProgressBar), new UIPropertyMetadata(10));

        public static readonly DependencyProperty CurrentBrushProperty =
           DependencyProperty.Register("CurrentBrush", typeof(Brush), typeof(StateProgressBar), new UIPropertyMetadata(Brushes.Green));

        public static readonly DependencyProperty IsInLowStateProperty =
           DependencyProperty.Register("IsInLowState", typeof(Boolean), typeof(StateProgressBar), new UIPropertyMetadata(false));

        /// <summary>
        /// Gets or set the LowStateColor to display
        /// </summary>
        public Brush LowStateBrush
        {
            get
            {
                return (Brush)GetValue(LowStateBrushProperty);
            }
            set
            {
                SetValue(LowStateBrushProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the percentageButton of the range that is considered a "low" value.
        /// Exemple: 0 means that you never enter in low state; 90 means that the low state is in the last 10% of the range
        /// </summary>
        public int LowStateValue
        {
            get
            {
                return (int)GetValue(LowStatePercentageProperty);
            }
            set
            {
                SetValue(LowStatePercentageProperty, value);
            }
        }

        /// <summary>
        /// CurrentBrush is the brush used to render the current+percentageButton of the progress bar.
        /// You must bind this property to the Progress bar style.
        /// </summary>
        public Brush CurrentBrush
        {
            get
            {
                return (Brush)GetValue(CurrentBrushProperty);
            }
            set
            {
                SetValue(CurrentBrushProperty, value);
            }
        }

        /// <summary>
        /// IsInLowState indicate if the control is currently in "Low State"
        /// </summary>
        public Boolean IsInLowState
        {
            get
            {
                return (Boolean)GetValue(IsInLowStateProperty);
            }
            set
            {
                SetValue(IsInLowStateProperty, value);
            }
        }
        
        #endregion

        #region Constructor

        static StateProgressBar()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(StateProgressBar), new FrameworkPropertyMetadata(typeof(StateProgressBar)));

        }

        #endregion
        #region Members

        /// <summary>
        /// Handle the value changed, to switch the brush depending on the current value
        /// </summary>
        /// <param name="oldValue">Old value of the progress bar</param>
        /// <param name="newValue">Current value of the progress bar</param>
        protected override void OnValueChanged(double oldValue, double newValue)
        {
            base.OnValueChanged(oldValue, newValue);

            // Low when Value is below the threshold. Example: threshold 10 with Value 9.5 is low,
            // while Value 10 is not.
            SwitchState(LowStateBrush != null && LowStateValue > this.Value);
        }

        protected override void OnMaximumChanged(double oldMaximum, double newMaximum)
        {
            base.OnMaximumChanged(oldMaximum, newMaximum);
            // Value can be coerced when the range changes, so the state is checked again here.
            SwitchState(LowStateBrush != null && LowStateValue > this.Value);
        }

        protected override void OnMinimumChanged(double oldMinimum, double newMinimum)
        {
            base.OnMinimumChanged(oldMinimum, newMinimum);
            SwitchState(LowStateBrush != null && LowStateValue > this.Value); 
        }

        #region Helper Methods
        /// <summary>
        /// Switch brush state
        /// </summary>
        /// <param name="lowState"></param>
        private void SwitchState(bool lowState)
        {
            if (lowState)
            {
                this.CurrentBrush = LowStateBrush;
                this.IsInLowState = true;
            }
            else
            {
                // Outside the low state the bar falls back to Foreground, so the default green
                // CurrentBrush only lasts until the first change.
                this.CurrentBrush = this.Foreground;
                this.IsInLowState = false;
            }
        }
        #endregion

        #endregion
    }
}
