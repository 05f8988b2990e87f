/*
 * Runs a template storyboard as a progress indicator, keeping it at a point in time proportional
 * to where Value sits between Minimum and Maximum. When the template is applied, the control
 * enters the "RangeState" visual state, takes its storyboard, measures the storyboard's length,
 * starts it as controllable on the template root and pauses it at once. After that, every real
 * change to Value, Minimum or Maximum seeks the paused storyboard to the matching time.
 */
namespace SellaNex.Controls.Common
{
    using System;
    using System.Reflection;
    using System.Windows;
    using System.Windows.Controls.Primitives;
    using System.Windows.Media;
    using System.Windows.Media.Animation;

    [TemplateVisualState( Name=MAIN_VISUALSTATE_NAME, GroupName=MAIN_VISUALSTATE_GROUPNAME )]
    public class IFWProgressBarStoryboard : RangeBase
    {
        private const string MAIN_VISUALSTATE_NAME = "RangeState";
        private const string MAIN_VISUALSTATE_GROUPNAME = "CommonStateGroup";

        /// <summary>
        /// Holds the storyboard of the current template's visual state; it is null until a template
        /// supplies that state with a storyboard, and while it is null every seek is skipped.
        /// </summary>
        private Storyboard m_refStoryboard;
        /// <summary>
        /// Holds the storyboard's full length, measured once for each applied template.
        /// </summary>
        private TimeSpan m_refStoryboardTimeSpan;


        static IFWProgressBarStoryboard()
        {
            DefaultStyleKeyProperty.OverrideMetadata( typeof( IFWProgressBarStoryboard ), new FrameworkPropertyMetadata( typeof( IFWProgressBarStoryboard ) ) );
        }

        public IFWProgressBarStoryboard()
        {
            // This 0 to 100 default range means a Value of 25 seeks a quarter of the way into the
            // storyboard.
            Minimum = 0;
            Maximum = 100;
        }


        protected override void OnValueChanged(double dOldValue, double dNewValue)
 	    {
		    base.OnValueChanged(dOldValue, dNewValue);
            // The seek is skipped when the helper reports the old and new values as equal.
            if (!SellaNex.Maths.IFWMathHelper.Equal(dOldValue, dNewValue))
            {
                UpdateStoryboard();
            }
	    }
	
	    protected override void OnMinimumChanged(double dOldMinimum, double dNewMinimum)
 	    {
		    base.OnMinimumChanged(dOldMinimum, dNewMinimum);
            if (!SellaNex.Maths.IFWMathHelper.Equal(dOldMinimum, dNewMinimum))
            {
                UpdateStoryboard();
            }
	    }
	
	    protected override void OnMaximumChanged(double dOldMaximum, double dNewMaximum)
 	    {
		    base.OnMaximumChanged(dOldMaximum, dNewMaximum);
            if (!SellaNex.Maths.IFWMathHelper.Equal(dOldMaximum, dNewMaximum))
            {
                UpdateStoryboard();
            }
	    }


        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Drops the storyboard from any earlier template before the new template's state is
            // read.
            if (m_refStoryboard != null)
            {
                m_refStoryboard.Stop( this );
                m_refStoryboard = null;
            }
            VisualState refVisualState = GetTemplateChild( MAIN_VISUALSTATE_NAME ) as VisualState;
            if (refVisualState != null)
            {
                VisualStateManager.GoToState(this, MAIN_VISUALSTATE_NAME, false);
                m_refStoryboard = refVisualState.Storyboard;
                if (m_refStoryboard != null)
                {
                    m_refStoryboardTimeSpan = GetStoryboardTimeSpan( m_refStoryboard );
                    // The first visual child, the template root, serves as the containing object
                    // for Begin, Pause and Seek. Begin is called with true so the storyboard is
                    // controllable, and the immediate Pause ensures that only later seeks move it.
                    DependencyObject refItem = VisualTreeHelper.GetChild( this, 0 );
                    if ((refItem != null) && (refItem is FrameworkElement))
                    {
                        m_refStoryboard.Begin( refItem as FrameworkElement, true );
                        m_refStoryboard.Pause( refItem as FrameworkElement );
                    }
                    // Seeks right away so the new template reflects the current Value.
                    UpdateStoryboard();
                }
            }
        }

        /// <summary>
        /// Returns the storyboard's own Duration when it is explicit. Otherwise it returns the
        /// longest explicit child Duration or the last key frame time, whichever is larger. Key
        /// frames are read through reflection from any child with a KeyFrames list, and only the
        /// last frame is checked. For example, a child lasting 2 s beside a keyframe animation
        /// whose last KeyTime is 3 s gives 3 s. If nothing qualifies, the result is zero, and every
        /// seek then lands at the start.
        /// </summary>
        private TimeSpan GetStoryboardTimeSpan(Storyboard refStoryboard)
        {
            TimeSpan mTimeSpan = TimeSpan.Zero;
            if (refStoryboard != null)
            {
                if (refStoryboard.Duration.HasTimeSpan)
                {
                    mTimeSpan = refStoryboard.Duration.TimeSpan;
                }
                else
                {
                    foreach (var refTimeLine in refStoryboard.Children)
                    {
                        if (refTimeLine.Duration.HasTimeSpan && (refTimeLine.Duration.TimeSpan > mTimeSpan))
                        {
                            mTimeSpan = refTimeLine.Duration.TimeSpan;
                        }
                        else
                        {
                            PropertyInfo refPropertyInfo = refTimeLine.GetType().GetProperty( "KeyFrames" );
                            if (refPropertyInfo != null)
                            {
                                System.Collections.IList refKeyFrames = refPropertyInfo.GetValue( refTimeLine, null ) as System.Collections.IList;
                                if ((refKeyFrames != null) && (refKeyFrames.Count > 0))
                                {
                                    object refKeyFrame = refKeyFrames[refKeyFrames.Count - 1];
                                    PropertyInfo refKeyTime = refKeyFrame.GetType().GetProperty( "KeyTime" );
                                    if ((refKeyTime != null) && (refKeyTime.PropertyType == typeof(KeyTime)))
                                    {
                                        KeyTime refTmp = ( KeyTime )refKeyTime.GetValue( refKeyFrame, null );
                                        // Percent, Uniform and Paced key times are ignored; only
                                        // fixed time spans count.
                                        if ((refTmp.Type == KeyTimeType.TimeSpan) && (refTmp.TimeSpan > mTimeSpan))
                                        {
                                            mTimeSpan = refTmp.TimeSpan;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return mTimeSpan;
        }

        private void UpdateStoryboard()
        {
            if (m_refStoryboard != null)
            {
                // When Minimum equals Maximum, the proportion below would divide by zero, so the
                // storyboard jumps to the start instead.
                if (!SellaNex.Maths.IFWMathHelper.Equal(Minimum, Maximum))
                {
                    // For example, with Minimum 0, Maximum 100, Value 40 and a 2000 ms storyboard,
                    // the seek goes to 40/100 × 2000 = 800 ms.
                    TimeSpan mTimeSpan = TimeSpan.FromMilliseconds((Value - Minimum)/(Maximum - Minimum)*m_refStoryboardTimeSpan.TotalMilliseconds);
                    DependencyObject refItem = VisualTreeHelper.GetChild( this, 0 );
                    if ((refItem != null) && (refItem is FrameworkElement))
                    {
                        m_refStoryboard.Seek( refItem as FrameworkElement, mTimeSpan, TimeSeekOrigin.BeginTime );
                    }
                }
                else
                {
                    m_refStoryboard.Seek( TimeSpan.Zero );
                }
            }
        }
    }
}
