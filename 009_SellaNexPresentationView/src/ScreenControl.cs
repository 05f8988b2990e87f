/*
 * Renders a screen's content to a JPEG on disk and hands the image to the owning presentation.
 * TakeSnapshot gets its folder from GetExperienceSnapshotsDirectory, which needs a runtime service
 * from the services locator. It then sizes the image with GetSnapshotSize, whose area is capped at
 * 800 by 450 pixels. Clipping is switched on only around the capture. For non-temporary snapshots,
 * the presentation model's snapshot resource is updated, and for the start-up space the image is
 * also copied to a default file.
 */
#region Using Directives

using System;
using System.IO;
using System.Linq;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using SellaNex.Assets.Controls;

using SellaNex.Helpers;

using SellaNex.ServicesLocator.Interfaces;
using SellaNex.ServicesLocator.Interfaces.Logger;

using SellaNex.Presentation.ViewModel.Controls;
using SellaNex.Presentation.Visuals.Presentation;
using SellaNex.Presentation.Visuals.Screen;




using SellaNex.Presentation.Model.Visuals;
using SellaNex.Presentation.Model.Common;


#endregion

namespace SellaNex.Presentation.View
{
    #region Template Parts

    // Declares the named ContentControl parts a control template is expected to provide for the
    // background and the view.
    [TemplatePart(Name = "PART_BackgroundHost", Type = typeof(ContentControl))]
    [TemplatePart(Name = "PART_ViewControlHost", Type = typeof(ContentControl))]

    #endregion
    public class ScreenControl : IFWVisualControl<ScreenVM>, IScreenControl
    {
        /// <summary>
        /// Together these give a pixel-area cap of 360,000 and the fallback size used by
        /// GetSnapshotSize.
        /// </summary>
        private const double c_Snapshot_Width = 800.0;
        private const double c_Snapshot_Height = 450.0;

        public ScreenControl() : base() { }

        public ScreenControl(IIFWServicesLocator refServicesLocator) : base(refServicesLocator) { }

        /// <summary>
        /// Get where snapshots for this space are stored
        /// </summary>
        /// <returns> the absolute path of the directory </returns>
        public string GetExperienceSnapshotsDirectory()
        {
            // Stays null when no locator or runtime service is available, which TakeSnapshot
            // treats as having no location.
            string sRootPath = null;

            if (ServicesLocator != null && ServicesLocator.HasServiceForInterface<IIFWRuntimeService>())
            {
                IIFWRuntimeService runtimeService
                    = ServicesLocator.Resolve<IIFWRuntimeService>();

                // Builds RuntimeLocalPath, then RuntimeDataPath, then Snapshots; the directory is
                // not created here.
                sRootPath = Path.Combine(
                    Path.Combine(
                        runtimeService.RuntimeLocalPath,
                        runtimeService.RuntimeDataPath),     
                    "Snapshots");
            }

            return sRootPath;
        }

        /// <summary>
        /// Retrieve space as an image and save it in a folder.
        /// Also save it as the presentation snapshot if the space is the starting one.
        /// </summary>
        /// <param name="bIsTemporarySnapshot"> if true save the snapshot in the temp directory </param>
        public void TakeSnapshot(Boolean bIsTemporarySnapshot = false)
        {
            try
            {
                String sDirectoryPath = GetExperienceSnapshotsDirectory();

                // Without a directory the snapshot is skipped with a warning rather than failing.
                if (string.IsNullOrWhiteSpace(sDirectoryPath))
                {
                    IFWLoggerHelper.WriteWarningEntry(this.ServicesLocator,
                        "Can't determine where space snapshot should be saved !",
                        IFWLogPriority.Medium);

                    return;
                }

                if (bIsTemporarySnapshot)
                {
                    // Temporary snapshots go into a Temp subfolder and skip the presentation
                    // update below.
                    sDirectoryPath = Path.Combine(sDirectoryPath, "Temp");
                }

                if (!Directory.Exists(sDirectoryPath))
                {
                    // CreateDirectory also creates missing parent folders, so Snapshots and Temp
                    // can both appear in one call.
                    Directory.CreateDirectory(sDirectoryPath);
                }

                //To take the snapshot
                String sFilePath = Path.Combine(sDirectoryPath, this.ViewModel.Name.GetHashCode().ToString("x2") + ".jpg");
                // The per-screen file is named from the hex hash code of the screen name, so equal
                // names reuse the same file; default.jpg sits beside it.
                String sDefaultFilePath = Path.Combine(sDirectoryPath, "default.jpg");

                // Removes any earlier capture so the new image replaces it.
                if (File.Exists(sFilePath))
                {
                    File.Delete(sFilePath);
                }

                // Keeps the current setting so it can be put back once the image is saved;
                // clipping keeps content outside the control out of the picture.
                Boolean bCurrentScreenClipToBoundsProperty = this.ClipToBounds;
                this.ClipToBounds = true;

                UIElement elm = this.Parent as UIElement;
                if (elm != null)
                {
                    // Refreshes layout so the actual sizes read in GetSnapshotSize are current.
                    elm.UpdateLayout();
                }

                Size snapshotSize = this.GetSnapshotSize();

                // Stretch.Fill scales the rendering to the computed size.
                IFWScreenshotMaker.SaveUIElementAsJPEG(this, sFilePath,
                    snapshotSize.Width, snapshotSize.Height, 40, Stretch.Fill);

                this.ClipToBounds = bCurrentScreenClipToBoundsProperty;

                //To update the presentation snapshot
                Presentation.Visuals.Presentation.PresentationVM VmParent =
                    this.ViewModel.Parent as Presentation.Visuals.Presentation.PresentationVM;

                if (VmParent != null && !bIsTemporarySnapshot)
                {
                    // The per-screen file is registered first; the early returns below leave it as
                    // the resource when this is not the start-up screen.
                    VmParent.Model.UpdateSnapshotResource(sFilePath);
                    if (VmParent.Model.StartUpSpace != null)
                    {
                        if (VmParent.Model.StartUpSpace.Name !=
                            this.ViewModel.Name)
                        {
                            return;
                        }
                    }
                    else
                    {
                        // With no start-up space set, the first space in the list takes that role.
                        if (VmParent.Model.Spaces.FirstOrDefault().Name !=
                            this.ViewModel.Name)
                        {
                            return;
                        }
                    }

                    // Overwrites any existing default.jpg, then points the resource at the default
                    // file instead.
                    File.Copy(sFilePath, sDefaultFilePath, true);
                    VmParent.Model.UpdateSnapshotResource(sDefaultFilePath);
                }
            }
            catch (Exception ex)
            {
                // Any failure is logged as a high-priority error and not rethrown.
                IFWLoggerHelper.WriteErrorEntry(this.ServicesLocator, "Unable to create space snapshot",
                    ex, IFWLogPriority.High);
            }
        }        

        /// <summary>
        /// Uses the view's actual size when it is positive and its area fits within 800×450. Larger
        /// views are scaled down, keeping their aspect ratio. For example, 1000×1000 gives ratio 1,
        /// height (int)√360000 = 600 and width 600. Truncating the height to an integer can leave
        /// the area slightly under the cap. An unsized view or any exception yields 800×450.
        /// </summary>
        private Size GetSnapshotSize()
        {
            double dbSnapshotWidth = c_Snapshot_Width;
            double dbSnapshotHeight = c_Snapshot_Height;

            Size DefaultReturnedSize = new Size(dbSnapshotWidth, dbSnapshotHeight);

            double dbMaxPixelCount = dbSnapshotWidth * dbSnapshotHeight;

            try
            {
                if (this.ViewModel != null &&
                    this.ViewModel.View != null &&
                    this.ViewModel.View.ActualWidth > 0.0 &&
                    this.ViewModel.View.ActualHeight > 0.0)
                {
                    dbSnapshotWidth = this.ViewModel.View.ActualWidth;
                    dbSnapshotHeight = this.ViewModel.View.ActualHeight;

                    Size ReturnedSize = new Size(dbSnapshotWidth, dbSnapshotHeight);

                    double dbPixelCount = dbSnapshotWidth * dbSnapshotHeight;

                    if (dbPixelCount <= dbMaxPixelCount)
                    {
                        return ReturnedSize;
                    }
                    else
                    {
                        double dbRatio = dbSnapshotWidth / dbSnapshotHeight;

                        dbSnapshotHeight = (int)Math.Sqrt(dbMaxPixelCount / dbRatio);
                        dbSnapshotWidth = dbRatio * dbSnapshotHeight;

                        return new Size(dbSnapshotWidth, dbSnapshotHeight);
                    }
                }
            }
            catch
            {
            }

            return DefaultReturnedSize;
        }

        /// <summary>
        /// Adds no cleanup beyond the base implementation.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
        }
    }
}
