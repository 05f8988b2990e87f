/*
 * A lookless control implementing the loading indicator contract; its appearance comes entirely
 * from a default style. It exposes `HasProgress`, `Progress` and a services locator as dependency
 * properties, mainly for the style's bindings. Changes to the first two flow through static
 * callbacks into virtual handlers that subclasses can override. The locator is only stored.
 */
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.ServicesLocator.Interfaces.Logger;
using System;
using System.Windows;
using System.Windows.Controls;

namespace SellaNex.Assets.Controls
{
    public class IFWLoadingIndicatorControl : Control, IIFWLoadingIndicator, IIFWServicesClient, IDisposable
    {
        /// <summary>
        /// Defaults to false. The property only records whether a measurable progress exists;
        /// `Progress` is not cleared or checked against it.
        /// </summary>
        public static readonly DependencyProperty HasProgressProperty =
            DependencyProperty.Register("HasProgress", typeof(bool), typeof(IFWLoadingIndicatorControl),
            new FrameworkPropertyMetadata(false, new PropertyChangedCallback(OnHasProgressChanged)));

        public bool HasProgress
        {
            get { return (bool)GetValue(HasProgressProperty); }
            set {SetValue(HasProgressProperty, value); }
        }

        private static void OnHasProgressChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWLoadingIndicatorControl pTypedSender = (IFWLoadingIndicatorControl)d;
            bool pOldValue = (bool)e.OldValue;
            bool pNewValue = pTypedSender.HasProgress;
            pTypedSender.OnHasProgressChanged(pOldValue, pNewValue);
        }

        protected virtual void OnHasProgressChanged(bool oldHasProgress, bool newHasProgress)
        {
           
        }

        /// <summary>
        /// Defaults to 0.0. No coercion or validation is registered, so any double, including
        /// negative values or values above 1 or 100, is stored as given.
        /// </summary>
        public static readonly DependencyProperty ProgressProperty =
            DependencyProperty.Register("Progress", typeof(double), typeof(IFWLoadingIndicatorControl),
            new FrameworkPropertyMetadata(0.0, new PropertyChangedCallback(OnProgressChanged)));

        public double Progress
        {
            get { return (double)GetValue(ProgressProperty); }
            set { SetValue(ProgressProperty, value); }
        }

        private static void OnProgressChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWLoadingIndicatorControl pTypedSender = (IFWLoadingIndicatorControl)d;
            double pOldValue = (double)e.OldValue;
            double pNewValue = pTypedSender.Progress;
            pTypedSender.OnProgressChanged(pOldValue, pNewValue);
        }

        protected virtual void OnProgressChanged(double oldProgress, double newProgress)
        {
            
        }

        public static readonly DependencyProperty ServicesLocatorProperty =
            DependencyProperty.Register("ServicesLocator", typeof(IIFWServicesLocator), typeof(IFWLoadingIndicatorControl),
            new FrameworkPropertyMetadata(null));

        public IIFWServicesLocator ServicesLocator
        {
            get { return (IIFWServicesLocator)GetValue(ServicesLocatorProperty); }
            set { SetValue(ServicesLocatorProperty, value); }
        }

        /// <summary>
        /// Overriding `DefaultStyleKey` makes WPF look up the theme style keyed by this type.
        /// Without it the control would take the base `Control` style and get no template.
        /// </summary>
        static IFWLoadingIndicatorControl()
        {
            Type pForceType = typeof(IFWLoadingIndicatorControl);
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(pForceType, new FrameworkPropertyMetadata(pForceType));
        }

        public IFWLoadingIndicatorControl()
            : base()
        {
           
        }

        /// <summary>
        /// Holds no resources of its own; the method satisfies `IDisposable` so owners can treat
        /// all indicators alike.
        /// </summary>
        public void Dispose()
        {

        }
    }
}
