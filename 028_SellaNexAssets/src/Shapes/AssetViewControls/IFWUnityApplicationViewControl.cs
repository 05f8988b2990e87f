/*
 * A WPF control that shows a separately running application window inside its template and lets
 * the user interact with it. Frames raised by the domain component's CaptureReceived event are
 * copied into a WriteableBitmap on PART_Rendering. Mouse and touch input on that image is turned
 * into posted window mouse messages for UnityWindowHandle. A 200 ms timer keeps that window's size
 * in step with the control's on-screen size, scaled by the rendering quality. m_nLastWindowWidth
 * and m_nLastWindowHeight are written by UpdateWindowSize and read by the input mapping.
 * Visibility changes start and stop the application, and the domain component's loading, running
 * and debug flags choose which template roots are shown.
 */
using System;
using System.ComponentModel.Composition;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using SellaNex.Assets.Applications.DomainComponents;
using SellaNex.Assets.Attributes;
using SellaNex.Assets.Containers;
using SellaNex.Assets.Controls;
using SellaNex.Assets.Services;
using SellaNex.Assets.Shapes.AssetViews;
using SellaNex.Assets.Shapes.Contracts;
using SellaNex.Attributes;
using SellaNex.MVVM.ViewModel;
using Size = System.Windows.Size;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.Assets.ViewControls;

namespace SellaNex.Assets.Shapes.AssetViewControls
{
    [TemplatePart(Name = "PART_Rendering", Type = typeof (Image))]
    [IFWViewControlDefinition(InterfaceType = typeof (IFWUnityApplicationViewVM))]
    [IFWComposer(IsBrowsable = true, DisplayedName = "UnityApplication")]
    public class IFWUnityApplicationViewControl : IFWAbstractAssetViewControl<IFWUnityApplicationViewVM, IIFWUnityApplicationContract>
    {
        /// <summary>
        /// Pixel change in width or height needed before the window is resized, while the last
        /// resize is at most c_nFineResizeDeltaTime ms old; after that the threshold drops to 2 px.
        /// </summary>
        public const int c_dSizeRefreshThreshold = 50;
        /// <summary>
        /// Milliseconds after a successful resize during which the coarse c_dSizeRefreshThreshold
        /// applies.
        /// </summary>
        public const int c_nFineResizeDeltaTime = 2000;

        /// <summary>
        /// Template parts found by GetTemplateParts; any of them is null when the template lacks
        /// it, so every user checks for null first.
        /// </summary>
        protected Image m_refPARTRendering;
        protected Grid m_refPARTRenderingHost;
        public FrameworkElement m_refPARTIdleRoot;
        public FrameworkElement m_refPARTLoadingRoot;
        public FrameworkElement m_refPARTRunningRoot;
        public FrameworkElement m_refPARTDebugRoot;

        /// <summary>
        /// The one touch device whose input is forwarded; null when none is captured, and while it
        /// is set, other touches are ignored.
        /// </summary>
        protected TouchDevice m_refCapturedDevice;
        protected DispatcherTimer m_refResizeTimer;
        /// <summary>
        /// Size last applied through SetWindowPos, in window pixels. Both stay 0 until the first
        /// successful resize, so input posted before then maps to (0, 0).
        /// </summary>
        protected int m_nLastWindowWidth;
        protected int m_nLastWindowHeight;
        /// <summary>
        /// Indicator obtained from the factory in BindToTemplateParts, placed in the loading root
        /// and handed back in UnbindFromTemplateParts.
        /// </summary>
        protected IIFWLoadingIndicator m_refLoadingIndicator;

        /// <summary>
        /// Special insert-after handles used by the Win32 SetWindowPos call.
        /// </summary>
        public IntPtr HWND_TOPMOST = new IntPtr(-1);
        public IntPtr HWND_NOTOPMOST = new IntPtr(-2);
        public IntPtr HWND_TOP = new IntPtr(0);
        public IntPtr HWND_BOTTOM = new IntPtr(1);

        /// <summary>
        /// Win32 mouse messages; their lParam carries y in the high 16 bits and x in the low 16
        /// bits, and MK_LBUTTON in wParam marks the left button as held.
        /// </summary>
        public const uint WM_MOUSEMOVE = 0x0200;
        public const uint WM_LBUTTONDOWN = 0x0201;
        public const uint WM_LBUTTONUP = 0x0202;
        public const int MK_LBUTTON = 0x0001;

        /// <summary>
        /// SetWindowPos flags: do not activate the window, and keep its own and its owner's Z order
        /// unchanged.
        /// </summary>
        public const UInt32 SWP_NOACTIVATE = 0x0010;
        public const UInt32 SWP_NOZORDER = 0x0004;
        public const UInt32 SWP_NOOWNERZORDER = 0x0200;

        /// <summary>
        /// Starts at construction time, so the coarse 50 px threshold also applies during the first
        /// 2 s of the control's life.
        /// </summary>
        protected DateTime m_timLastResizeTime = DateTime.Now;
        /// <summary>
        /// Queues the message to the window's thread and returns without waiting for it to be
        /// handled.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "PostMessage", SetLastError = true)]
        private static extern int PostMessage(IntPtr hWnd, UInt32 Msg, int wParam, int lParam);

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int nX, int nY, int nWidth, int nHeight, UInt32 uFlags);

        // static ctor that overrides metadata, so that style properites will be applied
        static IFWUnityApplicationViewControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(IFWUnityApplicationViewControl), new FrameworkPropertyMetadata(typeof(IFWUnityApplicationViewControl)));
        }

        /// <summary>
        /// Reuses the current bitmap for each frame of the same rounded size and builds a new one
        /// only when that size changes.
        /// </summary>
        protected void OnDomainComponentCaptureReceived(object sender, CaptureReceivedEventArgs e)
        {
            // Widths and heights are rounded down to a multiple of 4, so a 1023x601 capture is
            // drawn as 1020x600. The copy below reads the first nWidth*3 bytes of each
            // e.Width*3 byte source row for nHeight rows of e.Data.
            int nWidth = (e.Width / 4) * 4;
            int nHeight = (e.Height / 4) * 4;

            // A new bitmap is needed when there is no source yet, the source is some other kind of
            // image, or its size differs from the rounded frame size.
            if (m_refPARTRendering.Source == null || !(m_refPARTRendering.Source is WriteableBitmap) || (m_refPARTRendering.Source as WriteableBitmap).Width != nWidth || (m_refPARTRendering.Source as WriteableBitmap).Height != nHeight)
            {
                double dpiX = 96;
                double dpiY = 96;
                System.Windows.Media.PixelFormat pf = System.Windows.Media.PixelFormats.Rgb24;

                // At 96 dpi one pixel equals one device-independent unit, so the bitmap's Width
                // and Height equal nWidth and nHeight and the size check above compares like with
                // like.
                WriteableBitmap writableBitmap = new WriteableBitmap(nWidth, nHeight, dpiX, dpiY, System.Windows.Media.PixelFormats.Rgb24, null);

                m_refPARTRendering.Source = writableBitmap;
                m_refPARTRendering.Stretch = System.Windows.Media.Stretch.Uniform;
                m_refPARTRendering.Width = nWidth;
                m_refPARTRendering.Height = nHeight;

                // Mirrors the image vertically about its top edge, then moves it down by nHeight,
                // so it stays in place but row 0 of the data is drawn at the bottom.
                TransformGroup tgroup = new TransformGroup();
                tgroup.Children.Add(new ScaleTransform(1, -1, 0, 0));
                tgroup.Children.Add(new TranslateTransform(0, nHeight));
                m_refPARTRendering.RenderTransform = tgroup;

                // The host grid is given the same size as the image.
                m_refPARTRenderingHost.Width = nWidth;
                m_refPARTRenderingHost.Height = nHeight;
            }

            WriteableBitmap writeableBitmap = m_refPARTRendering.Source as WriteableBitmap;
            // The back buffer may only be written while locked; AddDirtyRect followed by Unlock
            // makes WPF show the new pixels.
            writeableBitmap.Lock();
            for (int nRow = 0; nRow < nHeight; nRow++)
            {
                // Rows are copied one at a time because the source row is e.Width*3 bytes while
                // the destination row is BackBufferStride bytes. For a 1023-wide frame, each
                // source row is 3069 bytes and 3060 of them are copied.
                Marshal.Copy(e.Data, nRow * e.Width * 3, writeableBitmap.BackBuffer + nRow * writeableBitmap.BackBufferStride, nWidth * 3);
            }
            writeableBitmap.AddDirtyRect(new Int32Rect(0, 0, nWidth, nHeight));
            writeableBitmap.Unlock();
        }

        /// <summary>
        /// Tries to size the new window straight away instead of waiting for the next timer tick;
        /// it is skipped when the computed size is within the threshold of the last applied size.
        /// </summary>
        protected void OnDomainComponentUnityWindowHandleChanged(object sender, IFWPropertyChangedEventArgs<IntPtr> args)
        {
            UpdateWindowSize();
        }

        protected void OnDomainComponentIsRunningChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            UpdateStateRoot();
        }

        protected void OnDomainComponentIsLoadingChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            UpdateStateRoot();
        }

        protected void OnDomainComponentIsInDebugModeChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            UpdateDebugRoot();
        }

        protected void OnResizeTimerTick(object sender, EventArgs e)
        {
            UpdateWindowSize();
        }

        /// <summary>
        /// Showing the control starts the application and hiding it stops it.
        /// </summary>
        public void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (IsVisible)
            {
                TryStartApplication();
            }
            else
            {
                TryStopApplication();
            }
        }

        /// <summary>
        /// A press is forwarded only when the content relation is OneWayCrush or MutualCrush and
        /// the application runs. Capturing the mouse keeps move and up events coming to the image
        /// after the pointer leaves it.
        /// </summary>
        protected void OnRenderingMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (TypedInterface != null)
            {
                if (TypedInterface.ContainerContentRelation == ContainerContentRelations.OneWayCrush || TypedInterface.ContainerContentRelation == ContainerContentRelations.MutualCrush)
                {
                    if (DomainComponent.IsRunning)
                    {
                        IntPtr refHWND = DomainComponent.UnityWindowHandle;

                        OnRenderingInputDeviceDown(e.GetPosition(m_refPARTRendering));
                        m_refPARTRendering.CaptureMouse();
                        e.Handled = true;
                    }
                }
            }
        }

        /// <summary>
        /// Moves are forwarded only during a capture started by OnRenderingMouseDown, and they are
        /// marked handled even while the application is not running.
        /// </summary>
        protected void OnRenderingMouseMove(object sender, MouseEventArgs e)
        {
            if (m_refPARTRendering.IsMouseCaptured)
            {
                if (DomainComponent.IsRunning)
                {
                    IntPtr refHWND = DomainComponent.UnityWindowHandle;

                    OnRenderingInputDeviceMove(e.GetPosition(m_refPARTRendering));
                }
                e.Handled = true;
            }
        }

        /// <summary>
        /// Capture is released even when the application has stopped, so the image never keeps the
        /// mouse.
        /// </summary>
        protected void OnRenderingMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (m_refPARTRendering.IsMouseCaptured)
            {
                if (DomainComponent.IsRunning)
                {
                    IntPtr refHWND = DomainComponent.UnityWindowHandle;

                    OnRenderingInputDeviceUp(e.GetPosition(m_refPARTRendering));
                }
                m_refPARTRendering.ReleaseMouseCapture();
                e.Handled = true;
            }
        }
        
        /// <summary>
        /// Only the first touch is captured and forwarded; any further finger that lands while
        /// m_refCapturedDevice is set is left unhandled.
        /// </summary>
        protected void OnRenderingTouchDown(object sender, TouchEventArgs e)
        {
            if (TypedInterface != null)
            {
                if (TypedInterface.ContainerContentRelation == ContainerContentRelations.OneWayCrush || TypedInterface.ContainerContentRelation == ContainerContentRelations.MutualCrush)
                {
                    if (DomainComponent.IsRunning)
                    {
                        IntPtr refHWND = DomainComponent.UnityWindowHandle;

                        if (m_refCapturedDevice == null)
                        {
                            m_refCapturedDevice = e.TouchDevice;
                            m_refCapturedDevice.Capture(m_refPARTRendering);
                            OnRenderingInputDeviceDown(e.TouchDevice.GetTouchPoint(m_refPARTRendering).Position);
                            e.Handled = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only moves of the captured device are forwarded.
        /// </summary>
        protected void OnRenderingTouchMove(object sender, TouchEventArgs e)
        {
            if (DomainComponent.IsRunning)
            {
                IntPtr refHWND = DomainComponent.UnityWindowHandle;

                if (m_refCapturedDevice != null && e.TouchDevice == m_refCapturedDevice)
                {
                    OnRenderingInputDeviceMove(e.TouchDevice.GetTouchPoint(m_refPARTRendering).Position);
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Clears the captured device whether or not the application still runs, so the next touch
        /// can be taken.
        /// </summary>
        protected void OnRenderingTouchUp(object sender, TouchEventArgs e)
        {
            if (e.TouchDevice == m_refCapturedDevice)
            {
                if (DomainComponent.IsRunning)
                {
                    IntPtr refHWND = DomainComponent.UnityWindowHandle;

                    if (m_refCapturedDevice != null)
                    {
                        OnRenderingInputDeviceUp(e.TouchDevice.GetTouchPoint(m_refPARTRendering).Position);
                    }
                }
                m_refPARTRendering.ReleaseTouchCapture(m_refCapturedDevice);
                m_refCapturedDevice = null;
                e.Handled = true;
            }
        }

        /// <summary>
        /// When capture is lost without a TouchUp, a button-up is posted so that the down sent by
        /// OnRenderingTouchDown is matched.
        /// </summary>
        protected void OnRenderingLostTouchCapture(object sender, TouchEventArgs e)
        {
            if (e.TouchDevice == m_refCapturedDevice)
            {
                if (DomainComponent.IsRunning)
                {
                    IntPtr refHWND = DomainComponent.UnityWindowHandle;

                    if (m_refCapturedDevice != null)
                    {
                        OnRenderingInputDeviceUp(e.TouchDevice.GetTouchPoint(m_refPARTRendering).Position);
                        m_refCapturedDevice = null;
                        e.Handled = true;
                    }
                }
                m_refCapturedDevice = null;
            }
        }

        /// <summary>
        /// Maps a point on the image to window pixels: x is scaled by m_nLastWindowWidth /
        /// ActualWidth, and y is scaled the same way and then measured from the opposite edge. For
        /// a 800x600 window, a 400x300 image and the point (100, 75), x = 200 and y = 600 - 150 =
        /// 450, so lParam = (450 &lt;&lt; 16) | 200. A move is posted before the down so the window
        /// sees the cursor at the press point first.
        /// </summary>
        protected void OnRenderingInputDeviceDown(Point ptPosition)
        {
            int nXPosition = (Int32)(m_nLastWindowWidth * (ptPosition.X / m_refPARTRendering.ActualWidth));
            int nYPosition = m_nLastWindowHeight - (Int32)(m_nLastWindowHeight * (ptPosition.Y / m_refPARTRendering.ActualHeight));
            PostMessage(DomainComponent.UnityWindowHandle, WM_MOUSEMOVE, MK_LBUTTON, (nYPosition << 16) | (nXPosition & 0xFFFF));
            PostMessage(DomainComponent.UnityWindowHandle, WM_LBUTTONDOWN, MK_LBUTTON, (nYPosition << 16) | (nXPosition & 0xFFFF));
        }

        /// <summary>
        /// Uses the same mapping as OnRenderingInputDeviceDown, with MK_LBUTTON so the move reads
        /// as a drag.
        /// </summary>
        protected void OnRenderingInputDeviceMove(Point ptPosition)
        {
            int nXPosition = (Int32)(m_nLastWindowWidth * (ptPosition.X / m_refPARTRendering.ActualWidth));
            int nYPosition = m_nLastWindowHeight - (Int32)(m_nLastWindowHeight * (ptPosition.Y / m_refPARTRendering.ActualHeight));
            PostMessage(DomainComponent.UnityWindowHandle, WM_MOUSEMOVE, MK_LBUTTON, (nYPosition << 16) | (nXPosition & 0xFFFF));
        }

        /// <summary>
        /// Uses the same mapping and posts only the button release.
        /// </summary>
        protected void OnRenderingInputDeviceUp(Point ptPosition)
        {
            int nXPosition = (Int32)(m_nLastWindowWidth * (ptPosition.X / m_refPARTRendering.ActualWidth));
            int nYPosition = m_nLastWindowHeight - (Int32)(m_nLastWindowHeight * (ptPosition.Y / m_refPARTRendering.ActualHeight));
            PostMessage(DomainComponent.UnityWindowHandle, WM_LBUTTONUP, MK_LBUTTON, (nYPosition << 16) | (nXPosition & 0xFFFF));
        }

        /// <summary>
        /// Handlers are detached from the previous template's parts before the new parts are looked
        /// up. Otherwise the old elements would stay subscribed and the new ones would be
        /// subscribed on top.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            UnbindFromTemplateParts();
            GetTemplateParts();
            BindToTemplateParts();
            InitializeTemplatePartsFromAssetViewVM(TypedInterface);
        }

        /// <summary>
        /// Every subscription is moved from the old component to the new one around the base call.
        /// Both must be IFWUnityApplicationDCVM instances, because the events exist only on that
        /// type.
        /// </summary>
        protected override void OnDomainComponentChanged(IIFWUnityApplicationContract refOldValue, IIFWUnityApplicationContract refNewValue)
        {
            if (refOldValue != null)
            {
                (refOldValue as IFWUnityApplicationDCVM).ApplicationDescriptorChanged -= OnDomainComponentApplicationDescriptorChanged;
                (refOldValue as IFWUnityApplicationDCVM).CaptureReceived -= OnDomainComponentCaptureReceived;
                (refOldValue as IFWUnityApplicationDCVM).UnityWindowHandleChanged -= OnDomainComponentUnityWindowHandleChanged;
                (refOldValue as IFWUnityApplicationDCVM).IsLoadingChanged -= OnDomainComponentIsLoadingChanged;
                (refOldValue as IFWUnityApplicationDCVM).IsRunningChanged -= OnDomainComponentIsRunningChanged;
                (refOldValue as IFWUnityApplicationDCVM).IsInDebugModeChanged -= OnDomainComponentIsInDebugModeChanged;
            }

            base.OnDomainComponentChanged(refOldValue, refNewValue);

            if (refNewValue != null)
            {
                (refNewValue as IFWUnityApplicationDCVM).ApplicationDescriptorChanged += OnDomainComponentApplicationDescriptorChanged;
                (refNewValue as IFWUnityApplicationDCVM).CaptureReceived += OnDomainComponentCaptureReceived;
                (refNewValue as IFWUnityApplicationDCVM).UnityWindowHandleChanged += OnDomainComponentUnityWindowHandleChanged;
                (refNewValue as IFWUnityApplicationDCVM).IsLoadingChanged += OnDomainComponentIsLoadingChanged;
                (refNewValue as IFWUnityApplicationDCVM).IsRunningChanged += OnDomainComponentIsRunningChanged;
                (refNewValue as IFWUnityApplicationDCVM).IsInDebugModeChanged += OnDomainComponentIsInDebugModeChanged;
            }
        }

        /// <summary>
        /// Starts the application once a descriptor arrives while the control is visible and
        /// nothing is loading or running yet.
        /// </summary>
        protected void OnDomainComponentApplicationDescriptorChanged(IFWTreeViewModel refSource, IFWTreeEventArgs refArgs)
        {
            if (DomainComponent.ApplicationDescriptor != null && IsVisible && !DomainComponent.IsLoading && !DomainComponent.IsRunning)
            {
                TryStartApplication();
            }
        }

        /// <summary>
        /// Nothing happens without a view model; with one, a visible control tries to start the
        /// application.
        /// </summary>
        protected override void InitializeTemplatePartsFromAssetViewVM(IFWUnityApplicationViewVM refAssetViewVM)
        {
            if (refAssetViewVM == null)
            {
                return;
            }

            if (IsVisible)
            {
                TryStartApplication();
            }
        }

        /// <summary>
        /// A new 200 ms timer is created on every bind and dispatched at Send priority, the
        /// highest. The loading root must be a Panel for the indicator to be added. The root
        /// visibilities are synced at the end so the template reflects the current flags right
        /// away.
        /// </summary>
        protected override void BindToTemplateParts()
        {
            IsVisibleChanged += OnIsVisibleChanged;

            if (m_refPARTRendering != null)
            {
                m_refPARTRendering.MouseDown += OnRenderingMouseDown;
                m_refPARTRendering.MouseMove += OnRenderingMouseMove;
                m_refPARTRendering.MouseUp += OnRenderingMouseUp;

                m_refPARTRendering.TouchDown += OnRenderingTouchDown;
                m_refPARTRendering.TouchMove += OnRenderingTouchMove;
                m_refPARTRendering.TouchUp += OnRenderingTouchUp;
                m_refPARTRendering.LostTouchCapture += OnRenderingLostTouchCapture;
            }

            if (IsVisible)
            {
                TryStartApplication();
            }

            m_refResizeTimer = new DispatcherTimer(DispatcherPriority.Send);
            m_refResizeTimer.Interval = TimeSpan.FromMilliseconds(200);
            m_refResizeTimer.Tick += OnResizeTimerTick;
            m_refResizeTimer.IsEnabled = true;

            // loading indicator
            if (m_refLoadingIndicator == null)
            {
                // The indicator is requested only when none is held, so repeated binds do not pile
                // up indicators.
                m_refLoadingIndicator = ServicesLocator.Resolve<IIFWVisualControlsFactory>().RequestLoadingIndicator();

                if (m_refPARTLoadingRoot != null)
                {
                    (m_refPARTLoadingRoot as Panel).Children.Add(m_refLoadingIndicator as FrameworkElement);
                }
            }

            UpdateStateRoot();
            UpdateDebugRoot();
        }

        /// <summary>
        /// Undoes BindToTemplateParts: the indicator goes back to the factory and leaves the
        /// loading root, and the timer is stopped and dropped. A visible control also stops the
        /// application, which BindToTemplateParts then tries to start again during OnApplyTemplate.
        /// </summary>
        protected override void UnbindFromTemplateParts()
        {
            // loading indicator
            if (m_refLoadingIndicator != null)
            {
                ServicesLocator.Resolve<IIFWVisualControlsFactory>().ReleaseLoadingIndicator(m_refLoadingIndicator);
                if (m_refPARTLoadingRoot != null)
                {
                    (m_refPARTLoadingRoot as Panel).Children.Remove(m_refLoadingIndicator as FrameworkElement);
                }
                m_refLoadingIndicator = null;
            }

            IsVisibleChanged -= OnIsVisibleChanged;

            if (m_refPARTRendering != null)
            {
                m_refPARTRendering.MouseDown -= OnRenderingMouseDown;
                m_refPARTRendering.MouseMove -= OnRenderingMouseMove;
                m_refPARTRendering.MouseUp -= OnRenderingMouseUp;

                m_refPARTRendering.TouchDown -= OnRenderingTouchDown;
                m_refPARTRendering.TouchMove -= OnRenderingTouchMove;
                m_refPARTRendering.TouchUp -= OnRenderingTouchUp;
                m_refPARTRendering.LostTouchCapture -= OnRenderingLostTouchCapture;
            }

            if (m_refResizeTimer != null)
            {
                m_refResizeTimer.IsEnabled = false;
                m_refResizeTimer.Tick -= OnResizeTimerTick;
                m_refResizeTimer = null;
            }

            if (IsVisible && DomainComponent != null)
            {
                TryStopApplication();
            }
        }

        /// <summary>
        /// A part that is missing or of the wrong type yields null instead of an exception.
        /// </summary>
        protected override void GetTemplateParts()
        {
            m_refPARTRendering = GetTemplateChild("PART_Rendering") as Image;
            m_refPARTRenderingHost = GetTemplateChild("PART_RenderingHost") as Grid;

            m_refPARTIdleRoot = GetTemplateChild("PART_IdleRoot") as FrameworkElement;
            m_refPARTLoadingRoot = GetTemplateChild("PART_LoadingRoot") as FrameworkElement;
            m_refPARTRunningRoot = GetTemplateChild("PART_RunningRoot") as FrameworkElement;
            m_refPARTDebugRoot = GetTemplateChild("PART_DebugRoot") as FrameworkElement;
        }

        protected override void ClearTemplateParts()
        {
            m_refPARTRendering = null;
            m_refPARTRenderingHost = null;

            m_refPARTIdleRoot = null;
            m_refPARTLoadingRoot = null;
            m_refPARTRunningRoot = null;
        }

        /// <summary>
        /// Starts the application only when a descriptor exists and it is neither loading nor
        /// running, so repeated calls from visibility, template and descriptor events do not start
        /// it twice.
        /// </summary>
        protected void TryStartApplication()
        {
            if (DomainComponent != null && DomainComponent.ApplicationDescriptor != null && !DomainComponent.IsLoading && !DomainComponent.IsRunning)
            {
                (DomainComponent as IFWUnityApplicationDCVM).StartApplication();
            }
        }

        /// <summary>
        /// Stops the application whenever a domain component exists, whatever its current state.
        /// </summary>
        protected void TryStopApplication()
        {
            if (DomainComponent != null)
            {
                (DomainComponent as IFWUnityApplicationDCVM).StopApplication();
            }
        }

        /// <summary>
        /// Exactly one of the three roots is shown. Loading takes precedence, so if both IsLoading
        /// and IsRunning are true, the loading root is shown. If any root or the component is
        /// missing, nothing changes.
        /// </summary>
        protected void UpdateStateRoot()
        {
            if (DomainComponent != null && m_refPARTIdleRoot != null && m_refPARTLoadingRoot != null && m_refPARTRunningRoot != null)
            {
                if (DomainComponent.IsLoading)
                {
                    m_refPARTIdleRoot.Visibility = Visibility.Collapsed;
                    m_refPARTLoadingRoot.Visibility = Visibility.Visible;
                    m_refPARTRunningRoot.Visibility = Visibility.Collapsed;
                }
                else if (DomainComponent.IsRunning)
                {
                    m_refPARTIdleRoot.Visibility = Visibility.Collapsed;
                    m_refPARTLoadingRoot.Visibility = Visibility.Collapsed;
                    m_refPARTRunningRoot.Visibility = Visibility.Visible;
                }
                else
                {
                    m_refPARTIdleRoot.Visibility = Visibility.Visible;
                    m_refPARTLoadingRoot.Visibility = Visibility.Collapsed;
                    m_refPARTRunningRoot.Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Shows the debug root only while the component is in debug mode; nothing changes when the
        /// root or the component is missing.
        /// </summary>
        protected void UpdateDebugRoot()
        {
            if (DomainComponent != null && m_refPARTDebugRoot != null)
            {
                if (DomainComponent.IsInDebugMode)
                {
                    m_refPARTDebugRoot.Visibility = Visibility.Visible;
                }
                else
                {
                    m_refPARTDebugRoot.Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Called by the timer every 200 ms and on handle changes. Any exception, for instance from
        /// PointToScreen while the control has no presentation source, is swallowed, and the next
        /// tick tries again.
        /// </summary>
        protected void UpdateWindowSize()
        {
            try
            {
                if (DomainComponent != null && TypedInterface != null)
                {
                    // Any quality value not listed below keeps the full ratio of 1.0.
                    float dRatio = 1.0f;
                    if (TypedInterface.RenderingQuality == IFWRenderingQualities.Highest)
                    {
                        dRatio = 1.0f;
                    }
                    else if (TypedInterface.RenderingQuality == IFWRenderingQualities.High)
                    {
                        dRatio = 0.8f;
                    }
                    else if (TypedInterface.RenderingQuality == IFWRenderingQualities.Medium)
                    {
                        dRatio = 0.6f;
                    }
                    else if (TypedInterface.RenderingQuality == IFWRenderingQualities.Low)
                    {
                        dRatio = 0.4f;
                    }
                    else if (TypedInterface.RenderingQuality == IFWRenderingQualities.VeryLow)
                    {
                        dRatio = 0.2f;
                    }

                    // Before layout, ActualWidth or ActualHeight is 0 and nothing is done.
                    if (ActualWidth != 0 && ActualHeight != 0)
                    {
                        // Edge lengths are measured between screen points, so scaling and rotation
                        // applied to the control are included. Each size is at least 20 px.
                        Point ptLeftTop = PointToScreen(new Point(0, 0));
                        Point ptRightTop = PointToScreen(new Point(ActualWidth, 0));
                        Point ptLeftBottom = PointToScreen(new Point(0, ActualHeight));

                        int nWidth = (int)Math.Max(dRatio * Math.Sqrt((ptLeftTop.X - ptRightTop.X) * (ptLeftTop.X - ptRightTop.X) + (ptLeftTop.Y - ptRightTop.Y) * (ptLeftTop.Y - ptRightTop.Y)), 20);
                        int nHeight = (int)Math.Max(dRatio * Math.Sqrt((ptLeftTop.X - ptLeftBottom.X) * (ptLeftTop.X - ptLeftBottom.X) + (ptLeftTop.Y - ptLeftBottom.Y) * (ptLeftTop.Y - ptLeftBottom.Y)), 20);
                        
                        // For example, at Medium quality a control shown at 1000x500 screen pixels
                        // gives 600x300. If the last size is 580x300 and the last resize was 1 s
                        // ago, the threshold is 50, so the 20 px difference is ignored; after 2 s
                        // the threshold drops to 2 and the window is resized.
                        int nThreshold = (DateTime.Now - m_timLastResizeTime).TotalMilliseconds > IFWUnityApplicationViewControl.c_nFineResizeDeltaTime ? 2 : IFWUnityApplicationViewControl.c_dSizeRefreshThreshold;
                        if (Math.Abs(nWidth - m_nLastWindowWidth) > nThreshold || Math.Abs(nHeight - m_nLastWindowHeight) > nThreshold)
                        {
                            IFWUnityApplicationDCVM refDomainComponent = DomainComponent as IFWUnityApplicationDCVM;
                            IntPtr refHWND = refDomainComponent.UnityWindowHandle;
                            // Moves the window to x 10000, y 0 at the new size. The stored size
                            // and time change only when the call succeeds, so a failed call is
                            // retried on the next tick.
                            if(SetWindowPos(refDomainComponent.UnityWindowHandle, HWND_BOTTOM, 10000, 0, nWidth, nHeight, SWP_NOACTIVATE | SWP_NOZORDER | SWP_NOOWNERZORDER))
                            {
                                m_nLastWindowWidth = nWidth;
                                m_nLastWindowHeight = nHeight;
                                m_timLastResizeTime = DateTime.Now;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Adds nothing to the base cleanup; the timer and event handlers are detached only by
        /// UnbindFromTemplateParts.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
        }
    }
}
