/*
 * Shows a deep zoom image chosen through the ImageSource URI, and turns plain bitmaps into deep
 * zoom files by running an external converter process. A .dzi source is loaded at once. A bitmap
 * first reuses a matching, non-obsolete .dzi cached in the session temp folder; otherwise it is
 * converted. A process-wide store, keyed by bitmap path and guarded by one static lock, lets a
 * single control claim each conversion while other controls showing the same bitmap wait for
 * DeepZoomCreated. Every Source change is mapped to a SourceState and raised as a bubbling routed
 * event. Mouse events promoted from touch are swallowed, and multitouch gesture commands pan and
 * zoom the canvas instead.
 */
using DeepZoom;
using DeepZoom.Controls;
using SellaNex.Assets.States;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.ServicesLocator.Interfaces.Logger;
using SellaNex.Diagnostics;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using SellaNex.Input;
using SellaNex.Notifiers;
using SellaNex.Assets.DeepZoom.AssetViewControls.Controls.Utils;
using SellaNex.Assets.PlugIns;
using System.Windows.Threading;
using SellaNex.Assets.DomainComponents;
using SellaNex.IO;
using SellaNex.Helpers;
using SellaNex.Events;
using System.Windows.Controls;
using SellaNex.MGRE.Gestures;

namespace SellaNex.Assets.DeepZoom.AssetViewControls.Controls
{
    public class IFWMultiScaleImage : global::DeepZoom.Controls.MultiScaleImage, IIFWServicesClient
    {
        #region Const

        /// <summary>
        /// Extension of the cache file name built by IsExistingDeepZoom.
        /// </summary>
        private const string s_strDEEP_ZOOM_EXTENSION = ".dzi";
        /// <summary>
        /// Suffix of the tile folder beside a .dzi; for "photo_20480.dzi", DeleteDeepZoomFiles
        /// removes "photo_20480_files".
        /// </summary>
        private const string s_strDEEP_ZOOM_FOLDER_SUFFIX = "_files";
        /// <summary>
        /// Name of the session temp subfolder that holds the generated deep zoom files.
        /// </summary>
        private const string s_strTEMP_DEEP_ZOOM_FOLDER_NAME = "DeepZoom";
        /// <summary>
        /// Converter executable, looked up first relative to the current directory, then beside the
        /// entry assembly.
        /// </summary>
        private const string s_strBITMAP_TO_DEEP_ZOOM = "BitmapToDeepZoom.exe";

        #endregion

        #region Static Attributes

        /// <summary>
        /// Entries are lowercase and include the dot, because IsBitmapFile compares them with the
        /// lowercased result of Path.GetExtension.
        /// </summary>
        private static readonly List<string> s_lstALLOWED_BITMAP_EXTENSIONS = new List<string> { ".jpg", ".jpeg", ".png", ".bmp", ".gif" };
        /// <summary>
        /// Static, so one lock covers the check-then-add on the shared store across every control
        /// instance.
        /// </summary>
        private static object m_refLockForBitmapToDeepZoomStoreAccess = new object();

        #endregion

        #region Attributes

        /// <summary>
        /// Per-instance identity written into the store as the owner of a bitmap conversion, and
        /// compared there to tell this control's claim from another's.
        /// </summary>
        protected readonly string m_strGUID = Guid.NewGuid().ToString();

        /// <summary>
        /// The running or last started converter; null before any start and after
        /// DisposeBitmapToDeepZoomProcess.
        /// </summary>
        protected Process m_refBitmapToDeepZoomProcess = null;
        /// <summary>
        /// Source and destination of the pending conversion. It outlives the process start so the
        /// exit handler and the waiting path can reuse it, and it is cleared once the result is
        /// loaded.
        /// </summary>
        protected IFWMultiScaleImageCreationInfos m_refMultiScaleImageCreationInfos = null;
        /// <summary>
        /// Set just before Start and cleared on exit or kill; it decides whether disposal kills the
        /// process and releases the store entry.
        /// </summary>
        protected bool m_bIsBitmapToDeepZoomProcessRunning = false;

        #endregion

        #region SourceState

        /// <summary>
        /// Read-only to outside code, so state only changes through SetSourceState. The default
        /// Uninitialized instance is created once and shared as the default by every control.
        /// </summary>
        static readonly DependencyPropertyKey SourceStatePropertyKey =
            DependencyProperty.RegisterReadOnly("SourceState", typeof(IFWAbstractStateVM), typeof(IFWMultiScaleImage), new FrameworkPropertyMetadata(new IFWUninitializedStateVM(), OnSourceStateChanged));

        public static readonly DependencyProperty SourceStateProperty =
            SourceStatePropertyKey.DependencyProperty;

        public IFWAbstractStateVM SourceState
        {
            get { return (IFWAbstractStateVM)GetValue(SourceStateProperty); }
        }

        /// <summary>
        /// Writes through the read-only key, which is why derived classes must use this instead of
        /// SetValue on the public property.
        /// </summary>
        protected void SetSourceState(IFWAbstractStateVM value)
        {
            base.SetValue(SourceStatePropertyKey, value);
        }

        /// <summary>
        /// Static WPF callback that forwards to the overridable instance method, passing the old
        /// value and the current value.
        /// </summary>
        static void OnSourceStateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWMultiScaleImage refModel = (IFWMultiScaleImage)d;
            IFWAbstractStateVM refOldValue = (IFWAbstractStateVM)e.OldValue;
            IFWAbstractStateVM refNewValue = refModel.SourceState;
            refModel.OnSourceStateChanged(refOldValue, refNewValue);
        }

        /// <summary>
        /// Overrides must call this base to keep SourceStateChanged raised.
        /// </summary>
        protected virtual void OnSourceStateChanged(IFWAbstractStateVM oldSourceState, IFWAbstractStateVM newSourceState)
        {
            RaiseSourceStateChangedEvent(oldSourceState, newSourceState);
        }

        #endregion

        #region ImageSource

        public static readonly DependencyProperty ImageSourceProperty =
            DependencyProperty.Register("ImageSource", typeof(Uri), typeof(IFWMultiScaleImage), new FrameworkPropertyMetadata(null, OnImageSourceChanged));

        public Uri ImageSource
        {
            get { return (Uri)GetValue(ImageSourceProperty); }

            set { SetValue(ImageSourceProperty, value); }
        }

        static void OnImageSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWMultiScaleImage refModel = (IFWMultiScaleImage)d;
            Uri oldImageSource = (Uri)e.OldValue;
            Uri newImageSource = refModel.ImageSource;

            refModel.OnImageSourceChanged(oldImageSource, newImageSource);
        }

        /// <summary>
        /// A null new value does nothing, so the previous Source stays. A missing file, or an
        /// existing file that is neither deep zoom nor bitmap, throws out of the property setter.
        /// </summary>
        protected virtual void OnImageSourceChanged(Uri oldImageSource, Uri newImageSource)
        {
            if (newImageSource != null)
            {
                // The result is nullable; both null and false count as a missing file.
                bool? existSource = IFWMediaVM.Exist(newImageSource, null);

                if (existSource != null && existSource.Value)
                {
                    string filePath = IFWFileHelper.GetRealAbsolutePath(newImageSource);
                    
                    // case file is already a deepzoom file
                    if (IsDeepZoomFile(filePath, ServicesLocator))
                    {
                        // A conversion still running for the previous bitmap is stopped, so its
                        // exit cannot replace this Source.
                        DisposeBitmapToDeepZoomProcess();
                        Source = new DeepZoomImageTileSource(newImageSource);
                    }
                    else if (IsBitmapFile(filePath, ServicesLocator))
                    {
                        // Clearing Source first goes through OnSourceChanged and sets the
                        // Uninitialized state before TryUpdateSource may move it to Loading or
                        // load a cached file.
                        Source = null;
                        TryUpdateSource();
                    }
                    else
                    {
                        // Thrown from inside the change callback, so the exception reaches whoever
                        // assigned ImageSource.
                        throw new System.Exception("IFWMultiScaleImage::OnImageSourceChanged: ImageSource property '" + filePath + "' has a bad format (must end with .dzi, .xml or .jpg, .png, .bmp)");
                    }
                }
                else
                {
                    throw new System.Exception("IFWMultiScaleImage::OnImageSourceChanged: ImageSource property '" + newImageSource.OriginalString + "' does'nt exist");
                }
            }
        }

        #endregion

        #region ServicesLocator

        /// <summary>
        /// Passed to the deep zoom format check and used for logging; while it is null, log
        /// messages are skipped or sent to the console.
        /// </summary>
        public static readonly DependencyProperty ServicesLocatorProperty =
            DependencyProperty.Register("ServicesLocator", typeof(IIFWServicesLocator), typeof(IFWMultiScaleImage), new FrameworkPropertyMetadata(null, OnServicesLocatorChanged));

        public IIFWServicesLocator ServicesLocator
        {
            get { return (IIFWServicesLocator)GetValue(ServicesLocatorProperty); }

            set { SetValue(ServicesLocatorProperty, value); }
        }

        static void OnServicesLocatorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWMultiScaleImage refModel = (IFWMultiScaleImage)d;
            IIFWServicesLocator oldServicesLocator = (IIFWServicesLocator)e.OldValue;
            IIFWServicesLocator newServicesLocator = refModel.ServicesLocator;

            refModel.OnServicesLocatorChanged(oldServicesLocator, newServicesLocator);
        }

        /// <summary>
        /// Empty hook for derived classes.
        /// </summary>
        protected virtual void OnServicesLocatorChanged(IIFWServicesLocator oldServicesLocator, IIFWServicesLocator newServicesLocator)
        { }

        #endregion

        #region Events

        #region SourceStateChanged

        /// <summary>
        /// Bubbles from this control with the old state as the first argument and the new state as
        /// the second.
        /// </summary>
        public static readonly RoutedEvent SourceStateChangedEvent = EventManager.RegisterRoutedEvent("SourceStateChanged", RoutingStrategy.Bubble, typeof(IFWGenericRoutedEventHandler<IFWAbstractStateVM, IFWAbstractStateVM>), typeof(IFWMultiScaleImage));

        public event IFWGenericRoutedEventHandler<IFWAbstractStateVM, IFWAbstractStateVM> SourceStateChanged
        {
            add { base.AddHandler(SourceStateChangedEvent, value); }
            remove { base.RemoveHandler(SourceStateChangedEvent, value); }
        }

        protected IFWGenericRoutedEventArgs<IFWAbstractStateVM, IFWAbstractStateVM> RaiseSourceStateChangedEvent(IFWAbstractStateVM arg, IFWAbstractStateVM arg2)
        {
            return RaiseSourceStateChangedEvent(this, arg, arg2);
        }

        /// <summary>
        /// Returns null without raising when the target is null; otherwise it returns the raised
        /// arguments so callers can read what handlers set.
        /// </summary>
        internal static IFWGenericRoutedEventArgs<IFWAbstractStateVM, IFWAbstractStateVM> RaiseSourceStateChangedEvent(DependencyObject target, IFWAbstractStateVM arg, IFWAbstractStateVM arg2)
        {
            if (target == null)
            {
                return null;
            }

            IFWGenericRoutedEventArgs<IFWAbstractStateVM, IFWAbstractStateVM> refEventArgs = new IFWGenericRoutedEventArgs<IFWAbstractStateVM, IFWAbstractStateVM>(arg, arg2);
            refEventArgs.RoutedEvent = SourceStateChangedEvent;
            IFWRoutedEventHelper.RaiseEvent(target, refEventArgs);
            return refEventArgs;
        }

        #endregion

        #endregion

        #region Constructor & Initialization

        static IFWMultiScaleImage()
        {
            // Makes the control pick up the default style keyed to this type instead of the base
            // control's style.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(IFWMultiScaleImage), new FrameworkPropertyMetadata(typeof(IFWMultiScaleImage)));
        }

        /// <summary>
        /// Both gesture commands share CommandCanExecuteHandler, so they only run once the control
        /// is loaded.
        /// </summary>
        public IFWMultiScaleImage()
            : base()
        {
            CommandBindings.Add(new CommandBinding(MultitouchGestureCommands.Translate, CommandTranslateHandler, CommandCanExecuteHandler));
            CommandBindings.Add(new CommandBinding(MultitouchGestureCommands.TranslateRotateScale, CommandTranslateRotateScaleHandler, CommandCanExecuteHandler));
        }

        #endregion

        #region MultiScaleImage implementation

        /// <summary>
        /// Any non-null Source means Nominal and null means Uninitialized; Loading is set elsewhere
        /// and replaced here as soon as a tile source arrives. The state is raised before the base
        /// class handles the new source.
        /// </summary>
        protected override void OnSourceChanged(global::DeepZoom.MultiScaleTileSource oldSource, global::DeepZoom.MultiScaleTileSource newSource)
        {

            if (newSource != null)
            {
                SetSourceState(new IFWNominalStateVM());
            }
            else
            {
                SetSourceState(new IFWUninitializedStateVM());
            }
            base.OnSourceChanged(oldSource, newSource);
        }

        /// <summary>
        /// IsManipulating follows capture: it is true while any touch or the mouse is captured
        /// inside the control. When capture ends, ScaleCanvas is called with factor 1 at the
        /// origin.
        /// </summary>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            // Matched by property name string, so it reacts to any property registered under these
            // names.
            if (e.Property.Name == "AreAnyTouchesCapturedWithin" || e.Property.Name == "IsMouseCaptureWithin")
            {
                if (AreAnyTouchesCapturedWithin || IsMouseCaptureWithin)
                {
                    IsManipulating = true;
                }
                else
                {
                    IsManipulating = false;
                    ScaleCanvas(1, new Point(), true, true);
                }
            }
        }

        #endregion

        #region MouseEvents

        protected override void OnPreviewMouseWheel(System.Windows.Input.MouseWheelEventArgs e)
        {
            // IsManipulating is true only while the base wheel handling runs.
            IsManipulating = true;
            base.OnPreviewMouseWheel(e);
            IsManipulating = false;
        }

        /// <summary>
        /// Here and in the handlers below, mouse events promoted from touch are marked handled and
        /// not passed to the base, so touch only acts through the gesture commands.
        /// </summary>
        protected override void OnPreviewMouseDown(System.Windows.Input.MouseButtonEventArgs e)
        {
            if (IFWInputHelpers.MouseEventIsNotATouch(e))
            {
                base.OnPreviewMouseDown(e);
            }
            else
            {
                e.Handled = true;
            }
        }

        protected override void OnPreviewMouseMove(MouseEventArgs e)
        {
            if (IFWInputHelpers.MouseEventIsNotATouch(e))
            {
                base.OnPreviewMouseMove(e);
            }
            else
            {
                e.Handled = true;
            }
        }

        protected override void OnPreviewMouseUp(System.Windows.Input.MouseButtonEventArgs e)
        {
            if (IFWInputHelpers.MouseEventIsNotATouch(e))
            {
                base.OnPreviewMouseUp(e);
            }
            else
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Unlike the other handlers, this marks every mouse down handled, including real mouse
        /// clicks after the base has processed them.
        /// </summary>
        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            if (IFWInputHelpers.MouseEventIsNotATouch(e))
            {
                base.OnMouseDown(e);
            }
            e.Handled = true;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (IFWInputHelpers.MouseEventIsNotATouch(e))
            {
                base.OnMouseMove(e);
            }
            else
            {
                e.Handled = true;
            }
        }

        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            if (IFWInputHelpers.MouseEventIsNotATouch(e))
            {
                base.OnMouseUp(e);
            }
            else
            {
                e.Handled = true;
            }
        }

        protected override void OnGotMouseCapture(MouseEventArgs e)
        {
            if (IFWInputHelpers.MouseEventIsNotATouch(e))
            {
                base.OnGotMouseCapture(e);
            }
            else
            {
                e.Handled = true;
            }
        }

        protected override void OnLostMouseCapture(MouseEventArgs e)
        {
            if (IFWInputHelpers.MouseEventIsNotATouch(e))
            {
                base.OnLostMouseCapture(e);
            }
            else
            {
                e.Handled = true;
            }
        }

        #endregion

        #region Command Bindings

        /// <summary>
        /// Pans only for gesture events with a non-zero event type; other parameters are ignored
        /// and left unhandled.
        /// </summary>
        protected virtual void CommandTranslateHandler(object sender, ExecutedRoutedEventArgs eventArgs)
        {
            if (ZoomableCanvas == null)
            {
                return;
            }

            if (eventArgs.Parameter is MultitouchGestureEventArgs)
            {
                MultitouchGestureEventArgs mgEvent = eventArgs.Parameter as MultitouchGestureEventArgs;
                if (mgEvent.EventType != 0) // 0: no event type (the MultitouchGestureEventType codes start at 1)
                {
                    // Reading the offset while an animation runs gives its current animated value.
                    // Removing the clock and writing that value back stops the animation where it
                    // is on screen, so the pan starts from there and does not jump back to the
                    // base value.
                    Point oldOffset = ZoomableCanvas.Offset;
                    ZoomableCanvas.ApplyAnimationClock(ZoomableCanvas.OffsetProperty, null);

                    ZoomableCanvas.Offset = oldOffset;

                    // The translation is subtracted from the offset: offset (100, 50) with a
                    // gesture translation of (10, -5) becomes (90, 55).
                    Vector translate = new Vector(mgEvent.AffineTransformation2D.fTx, mgEvent.AffineTransformation2D.fTy);
                    ZoomableCanvas.Offset -= translate;

                    eventArgs.Handled = true;
                }
            }
        }

        /// <summary>
        /// Also requires IsZoomable. Both scale and offset animations are frozen at their current
        /// values, then the canvas is scaled around the gesture's scale center and panned. Only the
        /// X scale factor is used, and rotation is not applied.
        /// </summary>
        protected virtual void CommandTranslateRotateScaleHandler(object sender, ExecutedRoutedEventArgs eventArgs)
        {
            if (ZoomableCanvas == null || !IsZoomable)
            {
                return;
            }

            if (eventArgs.Parameter is MultitouchGestureEventArgs)
            {
                MultitouchGestureEventArgs mgEvent = eventArgs.Parameter as MultitouchGestureEventArgs;

                double oldScale = ZoomableCanvas.Scale;
                ZoomableCanvas.ApplyAnimationClock(ZoomableCanvas.ScaleProperty, null);
                ZoomableCanvas.Scale = oldScale;

                Point oldOffset = ZoomableCanvas.Offset;
                ZoomableCanvas.ApplyAnimationClock(ZoomableCanvas.OffsetProperty, null);
                ZoomableCanvas.Offset = oldOffset;

                // Compose pan with this zoom to find canvas of new ZoomableCanvas.Offset
                double zoomValue = mgEvent.AffineTransformation2D.fScaleX;

                Point zoomCenter = new Point(mgEvent.AffineTransformation2D.fScaleCenterX, mgEvent.AffineTransformation2D.fScaleCenterY);
                ScaleCanvas(zoomValue, zoomCenter, false, true);

                // Translation is applied after scaling, on the offset that ScaleCanvas produced.
                Vector translate = new Vector(mgEvent.AffineTransformation2D.fTx, mgEvent.AffineTransformation2D.fTy);
                ZoomableCanvas.Offset -= translate;

                eventArgs.Handled = true;
            }
        }

        protected virtual void CommandCanExecuteHandler(object sender, CanExecuteRoutedEventArgs eventArgs)
        {
            // Both gesture commands are disabled until the control is loaded.
            eventArgs.CanExecute = IsLoaded;
        }

        #endregion

        #region Deep Zoom

        /// <summary>
        /// Builds the cache path from the session temp DeepZoom folder, the file name without
        /// extension and the file length in bytes. For photo.jpg of 20480 bytes this gives
        /// "&lt;temp&gt;\DeepZoom\photo_20480.dzi". The out value is set whether or not the cache
        /// is usable, and the result is true only when that file is not obsolete for the bitmap.
        /// </summary>
        protected bool IsExistingDeepZoom(Uri refImageUri, out string strDeepZoomPath)
        {
            FileInfo fileInfo = new System.IO.FileInfo(refImageUri.OriginalString);

            String strDirectoryPath = IFWFileHelper.GetSessionTempDirectory(s_strTEMP_DEEP_ZOOM_FOLDER_NAME);
            String strFileName = fileInfo.Name.Replace(fileInfo.Extension, "");
            String strThumbnailName = strFileName + "_" + fileInfo.Length + s_strDEEP_ZOOM_EXTENSION;
            strDeepZoomPath = strDirectoryPath + "\\" + strThumbnailName;

            return !IFWFileHelper.IsThumbnailObsolete(refImageUri.OriginalString, strDeepZoomPath);
        }

        /// <summary>
        /// Either loads a usable cached .dzi or starts a conversion. When another control already
        /// owns the conversion of this bitmap, it waits for that one instead.
        /// </summary>
        protected void TryUpdateSource()
        {
            String strRelativeDeepZoomPath;
            String strRelativeBitmapPath = IFWFileHelper.GetAbsolutePath(ImageSource);

            // case file is already existing DeepZoom (regenerate it if it's obsolete)
            if (IsExistingDeepZoom(ImageSource, out strRelativeDeepZoomPath) && !IFWBitmapToDeepZoomStore.Instance.ContainsBitmapPath(strRelativeBitmapPath))
            {
                Source = new DeepZoomImageTileSource(new Uri(strRelativeDeepZoomPath));
            }
            else
            {
                // Already a process for this image? create a new one? (can happen if we change source property 2 time
                DisposeBitmapToDeepZoomProcess();

                // The out path from IsExistingDeepZoom is made absolute so the converter and the
                // later File.Exists checks use the same form.
                strRelativeDeepZoomPath = IFWFileHelper.GetAbsolutePath(strRelativeDeepZoomPath);

                // Prepare multi-scale image creation infos
                m_refMultiScaleImageCreationInfos = new IFWMultiScaleImageCreationInfos(strRelativeBitmapPath, strRelativeDeepZoomPath);

                // Three outcomes. If no entry exists, this control claims the path and starts
                // converting. If another control owns it, this control shows Loading and
                // subscribes. If this control already owns it, nothing further is done here.
                lock (m_refLockForBitmapToDeepZoomStoreAccess)
                {
                    if (!IFWBitmapToDeepZoomStore.Instance.ContainsBitmapPath(strRelativeBitmapPath))
                    {
                        IFWBitmapToDeepZoomStore.Instance.AddBitmapPath(strRelativeBitmapPath, m_strGUID);
                        StartBitmapToDeepZoomProcess(m_refMultiScaleImageCreationInfos);
                    }
                    else if (IFWBitmapToDeepZoomStore.Instance.GetBitmapPathOwner(strRelativeBitmapPath) != m_strGUID)
                    {
                        SetSourceState(new IFWLoadingStateVM());
                        IFWBitmapToDeepZoomStore.Instance.DeepZoomCreated += OnBitmapToDeepZoomStoreDeepZoomCreated;
                    }
                }
            }
        }

        /// <summary>
        /// Runs for waiting controls. It acts only when the finished path is this control's current
        /// bitmap and the store no longer lists it; a path that another waiter has already claimed
        /// keeps this control subscribed.
        /// </summary>
        protected void OnBitmapToDeepZoomStoreDeepZoomCreated(object sender, IFWValueChangedEventArgs e)
        {
            String strRelativeBitmapPath;
            String strRelativeDeepZoomPath;

            String strBitmapPath = (String)e.NewValue;

            if (!String.IsNullOrEmpty(strBitmapPath))
            {
                // Compared with the current ImageSource, so a control whose source changed since
                // subscribing ignores the old bitmap's notification.
                strRelativeBitmapPath = IFWFileHelper.GetAbsolutePath(ImageSource);

                if (strBitmapPath == strRelativeBitmapPath)
                {
                    // Change values under lock
                    lock (m_refLockForBitmapToDeepZoomStoreAccess)
                    {
                        if (!IFWBitmapToDeepZoomStore.Instance.ContainsBitmapPath(strRelativeBitmapPath))
                        {
                            IFWBitmapToDeepZoomStore.Instance.DeepZoomCreated -= OnBitmapToDeepZoomStoreDeepZoomCreated;

                            // After the owner's conversion, the cache is normally valid and simply
                            // loaded; otherwise this control claims the path and converts it
                            // itself.
                            if (IsExistingDeepZoom(ImageSource, out strRelativeDeepZoomPath))
                            {
                                Source = new DeepZoomImageTileSource(new Uri(strRelativeDeepZoomPath));
                            }
                            else
                            {
                                // Already a process for this image? create a new one? (can happen if we change source property 2 time
                                DisposeBitmapToDeepZoomProcess();
                                IFWBitmapToDeepZoomStore.Instance.AddBitmapPath(strRelativeBitmapPath, m_strGUID);
                                StartBitmapToDeepZoomProcess(m_refMultiScaleImageCreationInfos);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Stops the current conversion, deletes its output through the stored creation infos, and
        /// releases the store entry when the process was still running.
        /// </summary>
        private void DisposeBitmapToDeepZoomProcess()
        {
            if (m_refBitmapToDeepZoomProcess != null)
            {
                // Captured first because the flag is cleared before the kill.
                bool bWasRunning = m_bIsBitmapToDeepZoomProcessRunning;
                if (m_bIsBitmapToDeepZoomProcessRunning)
                {
                    m_bIsBitmapToDeepZoomProcessRunning = false;
                    m_refBitmapToDeepZoomProcess.Kill();
                }
                // Unsubscribed so this control no longer reacts when the discarded process exits.
                m_refBitmapToDeepZoomProcess.Exited -= OnBitmapToDeepZoomProcessExited;
                m_refBitmapToDeepZoomProcess = null;
                DeleteDeepZoomFiles(m_refMultiScaleImageCreationInfos);
                // A killed conversion never reaches the exited handling, so its path is released
                // here, once its output is gone, and waiting controls can take it over.
                if (bWasRunning)
                {
                    lock (m_refLockForBitmapToDeepZoomStoreAccess)
                    {
                        IFWBitmapToDeepZoomStore.Instance.RemoveBitmapPath(m_refMultiScaleImageCreationInfos.Source);
                    }
                }
            }
        }

        /// <summary>
        /// Removes the .dzi and its tile folder with all contents. Null infos do nothing, which
        /// protects a result that has already been loaded.
        /// </summary>
        private void DeleteDeepZoomFiles(IFWMultiScaleImageCreationInfos refMultiScaleImageCreationInfos)
        {
            if (refMultiScaleImageCreationInfos == null)
            {
                return;
            }

            if (File.Exists(refMultiScaleImageCreationInfos.Destination))
            {
                File.Delete(refMultiScaleImageCreationInfos.Destination);
            }

            String strExtensionlessDestination = Path.GetFileNameWithoutExtension(refMultiScaleImageCreationInfos.Destination);
            String strDestinationFolderName = strExtensionlessDestination + s_strDEEP_ZOOM_FOLDER_SUFFIX;
            String strDestinationFolderPath = Path.GetDirectoryName(refMultiScaleImageCreationInfos.Destination) + "\\" + strDestinationFolderName;

            if (Directory.Exists(strDestinationFolderPath))
            {
                Directory.Delete(strDestinationFolderPath, true);
            }
        }

        /// <summary>
        /// If the executable is found in neither place, only an error is logged and the state is
        /// left unchanged. Otherwise the state becomes Loading and the process starts hidden.
        /// </summary>
        private void StartBitmapToDeepZoomProcess(IFWMultiScaleImageCreationInfos refMultiScaleImageCreationInfos)
        {
            String strBitmapToDeepZoomPath = String.Empty;

            #region Search Info of Executable

            // case relative path given in AppControleur Config
            if (File.Exists(s_strBITMAP_TO_DEEP_ZOOM))
            {
                // File.Exists on a bare file name resolves against the process's current
                // directory, not the application folder.
                strBitmapToDeepZoomPath = IFWFileHelper.GetAbsolutePath(s_strBITMAP_TO_DEEP_ZOOM);
            }
            else
            {
                String strEntryFolder = new FileInfo(Assembly.GetEntryAssembly().Location).DirectoryName + "\\";
                String strBitmapToDeepZoomFinderEntryPath = strEntryFolder + s_strBITMAP_TO_DEEP_ZOOM;

                if (this.ServicesLocator != null)
                    IFWLoggerHelper.WriteDebugEntry(this.ServicesLocator, "Search 'BitmapToDeepZoom' in entry path: " + strBitmapToDeepZoomFinderEntryPath, IFWLogPriority.Medium);

                if (File.Exists(strBitmapToDeepZoomFinderEntryPath))
                {
                    strBitmapToDeepZoomPath = strBitmapToDeepZoomFinderEntryPath;
                }
            }

            #endregion

            if (String.IsNullOrEmpty(strBitmapToDeepZoomPath))
            {
                if (this.ServicesLocator != null)
                    IFWLoggerHelper.WriteErrorEntry(this.ServicesLocator, "StartBitmapToDeepZoomProcess: can't find 'BitmapToDeepZoom' to create deep zoom structure", IFWLogPriority.Medium);
                else
                    System.Console.WriteLine("StartBitmapToDeepZoomProcess: can't find 'BitmapToDeepZoom' to create deep zoom structure");
            }
            else
            {
                SetSourceState(new IFWLoadingStateVM());

                // we start the process
                String strProcessArguments = "-source \"" + IFWFileHelper.GetRealAbsolutePath(refMultiScaleImageCreationInfos.Source) +
                                             "\" -destination \"" + IFWFileHelper.GetRealAbsolutePath(refMultiScaleImageCreationInfos.Destination) +
                                             "\" -parentid " + Process.GetCurrentProcess().Id;

                m_refBitmapToDeepZoomProcess = new Process()
                {
                    EnableRaisingEvents = true,
                    StartInfo = 
                    {
                        FileName = strBitmapToDeepZoomPath,
                        WorkingDirectory = Path.GetDirectoryName(strBitmapToDeepZoomPath),
                        CreateNoWindow = true,
                        Arguments = strProcessArguments,
                        UseShellExecute = false
                    }
                };

                m_refBitmapToDeepZoomProcess.Exited += OnBitmapToDeepZoomProcessExited;

                // Set before Start so that an early exit can never leave the flag true after the
                // process has ended.
                m_bIsBitmapToDeepZoomProcessRunning = true;
                m_refBitmapToDeepZoomProcess.Start();
            }
        }

        /// <summary>
        /// Exited is raised on a thread-pool thread, so the work is queued to the application
        /// dispatcher, where WPF properties and the state field may be touched. Without an
        /// application dispatcher nothing is done.
        /// </summary>
        protected void OnBitmapToDeepZoomProcessExited(object sender, EventArgs e)
        {
            if (Application.Current == null || Application.Current.Dispatcher == null)
            {
                return;
            }

            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)(() =>
            {
                m_bIsBitmapToDeepZoomProcessRunning = false;
                lock (m_refLockForBitmapToDeepZoomStoreAccess)
                {
                    // Removing the entry is the condition that waiting controls check before
                    // loading or claiming the bitmap.
                    IFWBitmapToDeepZoomStore.Instance.RemoveBitmapPath(m_refMultiScaleImageCreationInfos.Source);
                }

                // A missing destination leaves Source unset and the creation infos kept, so the
                // control stays in the Loading state.
                if (m_refMultiScaleImageCreationInfos != null &&
                    File.Exists(m_refMultiScaleImageCreationInfos.Destination))
                {
                    Source = new DeepZoomImageTileSource(new Uri(m_refMultiScaleImageCreationInfos.Destination));
                    // Cleared so that a later DisposeBitmapToDeepZoomProcess does not delete the
                    // files that are now displayed.
                    m_refMultiScaleImageCreationInfos = null;
                }
            }));
        }
       
        protected bool IsDeepZoomFile(string strFilePath, IIFWServicesLocator refServicesLocator)
        {
            // Format detection is delegated to the plug-in, which receives the services locator as
            // given, even when it is null.
            return IFWDeepZoomUriResolverPlugIn.IsDeepZoomFile(strFilePath, refServicesLocator);
        }

        /// <summary>
        /// Path.GetExtension keeps the dot, and the result is lowercased before the list lookup:
        /// "Photo.PNG" gives ".PNG", then ".png", and matches. A name without an extension gives an
        /// empty string and false. An ArgumentException from the path is logged when a locator is
        /// given and yields false.
        /// </summary>
        protected bool IsBitmapFile(string strFilePath, IIFWServicesLocator refServicesLocator = null)
        {
            string strFileExtension;
            try
            {
                strFileExtension = Path.GetExtension(strFilePath);
            }
            catch (System.ArgumentException e)
            {
                if (refServicesLocator != null)
                    IFWLoggerHelper.WriteErrorEntry(refServicesLocator, "IsBitmapFile error: " + e.Message + " (" + strFilePath + ")", IFWLogPriority.High);
                return false;
            }

            if (strFileExtension == null)
            {
                return false;
            }

            return s_lstALLOWED_BITMAP_EXTENSIONS.Exists((string extension) => { return extension == strFileExtension.ToLowerInvariant(); });
        }

        #endregion

        #region Disposable

        /// <summary>
        /// Leaves the store's notifications first so no waiting callback runs during teardown, then
        /// stops and cleans up any conversion before the base disposal.
        /// </summary>
        public override void Dispose()
        {
            IFWBitmapToDeepZoomStore.Instance.DeepZoomCreated -= OnBitmapToDeepZoomStoreDeepZoomCreated;

            DisposeBitmapToDeepZoomProcess();
            this.DisposeGeneric();

            base.Dispose();
        }

        #endregion
    }
}
