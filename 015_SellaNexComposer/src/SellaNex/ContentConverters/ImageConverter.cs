/*
 * Resizes an image on a background worker. Convert packs the file name and destination folder into
 * an argument array and starts the inherited worker. DoAsyncWork unpacks them, rescales the
 * same-named file inside the destination folder in place, and returns that path as the worker
 * result.
 */
using System;
using SellaNex.Composer.Contracts.Services;
using System.IO;
using SellaNex.Composer.Utilities;
using System.ComponentModel;

namespace SellaNex.ContentConverters
{
    public class ImageConverter : ContentConverter, IContentConverter
    {
        /// <summary>
        /// Upper bounds passed to BitmapHelper.ResizeImage as the width and height limits.
        /// </summary>
        int MAX_DEFAULT_HEIGHT = 3000;
        int MAX_DEFAULT_WIDTH =3000;

        #region Task Methods Override

        /// <summary>
        /// Method to perform the asynchronous task
        /// </summary>
        /// <param name="sender">The worker that triggers the event.</param>
        /// <param name="e">The DoWorkEventArgs instance containing the event data.</param>
        protected override void DoAsyncWork(object sender, DoWorkEventArgs e)
        {
            object[] arguments = e.Argument as object[];

            if (arguments != null)
            {
                String strFilename = arguments[0] as String;
                String destinationFolder = arguments[1] as String;

                String ext = Path.GetExtension(strFilename);
                String name = Path.GetFileNameWithoutExtension(strFilename);

                if (destinationFolder != null && strFilename != null)
                {
                    // The name and extension are kept, so the image at destinationFolder\name.ext
                    // is both read and overwritten; strFilename is used only for its name.
                    String convertedFile = Path.Combine(destinationFolder, name + ext);

                    BitmapHelper.ResizeImage(convertedFile, convertedFile, MAX_DEFAULT_WIDTH, MAX_DEFAULT_HEIGHT, true);

                    e.Result = convertedFile;
                }
            }
        }

        /// <summary>
        /// Resize an image file
        /// </summary>
        /// <param name="strFilename"></param>
        /// <param name="destinationFolder"></param>
        public void Convert(string strFilename, string destinationFolder)
        {
            // The array order must match the indexes DoAsyncWork reads: the file name at 0 and the
            // folder at 1.
            backgroundWorker.RunWorkerAsync(new object[] { strFilename, destinationFolder });
        }

        #endregion
    }
}
