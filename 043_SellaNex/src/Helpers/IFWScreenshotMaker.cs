/*
 * Renders WPF elements into fixed-size bitmaps and writes them to disk as PNG or JPEG. Each
 * element is painted through a VisualBrush onto a DrawingVisual, which is scaled according to the
 * chosen Stretch mode. That visual is then rendered into a 96-DPI Pbgra32 RenderTargetBitmap and
 * wrapped in a BitmapFrame. The list variant places several elements left to right, 13 units apart
 * and vertically centred. The Save methods build a frame first, encode it to a ".temp" sibling
 * file, and then move that file over the target; any exception is written to the console rather
 * than thrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace SellaNex.Helpers
{

    /// <summary>
    /// IFWScreenshotMaker takes any UIElement source and renders
    /// a specified resized BitMapFrame of it, to allow the user to
    /// choose whether to SaveAs a PNG or JPEG file format.
    /// </summary>
    public static class IFWScreenshotMaker
    {

        /// <summary>
        /// Gets a BitmapFrame of the desired UIElement to save.
        /// </summary>
        public static BitmapFrame GetBitmapFrameFromUIElement(UIElement refElementSource, double fTargetWidth, double fTargetHeight, Stretch refStretchMode = Stretch.Uniform, AlignmentX refAlignmentX = AlignmentX.Center, AlignmentY refAlignmentY = AlignmentY.Center)
        {
            // Null is returned when the source is null or has not been laid out yet, since the
            // scale factors below divide by its render size.
            BitmapFrame ret = null;
            if (refElementSource != null && refElementSource.RenderSize.Width > 0 && refElementSource.RenderSize.Height > 0)
            {
                // The target size is truncated to whole pixels, so a width of 200.7 gives a
                // 200-pixel bitmap.
                RenderTargetBitmap refTargetBitmap = new RenderTargetBitmap((int)fTargetWidth, (int)fTargetHeight, 96, 96, PixelFormats.Pbgra32);
                VisualBrush refSourceBrush = new VisualBrush(refElementSource) { Stretch = refStretchMode, AlignmentX = refAlignmentX, AlignmentY = refAlignmentY };
                DrawingVisual refVisual = new DrawingVisual();
                DrawingContext refContext = refVisual.RenderOpen();
                // These factors map the element's render size onto the target; for example, a
                // 400x200 element into a 200x200 target gives 0.5 and 1.0.
                double fWidthScale = fTargetWidth / refElementSource.RenderSize.Width;
                double fHeightScale = fTargetHeight / refElementSource.RenderSize.Height;

                switch (refStretchMode)
                {
                    case Stretch.None:
                        fWidthScale = 1;
                        fHeightScale = 1;
                        break;

                    case Stretch.Uniform:
                        // Uniform takes the smaller factor so the whole element fits; in the
                        // example both become 0.5, and the element is drawn at 200x100.
                        fWidthScale = Math.Min(fWidthScale, fHeightScale);
                        fHeightScale = fWidthScale;
                        break;

                    case Stretch.UniformToFill:
                        // UniformToFill takes the larger factor so the target is covered and the
                        // overflow is cropped; in the example both become 1.0, so 400x200 is drawn
                        // into 200x200.
                        fWidthScale = Math.Max(fWidthScale, fHeightScale);
                        fHeightScale = fWidthScale;
                        break;

                    case Stretch.Fill:
                        break;

                    default:
                        // Only the four Stretch members are accepted; any other cast value throws.
                        throw new ArgumentOutOfRangeException("refStretchMode");
                }

                // The scale is pushed before drawing so the rectangle below can be given in the
                // element's own units.
                refContext.PushTransform(new ScaleTransform(fWidthScale, fHeightScale));
                if (refStretchMode == Stretch.UniformToFill)
                {
                    // This centres the oversized content by splitting the leftover space in half.
                    // The offset is divided by the scale because the translation applies inside
                    // the scale transform; in the example, (200 - 400) / 2 / 1 = -100 shifts the
                    // content 100 left.
                    refContext.PushTransform(new TranslateTransform(((fTargetWidth - (fWidthScale * refElementSource.RenderSize.Width)) / 2) / fWidthScale, ((fTargetHeight - (fHeightScale * refElementSource.RenderSize.Height)) / 2) / fHeightScale));
                }
                // The rectangle has the element's native size, and the brush's own Stretch fits
                // the visual into it.
                refContext.DrawRectangle(refSourceBrush, null, new Rect(new Point(0, 0), new Point(refElementSource.RenderSize.Width, refElementSource.RenderSize.Height)));
                // The drawing content must be closed before the visual is rendered.
                refContext.Close();
                try
                {
                    refTargetBitmap.Render(refVisual);
                }
                catch (Exception)
                {
                    // If rendering throws, the bitmap is cleared so a blank frame of the requested
                    // size is returned instead of an exception.
                    refTargetBitmap.Clear();
                }

                ret = BitmapFrame.Create(refTargetBitmap);
            }

            return ret;
        }
        /// <summary>
        /// Composes every dictionary entry into one bitmap, in enumeration order. The tuples (Item1
        /// = width, Item2 = height) set the bitmap size, while each element's render size sets the
        /// layout drawn into it.
        /// </summary>
        public static BitmapFrame GetBitmapFrameFromUIElementList(Dictionary<UIElement, Tuple<double, double>> mapElementSourcesToDimensions, Stretch refStretchMode = Stretch.Uniform, AlignmentX refAlignmentX = AlignmentX.Center, AlignmentY refAlignmentY = AlignmentY.Center)
        {
            BitmapFrame ret = null;
            if (mapElementSourcesToDimensions == null || mapElementSourcesToDimensions.Count == 0)
            {
                return null;
            }

            double fTotalWidth = 0;
            double fMaxHeight = 0;

            foreach (KeyValuePair<UIElement, Tuple<double, double>> pair in mapElementSourcesToDimensions)
            {
                // Matching the last entry leaves out the 13-unit gap after the final element;
                // requested widths 100 and 50 give 100 + 13 + 50 = 163.
                if (pair.Equals(mapElementSourcesToDimensions.Last()))
                {
                    fTotalWidth += pair.Value.Item1;
                }
                else
                {
                    fTotalWidth += pair.Value.Item1 + 13;
                }

                // The bitmap height is the tallest requested height, not the sum of the heights.
                if (fMaxHeight < pair.Value.Item2)
                {
                    fMaxHeight = pair.Value.Item2;
                }
            }

            if (fTotalWidth == 0 || fMaxHeight == 0)
            {
                // Null is returned when every requested width or every requested height is zero.
                return null;
            }


            RenderTargetBitmap refTargetBitmap = new RenderTargetBitmap((int)fTotalWidth, (int)fMaxHeight, 96, 96, PixelFormats.Pbgra32);
            DrawingVisual refVisual = new DrawingVisual();
            DrawingContext refContext = refVisual.RenderOpen();

            // This second pass measures the actual render extent, skipping null or unmeasured
            // elements. Skipped entries add no width or gap; if the final entry is skipped, the
            // gap after the preceding element is still counted.
            double fSourceTotalWidth = 0;
            double fSourceMaxHeight = 0;

            foreach (KeyValuePair<UIElement, Tuple<double, double>> pair in mapElementSourcesToDimensions)
            {
                if (pair.Key != null && pair.Key.RenderSize.Width > 0 && pair.Key.RenderSize.Height > 0)
                {
                    if (pair.Equals(mapElementSourcesToDimensions.Last()))
                    {
                        fSourceTotalWidth += pair.Key.RenderSize.Width;
                    }
                    else
                    {
                        fSourceTotalWidth += pair.Key.RenderSize.Width + 13;
                    }
                    if (fSourceMaxHeight < pair.Key.RenderSize.Height)
                    {
                        fSourceMaxHeight = pair.Key.RenderSize.Height;
                    }
                }

            }

            // When nothing is drawable, no transform is pushed and the drawing loop below draws
            // nothing, so a blank bitmap of the requested size results.
            if (fSourceTotalWidth > 0 && fSourceMaxHeight > 0)
            {
                // The scale maps the combined source extent onto the requested canvas; requested
                // 163x50 against a source of 326x100 gives 0.5 for both factors.
                double fWidthScale = fTotalWidth / fSourceTotalWidth;
                double fHeightScale = fMaxHeight / fSourceMaxHeight;

                switch (refStretchMode)
                {
                    case Stretch.None:
                        fWidthScale = 1;
                        fHeightScale = 1;
                        break;

                    case Stretch.Uniform:
                        fWidthScale = Math.Min(fWidthScale, fHeightScale);
                        fHeightScale = fWidthScale;
                        break;

                    case Stretch.UniformToFill:
                        fWidthScale = Math.Max(fWidthScale, fHeightScale);
                        fHeightScale = fWidthScale;
                        break;

                    case Stretch.Fill:
                        break;

                    default:
                        throw new ArgumentOutOfRangeException("refStretchMode");
                }

                refContext.PushTransform(new ScaleTransform(fWidthScale, fHeightScale));
                if (refStretchMode == Stretch.UniformToFill)
                {
                    // This uses the same centring as the single-element case, divided by the scale
                    // because the translation sits inside the scale transform.
                    refContext.PushTransform(new TranslateTransform(((fTotalWidth - (fWidthScale * fSourceTotalWidth)) / 2) / fWidthScale, ((fMaxHeight - (fHeightScale * fSourceMaxHeight)) / 2) / fHeightScale));
                }
            }

            Point pointLeftCoordinates = new Point(0, 0);
            foreach (KeyValuePair<UIElement, Tuple<double, double>> pair in mapElementSourcesToDimensions)
            {
                if (pair.Key != null && pair.Key.RenderSize.Width > 0 && pair.Key.RenderSize.Height > 0)
                {
                    // Every brush shares the same Stretch and alignment, but each rectangle
                    // matches its own element's size.
                    VisualBrush refSourceBrush = new VisualBrush(pair.Key) { Stretch = refStretchMode, AlignmentX = refAlignmentX, AlignmentY = refAlignmentY };
                    // Shorter elements are centred vertically within the tallest source height;
                    // heights 100 and 60 put the shorter element at Y = 20.
                    pointLeftCoordinates.Y = (fSourceMaxHeight - pair.Key.RenderSize.Height) / 2;
                    refContext.DrawRectangle(refSourceBrush, null, new Rect(pointLeftCoordinates, new Point(pointLeftCoordinates.X + pair.Key.RenderSize.Width, pointLeftCoordinates.Y + pair.Key.RenderSize.Height)));
                    // The next element starts after this element's width plus the 13-unit gap,
                    // with Y reset.
                    pointLeftCoordinates = new Point(pointLeftCoordinates.X + pair.Key.RenderSize.Width + 13, 0);
                }
            }

            refContext.Close();
            try
            {
                refTargetBitmap.Render(refVisual);
            }
            catch (Exception)
            {
                refTargetBitmap.Clear();
            }

            // Once past the early checks, a frame is returned even if it is blank.
            ret = BitmapFrame.Create(refTargetBitmap);
            return ret;
        }

        /// <summary>
        /// Gets a BitmapFrame of the desired UIElement to save.
        /// </summary>
        public static BitmapFrame GetBitmapFrameFromUIElement(UIElement refElementSource, Stretch refStretchMode = Stretch.Uniform, AlignmentX refAlignmentX = AlignmentX.Center, AlignmentY refAlignmentY = AlignmentY.Center)
        {
            BitmapFrame ret = null;
            if (refElementSource != null)
            {
                // At its own render size the scale factors are 1 under every Stretch mode, so the
                // element is copied 1:1, truncated to whole pixels.
                ret = GetBitmapFrameFromUIElement(refElementSource, refElementSource.RenderSize.Width, refElementSource.RenderSize.Height, refStretchMode, refAlignmentX, refAlignmentY);
            }

            return ret;
        }

        /// <summary>
        /// Saves a BitmapFrame as a JPEG file with a certain quality.
        /// </summary>
        public static void SaveBitmapFrameAsJPEG(BitmapFrame refBitmapFrame, string strJPEGFilename, int nJPEGQuality)
        {
            // Nothing is written for a null frame or a blank filename; no exception is raised.
            if (refBitmapFrame != null && strJPEGFilename != null && !String.IsNullOrWhiteSpace(strJPEGFilename))
            {
                try
                {
                    JpegBitmapEncoder encoder = new JpegBitmapEncoder();
                    encoder.Frames.Add(refBitmapFrame);
                    // The encoder accepts quality levels 1 to 100; other values throw inside the
                    // try and are only logged.
                    encoder.QualityLevel = nJPEGQuality;
                    // Encoding to a ".temp" sibling leaves an existing target untouched if
                    // encoding fails.
                    var fs = new FileStream(strJPEGFilename + ".temp", FileMode.Create);
                    encoder.Save(fs);
                    // The stream is closed before the move, because the temp file cannot be moved
                    // while it is open.
                    fs.Close();

                    encoder.Frames.Clear();
                    fs.Dispose();

                    // An existing target file is deleted first so the move can replace it.
                    if (File.Exists(strJPEGFilename))
                    {
                        File.Delete(strJPEGFilename);
                    }
                    File.Move(strJPEGFilename + ".temp", strJPEGFilename);
                }
                catch (Exception ex)
                {
                    // Failures reach the caller only as console output; the method returns
                    // normally.
                    Console.WriteLine("IFWScreenshotMaker: could not create JPEG " + strJPEGFilename + ", " + ex);
                }
            }
        }

        /// <summary>
        /// Saves a BitmapFrame as a PNG file.
        /// </summary>
        public static void SaveBitmapFrameAsPNG(BitmapFrame refBitmapFrame, string strPNGFilename)
        {
            if (refBitmapFrame != null && strPNGFilename != null && !String.IsNullOrWhiteSpace(strPNGFilename))
            {
                try
                {
                    PngBitmapEncoder encoder = new PngBitmapEncoder();
                    encoder.Frames.Add(refBitmapFrame);
                    // Encoding to a ".temp" sibling leaves an existing target untouched if
                    // encoding fails.
                    var fs = new FileStream(strPNGFilename + ".temp", FileMode.Create);
                    encoder.Save(fs);
                    fs.Close();

                    encoder.Frames.Clear();
                    fs.Dispose();

                    // Same temp-then-move order as the JPEG save; an existing target file is
                    // deleted first so the move can replace it.
                    if (File.Exists(strPNGFilename))
                    {
                        File.Delete(strPNGFilename);
                    }
                    File.Move(strPNGFilename + ".temp", strPNGFilename);
                }
                catch (Exception ex)
                {
                    // As with JPEG, failures are only logged.
                    Console.WriteLine("IFWScreenshotMaker: could not create PNG " + strPNGFilename + ", " + ex);
                }
            }
        }

        /// <summary>
        /// UIElement width, height, and JPEG quality.
        /// </summary>
        public static void SaveUIElementAsJPEG(UIElement refElementSource, string strJPEGFilename, double fJPEGWidth, double fJPEGHeight, int nJPEGQuality, Stretch stretchMode = Stretch.None)
        {
            // The default Stretch.None draws the element at scale 1 from the top-left corner,
            // cropping it when the target is smaller and leaving transparent space when it is
            // larger.
            BitmapFrame refBitmapFrame = GetBitmapFrameFromUIElement(refElementSource, fJPEGWidth, fJPEGHeight, stretchMode);
            SaveBitmapFrameAsJPEG(refBitmapFrame, strJPEGFilename, nJPEGQuality);
        }

        /// <summary>
        /// Save As a JPEG using the source UIElement dimensions.
        /// </summary>
        public static void SaveUIElementAsJPEG(UIElement refElementSource, string strJPEGFilename)
        {
            if (refElementSource != null)
            {
                // Uses the element's own size and quality 100; a null element writes nothing.
                SaveUIElementAsJPEG(refElementSource, strJPEGFilename, refElementSource.RenderSize.Width, refElementSource.RenderSize.Height, 100);
            }
        }

        /// <summary>
        /// With width and height parameters.
        /// </summary>
        public static void SaveUIElementAsPNG(UIElement refElementSource, string strPNGFilename, double fPNGWidth, double fPNGHeight)
        {
            // Unlike the JPEG overload, this uses the default Stretch.Uniform, so the whole
            // element fits the target with its aspect ratio kept.
            BitmapFrame refBitmapFrame = GetBitmapFrameFromUIElement(refElementSource, fPNGWidth, fPNGHeight);
            SaveBitmapFrameAsPNG(refBitmapFrame, strPNGFilename);
        }

        /// <summary>
        /// Saves several UIElements side by side as a single PNG file.
        /// </summary>
        public static void SaveUIElementListAsPNG(Dictionary<UIElement, Tuple<double, double>> dicElementSources, string strPNGFilename, Stretch stretchMode = Stretch.None)
        {
            // Defaults to Stretch.None, so each element keeps scale 1 and the requested canvas
            // crops or pads the row.
            BitmapFrame refBitmapFrame = GetBitmapFrameFromUIElementList(dicElementSources, stretchMode);
            SaveBitmapFrameAsPNG(refBitmapFrame, strPNGFilename);
        }

        /// <summary>
        /// With source UIElement size.
        /// </summary>
        public static void SaveUIElementAsPNG(UIElement refElementSource, string strPNGFilename)
        {
            if (refElementSource != null)
            {
                // A null element writes nothing; an element that has not been laid out yields a
                // null frame, so no file is written.
                SaveUIElementAsPNG(refElementSource, strPNGFilename, refElementSource.RenderSize.Width, refElementSource.RenderSize.Height);
            }
        }

        /// <summary>
        /// Gets an ImageBrush of a UIElement to be ready for BitmapFrame or JPEG/PNG saving.
        /// </summary>
        public static ImageBrush GetImageBrushFromUIElement(UIElement refElementSource)
        {
            ImageBrush ret = null;
            // Renders at the element's own size with Uniform stretch; the result is null for a
            // null or zero-size element.
            BitmapFrame refBitmapFrame = GetBitmapFrameFromUIElement(refElementSource);

            if (refBitmapFrame != null)
            {
                ret = new ImageBrush(refBitmapFrame);
            }

            return ret;
        }
    }

}
