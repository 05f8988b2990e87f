using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Controls;
using System.Windows.Interop;
using Declarations;
using Declarations.Players;
using SellaNex;
using SellaNex.Helpers;
using Taygeta.Controls;
using Imaging = System.Drawing.Imaging;
using Size = System.Windows.Size;

namespace SellaNex.Controls.Common.Media
{
  /// <summary>
  /// Base class for a VLC Video renderer. This uses a control since WPF controls can provide background
  /// surfaces.
  /// </summary>
  public class IFWVlcFallbackRenderer : Control, IVideoImageRenderer, IDisposable
  {
    #region Fields

    /// <summary>
    /// Null until Initialize and again after Uninitialize; UpdateFormat skips while it is null.
    /// </summary>
    protected IMemoryRenderer m_refRenderer;

    protected Size m_refOriginalSize = Size.Empty;

    protected bool m_bFreezeRender = false;

    protected BitmapSource m_refCurrentFrame;
    /// <summary>
    /// Set on Initialize and cleared once a format is sent, so the format is pushed only once per
    /// initialization.
    /// </summary>
    protected bool m_bInitializeFormatRequired = false;
    #endregion

    #region Interfaces

    /// <summary>
    /// Initializes the renderer with the specified media player.
    /// </summary>
    /// <param name="player">The media player.</param>
    /// <param name="exceptionHandler">The exception handler.</param>
    public void Initialize(IVideoPlayer player, Action<Exception> exceptionHandler)
    {
      Initialize(player.CustomRenderer);
      player.CustomRenderer.SetExceptionHandler(exceptionHandler);
    }

    /// <summary>
    /// Uninitializes the renderer from being used with a media player.
    /// </summary>
    public void Uninitialize()
    {
      // sanity
      if (m_refRenderer != null)
      {
        // The callback is detached before dropping the reference so no further frames reach this
        // instance.
        m_refRenderer.SetCallback(null);
        m_refRenderer = null;
      }

    }

    public void SetMediaOriginalSize(System.Windows.Size size)
    {
      m_refOriginalSize = size;
      // The format is only recomputed while initialization is still pending; later size changes
      // have no effect.
      UpdateFormat();
    }

    public void Freeze()
    {
      m_bFreezeRender = true;
    }

    public void Unfreeze()
    {
      m_bFreezeRender = false;
    }

    public void Dispose()
    {
      // Takes the same lock as OnNewFrame and OnRender so a frame in progress finishes before
      // state is cleared.
      lock (this)
      {
        Freeze();

        Uninitialize();

        m_refCurrentFrame = null;
      };
    }
    #endregion

    #region private implementation

    /// <summary>
    /// Do not use this with a player. For other media source use only.
    /// </summary>
    /// <param name="renderer">The renderer.</param>
    protected void Initialize(IMemoryRenderer renderer)
    {
      m_refRenderer = renderer;
      m_bInitializeFormatRequired = true;

      // The callback is registered after the fields are set so the first frame sees a ready
      // renderer.
      renderer.SetCallback(this.OnNewFrame);
    }

    /// <summary>
    /// Called when [new frame].
    /// </summary>
    /// <param name="frame">The frame.</param>
    protected void OnNewFrame(Bitmap frame)
    {
      BitmapSource newFrame;

      // lock the instance to avoid dispose in the middle of the processing (only once start the processing
      lock (this)
      {
        // While frozen, frames are dropped but the last converted frame stays on screen.
        if (!m_bFreezeRender)
        {
          newFrame = Convert(frame);

          // A failed conversion returns null, keeping the previous frame instead of blanking the
          // surface.
          if (newFrame != null)
          {
            m_refCurrentFrame = newFrame;
          }
        }
      };

      // Frames arrive off the UI thread, so the redraw is queued on the dispatcher at render
      // priority.
      Dispatcher.BeginInvoke(new Action(InvalidateVisual), System.Windows.Threading.DispatcherPriority.Render);
    }

    /// <summary>
    /// When overridden in a derived class, participates in rendering operations that are directed by the layout system.
    /// The rendering instructions for this element are not used directly when this method is invoked, and are instead
    /// preserved for later asynchronous use by layout and drawing.
    /// </summary>
    /// <param name="drawingContext">The drawing instructions for a specific element. This context is provided to
    /// the layout system.</param>
    protected override void OnRender(DrawingContext drawingContext)
    {
      lock (this)
      {
        if (m_refCurrentFrame != null)
        {
          // Note: It would be a lot easier to just have a WriteableBitmap control in a CustomControl and just blit the updates,
          //        but there is some weird bug when the control is in the root grid (background android), the control somehow is
          //        changed to added as a child, and the WPF visual tree throws an exception on construction
          //        to get around this, we are just doing all the image drawing here directly.
          drawingContext.DrawImage(m_refCurrentFrame, new Rect(new Size(this.ActualWidth, this.ActualHeight)));
        }
      }
    }

    protected override void OnRenderSizeChanged(System.Windows.SizeChangedInfo sizeInfo)
    {
      UpdateFormat();
    }

    protected void UpdateFormat()
    {
      if (m_bInitializeFormatRequired)
      {
        // Waits until layout has given the control a non-zero size; until then the request stays
        // pending.
        if (m_refRenderer != null && this.ActualWidth > 0 && this.ActualHeight > 0)
        {
          m_bInitializeFormatRequired = false;
          Size refUIRatio = this.RenderSize;

          if (!m_refOriginalSize.IsEmpty && m_refOriginalSize.Width > 0 && m_refOriginalSize.Height > 0)
          {
            // A valid media size takes precedence over the control size as the format source.
            refUIRatio = m_refOriginalSize;
          }

          var imageRatio = IFWVisualHelper.ComputeUniformRatio(refUIRatio, this.RenderSize);

          // Increase video size to stretch image to fit UI (VLC will scale, gain quality, consume memory)
          double refMultiplier = 1;
          // Only when the image must shrink is a smaller integer fraction searched for.
          if (imageRatio.Width < 1)
          {
            double refCandidateMultiplier = 1;
            int refMultiplicationCoefficient = 1;
            // Tries 1/2, 1/3, ... while still above the ratio, keeping the last fraction that
            // divides both dimensions exactly. Example: 1920x1080 with ratio 0.3 tries 1/2 and 1/3
            // (both divide evenly), so the multiplier becomes 1/3 and the format is 640x360.
            while (imageRatio.Width < refCandidateMultiplier)
            {
              if (Math.Abs((refUIRatio.Width / refMultiplicationCoefficient) % 1) < double.Epsilon
                && Math.Abs((refUIRatio.Height / refMultiplicationCoefficient) % 1) < double.Epsilon)
              {
                refMultiplier = refCandidateMultiplier;
              }
              refMultiplicationCoefficient++;
              refCandidateMultiplier = (double)1 / refMultiplicationCoefficient;
            }
          }

          // RV24 means 24-bit RGB frames at the computed size; casting to int truncates fractional
          // pixels.
          BitmapFormat format = new BitmapFormat((int)(refUIRatio.Width * refMultiplier),
                                                 (int)(refUIRatio.Height * refMultiplier),
                                                 ChromaType.RV24);

          m_refRenderer.SetFormat(format);
        }
      }
    }

    protected BitmapSource Convert(Bitmap bitmap)
    {
      BitmapSource refReturnBitmapSource = null;

      try
      {
        // GetHbitmap creates a GDI object that the garbage collector does not release, hence the
        // finally below.
        var hBitmap = bitmap.GetHbitmap();

        try
        {
          var options = BitmapSizeOptions.FromEmptyOptions();
          refReturnBitmapSource = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(hBitmap,
                                                                                               IntPtr.Zero,
                                                                                               Int32Rect.Empty,
                                                                                               options);
          // Freezing makes the image usable from the UI thread even though it is created on the
          // decoder thread.
          refReturnBitmapSource.Freeze();

        }
        finally
        {
          // The handle is deleted even when conversion throws, preventing a GDI handle leak per
          // frame.
          DeleteObject(hBitmap);
        }
      }
      catch (OutOfMemoryException ex)
      {
        IFWLoggerHelper.WriteErrorEntry(null, "Out of memory detected while converting bitmap video frame.", ex, ServicesLocator.Interfaces.Logger.IFWLogPriority.Medium);
        // Collection is requested on the UI thread, then a dedicated exception type lets callers
        // tell renderer memory failures apart.
        this.InvokeOnUIThread(GC.Collect, System.Windows.Threading.DispatcherPriority.Normal);
        throw new VideoRendererOutOfMemory();
      }
      catch (Exception ex)
      {
        // Other errors are logged and swallowed, returning null so the caller keeps the previous
        // frame.
        IFWLoggerHelper.WriteErrorEntry(null, "Error while converting bitmap video frame.", ex, ServicesLocator.Interfaces.Logger.IFWLogPriority.High);
        return null;
      }

      return refReturnBitmapSource;
    }

    [DllImport("gdi32.dll")]
    private static extern bool DeleteObject(IntPtr hObject);

    #endregion
  }

  public class VideoRendererOutOfMemory : OutOfMemoryException
  {
    public VideoRendererOutOfMemory()
    {
    }
  }
}
