using SellaNex.SystemCore;
using System;

namespace SellaNex.ContentConverters
{
    /// <summary>
    /// Base class for converting files in an executable format, depending on target platform.
    /// </summary>
    public abstract class ContentConverter : Composer.Services.AbstractAsyncTask
    {
        #region Properties

        /// <summary>
        /// Gets the generated file.
        /// Concrete converter is responsible to write the generated file on the drive.
        /// </summary>
        public string ConvertedFile
        {
            get
            {
                // Every accessor checks disposal first, so reading or writing properties after
                // disposal fails instead of returning stale state.
                this.CheckDisposed();
                return this.convertedFile;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance can overwrite an alredy existing file.
        /// Default value is false.
        /// </summary>
        public bool Overwrite
        {
            get
            {
                this.CheckDisposed();
                return this.overwrite;
            }
            set
            {
                this.CheckDisposed();
                this.overwrite = value;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Gets a value indicating whether this instance can convert a given content file.
        /// </summary>
        /// <param name="strFilename">The file to convert.</param>
        /// <returns>True if can convert, else false.</returns>
        public virtual bool CanConvert(string strFilename)
        {
            // Accepts any file by default; derived converters narrow this for the formats they
            // handle.
            return true;
        }

        #endregion

        #region Fields

        /// <summary>
        /// Availabled converted file.
        /// </summary>
        protected String convertedFile;
        /// <summary>
        /// Defaults to false, so existing output is not overwritten unless the caller opts in.
        /// </summary>
        private bool overwrite;

        #endregion
    }
}
