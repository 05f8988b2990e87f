using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

using SellaNex.Controls.Features;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Styles.Strato.Controls
{
    /// <summary>
    /// Shows its content briefly as feedback to a user action (play, pause, manipulation...):
    /// DoFeedback makes the content appear and fade out. Hidden between two feedbacks.
    /// </summary>
    public class IFWStratoFeedback : ContentControl, IIFWFeedbackProvider
    {
        public static readonly DependencyProperty ShowFeedbackProperty =
            DependencyProperty.Register("ShowFeedback", typeof(bool), typeof(IFWStratoFeedback), new FrameworkPropertyMetadata(true));

        public bool ShowFeedback
        {
            get { return (bool)GetValue(ShowFeedbackProperty); }
            set { SetValue(ShowFeedbackProperty, value); }
        }

        public IFWStratoFeedback()
        {
            Opacity = 0;
            IsHitTestVisible = false;
        }

        public void DoFeedback(IIFWServicesLocator refServicesLocator)
        {
            if (!ShowFeedback)
            {
                return;
            }

            BeginAnimation(OpacityProperty, new DoubleAnimation(1, 0, new Duration(TimeSpan.FromSeconds(1))) { FillBehavior = FillBehavior.HoldEnd });
        }
    }
}
