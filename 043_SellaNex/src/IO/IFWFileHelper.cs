using SellaNex.Common;
using SellaNex.Helpers;
using SellaNex.Maths;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.ServicesLocator.Interfaces.Logger;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Resources;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Security.Cryptography;

namespace SellaNex.IO
{
    /// <summary>
    /// Helper used as helper to treat Files
    /// </summary>
    public static class IFWFileHelper
    {
        #region Structures
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public struct SHFILEOPSTRUCT
        {
            public IntPtr hwnd;
            [MarshalAs(UnmanagedType.U4)]
            public int wFunc;
            public string pFrom;
            public string pTo;
            public short fFlags;
            [MarshalAs(UnmanagedType.Bool)]
            public bool fAnyOperationsAborted;
            public IntPtr hNameMappings;
            public string lpszProgressTitle;
        }
        #endregion

        #region Constants
        public const string SESSION_TEMP_FOLDER_ROOT = "TelveFen_Session_";
        private const int SESSION_CLEANUP_DELAYS = -2;// in days, negative value
        private const string TEMP_FOLDER_ROOT = "TelveFen";
        private const int FO_DELETE = 3;
        private const int FOF_ALLOWUNDO = 0x40;
        private const int FOF_NOCONFIRMATION = 0x0010;    //Don't prompt the user.
        private const int FOF_SILENT = 0x0004;
        #endregion

        public static string s_strSIZE_SEPARATOR_BEGIN = "_beginSize";
        public static string s_strSIZE_SEPARATOR_END = "endSize";

        /// <summary>
        /// Give a summary of the file (size, creationDate, lastWriteTime...)
        /// </summary>
        /// <param name="strFilePath"></param>
        public static void GetFileAttributes(string strFilePath)
        {
            Console.WriteLine("-------------------------------------------------------------");

            FileAttributes attributes = File.GetAttributes(strFilePath);

            Console.WriteLine(@"Créé le {0} à {1}", File.GetCreationTime(strFilePath).ToShortDateString(),
                                                    File.GetCreationTime(strFilePath).ToShortTimeString());

            Console.WriteLine(@"Modifié le {0} à {1}", File.GetLastWriteTime(strFilePath).ToShortDateString(),
                                                       File.GetLastWriteTime(strFilePath).ToShortTimeString());

            Console.WriteLine(@"Dernier accès le {0} à {1}", File.GetLastAccessTime(strFilePath).ToShortDateString(),
                                                             File.GetLastAccessTime(strFilePath).ToShortTimeString());

            Console.WriteLine(@"Attributs de {0}", strFilePath);

            if ((attributes & FileAttributes.Archive) == FileAttributes.Archive)
                Console.WriteLine(FileAttributes.Archive.ToString());
            if ((attributes & FileAttributes.Compressed) == FileAttributes.Compressed)
                Console.WriteLine(FileAttributes.Compressed.ToString());
            if ((attributes & FileAttributes.Device) == FileAttributes.Device)
                Console.WriteLine(FileAttributes.Device.ToString());
            if ((attributes & FileAttributes.Directory) == FileAttributes.Directory)
                Console.WriteLine(FileAttributes.Directory.ToString());
            if ((attributes & FileAttributes.Encrypted) == FileAttributes.Encrypted)
                Console.WriteLine(FileAttributes.Encrypted.ToString());
            if ((attributes & FileAttributes.Hidden) == FileAttributes.Hidden)
                Console.WriteLine(FileAttributes.Hidden.ToString());
            if ((attributes & FileAttributes.Normal) == FileAttributes.Normal)
                Console.WriteLine(FileAttributes.Normal.ToString());
            if ((attributes & FileAttributes.NotContentIndexed) == FileAttributes.NotContentIndexed)
                Console.WriteLine(FileAttributes.NotContentIndexed.ToString());
            if ((attributes & FileAttributes.Offline) == FileAttributes.Offline)
                Console.WriteLine(FileAttributes.Offline.ToString());
            if ((attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                Console.WriteLine(FileAttributes.ReadOnly.ToString());
            if ((attributes & FileAttributes.ReparsePoint) == FileAttributes.ReparsePoint)
                Console.WriteLine(FileAttributes.ReparsePoint.ToString());
            if ((attributes & FileAttributes.SparseFile) == FileAttributes.SparseFile)
                Console.WriteLine(FileAttributes.SparseFile.ToString());
            if ((attributes & FileAttributes.System) == FileAttributes.System)
                Console.WriteLine(FileAttributes.System.ToString());
            if ((attributes & FileAttributes.Temporary) == FileAttributes.Temporary)
                Console.WriteLine(FileAttributes.Temporary.ToString());
        }

        /// <summary>
        /// Generate a thumbnail image according to the source image path and save it
        /// </summary>
        /// <param name="strSourceImagePath"></param>
        /// <param name="strTargettedThumbnailPath"></param>
        /// <param name="nThumbWidth"></param>
        /// <param name="nThumbHeight"></param>
        /// <returns>true if the generation succeeded, else false</returns>
        public static bool SaveThumbnail(string strSourceImagePath, string strTargettedThumbnailPath, int nThumbWidth, int nThumbHeight)
        {
            try
            {
                // Relative paths give a non-absolute Uri, and reading IsFile on it throws; the
                // catch below then returns false.
                var sourceImgUri = new Uri(strSourceImagePath, UriKind.RelativeOrAbsolute);

                System.Drawing.Image sourceImg = null;

                // Collect the HttpWebRequest for image URL
                if (!sourceImgUri.IsFile)
                {
                    WebRequest request = WebRequest.Create(sourceImgUri);
                    WebResponse response = request.GetResponse();
                    Stream stream = response.GetResponseStream();

                    if (stream != null)
                        sourceImg = System.Drawing.Image.FromStream(stream);

                    // Closing the response happens after the image is decoded from its stream;
                    // closing first would leave FromStream nothing to read.
                    response.Close();
                }
                else
                {
                    sourceImg = System.Drawing.Image.FromFile(sourceImgUri.LocalPath);
                }

                // A null source image, only possible when the response has no stream, still
                // returns true with nothing saved.
                if (sourceImg != null)
                using (sourceImg)
                {
                    // Capture image metadata
                    double originalImgWidth = sourceImg.Width;
                    double originalImgHeight = sourceImg.Height;

                    double targettedThumbWidth = nThumbWidth;
                    double targettedThumbHeight = nThumbHeight;

                    // When the target size is not a valid number the thumbnail keeps the source's
                    // own size.
                    if (IFWMathHelper.IsValidNumeric(targettedThumbWidth) && IFWMathHelper.IsValidNumeric(targettedThumbHeight))
                    {
                        System.Windows.Size targettedSize = new System.Windows.Size(targettedThumbWidth, targettedThumbHeight);

                        // Compute thumbnail size using a uniform matrix
                        System.Windows.Size uniformRatio = IFWVisualHelper.ComputeUniformRatio(new System.Windows.Size(originalImgWidth, originalImgHeight), targettedSize);
                        // Each side is scaled by the matching ratio from ComputeUniformRatio and
                        // then truncated by the int casts below.
                        targettedThumbWidth = originalImgWidth * uniformRatio.Width;
                        targettedThumbHeight = originalImgHeight * uniformRatio.Height;
                    }
                    else
                    {
                        targettedThumbWidth = originalImgWidth;
                        targettedThumbHeight = originalImgHeight;
                    }

                    // Create a thumbnail to the new size
                    using (System.Drawing.Image image = sourceImg.GetThumbnailImage((int)targettedThumbWidth,
                                                                             (int)targettedThumbHeight,
                                                                             null, IntPtr.Zero))
                    // The output is always PNG, whatever extension the target path has.
                    image.Save(strTargettedThumbnailPath, System.Drawing.Imaging.ImageFormat.Png);
                }

                return true;
            }
            catch (Exception e)
            {
                Console.WriteLine("IFWFileHelper::SaveThumbnail: " + e.Message);
            }

            return false;
        }

        public static void SaveJpeg(string path, Bitmap img, long quality)
        {
            // Encoder parameter for image quality
            var qualityParam = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, quality);
            // Jpeg image codec 
            ImageCodecInfo jpegCodec = GetEncoderInfo("image/jpeg");

            // With no JPEG encoder on the system nothing is saved and the caller is not told.
            if (jpegCodec == null) return;

            var encoderParams = new EncoderParameters(1);
            encoderParams.Param[0] = qualityParam;
            img.Save(path, jpegCodec, encoderParams);
        }

        public static bool SavePng(IIFWServicesLocator refServicesLocator, string filePath, Bitmap img, long quality)
        {
            // Encoder parameter for image quality
            var qualityParam = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, quality);
            // Png image codec 
            ImageCodecInfo pngCodec = GetEncoderInfo("image/png");

            if (pngCodec == null)
            {
                IFWLoggerHelper.WriteErrorEntry(refServicesLocator, "Unable to save find PNG codec !", IFWLogPriority.High);
                return false;
            }

            var encoderParams = new EncoderParameters(1);
            encoderParams.Param[0] = qualityParam;
            try
            {
                img.Save(filePath, pngCodec, encoderParams);
                return true;
            }
            catch (Exception ex)
            {
                IFWLoggerHelper.WriteErrorEntry(refServicesLocator, "Unable to save PNG file", ex, IFWLogPriority.High);
                return false;
            }
        }

        public static ImageCodecInfo GetEncoderInfo(string mimeType)
        {
            // Get image codecs for all image formats
            ImageCodecInfo[] infos = ImageCodecInfo.GetImageEncoders();
            for (int i = 0; i < infos.Length; i++)
            {
                // The MIME type must match exactly, case included, such as "image/png".
                if (infos[i].MimeType == mimeType) return infos[i];
            }

            return null;
        }

        public static void CheckIsDirectoryRootValid(string strSourceName, bool bIsSourceFile)
        {
            string strDirPath = "";

            if (bIsSourceFile)
                strDirPath = Path.GetDirectoryName(strSourceName);
            else
                strDirPath = strSourceName;

            string[] files;

            // Treats the files
            files = Directory.GetFiles(strDirPath, "*", SearchOption.TopDirectoryOnly);
            foreach (string file in files)
            {
                string name = Path.GetDirectoryName(file);
                string strFullPath = Path.GetFullPath(file);


            }

            // Treats the folders
            files = Directory.GetDirectories(strDirPath, "*", SearchOption.TopDirectoryOnly);
            foreach (string file in files)
            {
                string name = Path.GetDirectoryName(file);
                string strFullPath = Path.GetFullPath(file);

                // Recursive call in order to treat the children files and folders
                CheckIsDirectoryRootValid(file, false);
            }


        }

        /// <summary>
        /// Tests the read-only status of a folder
        /// </summary>
        /// <param name="path">The path of the folder to test</param>
        /// <returns>True if the folder is writable, false if it is read-only</returns>
        public static bool HasWritePermissionOnDir(string path)
        {
            try
            {
                var writeAllow = false;
                var writeDeny = false;
                var accessControlList = Directory.GetAccessControl(path);
                if (accessControlList == null)
                    return false;
                var accessRules = accessControlList.GetAccessRules(true, true, typeof(SecurityIdentifier));
                if (accessRules == null)
                    return false;

                foreach (FileSystemAccessRule rule in accessRules)
                {
                    // Only rules that carry every bit of FileSystemRights.Write count; rules that
                    // grant just some of those bits are skipped.
                    if ((FileSystemRights.Write & rule.FileSystemRights) != FileSystemRights.Write) continue;

                    switch (rule.AccessControlType)
                    {
                        case AccessControlType.Allow:
                            writeAllow = true;
                            break;
                        case AccessControlType.Deny:
                            writeDeny = true;
                            break;
                    }
                }

                // Any matching Deny rule wins over any Allow, whoever it applies to. Inherited
                // rules are included. The method works only on the ACL and does not check whether
                // the current user is among the identities named.
                return writeAllow && !writeDeny;
            }
            catch
            {
                // A missing folder, lack of rights to read the ACL, or any other error counts as
                // not writable.
                return false;
            }


        }

        public static IFWFileSize GetFileSize(Uri refFileUri)
        {
            Uri m_oThumbUri = refFileUri;

            // Check if already computed
            IFWFileSize computedSize;
            // A URI that is already cached returns straight away, with no file or network access.
            if (refFileUri != null && s_mapAlreadyComputedSizes.TryGetValue(refFileUri, out computedSize))
                return computedSize;

            try
            {
                if (m_oThumbUri == null || string.IsNullOrEmpty(m_oThumbUri.OriginalString))
                {                    
                    // IFWFileSize is returned from an int here, so null or empty input gives a
                    // size of 0, not UNKNOWN_SIZE.
                    return 0;
                }

                bool bAlreadyInCache = false;
                if (IFWImageCacheHelper.IsInCache(m_oThumbUri, ImageCacheType.Image))
                {
                    // If the image cache holds a local copy, the size is measured from that copy
                    // rather than from the original location.
                    m_oThumbUri = new Uri(IFWImageCacheHelper.GetLocalFilePath(m_oThumbUri, ImageCacheType.Image));
                    bAlreadyInCache = true;
                }

                IFWFileSize retFileSize;
                if (!m_oThumbUri.IsAbsoluteUri)
                {
                    FileInfo fi = new FileInfo(m_oThumbUri.OriginalString);
                    retFileSize = fi.Length;
                }
                else if (m_oThumbUri.IsFile)
                {
                    FileInfo fi = new FileInfo(m_oThumbUri.LocalPath);
                    retFileSize = fi.Length;
                }
                else if (m_oThumbUri.Scheme.StartsWith("http"))
                {
                    // Web image
                    WebRequest webRequest = WebRequest.Create(m_oThumbUri);
                    // Timeout is 2000 ms; if it runs out the exception is caught and 0 is
                    // returned, and nothing is cached.
                    webRequest.Timeout = 2000; // Small timeout to speed up the loading
                    webRequest.Method = "GET";

                    WebResponse myWebResponse = webRequest.GetResponse();

                    // ContentLength is -1 when the server sends no length; that value is returned
                    // and cached like any other size.
                    retFileSize = myWebResponse.ContentLength;
                    myWebResponse.Close();
                }
                else
                    retFileSize = IFWFileSize.UNKNOWN_SIZE;               

                // UNKNOWN_SIZE results are never cached, so they are computed again on the next
                // call.
                if (retFileSize != IFWFileSize.UNKNOWN_SIZE)
                {
                    // Both the resolved local URI and the original URI get the entry, so the next
                    // call with the original URI hits the cache.
                    s_mapAlreadyComputedSizes[m_oThumbUri] = retFileSize;
                    if (bAlreadyInCache)
                        s_mapAlreadyComputedSizes[refFileUri] = retFileSize;
                }

                return retFileSize;
            }
            catch (Exception)
            {
                // Any failure, including a missing file, returns 0, and 0 is not cached.
                return 0;
            }
        }

        public static bool IsThumbnailObsolete(string strSourcePath, string strThumbPath)
        {
            // Starts as obsolete, so any failure to read either file leads to a rebuild rather
            // than reuse.
            bool bIsObsolete = true;

            string targettedFileFullPath = "";

            try
            {
                // If strSourcePath is not a valid absolute URI the path stays empty; new
                // FileInfo("") then throws, and the method returns true (obsolete).
                var uriTarget = new Uri(strSourcePath);
                targettedFileFullPath = uriTarget.LocalPath;
            }
            catch
            {
            }

            try
            {
                FileInfo tagettedFileInfo = new FileInfo(targettedFileFullPath);

                if (File.Exists(strThumbPath))
                {
                    long nFileSize = 0;

                    // Extract the size from the thumbnail image name
                    int nSizeBeginIndex = strThumbPath.IndexOf(s_strSIZE_SEPARATOR_BEGIN) + s_strSIZE_SEPARATOR_BEGIN.Length;
                    int nSizeEndIndex = strThumbPath.IndexOf(s_strSIZE_SEPARATOR_END);
                   

                    if (nSizeBeginIndex >= 0 && nSizeEndIndex >= 0)
                    {
                        int nSubstrLen = nSizeEndIndex - nSizeBeginIndex;

                        if (nSubstrLen > 0 && (nSizeBeginIndex + nSubstrLen) <= strThumbPath.Length)
                        {
                            string strSize = strThumbPath.Substring(nSizeBeginIndex, nSubstrLen);
                            if(!string.IsNullOrEmpty(strSize))
                            {
                                // long.Parse throws on non-digit text between the markers; the
                                // outer catch then logs it and the thumbnail stays marked as
                                // obsolete.
                                nFileSize = long.Parse(strSize);
                            }
                        }
                    }

                    FileInfo thumbnailFileInfo = new FileInfo(strThumbPath);

                    // To fix a bug where thumbnail size is 0 and source file size is 0 too
                    if (thumbnailFileInfo.Length > 0)
                    {
                        // A name with no size part (nFileSize 0) is accepted as current. Otherwise
                        // the size stored in the name must equal the source's current length, so
                        // any change in source size forces a new thumbnail.
                        if ((nFileSize == 0) || ((nFileSize != 0) && (tagettedFileInfo.Length == nFileSize)))
                        {
                            bIsObsolete = false;
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                IFWLoggerHelper.WriteErrorEntry(null, "Error get thumbnail", exc, IFWLogPriority.High);
            }

            return bIsObsolete;
        }

        /// <summary>
        /// Inserts the size of the image at the end of the name of the file thumbnail image 
        /// </summary>
        /// <param name="strStoreAbsolutePath"></param>
        /// <param name="strNameWithoutExtension"></param>
        /// <param name="strSuffix"></param>
        /// <param name="strFileAbsolutePath"></param>
        /// <returns></returns>
        public static string GetThumbFilePath(string strStoreAbsolutePath, string strNameWithoutExtension, string strSuffix, string strFileAbsolutePath, string strExtension = ".png")
        {
            if (!Directory.Exists(strStoreAbsolutePath))
                Directory.CreateDirectory(strStoreAbsolutePath);

            // The first 16 characters of the name hash form the file stem; GetExistingThumbFiles
            // builds the same stem, so both must stay identical for lookups to find what this
            // writes.
            string strName = IFWHashHelper.GetHash(strNameWithoutExtension).Substring(0, 16);

            string strSize = String.Empty;
            FileInfo oImageInfo = IFWFileHelper.TryCreateFileInfo(strFileAbsolutePath, null);
            if (oImageInfo != null)
                strSize = s_strSIZE_SEPARATOR_BEGIN + oImageInfo.Length + s_strSIZE_SEPARATOR_END;

            string filePath = Path.Combine(strStoreAbsolutePath,
                                           strName + strSize + strSuffix + strExtension);

            return filePath;
        }

        public static string[] GetExistingThumbFiles(string strStoreAbsolutePath, string strNameWithoutExtension, string strSuffix, string strFileAbsolutePath, string strExtension = ".png")
        {
            if (!Directory.Exists(strStoreAbsolutePath))
                return new string[0];

            string strName = IFWHashHelper.GetHash(strNameWithoutExtension).Substring(0, 16);

            string strSize = String.Empty;
            if (File.Exists(strFileAbsolutePath))
            {
                var oImageInfo = new FileInfo(strFileAbsolutePath);
                strSize = s_strSIZE_SEPARATOR_BEGIN + oImageInfo.Length + s_strSIZE_SEPARATOR_END;
            }

            // The "*" sits between the size part and the suffix, so files with any text there
            // match; this pattern must follow the same layout GetThumbFilePath uses.
            string strSearchPattern = strName + strSize + "*"+strSuffix + strExtension;

            return Directory.GetFiles(strStoreAbsolutePath, strSearchPattern);
        }
        #region Specific

        [DllImport("shell32.dll")]
        static extern Int32 SHGetFolderPath(IntPtr hwndOwner, int nFolder, IntPtr hToken, UInt32 dwFlags,
                                     [Out] StringBuilder pszPath);

        [DllImport("shell32.dll", CharSet = CharSet.Auto)]
        static extern int SHFileOperation(ref SHFILEOPSTRUCT FileOp);


        public enum SpecialFolderType
        {
            /// <summary>
            /// <para>File system directory that serves as a common repository for application-specific data.
            /// A typical path is C:\Documents and Settings\username\Application Data.</para>
            /// </summary>
            ApplicationData = 0x001a,

            /// <summary>
            /// <para>Version 5.0. The file system directory that contains administrative tools for all users of the computer.</para>
            /// </summary>
            CommonAdministrativeTools = 0x002f,

            /// <summary>
            /// <para>File system directory that contains administrative tools for an individual user.
            /// The Microsoft Management Console (MMC) will save customized consoles to this directory,
            /// and it will roam with the user.</para>
            /// </summary>
            AdministrativeTools = 0x0030,

            /// <summary>
            /// <para>File system directory that contains application data for all users.
            /// A typical path is C:\Documents and Settings\All Users\Application Data.</para>
            /// <para>This folder is used for application data that is not user specific.
            /// For example, an application can store a spell-check dictionary, a database of clip art, or a log file in the CSIDL_COMMON_APPDATA folder.</para>
            /// <para>This information will not roam and is available to anyone using the computer.</para>
            /// </summary>
            CommonAppData = 0x0023,

            /// <summary>
            /// <para>File system directory that serves as a common repository for documents.
            /// A typical path is C:\Documents and Settings\All Users\Documents.</para>
            /// </summary>
            CommonDocuments = 0x002e,

            /// <summary>
            /// <para>File system directory that serves as a common repository for Internet cookies.
            /// A typical path is C:\Documents and Settings\username\Cookies.</para>
            /// </summary>
            Cookies = 0x0021,

            /// <summary>
            /// <para>Combine with other CSIDL constants to retrieve the path to a special folder,
            /// creating it if it does not already exist.</para>
            /// </summary>
            CreateFlag = 0x8000,

            /// <summary>
            /// <para>File system directory that serves as a common repository for Internet history items.</para>
            /// </summary>
            History = 0x0022,

            /// <summary>
            /// <para>File system directory that serves as a common repository for temporary Internet files.
            /// A typical path is C:\Documents and Settings\username\Local Settings\Temporary Internet Files.</para>
            /// </summary>
            InternetCache = 0x0020,

            /// <summary>
            /// <para>File system directory that serves as a data repository for local (nonroaming) applications.
            /// A typical path is C:\Documents and Settings\username\Local Settings\Application Data.<para/></para>
            /// </summary>
            LocalApplicationData = 0x001c,

            /// <summary>
            /// <para>My Pictures folder. A typical path is C:\Documents and Settings\username\My Documents\My Pictures.</para>
            /// </summary>
            MyPictures = 0x0027,

            /// <summary>
            /// <para>File system directory that serves as a common repository for the user's documents.
            /// A typical path is C:\Documents and Settings\username\My Documents.</para>
            /// </summary>
            Personal = 0x0005,

            /// <summary>
            /// <para>Program Files folder. A typical path is C:\Program Files.</para>
            /// </summary>
            ProgramFiles = 0x0026,

            /// <summary>
            /// <para>File system directory containing Program Files that can be shared across users.
            /// A typical path is C:\Program Files\Common Files.</para>
            /// </summary>
            CommonProgramFiles = 0x002b,

            /// <summary>
            /// <para>Version 5.0. System directory.</para>
            /// </summary>
            System = 0x0025,

            /// <summary>
            /// <para>Version 5.0. Windows directory or SYSROOT. This corresponds to the %windir% or %SYSTEMROOT% environment variables.</para>
            /// </summary>
            Windows = 0x0024,

            /// <summary>
            /// <para>The Windows font folder. A typical path  is C:\WINDOWS\FONTS </para>
            /// </summary>
            Fonts = 0x0014

        }

        // Shell32.dll
        // Windows XP or later

        #endregion

        /// <summary>
        /// Returns the path of a folder given the type of the folder.
        /// Values of the folderType parameter are constants declared in the SpecialFolderType class
        /// </summary>
        /// <param name="folderType"></param>
        /// <returns></returns>
        public static string GetSpecialFolderPath(SpecialFolderType folderType)
        {
            StringBuilder path = new StringBuilder(260);
            // The 260-character buffer matches MAX_PATH; the HRESULT is ignored, so a failure
            // gives an empty string.
            SHGetFolderPath(IntPtr.Zero, (int)folderType, IntPtr.Zero, 0, path);

            return path.ToString();
        }

        /// <summary>
        /// /!\can't work for pack://
        /// Check if a Uri is a File or not (for a local path)
        /// </summary>
        /// <param name="refUri"></param>
        /// <returns></returns>
        public static bool IsFile(Uri refUri)
        {            
            if (refUri != null)
            {
                if (refUri.IsAbsoluteUri)
                {
                    return refUri.IsFile;
                }
                else
                {
                    // A relative URI counts as a file only if it exists relative to the current
                    // directory.
                    return File.Exists(refUri.OriginalString);
                }
            }

            return false;
        }

        /// <summary>
        /// Check if an Uri is a "pack://"
        /// </summary>
        /// <param name="refUri"></param>
        /// <returns></returns>
        public static bool IsResource(Uri refUri)
        {
            try
            {
                if (refUri != null && refUri.Scheme == "pack")
                {
                    // GetResourceStream throws IOException when the pack resource is missing; that
                    // is caught and treated as not a resource.
                    StreamResourceInfo stream = System.Windows.Application.GetResourceStream(refUri);

                    if (stream != null)
                    {
                        // Release the stream
                        if (stream.Stream != null)
                            stream.Stream.Dispose();

                        return true;
                    }
                }
            }
            catch (Exception exc)
            {
                Console.WriteLine("IFWFileHelper::IsResource: " + exc.Message);
            }

            return false;
        }

        /// <summary>
        /// Returns a bitmap from the Uri given
        /// </summary>
        /// <param name="refFileUri"></param>
        /// <returns></returns>
        public static BitmapSource GetBitmapFromUri(Uri refFileUri)
        {
            BitmapImage objImageThumb = null;
            bool bIOError = false;

            if (refFileUri != null)
            {
                if (IsFile(refFileUri))
                {
                    // IsFile is true for any absolute file URI, so existence is checked again
                    // before opening.
                    if (refFileUri.IsAbsoluteUri && File.Exists(refFileUri.LocalPath))                    
                    {
                        try
                        {
                            try
                            {
                                objImageThumb = new BitmapImage();
                                objImageThumb.BeginInit();
                                objImageThumb.CreateOptions = BitmapCreateOptions.IgnoreColorProfile;
                                // OnLoad reads all pixels during EndInit, so the stream can be
                                // closed afterwards and the frozen bitmap stays usable.
                                objImageThumb.StreamSource = new FileStream(refFileUri.LocalPath, FileMode.Open, FileAccess.Read);
                                objImageThumb.CacheOption = BitmapCacheOption.OnLoad;
                                objImageThumb.EndInit();
                                objImageThumb.Freeze();

                            }
                            //Big catch haven't suppress bigcatch until error are corrected
                            catch
                            {
                                bIOError = true;
                            }
                        }
                        catch (IOException exc)
                        {
                            bIOError = true;
                            Console.WriteLine("IFWFileHelper::GetBitmapFromUri: " + exc.Message);
                        }

                        // Release file...
                        if (objImageThumb != null && objImageThumb.StreamSource != null)
                            objImageThumb.StreamSource.Dispose();

                        // After any failure null is returned, never a half-built bitmap.
                        if (bIOError)
                            objImageThumb = null;
                    }
                }
                else if (IsResource(refFileUri))
                {
                    try
                    {
                        StreamResourceInfo stream = System.Windows.Application.GetResourceStream(refFileUri);
                        if (stream != null && stream.Stream != null)
                        {
                            try
                            {
                                objImageThumb = new BitmapImage();
                                objImageThumb.BeginInit();
                                objImageThumb.CreateOptions = BitmapCreateOptions.IgnoreColorProfile;
                                objImageThumb.StreamSource = stream.Stream;
                                objImageThumb.CacheOption = BitmapCacheOption.OnLoad;
                                objImageThumb.EndInit();
                                objImageThumb.Freeze();
                            }
                            //Big catch haven't suppress bigcatch until error are corrected
                            catch
                            {
                                bIOError = true;
                            }
                        }
                    }
                    catch (IOException exc)
                    {
                        bIOError = true;
                        Console.WriteLine("IFWFileHelper::GetBitmapFromUri: " + exc.Message);
                    }

                    // Release file...
                    if (objImageThumb != null && objImageThumb.StreamSource != null)
                        objImageThumb.StreamSource.Dispose();

                    if (bIOError)
                        objImageThumb = null;
                } 
            }

            return objImageThumb;
        }

        /// <summary>
        /// Tryes to create a FileInfo object from a file name
        /// </summary>
        /// <param name="strFileName"></param>
        /// <returns></returns>
        public static FileInfo TryCreateFileInfo(string strFileName, IIFWServicesLocator refServicesLocator = null)
        {
            try
            {
                if (File.Exists(strFileName))
                {
                    return new FileInfo(strFileName);
                }
            }
            catch (Exception exc)
            {
                IFWLoggerHelper.WriteErrorEntry(refServicesLocator, "IFWFileHelper::TryCreateFileInfo (" + strFileName + "): " + exc.Message, IFWLogPriority.High);
            }
            return null;
        }

        /// <summary>
        /// Checks if a path is included in another given path
        /// </summary>
        /// <param name="pathRootDirectory">Has to be absolute</param>
        /// <param name="pathToTest">Has to be absolute</param>
        /// <returns></returns>
        public static bool IsPathIncluded(string pathRootDirectory, string pathToTest)
        {
            string refBasePath = pathRootDirectory;

            // Trailing separators are removed so that MakeRelativeUri treats the root as a folder
            // entry; the folder's own name then starts the relative result.
            while (refBasePath.EndsWith(@"\") || refBasePath.EndsWith(@"/"))
            {
                refBasePath = refBasePath.Substring(0, refBasePath.Length - 1);
            }

            Uri baseResourceUri = new Uri(refBasePath, UriKind.RelativeOrAbsolute);
            Uri pathToTestUri = new Uri(pathToTest, UriKind.RelativeOrAbsolute);
            if (!baseResourceUri.IsAbsoluteUri || !pathToTestUri.IsAbsoluteUri)
            {
                IFWLoggerHelper.WriteDebugEntry(null, "Can't determine if a path is included if paths aren't absolute : '" + refBasePath + "' and '" + pathToTest + "'.", IFWLogPriority.High);
                return false;
            }
            Uri relativeUri = baseResourceUri.MakeRelativeUri(pathToTestUri);

            //add the folder name at the begining
            string fileToTestAdress = Uri.EscapeUriString(Path.GetFileName(refBasePath));

            //check if it is in the path and check if in the case if it is in the same directory
            if (relativeUri.OriginalString == fileToTestAdress || relativeUri.OriginalString.StartsWith(fileToTestAdress + "/") || String.IsNullOrWhiteSpace(relativeUri.OriginalString))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        #region Temp directory

        /// <summary>
        /// Get the "Public Documents" special folder --> shared by all credentials.
        /// Special folder by the shell (no need to use the service locator here)
        /// </summary>
        /// <returns></returns>
        public static string GetPublicDocumentsDirectory(string subFolderName)
        {
            // In general will give a Path like : C:\Users\Public\Documents
            string commonDocuments = Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments);

            // Path.GetDirectoryName() --> removing the subfolder name at the end
            // Then combine "Public" with the passed in subfolder name
            string generatedPath = Path.Combine(Path.GetDirectoryName(commonDocuments), subFolderName);

            if (!Directory.Exists(generatedPath))
            {
                Directory.CreateDirectory(generatedPath);
            }

            return generatedPath;
        }

        /// <summary>
        /// Pemanent temp directory, shared by all credentials
        /// </summary>
        /// <param name="subFolderName"></param>
        /// <returns></returns>
        public static string GetPermanentTempDirectory(string subFolderName)
        {
            string directory = Path.Combine(Path.GetTempPath(), TEMP_FOLDER_ROOT, subFolderName);

            if (!Directory.Exists(directory))
                Directory.CreateDirectory(directory);

            return directory;
        }

        /// <summary>
        /// Session temp folder, different for each credential
        /// </summary>
        /// <param name="subFolderName"></param>
        /// <returns></returns>
        public static string GetSessionTempDirectory(string subFolderName)
        {
            //Seems that the call to Path.GetTempPath often fails
            //So try to cache the value
            string strLocalTempFolder = GetSessionTempDirectory();
            var directory = Path.Combine(strLocalTempFolder, subFolderName);

            if (!Directory.Exists(directory))
            {
                try
                {
                    Directory.CreateDirectory(directory);
                }
                catch (Exception exc)
                {
                    IFWLoggerHelper.WriteErrorEntry(null, "Can't create directory='" + directory + "' ", exc, IFWLogPriority.High);
                    // The failure is logged and then rethrown as TemporaryDirectoryException so
                    // callers never get a path that does not exist.
                    throw new TemporaryDirectoryException(exc, directory);
                }                
            }

            return directory;
        }
        private static string s_strSESSION_TEMP_FOLDER = null;
        private static string GetSessionTempDirectory()
        {
            //this function has no purpose, it only prevents from calling the Path.GetTempPath() if not necessary
            if (s_strSESSION_TEMP_FOLDER == null)
                s_strSESSION_TEMP_FOLDER = Path.Combine(Path.GetTempPath(), SESSION_TEMP_FOLDER_ROOT + DateTime.UtcNow.ToString("yyyyMMddHHmmss"));
            return s_strSESSION_TEMP_FOLDER;
        }

        /// <summary>
        /// Retrieves all concerned session temp folders
        /// </summary>
        /// <returns></returns>
        public static List<string> GetSessionTempDirectories()
        {
            String[] dirs = Directory.GetDirectories(Path.GetTempPath(), SESSION_TEMP_FOLDER_ROOT + "*", SearchOption.TopDirectoryOnly);            

            List<string> dirsToCleanUp = new List<string>();

            if(dirs != null && dirs.Length > 0)
            {
                // SESSION_CLEANUP_DELAYS is negative, so this gives a moment two days ago; only
                // session folders created before then are returned.
                DateTime threadHoldDate = DateTime.UtcNow.AddDays(SESSION_CLEANUP_DELAYS);
                foreach (var dir in dirs)
                {
                    // Creation time is local time while the threshold is UTC, so the two-day
                    // cutoff is shifted by the machine's UTC offset.
                    DateTime dirWritingDate = Directory.GetCreationTime(dir);
                    if (dirWritingDate < threadHoldDate)
                        dirsToCleanUp.Add(dir);
                }
            }

            return dirsToCleanUp;
        }

        #endregion

        #region Directory/Files actions

        /// <summary>
        /// Displays the name of the sub-folders and of the files from a folder
        /// </summary>
        /// <param name="strDirectoryPath"></param>
        /// <param name="bIsRecursiveSearch"> if true, retrieves the files recursively from the strDirectoryPath directory</param>
        /// <returns></returns>
        public static string[] GetFiles(string strDirectoryPath, bool bIsRecursiveSearch)
        {
            string strPath = Path.GetFullPath(strDirectoryPath);

            SearchOption search = SearchOption.TopDirectoryOnly;

            // Recursive search of files ?
            if(bIsRecursiveSearch)
                search = SearchOption.AllDirectories;

            return Directory.GetFiles(strPath, "*", search);
        }

        /// <summary>
        /// Returns a canonalized path
        /// </summary>
        /// <param name="strFilePath"></param>
        /// <returns></returns>
        public static string GetAbsolutePath(string strFilePath)
        {
            Uri uriPath = new Uri(strFilePath, UriKind.RelativeOrAbsolute);

            if (!uriPath.IsAbsoluteUri)
            {
                // The trailing backslash makes the current directory act as a folder base; without
                // it its last segment would be replaced by the relative path.
                uriPath = new Uri(new Uri(Environment.CurrentDirectory + "\\", UriKind.RelativeOrAbsolute), uriPath);
            }

            return uriPath.OriginalString;
        }

        public static string GetAbsolutePath(Uri uriSource)
        {
            if (uriSource == null)
                return null;
            
            if (uriSource.IsAbsoluteUri)
            {
                return uriSource.OriginalString;
            }
            
            // Relative paths are resolved against the current directory, like the string overload.
            return Path.GetFullPath(uriSource.OriginalString);
            
        }

        public static string GetAbsolutePath(Uri uriBase, Uri uriToSearch)
        {
            Uri uriPath = new Uri(uriBase, uriToSearch);

            return uriPath.OriginalString;
        }

        /// <summary>
        /// Returns the file path using "refPath" as the base of the futur path if refPath is a local relative path
        /// </summary>
        /// <param name="strFilePath"></param>
        /// <returns></returns>
        public static string GetRealAbsolutePath(string strFilePath)
        {
            Uri uriPath = new Uri(strFilePath, UriKind.RelativeOrAbsolute);

            return GetRealAbsolutePath(uriPath);
        }

        /// <summary>
        /// Returns the file path using "refPath" as the base of the futur path if refPath is a local relative path
        /// </summary>
        /// <param name="refFileUri"></param>
        /// <returns></returns>
        public static string GetRealAbsolutePath(Uri refFileUri)
        {
            Uri uriPath = refFileUri;
            if (!uriPath.IsAbsoluteUri)
            {
                // The trailing backslash keeps the current directory's last segment when
                // combining.
                uriPath = new Uri(new Uri(Environment.CurrentDirectory + "\\", UriKind.RelativeOrAbsolute), uriPath);
            }

            return uriPath.LocalPath;
        }

        /// <summary>
        /// Move an entire Directory to another
        /// </summary>
        /// <param name="source"></param>
        /// <param name="destination"></param>
        public static void MoveDirectory(string source, string destination)
        {
            source = Path.GetFullPath(source);
            destination = Path.GetFullPath(destination);

            string pathRootSource = Path.GetPathRoot(source);
            string pathRootDest = Path.GetPathRoot(destination);

            //if they are on the same root path, we just move it
            if (pathRootSource == pathRootDest)
            {
                Directory.Move(source, destination);
            }
            else//Else we copy it then delete the source
            {
                CopyDirectory(source, destination);
                // The source is deleted only after CopyDirectory returns without throwing; if a
                // copy fails partway, the source stays and the partial destination remains.
                Directory.Delete(source, true);
            }
        }

        /// <summary>
        /// Copy an entire directory to another
        /// </summary>
        /// <param name="source"></param>
        /// <param name="destination"></param>
        public static void CopyDirectory(string source, string destination)
        {
            //check if the destination is here
            if (!Directory.Exists(destination))
            {
                Directory.CreateDirectory(destination);
            }

            //copy all the files here
            String[] files = Directory.GetFiles(source);

            foreach (string file in files)
            {
                string name = Path.GetFileName(file);
                string dest = Path.Combine(destination, name);
                // Without overwrite, File.Copy throws when the target already exists, and that
                // ends the whole copy.
                File.Copy(file, dest);
            }

            //copy all the directories by the same way
            string[] folders = Directory.GetDirectories(source);

            foreach (string folder in folders)
            {
                string name = Path.GetFileName(folder);
                string dest = Path.Combine(destination, name);
                CopyDirectory(folder, dest);
            }
        }

        /// <summary>
        /// Copy an entire directory to anoter, applying the given options
        /// </summary>
        /// <param name="strSourceDirectoryPath"></param>
        /// <param name="strDestinationDirectoryPath"></param>
        /// <param name="bOverwriteAllFiles">true to overwrite existing files, else false</param>
        /// <param name="lstAuthorizedExtensions">list of the autorized extensions, cna be null</param>
        public static void CopyDirectoryWithOptions(string strSourceDirectoryPath, string strDestinationDirectoryPath, bool bOverwriteAllFiles = false,
                                                    List<string> lstAuthorizedExtensions = null)
        {
            try
            {   
                // Check if the destination already exists
                if (!Directory.Exists(strDestinationDirectoryPath))
                {
                    try
                    {
                        Directory.CreateDirectory(strDestinationDirectoryPath);
                    }
                    catch (Exception exc)
                    {
                        // The error is only logged; copying goes on and each file copy then fails
                        // and is logged on its own.
                        IFWLoggerHelper.WriteErrorEntry(null, "Can't create directory='" + strDestinationDirectoryPath + "' ", exc, IFWLogPriority.High);
                    }
                }

                string[] files = Directory.GetFiles(strSourceDirectoryPath);
                foreach (string file in files)
                {
                    string name = Path.GetFileName(file);
                    string dest = Path.Combine(strDestinationDirectoryPath, name);

                    var ext = Path.GetExtension(file);
                    if (lstAuthorizedExtensions != null && lstAuthorizedExtensions.Count > 0 &&
                        !lstAuthorizedExtensions.Contains(ext.ToLowerInvariant()))    // Check authorized extensions filter
                    {
                        //File wasn't copied because of unauthorized extension
                        IFWLoggerHelper.WriteWarningEntry(null, "File wasn't copied to destination='" + dest + "'. Unauthorized extension ext='" + ext + "' ", IFWLogPriority.High);
                        continue;                        
                    }

                    try
                    {
                        if (bOverwriteAllFiles)
                            File.Copy(file, dest, true);
                        else
                            File.Copy(file, dest);
                    }
                    catch (Exception exc)
                    {
                        IFWLoggerHelper.WriteErrorEntry(null, "Can't copy file='" + file + "' to destination='" + dest + "' ", exc, IFWLogPriority.High);
                    }                    
                }

                // Copy all the directories by the same way
                string[] folders = Directory.GetDirectories(strSourceDirectoryPath);
                foreach (string folder in folders)
                {
                    string name = Path.GetFileName(folder);
                    string dest = Path.Combine(strDestinationDirectoryPath, name);
                    CopyDirectoryWithOptions(folder, dest, bOverwriteAllFiles, lstAuthorizedExtensions);
                }
            }
            catch (Exception exc)
            {
                // Nothing is rethrown, so callers cannot tell a failed copy from a good one.
                IFWLoggerHelper.WriteErrorEntry(null, "Something went wrong when trying to copy directory='" + strSourceDirectoryPath + "' to destination='" + strDestinationDirectoryPath + "' ", exc, IFWLogPriority.High);
            }
        }

        public static bool DeleteDirectory(string target_dir)
        {
            if (Directory.Exists(target_dir))
            {
                try
                {
                    Directory.Delete(target_dir, true);
                }
                catch (Exception exc)
                {
                    IFWLoggerHelper.WriteErrorEntry(null, "Can't delete folder='" + target_dir + "') ", exc, IFWLogPriority.High);
                    return false;
                }

                return true;
            }

            return false;
        }

        public static bool MoveDirectoryToRecycleBin(string target_dir)
        {
            if (Directory.Exists(target_dir))
            {
                try
                {
                    SHFILEOPSTRUCT fileop = new SHFILEOPSTRUCT();
                    fileop.wFunc = FO_DELETE;
                    // SHFileOperation reads pFrom as a list of paths ended by an empty entry, so
                    // the string needs two terminating nulls; with only one it would read past the
                    // path into whatever memory follows.
                    fileop.pFrom = target_dir + '\0'+'\0';
                    // FOF_ALLOWUNDO is what sends the item to the recycle bin instead of erasing
                    // it; the other two flags stop the shell from showing a confirmation or
                    // progress UI.
                    fileop.fFlags = FOF_ALLOWUNDO | FOF_NOCONFIRMATION | FOF_SILENT;
                    // The return code is ignored; success is judged only by whether the path is
                    // gone afterwards.
                    SHFileOperation(ref fileop);

                    //if folder still exists, move was not done
                    if (Directory.Exists(target_dir) )
                    {
                        IFWLoggerHelper.WriteErrorEntry(null, "Can't move folder to recycle bin='" + target_dir + "') ", IFWLogPriority.High);
                        return false;
                    }
                }
                catch (Exception exc)
                {
                    IFWLoggerHelper.WriteErrorEntry(null, "Can't move folder to recycle bin='" + target_dir + "') ", exc, IFWLogPriority.High);
                    return false;
                }

                return true;
            }

            return false;
        }

        public static bool MoveFileToRecycleBin(string target_file)
        {
            if (File.Exists(target_file))
            {
                try
                {
                    SHFILEOPSTRUCT fileop = new SHFILEOPSTRUCT();
                    fileop.wFunc = FO_DELETE;
                    // Same double-null rule as for directories: pFrom is a null-separated list and
                    // the second null marks its end.
                    fileop.pFrom = target_file + '\0' + '\0';
                    fileop.fFlags = FOF_ALLOWUNDO | FOF_NOCONFIRMATION | FOF_SILENT;
                    SHFileOperation(ref fileop);

                    //if file still exists, move was not done
                    if (File.Exists(target_file))
                    {
                        IFWLoggerHelper.WriteErrorEntry(null, "Can't move file to recycle bin='" + target_file + "') ", IFWLogPriority.High);
                        return false;
                    }
                }
                catch (Exception exc)
                {
                    IFWLoggerHelper.WriteErrorEntry(null, "Can't move file to recycle bin='" + target_file + "') ", exc, IFWLogPriority.High);
                    return false;
                }

                return true;
            }

            return false;
        }

        public static bool MoveDirectoryContentsFirstToRecycleBin(string target_dir)
        {
            if (Directory.Exists(target_dir))
            {
                bool subDirsOrFilesCannotBeMovedToRecycleBin = false;

                //tag subdir contents deletion
                string[] allFiles = null;
                try
                {
                    allFiles = Directory.GetFiles(target_dir);

                    //first process all sub directories
                    string[] allDirs = Directory.GetDirectories(target_dir);

                    if (allDirs != null)
                        foreach (string subDir in allDirs)
                        {

                            // Subfolders are handled before anything else so that a failed child
                            // stops the files and the folder itself from being removed.
                            if (!MoveDirectoryContentsFirstToRecycleBin(subDir))
                            {
                                subDirsOrFilesCannotBeMovedToRecycleBin = true;
                            }
                        }
                }
                catch (Exception exc)
                {
                    IFWLoggerHelper.WriteErrorEntry(null, "Can't move folder to recycle bin='" + target_dir + "') ", exc, IFWLogPriority.High);
                    return false;
                }

                // If any subfolder failed, files in this folder are left alone so partial content
                // is not split between the disk and the recycle bin.
                if (!subDirsOrFilesCannotBeMovedToRecycleBin)
                {
                    //then process all files in this dir
                    if (allFiles != null)
                        foreach (string filePath in allFiles)
                        {
                            if (!MoveFileToRecycleBin(filePath))
                            {
                                subDirsOrFilesCannotBeMovedToRecycleBin = true;
                            }
                        }

                    // The folder itself is recycled only after all its files went; by that point
                    // it should be empty.
                    if (!subDirsOrFilesCannotBeMovedToRecycleBin && MoveDirectoryToRecycleBin(target_dir))
                        return true;
                    else
                        IFWLoggerHelper.WriteErrorEntry(null, "Can't move folder to recycle bin='" + target_dir + "') ", IFWLogPriority.High);

                }
                else
                    IFWLoggerHelper.WriteErrorEntry(null, "Can't move folder to recycle bin='" + target_dir + "') ", IFWLogPriority.High);
            }
            else
                IFWLoggerHelper.WriteErrorEntry(null, "Folder does not exist='" + target_dir + "') ", IFWLogPriority.High);

            return false;

        }

        #endregion


        #region Thumbnail Cached Size

        // Cache for the sizes
        private static ConcurrentDictionary<Uri, IFWFileSize> s_mapAlreadyComputedSizes = new ConcurrentDictionary<Uri, IFWFileSize>();

        #endregion
    }
}
