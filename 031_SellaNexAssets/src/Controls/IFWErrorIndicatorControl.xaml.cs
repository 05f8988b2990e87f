/*
 * A `UserControl` implementing the error indicator contract. It loads its layout from the
 * companion XAML and exposes a services locator and an error message as dependency properties. A
 * change of message flows through a static callback into an overridable handler; the locator is
 * only stored.
 */
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.ServicesLocator.Interfaces.Logger;
using System.Windows;
using System.Windows.Controls;

namespace SellaNex.Assets.Controls
{
    public partial class IFWErrorIndicatorControl : UserControl, IIFWErrorIndicator
    {
        public static readonly DependencyProperty ServicesLocatorProperty =
            DependencyProperty.Register("ServicesLocator", typeof(IIFWServicesLocator), typeof(IFWErrorIndicatorControl),
            new FrameworkPropertyMetadata(null));

        public IIFWServicesLocator ServicesLocator
        {
            get { return (IIFWServicesLocator)GetValue(ServicesLocatorProperty); }
            set { SetValue(ServicesLocatorProperty, value); }
        }

        /// <summary>
        /// Defaults to an empty string rather than null, so bindings show nothing until a message
        /// is set.
        /// </summary>
        public static readonly DependencyProperty ErrorMessageProperty =
            DependencyProperty.Register("ErrorMessage", typeof(string), typeof(IFWErrorIndicatorControl),
            new FrameworkPropertyMetadata("", new PropertyChangedCallback(OnErrorMessageChanged)));

        public string ErrorMessage
        {
            get { return (string)GetValue(ErrorMessageProperty); }
            set { SetValue(ErrorMessageProperty, value); }
        }

        /// <summary>
        /// Takes the new value from the getter, after any coercion, and passes both values to the
        /// virtual handler.
        /// </summary>
        private static void OnErrorMessageChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWErrorIndicatorControl pTypedSender = (IFWErrorIndicatorControl)d;
            string pOldValue = (string)e.OldValue;
            string pNewValue = pTypedSender.ErrorMessage;
            pTypedSender.OnErrorMessageChanged(pOldValue, pNewValue);
        }

        protected virtual void OnErrorMessageChanged(string oldErrorMessage, string newErrorMessage)
        {
         
        }

        /// <summary>
        /// `InitializeComponent` loads the XAML layout; named elements exist only after it runs.
        /// </summary>
        public IFWErrorIndicatorControl() :base()
        {
            InitializeComponent();
        }

        public void Dispose()
        {

        }    
    }
}
