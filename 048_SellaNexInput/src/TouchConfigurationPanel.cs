/*
 * A WPF panel that lets the user pick a touch acquisition rate from 30 to 120 Hz. The choice is
 * stored as a delay in milliseconds in the shared static
 * TouchExtensions.PreferredAcquisitionDelay. On construction the panel checks the radio button
 * that matches the current delay, and each later check writes that button's delay back. The exit
 * button raises a bubbling Closed routed event, which TouchExtensions handles by removing the
 * panel from its grid and disposing it.
 */
using System;
using System.Windows;
using SellaNex.Input.Controls;

namespace SellaNex.Input
{
    public partial class TouchConfigurationPanel : System.Windows.Controls.UserControl, System.IDisposable
    {
        /// <summary>
        /// Each delay is the number of milliseconds per frame, found as 1000 divided by the rate
        /// and truncated: 1000 / 30 = 33.3, stored as 33.
        /// </summary>
        private static int DELAY_30HZ = 33;
        private static int DELAY_40HZ = 25;
        private static int DELAY_50HZ = 20;
        /// <summary>
        /// 1000 / 60 = 16.67 truncates to 16, so this choice runs slightly faster than 60 Hz; 120
        /// Hz likewise gets 8 from 8.33.
        /// </summary>
        private static int DELAY_60HZ = 16;
        private static int DELAY_70HZ = 14;
        private static int DELAY_80HZ = 12;
        private static int DELAY_90HZ = 11;
        private static int DELAY_100HZ = 10;
        private static int DELAY_110HZ = 9;
        private static int DELAY_120HZ = 8;

        /// <summary>
        /// Registered with bubble routing, so handlers on the panel or on any ancestor receive
        /// Closed.
        /// </summary>
        public static readonly System.Windows.RoutedEvent ClosedEvent = System.Windows.EventManager.RegisterRoutedEvent("Closed", System.Windows.RoutingStrategy.Bubble, typeof(System.Windows.RoutedEventHandler), typeof(TouchConfigurationPanel));

        /// <summary>
        /// Closed routed event
        /// </summary>
        public event System.Windows.RoutedEventHandler Closed
        {
            add { this.AddHandler(ClosedEvent, value); }
            remove { this.RemoveHandler(ClosedEvent, value); }
        }

        /// <summary>
        /// A method to raise the Closed event
        /// </summary>
        protected System.Windows.RoutedEventArgs RaiseClosedEvent()
        {
            return TouchConfigurationPanel.RaiseClosedEvent(this);
        }

        /// <summary>
        /// A static method to raise the Closed event on a target element
        /// </summary>
        /// <param name="target">UIElement or ContentElement on which to raise the event</param>
        internal static System.Windows.RoutedEventArgs RaiseClosedEvent(System.Windows.DependencyObject target)
        {
            // With no target nothing is raised, and the caller gets null instead of event
            // arguments.
            if (target == null)
            {
                return null;
            }

            System.Windows.RoutedEventArgs routedEventArgs = new System.Windows.RoutedEventArgs();
            routedEventArgs.RoutedEvent = TouchConfigurationPanel.ClosedEvent;

            // A target that is neither a UIElement nor a ContentElement gets no event, but the
            // arguments are still returned.
            if (target is UIElement)
            {
                (target as UIElement).RaiseEvent(routedEventArgs);
            }
            else if (target is ContentElement)
            {
                (target as ContentElement).RaiseEvent(routedEventArgs);
            }

            return routedEventArgs;
        }

        public TouchConfigurationPanel() : base()
        {
            // Init reads the m_refRadio fields, so InitializeComponent has to run before it.
            this.InitializeComponent();
            this.Init();
        }
	
		public void Dispose() {
		}

        /// <summary>
        /// Maps the checked button to its delay; a sender that is none of the ten buttons changes
        /// nothing. The setter ignores a value that equals the current one or is not above zero.
        /// Otherwise it forwards the value to the touch device manager, if one exists.
        /// </summary>
        public void RadioButton_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            System.Windows.Controls.RadioButton tRadioButton = (sender as System.Windows.Controls.RadioButton);

            if (tRadioButton == this.m_refRadio30)
            {
                TouchExtensions.PreferredAcquisitionDelay = DELAY_30HZ;
            }
            else if (tRadioButton == this.m_refRadio40)
            {
                TouchExtensions.PreferredAcquisitionDelay = DELAY_40HZ;
            }
            else if (tRadioButton == this.m_refRadio50)
            {
                TouchExtensions.PreferredAcquisitionDelay = DELAY_50HZ;
            }
            else if (tRadioButton == this.m_refRadio60)
            {
                TouchExtensions.PreferredAcquisitionDelay = DELAY_60HZ;
            }
            else if (tRadioButton == this.m_refRadio70)
            {
                TouchExtensions.PreferredAcquisitionDelay = DELAY_70HZ;
            }
            else if (tRadioButton == this.m_refRadio80)
            {
                TouchExtensions.PreferredAcquisitionDelay = DELAY_80HZ;
            }
            else if (tRadioButton == this.m_refRadio90)
            {
                TouchExtensions.PreferredAcquisitionDelay = DELAY_90HZ;
            }
            else if (tRadioButton == this.m_refRadio100)
            {
                TouchExtensions.PreferredAcquisitionDelay = DELAY_100HZ;
            }
            else if (tRadioButton == this.m_refRadio110)
            {
                TouchExtensions.PreferredAcquisitionDelay = DELAY_110HZ;
            }
            else if (tRadioButton == this.m_refRadio120)
            {
                TouchExtensions.PreferredAcquisitionDelay = DELAY_120HZ;
            }
        }

        public void ExitButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // TouchExtensions listens for Closed and then removes, unsubscribes and disposes this
            // panel.
            this.RaiseClosedEvent();
        }

        /// <summary>
        /// Checks the fastest rate whose delay is not below the current delay. For the default of
        /// 15 ms, the tests from 8 to 14 fail and 15 &lt;= 16 selects 60 Hz.
        /// </summary>
        private void Init()
        {
            int tPreferredAcquisitionDelay = TouchExtensions.PreferredAcquisitionDelay;
            // The tests must run from the smallest delay upward, because each one only checks an
            // upper bound. Any delay above 25, such as 33 or 50, ends at 30 Hz.
            if (tPreferredAcquisitionDelay <= DELAY_120HZ)
            {
                this.m_refRadio120.IsChecked = true;
            }
            else if (tPreferredAcquisitionDelay <= DELAY_110HZ)
            {
                this.m_refRadio110.IsChecked = true;
            }
            else if (tPreferredAcquisitionDelay <= DELAY_100HZ)
            {
                this.m_refRadio100.IsChecked = true;
            }
            else if (tPreferredAcquisitionDelay <= DELAY_90HZ)
            {
                this.m_refRadio90.IsChecked = true;
            }
            else if (tPreferredAcquisitionDelay <= DELAY_80HZ)
            {
                this.m_refRadio80.IsChecked = true;
            }
            else if (tPreferredAcquisitionDelay <= DELAY_70HZ)
            {
                this.m_refRadio70.IsChecked = true;
            }
            else if (tPreferredAcquisitionDelay <= DELAY_60HZ)
            {
                this.m_refRadio60.IsChecked = true;
            }
            else if (tPreferredAcquisitionDelay <= DELAY_50HZ)
            {
                this.m_refRadio50.IsChecked = true;
            }
            else if (tPreferredAcquisitionDelay <= DELAY_40HZ)
            {
                this.m_refRadio40.IsChecked = true;
            }
            else
            {
                this.m_refRadio30.IsChecked = true;
            }
        }
    }
}
