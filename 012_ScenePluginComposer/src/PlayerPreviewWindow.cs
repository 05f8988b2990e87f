/*
 * Preview window content that runs a presentation in full-screen-sized preview mode and closes
 * itself through the cancel path. The preview service provider passed to the constructor supplies
 * the services locator and the crash reporting, and this window disposes the provider. Setting
 * Presentation moves a reference count and a close-request handler from the old presentation to
 * the new one. The exit command, a close request from the presentation and an exception passed to
 * cancel all end in ExecuteCancelCommand. Dispose clears Presentation, so the last presentation is
 * released through the same path.
 */
using System;
using System.Windows;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.Presentation.Common.Interfaces.Dialogs;
using SellaNex.Presentation.Common.Services;
using SellaNex.Presentation.Common.Services.Dialogs;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Presentation.Visuals.Presentation;
using SellaNex.SystemCore;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;
using SellaNex.Presentation.Common.Interfaces;
using SellaNex.ServicesLocator;
using FrameworkEvents = SellaNex.Events.IFWCommonEvents;

namespace Scene.Plugin.Composer
{
    public class PlayerPreviewWindow : WindowContent
    {
        #region IsTrialOverlayVisible

        protected bool m_bIsTrialOverlayVisible;

        public bool IsTrialOverlayVisible
        {
            get
            {
                return m_bIsTrialOverlayVisible;
            }

            set
            {
                if (m_bIsTrialOverlayVisible != value)
                {
                    m_bIsTrialOverlayVisible = value;
                    NotifyPropertyChanged("IsTrialOverlayVisible");
                }
            }
        }
        #endregion

        #region PreviewSize

        /// <summary>
        /// Fallback size, returned only when the main window or its composition target is not
        /// available.
        /// </summary>
        protected Size m_PreviewSize = new Size(1920, 1080);

        public Size PreviewSize
        {
            // Converts the physical pixel bounds of the screen that holds the main window into
            // device-independent units. For example, a 2560x1440 screen at 150% scaling gives M11
            // = M22 = 1.5, so the result is about 1707x960.
            get
            {
                if (Application.Current.MainWindow != null)
                {
                    PresentationSource source = PresentationSource.FromVisual(Application.Current.MainWindow);
                    if (source != null && source.CompositionTarget != null)
                    {
                        //calculation of pixel count in a device independant area
                        Matrix matrix = source.CompositionTarget.TransformToDevice;
                        // M11 and M22 are the horizontal and vertical device-pixel-per-unit scale
                        // factors of the window's composition target.
                        double dDpiWidthFactor = matrix.M11;
                        double dDpiHeightFactor = matrix.M22;

                        System.Windows.Forms.Screen currentScreen = System.Windows.Forms.Screen.FromHandle(new WindowInteropHelper(Application.Current.MainWindow).Handle);                    
                        
                        return new Size((currentScreen.Bounds.Width / dDpiWidthFactor),
                                (currentScreen.Bounds.Height / dDpiHeightFactor));
                    }
                }

                return m_PreviewSize;
            }
        }
        #endregion

        #region Serviceslocator

        protected IIFWServicesLocator m_ServicesLocator = null;

        public IIFWServicesLocator ServicesLocator
        {
            get
            {
                return m_ServicesLocator;
            }
            set
            {
                if (!Object.ReferenceEquals(m_ServicesLocator, value))
                {
                    m_ServicesLocator = value;
                    NotifyPropertyChanged("ServicesLocator");
                }
            }
        }
        #endregion

        #region Presentation

        protected PresentationVM m_Presentation = null;

        public PresentationVM Presentation
        {
            get
            {
                return m_Presentation;
            }
            set
            {
                // The old value is kept so HandlePresentationChanged can unhook it after the field
                // already points to the new value.
                PresentationVM objOldValue = m_Presentation;

                if (!Object.ReferenceEquals(m_Presentation, value))
                {
                    m_Presentation = value;
                    // The handler moves are done before the change notice, so listeners see a
                    // presentation that is already wired.
                    HandlePresentationChanged(objOldValue, value);
                    NotifyPropertyChanged("Presentation");
                }
            }
        }
        #endregion

        #region ExitPreviewModeCommand

        protected IFWDelegateCommand m_ExitPreviewModeCommand;

        [System.ComponentModel.Browsable(false)]
        public virtual IFWDelegateCommand ExitPreviewModeCommand
        {
            get
            {
                return m_ExitPreviewModeCommand;
            }
        }

        #endregion

        #region PreviewServiceProvider

        protected PreviewServiceProvider m_PreviewServiceProvider = null;

        #endregion

        #region Constructor / destructor

        public PlayerPreviewWindow(PreviewServiceProvider provider)
        {
            m_PreviewServiceProvider = provider;

            // The provider must not be null, because it is dereferenced here before any other use.
            ServicesLocator = provider.ServicesLocator;

            CanAllowTransparency = false;

            // The can-execute callback always returns true, so the exit command is never disabled.
            m_ExitPreviewModeCommand = new IFWDelegateCommand(ExecuteExitPreviewModeCommand, CanExecuteExitPreviewModeCommand);
        }

        protected override void ExecuteCancelCommand(object objArguments)
        {
            IDialogService dialogService = null;

            // Only an exception argument triggers a crash report, and the provider may return a
            // dialog service to use for the message afterwards.
            if (objArguments is Exception)
            {
                dialogService = m_PreviewServiceProvider.SendCrashReport(objArguments);               
            }

            // The base cancel runs between the report and the message box, whatever the argument
            // is.
            base.ExecuteCancelCommand(objArguments);
            
            if (objArguments is Exception && dialogService != null)
            {
                // The message is queued on the UI thread at Background priority, so it shows after
                // the dispatcher has handled higher-priority work queued by the cancel.
                this.InvokeOnUIThread(() =>
                {
                    dialogService.ShowMessageBox("Unexpected error", "Closing Preview Mode due to an unexpected error. You can try again after clicking the Ok button.",
            @"pack://application:,,,/SellaNex.Presentation.Common;Component/Resources/Images/error.png", null, MessageBoxAction.OK);
                }, DispatcherPriority.Background);
            }
        }

        #endregion

        #region Commands' callbacks

        protected void ExecuteExitPreviewModeCommand(object objArguments)
        {
            // Passing null cancels without sending a crash report or showing an error message.
            this.ExecuteCancelCommand(null);
        }

        protected bool CanExecuteExitPreviewModeCommand(object objArguments)
        {
            return true;
        }

        #endregion

        #region Framework Presentation Events

        protected void HandlePresentationChanged(PresentationVM presOldValue, PresentationVM presNewValue)
        {
            // The handler is detached before the reference is released, so the old presentation
            // does not call back into this window after it is let go.
            if (presOldValue != null)
            {
                presOldValue.RemoveTreeEventHandler(FrameworkEvents.CloseApplicationRequestedTreeEvent, new IFWTreeEventHandler(OnCloseApplicationRequested));
                presOldValue.RemoveReference();
            }

            if (presNewValue != null)
            {
                // The reference is taken before the handler is attached, which mirrors the removal
                // order above.
                presNewValue.AddReference();
                presNewValue.AddTreeEventHandler(FrameworkEvents.CloseApplicationRequestedTreeEvent, new IFWTreeEventHandler(OnCloseApplicationRequested));
            }
        }

        protected void OnCloseApplicationRequested(IFWTreeViewModel source, IFWTreeEventArgs args)
        {
            // Stops the close-application request from propagating any further, so it only closes
            // this preview.
            args.IsPropagating = false;

            this.ExecuteCancelCommand(null);
        }

        #endregion

        #region IFWDisposableObject

        /// <summary>
        /// Clearing Presentation goes through its setter, which unhooks the handler and releases
        /// the reference. After this call the provider field is null.
        /// </summary>
        public override void Dispose()
        {
            m_PreviewServiceProvider.Dispose();
            m_PreviewServiceProvider = null;

            Presentation = null;
            ServicesLocator = null;

        }

        #endregion
    }
}
