/*
 * Drives an intro video view: the constructor points Url at a video under the executing assembly's
 * Resources folder and creates the cancel command. CurrentPosition (a TimeSpan) and SliderPosition
 * (its tick count) mirror each other, and the m_bSliderPositionChanging flag stops an update on
 * one from bouncing back into the other. Cancelling sends a VIDEO_CLOSED report with the whole
 * seconds reached and VIDEO_VERSION through the client service, then raises CancelEvent.
 */
using System;
using SellaNex.MVVM.ViewModel;
using System.Reflection;
using System.IO;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Events;
using SellaNex.Network;

namespace SellaNex.Composer.Common.Dialogs
{
    public class FirstTimeVideoVM : IFWViewModel
    {
        /// <summary>
        /// Sent as the version argument of the close report.
        /// </summary>
        public const string VIDEO_VERSION = "4.2";

        protected IIFWServicesLocator ServicesLocator;

        protected String m_refUrl = "";
        public String Url
        {
            get
            {
                return this.m_refUrl;
            }
            set
            {
                if (m_refUrl != value)
                {
                    this.m_refUrl = value;
                    this.NotifyPropertyChanged("Url");
                }
            }
        }

        protected TimeSpan m_refCurrentPosition;
        public TimeSpan CurrentPosition
        {
            get
            {
                return this.m_refCurrentPosition;
            }
            set
            {
                if (m_refCurrentPosition != value)
                {
                    this.m_refCurrentPosition = value;

                    // The flag is raised while the slider is written, so
                    // HandleSliderPositionChanged does not write CurrentPosition back and re-enter
                    // this setter.
                    m_bSliderPositionChanging = true;
                    SliderPosition = m_refCurrentPosition.Ticks;
                    m_bSliderPositionChanging = false;

                    this.NotifyPropertyChanged("CurrentPosition");
                    SliderPosition = CurrentPosition.Ticks;
                }
            }
        }

        protected bool m_bSliderPositionChanging = false;
        protected Int64 m_refSliderPosition;
        public Int64 SliderPosition 
        {
            get
            {
                return this.m_refSliderPosition;
            }
            set
            {
                Int64 refOldValue = m_refSliderPosition;
                if (m_refSliderPosition != value)
                {
                    this.m_refSliderPosition = value;
                    HandleSliderPositionChanged(refOldValue, m_refSliderPosition);
                    this.NotifyPropertyChanged("SliderPosition");
                }
            }
        }
        protected virtual void HandleSliderPositionChanged(Int64 refOldValue, Int64 refNewValue)
        {
            // Only slider changes not made by the CurrentPosition setter move the position.
            // Example: the slider set to 50,000,000 ticks makes CurrentPosition 5 seconds, and
            // that setter then finds SliderPosition already equal and goes no further.
            if (!m_bSliderPositionChanging)
            {
                this.CurrentPosition = TimeSpan.FromTicks(refNewValue);
            }
        }

        protected IFWDelegateCommand m_cmdCancelCommand;
        public virtual IFWDelegateCommand CancelCommand
        {
            get
            {
                return this.m_cmdCancelCommand;
            }
        }
        protected bool CanExecuteCancelCommand(object objArguments)
        {
            return true;
        }
        protected void ExecuteCancelCommand(object objArguments)
        {
            // The cast truncates, so 12.9 seconds is reported as 12. The report is sent before the
            // cancel event is raised.
            ServicesLocator.Resolve<IIFSClientService>().SendReport("VIDEO_CLOSED", (int)CurrentPosition.TotalSeconds, VIDEO_VERSION);

            this.RaiseCancelEvent(null);
        }

        public event EventHandler<IFWGenericEventArgs<Object>> CancelEvent;

        protected void RaiseCancelEvent(Object objUnused)
        {
            if (this.CancelEvent != null)
            {
                this.CancelEvent(this, new IFWGenericEventArgs<Object>(objUnused));
            }
        }


        public FirstTimeVideoVM(IIFWServicesLocator ServicesLocator)
        {
            this.ServicesLocator = ServicesLocator;

            this.Url = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), @"Resources/Video/intro.wmv");

            this.m_cmdCancelCommand = new IFWDelegateCommand(this.ExecuteCancelCommand, this.CanExecuteCancelCommand);
        }
    }
}
