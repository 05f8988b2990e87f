using SellaNex.Composer.Contracts.Services;
using System.ComponentModel;
using System;
using System.IO;
using System.Collections.Generic;


namespace SellaNex.Composer.Services
{
    /// <summary>
    /// Provides copy capabilities when importing a content.
    /// </summary>
    public class AsyncFileCopyTask : AbstractAsyncCopyTask
    {
        protected bool overwrite;

        #region Public Methods
        /// <summary>
        /// Initializes a new instance of the <see cref="AsyncFileCopyTask"/> class.
        /// </summary>
        /// <param name="projectResourceFolder">The source directory of the copy</param>
        public AsyncFileCopyTask(string projectResourceFolder) : base(projectResourceFolder)
        {

        }

        /// <summary>
        /// Do the copy between files.
        /// </summary>
        /// <param name="sender">badckground worker object.</param>
        /// <param name="e">contains arguments to do the copy.</param>
        override protected void DoAsyncWork(object sender, DoWorkEventArgs e)
        {
            var args = e.Argument as object[];
            // This task never calls AddDependency, so GetResourceDependencies returns an empty
            // list after its runs.
            listResourceDependencies = new List<ResourceDependencyDefinition>();
            if (args != null)
            {
                string strSourcePath = args[0] as string;
                string strDestinationFolder = args[1] as string;

                if (strSourcePath != null)
                {
                    var sourceFi = new FileInfo(strSourcePath);

                    // The folder's existence is not checked here. A missing folder makes File.Copy
                    // throw, and the run ends with an error.
                    if (strDestinationFolder != null)
                    {
                        // Example: if "logo.png" exists, the copy becomes "logo_1.png".
                        string strFinalCopyPath = MakeUniqueFile(System.IO.Path.Combine(strDestinationFolder, sourceFi.Name)).FullName;

                        File.Copy(strSourcePath, strFinalCopyPath, true);

                        // A single path, matching the string case in OnAsyncTaskCompleted.
                        e.Result = strFinalCopyPath;
                    }
                }
            }
        }

        /// <summary>
        /// Gets correct target complete unique path of the file.
        /// </summary>
        /// <param name="strOldFilename">The old path of the file.</param>
        /// <param name="strNewFilename">The new path of the file.</param>
        /// <returns>complete unique path</returns>
        protected override string GetRenamePathOverride(string strOldFilename, string strNewFilename)
        {
            string pathCopiedFile = "";

            // When a .pdf is renamed to another extension, the file named without the ".pdf"
            // suffix is copied under the new name, and the pdf is copied beside it with ".pdf"
            // appended. Example: report.docx.pdf renamed to slides.docx copies report.docx to
            // slides.docx and the pdf to slides.docx.pdf, or slides_1.docx and slides_1.docx.pdf
            // if slides.docx exists.
            if (Path.GetExtension(strOldFilename) != Path.GetExtension(strNewFilename) && (Path.GetExtension(strOldFilename) == ".pdf"))
            {
                string strSource = strOldFilename.Remove(strOldFilename.IndexOf(".pdf"));
                string newPath = MakeUniqueFile(strNewFilename).FullName;

                File.Copy(strSource, newPath);

                string pdfpath = newPath + ".pdf";
                pathCopiedFile = pdfpath;
                File.Copy(strOldFilename, pdfpath);
            }
            else
            {
                string newPath = MakeUniqueFile(strNewFilename).FullName;
                File.Copy(strOldFilename, newPath);
                pathCopiedFile = newPath;
            }

            return pathCopiedFile;
        }

        #endregion

        /// <summary>
        /// Determines whether this instance has subdirectories.
        /// </summary>
        /// <returns>
        ///   <c>true</c> if this instance has subdirectories; otherwise, <c>false</c>.
        /// </returns>
        public override bool HasSubdirectory()
        {
            return false;
        }

        /// <summary>
        /// Gets the resource dependencies of the file.
        /// </summary>
        /// <returns>The  list of the dependencies.</returns>
        public override List<ResourceDependencyDefinition> GetResourceDependencies()
        {
            return listResourceDependencies;
        }

        /// <summary>
        /// Returns the first free path among name, name_1, name_2 and so on, with the suffix placed
        /// before the extension. Example: with a.txt and a_1.txt present, a_2.txt is returned. The
        /// file is not created.
        /// </summary>
        protected FileInfo MakeUniqueFile(string path)
        {
            string directory = Path.GetDirectoryName(path);
            string filein = Path.GetFileNameWithoutExtension(path);
            string extension = Path.GetExtension(path);

            int indice = 1;
            while (true)
            {
                if (!File.Exists(path))
                {
                    return new FileInfo(path);
                }
                if (directory != null)
                {
                    path = Path.Combine(directory, filein + "_" + indice + extension);
                }
                indice++;
            }
        }


    }


}
