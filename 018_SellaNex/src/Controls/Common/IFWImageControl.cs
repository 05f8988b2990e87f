using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using SellaNex.Controls.Helpers.Image;
using SellaNex.Helpers;
using SellaNex.Maths;
using SellaNex.MVVM.ViewModel;
using SellaNex.SystemCore;

namespace SellaNex.Controls.Common
{
    #region IFWImageControl

    /// <summary>
    /// Image control that asks IFWImagesManager for a bitmap sized to the control's on-screen pixel
    /// footprint, zoom included, and refreshes that bitmap when the control or an enclosing Viewbox
    /// is resized.
    /// </summary>
    public class IFWImageControl : Image, IDisposable
    {
        #region Redefined Constants

        /// <summary>
        /// Pixel margin below the loaded bitmap's size that is tolerated before a smaller
        /// resolution is requested. A 500 px wide bitmap is kept for desired widths from 470 to
        /// 500.
        /// </summary>
        private const int RESIZE_THRESHOLD = 30;
        /// <summary>
        /// Debounce delay for resize-driven reloads. Each new resize replaces the pending named
        /// task, so a burst of resizes reloads only once.
        /// </summary>
        private const int RESIZE_DELAY = 150; // milliseconds
        /// <summary>
        /// Grace period before IsImageLoading turns true for a bitmap that is not ready yet. Images
        /// that arrive sooner never flash a loading state.
        /// </summary>
        private const int IS_LOADING_CHECK_INTERVAL = 200; // milliseconds

        #endregion

        #region Time Check Ressources

        public static readonly DependencyProperty SourceUriProperty =
            DependencyProperty.Register("SourceUri", typeof(Uri), typeof(IFWImageControl),
                                        new FrameworkPropertyMetadata(null, OnSourceUriChanged, CoerceSourceUri));

        private static readonly DependencyPropertyKey IsImageLoadingPropertyKey =
            DependencyProperty.RegisterReadOnly("IsImageLoading", typeof(bool), typeof(IFWImageControl),
                                                new FrameworkPropertyMetadata(false, OnIsImageLoadingChanged));

        public static readonly DependencyProperty IsImageLoadingProperty = IsImageLoadingPropertyKey.DependencyProperty;

        public static readonly DependencyProperty ClearOnUnloadProperty =
            DependencyProperty.Register("ClearOnUnload", typeof(bool), typeof(IFWImageControl),
                                        new FrameworkPropertyMetadata(false, OnClearOnUnloadChanged));

        /// <summary>
        /// One timer is shared by every instance. Each waiting control adds its own Tick handler,
        /// and s_nCountTimerUses counts them so the timer stops only when the last one is removed.
        /// </summary>
        private static DispatcherTimer s_refCheckIsLoadingTimer;
        private static int s_nCountTimerUses = 0;

        #endregion

        #region SourceUri Dependency Property

        public Uri SourceUri
        {
            get { return (Uri)GetValue(SourceUriProperty); }
            set { SetValue(SourceUriProperty, value); }
        }

        private static void OnSourceUriChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The new value is read back from the property rather than from e.NewValue, so it
            // reflects any coercion.
            var source = (IFWImageControl)d;
            var oldSourceUri = (Uri)e.OldValue;
            var newSourceUri = source.SourceUri;

            source.OnSourceUriChanged(oldSourceUri, newSourceUri);
        }

        protected virtual void OnSourceUriChanged(Uri oldSourceUri, Uri newSourceUri)
        {
            // Clean-up old source (do not dispose it because it may be used elsewhere)
            if (oldSourceUri != null)
            {
                // Setting null releases the old bitmap's reference and detaches the handler
                // through HandleBitmapImageChanged.
                BitmapImage = null;
            }

            // Create new source and recover exclusively
            if (newSourceUri != null)
            {
                UpdateBitmap();
            }
        }

        /// <summary>
        /// A file Uri whose file is missing is coerced to null, with a warning logged, so no load
        /// is attempted. Non-file and relative Uris pass through unchanged.
        /// </summary>
        protected static object CoerceSourceUri(DependencyObject d, object value)
        {
            var requestedValue = (Uri)value;

            // Filter Uri if it doesn't point to an existing file
            if (requestedValue != null && requestedValue.IsAbsoluteUri && requestedValue.IsFile && !File.Exists(requestedValue.LocalPath))
            {
                IFWLoggerHelper.WriteWarningEntry(null, "ImageControl: The source '" + requestedValue.LocalPath + "' doesn't exists!");
                return null;
            }

            return requestedValue;
        }

        #endregion

        #region IsImageLoading Dependency Property

        public bool IsImageLoading
        {
            get { return (bool)GetValue(IsImageLoadingProperty); }
        }

        protected void SetIsImageLoading(bool value)
        {
            SetValue(IsImageLoadingPropertyKey, value);
        }

        private static void OnIsImageLoadingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var source = (IFWImageControl)d;
            var oldIsImageLoading = (bool)e.OldValue;
            var newIsImageLoading = source.IsImageLoading;

            source.OnIsImageLoadingChanged(oldIsImageLoading, newIsImageLoading);
        }

        protected virtual void OnIsImageLoadingChanged(bool oldIsImageLoading, bool newIsImageLoading)
        {
            RaiseIsImageLoadingChanged();
        }

        #endregion

        #region ClearOnUnload Dependency Property

        public bool ClearOnUnload
        {
            get { return (bool)GetValue(ClearOnUnloadProperty); }
            set { SetValue(ClearOnUnloadProperty, value); }
        }

        private static void OnClearOnUnloadChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var source = (IFWImageControl)d;
            var oldClearOnUnload = (bool)e.OldValue;
            var newClearOnUnload = source.ClearOnUnload;

            source.OnClearOnUnloadChanged(oldClearOnUnload, newClearOnUnload);
        }

        protected virtual void OnClearOnUnloadChanged(bool oldClearOnUnload, bool newClearOnUnload)
        {
            // no default action
        }

        #endregion

        /// <summary>
        /// Changed only through the BitmapImage setter, which keeps the AddReference and
        /// RemoveReference calls paired.
        /// </summary>
        protected IFWBitmapImage m_refBitmapImage;

        #region BitmapImage Property

        public IFWBitmapImage BitmapImage
        {
            get { return m_refBitmapImage; }
            set
            {
                IFWBitmapImage refOldValue = m_refBitmapImage;
                // Assigning the same instance again is a no-op, which keeps the reference count
                // from growing twice.
                if (ValidateBitmapImageChange(refOldValue, value))
                {
                    m_refBitmapImage = value;
                    // Source and reference counting are updated before subscribers are notified,
                    // so handlers see a consistent state.
                    HandleBitmapImageChanged(refOldValue, m_refBitmapImage);
                    RaiseBitmapImageChanged(refOldValue, m_refBitmapImage);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<IFWBitmapImage> BitmapImageChanged;

        protected void RaiseBitmapImageChanged(IFWBitmapImage refOldValue, IFWBitmapImage refNewValue)
        {
            IFWPropertyChangedEventHandler<IFWBitmapImage> refHandler = BitmapImageChanged;
            if (refHandler != null)
            {
                refHandler(this, new IFWPropertyChangedEventArgs<IFWBitmapImage>(refOldValue, refNewValue));
            }
        }

        #endregion

        protected virtual bool ValidateBitmapImageChange(IFWBitmapImage refOldValue, IFWBitmapImage refRequestedValue)
        {
            // Reference inequality. Subclasses can override this to veto a change.
            return (refOldValue != refRequestedValue);
        }

        protected virtual void HandleBitmapImageChanged(IFWBitmapImage refOldValue, IFWBitmapImage refNewValue)
        {
            if (refOldValue != null)
            {
                // Clear old source (ImageControl has non-freezable stuff : clear use the value to null to clear the source)
                SetSource(null);

                // The handler is detached before the reference is released, so a bitmap disposed
                // later can no longer update this control.
                refOldValue.BitmapChanged -= OnBitmapChanged;
                SetIsImageLoading(false);

                refOldValue.RemoveReference();
            }

            if (refNewValue != null)
            {
                // Add new bitmap reference
                refNewValue.AddReference();

                // Listen for future changes
                refNewValue.BitmapChanged += OnBitmapChanged;

                // Set new source/value
                if (refNewValue.Bitmap != null)
                {
                    // --> New source is available : SetSource with new source
                    SetSource(refNewValue.Bitmap);
                }
                else if(refNewValue.Source.IsDownloading)
                {
                    // Already downloading: loading is reported right away, and OnBitmapChanged
                    // clears it once the bitmap arrives.
                    SetIsImageLoading(true);
                }
                else
                {
                    // --> New source is not available : WaitChangedSource
                    StartCheckIsLoadingTimer();
                }
            }
        }

        /// <summary>
        /// May be raised off the UI thread, so the work is marshalled through the dispatcher.
        /// Visible controls get Render priority and hidden ones are deferred to ContextIdle.
        /// </summary>
        private void OnBitmapChanged(object sender, IFWPropertyChangedEventArgs<BitmapImage> args)
        {
            var priority = IsVisible ? DispatcherPriority.Render : DispatcherPriority.ContextIdle;
            Dispatcher.BeginInvoke(new Action(() =>
                                              {
                                                  SetIsImageLoading(false);

                                                  // Apply Image
                                                  if (IsLoaded)
                                                  {
                                                      SetSource(args.NewValue);
                                                  }
                                              }), priority);
        }

        public event EventHandler IsImageLoadingChanged;

        protected void RaiseIsImageLoadingChanged()
        {
            EventHandler refHandler = IsImageLoadingChanged;
            if (refHandler != null)
            {
                refHandler(this, null);
            }
        }

        #region Constructors
        static IFWImageControl()
        {
            s_refCheckIsLoadingTimer = new DispatcherTimer(DispatcherPriority.Loaded);
            s_refCheckIsLoadingTimer.Interval = TimeSpan.FromMilliseconds(IS_LOADING_CHECK_INTERVAL);
        }
        #endregion

        protected Size m_refConstraintSize = Size.Empty;

        #region Constructors

        public IFWImageControl()
        {
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
            IsVisibleChanged += OnIsVisibleChanged;
            // The id is unique per instance, so debounced resize tasks from different controls
            // don't cancel each other.
            m_strDelayUpdateImageTaskId = "UpdateImage_" + GetHashCode();
        }

        #endregion

        protected virtual void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            UpdateBitmap();

            // Binding to container size to resolution update
            Dispatcher.BeginInvoke(new Action(BindToAncestorsRenderSizeChanged), DispatcherPriority.ContextIdle);
        }

        protected virtual void OnUnloaded(object sender, RoutedEventArgs routedEventArgs)
        {
            CancelPendingUpdateImageTask();
            UnbindFromAncestorsRenderSizeChanged();
            // Unloading drops the bitmap reference. UpdateBitmap in OnLoaded requests it again.
            BitmapImage = null;
        }

        protected virtual void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            UpdateBitmap();

            // Because the image is lazy loaded,
            // it was maybe discarded before being displayed,
            // and so need to being reloaded now when the control
            // is back displayed
            if ((bool)args.NewValue // visible
                && Source == null // no real source but
                && BitmapImage != null && BitmapImage.Bitmap != null) // cached
            {
                SetIsImageLoading(false);
                SetSource(BitmapImage.Bitmap);
            }
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);

            if (sizeInfo.HeightChanged || sizeInfo.WidthChanged)
            {
                // The sizes are truncated to int, so sub-pixel changes never trigger a reload.
                bool isUpdateNeeded = IsUpdateNeeded((int)sizeInfo.NewSize.Width,
                                                     (int)sizeInfo.NewSize.Height);
                if (isUpdateNeeded)
                {
                    IFWNamedTask.AddNamedTask(m_strDelayUpdateImageTaskId, RESIZE_DELAY, () =>
                    {
                        var priority = IsVisible ? DispatcherPriority.Input : DispatcherPriority.Background;
                        Dispatcher.BeginInvoke(new Action(UpdateBitmap), priority);
                    });
                }
            }
        }

        protected override Size ArrangeOverride(Size arrangeSize)
        {
            // MeasureOverride can store an infinite or NaN constraint. The first finite arrange
            // size then fills in that dimension as a fallback for UpdateBitmap.
            if (!m_refConstraintSize.Width.IsValidNumeric() && arrangeSize.Width.IsValidNumeric())
            {
                m_refConstraintSize.Width = arrangeSize.Width;
            }

            if (!m_refConstraintSize.Height.IsValidNumeric() && arrangeSize.Height.IsValidNumeric())
            {
                m_refConstraintSize.Height = arrangeSize.Height;
            }

            return base.ArrangeOverride(arrangeSize);
        }

        protected override Size MeasureOverride(Size constraint)
        {
            m_refConstraintSize = new Size(constraint.Width, constraint.Height);
            return base.MeasureOverride(constraint);
        }

        protected void UpdateBitmap()
        {
            // Cancel any already existing update timer
            CancelPendingUpdateImageTask();

            if (IsLoaded && SourceUri != null)
            {
                // Ensure no Uri will be transformed to another URL
                if (!SourceUri.IsAbsoluteUri)
                {
                    IFWLoggerHelper.WriteWarningEntry(null, "IFWImageControl can't handle relative URI '" + SourceUri + "'.");
                    return;
                }

                // Don't resize within ArrangeOverride or MeasureOverride because it causes
                // two layout updates which results in overall flickering.
                //* Priority of resolution:
                //*    1st - Screen point dimensions of the control in it's current detected bounds
                //*    2nd - Forced control actual dimension (if provided AND priot value is invalid)
                //*    3rd - Available size of the control (if provided AND prior value is invalid)
                double desiredWidth = 0.0;
                double desiredHeight = 0.0;

                //** If we can, we want to set the desired resolution of the image based on the screen points available
                if (ActualWidth > 0.0 && ActualHeight > 0.0)
                {
                    // Evaluate at least the actual dimensions of the control
                    desiredWidth = ActualWidth;
                    desiredHeight = ActualHeight;

                    // If the control is visible, which means that we can resolve the point dimensions on screen for the control,
                    // it means items like scatter view items are actually zoomed. Therefore, when trying to resolve the resolution
                    // of the instance image, we also need to account for zoom
                    if (IsVisible)
                    {
                        try
                        {
                            // Transforming the control's edges to screen space includes every
                            // ancestor's scale. A 100-wide control under a 2x transform gives
                            // widthVector.Length 200.
                            Vector widthVector = PointToScreen(new Point(ActualWidth, 0.0)) - PointToScreen(new Point(0.0, 0.0));
                            Vector heightVector = PointToScreen(new Point(0.0, ActualHeight)) - PointToScreen(new Point(0.0, 0.0));

                            // Max never lets the result drop below the layout size, so zooming out
                            // still loads at least the layout resolution.
                            desiredWidth = Math.Max(widthVector.Length, desiredWidth);
                            desiredHeight = Math.Max(heightVector.Length, desiredHeight);
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
                //*** Else we use the available size entered in ArrangeOverride (if exists)
                else
                {
                    // Get arrange values
                    desiredWidth = m_refConstraintSize.Width;
                    desiredHeight = m_refConstraintSize.Height;
                }

                // Get actual image
                try
                {
                    if (BitmapImage == null) // New bitmap
                    {
                        // With no usable size yet, no bitmap is requested. A later resize or
                        // visibility change calls this method again.
                        if (desiredWidth > 0.0 && desiredHeight > 0.0)
                        {
                            BitmapImage = IFWImagesManager.Singleton.GetBitmapImage(SourceUri, desiredWidth, desiredHeight);
                        }
                    }
                    else if (IsUpdateNeeded((int)desiredWidth, (int)desiredHeight)) // Resolution Change
                    {
                        BitmapImage.UpdateResolution(desiredWidth, desiredHeight);
                    }
                }
                catch (Exception exc)
                {
                    IFWLoggerHelper.WriteErrorEntry(null,"Error updating bitmap", exc);
                }
            }
        }

        protected string m_strDelayUpdateImageTaskId;
        protected long m_refStartCheckTime = 0;
        protected bool m_bHasBeenDisposed = false;

        protected void CancelPendingUpdateImageTask()
        {
            IFWNamedTask.CancelNamedTask(m_strDelayUpdateImageTaskId);
        }

        // Checks that the current resolution in not out of date
        protected bool IsUpdateNeeded(int desiredWidth, int desiredHeight)
        {
            // A zero dimension means there is no layout yet, so it never triggers a reload.
            if (desiredWidth == 0 || desiredHeight == 0)
            {
                return false;
            }

            // Except a few cases, we handle only cases where resolution increase so we don't have to wait image downloading
            // to see a change in resolution, much like other Microsoft's WPF Control
            // We also define a threshold to only load new bitmap if a strong difference between required and actual
            // resolution exist
            //
            // This make us loss little in term of memory but make us win a lot in term of speed, which is much more
            // important. In addition, it is smarter to handle bitmap with a little extra resolution that show
            // transition between different resolution (worst-case scenario)

            // If image doesn't exist
            if (BitmapImage == null)
            {
                return true;
            }

            // Image exist (source may be downloaded or not)
            if (BitmapImage.Bitmap == null)
            {
                // At this point, we need to load the image
                return true;
            }

            //** Use small arbitrary resolution threshold to handle all tiny difference in resolution
            if (desiredWidth > BitmapImage.Bitmap.PixelWidth || desiredWidth < Math.Abs(BitmapImage.Bitmap.PixelWidth - RESIZE_THRESHOLD))
            {
                return true;
            }
            if (desiredHeight > BitmapImage.Bitmap.PixelHeight || desiredHeight < Math.Abs(BitmapImage.Bitmap.PixelHeight - RESIZE_THRESHOLD))
            {
                return true;
            }

            return false;
        }

        protected void StartCheckIsLoadingTimer()
        {
            // Every access to the shared timer's handler list and counter is serialised on the
            // timer object.
            lock (s_refCheckIsLoadingTimer)
            {
                ++s_nCountTimerUses;

                // TickCount is in milliseconds. Each instance measures its own wait from this
                // moment because the shared timer may already be partway through an interval.
                m_refStartCheckTime = Environment.TickCount;
                s_refCheckIsLoadingTimer.Tick += OnCheckIsLoadingTimerTick;
                if (!s_refCheckIsLoadingTimer.IsEnabled)
                {
                    s_refCheckIsLoadingTimer.Start();
                }
            }
        }

        private void OnCheckIsLoadingTimerTick(object sender, EventArgs eventArgs)
        {
            // e.g. IS_LOADING_CHECK_INTERVAL = 200 ms (if IS_LOADING_CHECK_INTERVAL > Timer's interval granularity (see MSDN)
            // This assertion is made on first timer tick, not before because of possible Windows configuration (system time granularity
            // and configured Timer might be bigger).
            // As the time evaluation is used as a rough estimator, having useless ellapsed time is not an issue since it will only
            // trigger instantly the IsLoading property update. This assertion is made to avoid it.
            if (Environment.TickCount - m_refStartCheckTime > IS_LOADING_CHECK_INTERVAL)
            {
                lock (s_refCheckIsLoadingTimer)
                {
                    s_refCheckIsLoadingTimer.Tick -= OnCheckIsLoadingTimerTick;
                    --s_nCountTimerUses;

                    // Loading is reported only if the bitmap is still pending and still wanted. A
                    // bitmap that arrived or was cleared in the meantime leaves the flag as it is.
                    if (IsVisible && Source == null && BitmapImage != null)
                    {
                        SetIsImageLoading(true);
                    }

                    if (s_nCountTimerUses == 0)
                    {
                        s_refCheckIsLoadingTimer.Stop();
                    }
                }
            }
        }

        protected virtual void SetSource(BitmapImage source)
        {
            Source = source;
        }

        #region Time check for undirect resolution parameter

        private List<FrameworkElement> _referencedParents = new List<FrameworkElement>();

        #endregion

        protected void BindToAncestorsRenderSizeChanged()
        {
            // Runs deferred from OnLoaded, so the control may have been unloaded or disposed by
            // then.
            if (!IsLoaded || m_bHasBeenDisposed) return;

            if (_referencedParents == null)
            {
                _referencedParents = new List<FrameworkElement>();
            }

            Visual instance = this;
            while (instance != null)
            {
                Viewbox parent = null;

                // This method throws exception when no parent Viewbox could be found
                // Simpler than implementing a quick search algorithm
                try
                {
                    parent = instance.FindAncestor<Viewbox>();
                }
                catch (Exception)
                {
                }

                if (parent != null)
                {
                    parent.SizeChanged += ParentViewboxOnSizeChanged;
                    _referencedParents.Add(parent);
                }

                // Moving up from the found Viewbox also collects nested Viewboxes, because each
                // one can change the zoom. The loop ends when none is found.
                instance = parent;
            }
        }

        protected void UnbindFromAncestorsRenderSizeChanged()
        {
            if (_referencedParents != null)
            {
                foreach (FrameworkElement parent in _referencedParents)
                {
                    parent.SizeChanged -= ParentViewboxOnSizeChanged;
                }

                _referencedParents.Clear();
                // Set to null, and BindToAncestorsRenderSizeChanged recreates the list on the next
                // load.
                _referencedParents = null;
            }
        }

        private void ParentViewboxOnSizeChanged(object sender, SizeChangedEventArgs args)
        {
            if (args.HeightChanged || args.WidthChanged)
            {
                // Shares the task id with OnRenderSizeChanged, so own and ancestor resizes
                // collapse into one debounced reload.
                IFWNamedTask.AddNamedTask(m_strDelayUpdateImageTaskId, RESIZE_DELAY, () =>
                {
                    var priority = IsVisible ? DispatcherPriority.Input : DispatcherPriority.Background;
                    Dispatcher.BeginInvoke(new Action(UpdateBitmap), priority);
                });
            }
        }

        public void Dispose()
        {
            // Repeated calls are harmless. The flag is checked first and set last.
            if (m_bHasBeenDisposed) return;

            Loaded -= OnLoaded;
            Unloaded -= OnUnloaded;
            IsVisibleChanged -= OnIsVisibleChanged;
            UnbindFromAncestorsRenderSizeChanged();
            BitmapImage = null;

            m_bHasBeenDisposed = true;
        }
    }

    #endregion
}
