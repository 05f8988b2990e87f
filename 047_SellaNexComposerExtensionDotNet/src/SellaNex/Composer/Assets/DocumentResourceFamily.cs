using System;
using System.Collections.Generic;
using System.Linq;
using SellaNex.Composer.Extensibility.Attributes;
using SellaNex.Composer.Common;
using SellaNex.Composer.Extension.DotNet;
using SellaNex.Composer.Contracts.Services;
using SellaNex.Composer.Services;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.Presentation.Model.MashUp;
using SellaNex.Presentation.Model.Common;
using System.IO;
using SellaNex.Helpers;
using SellaNex.ContentConverters;
using System.Text.RegularExpressions;

namespace SellaNex.Composer.Assets {
    /// <summary>
    /// Resource family for PDF, XPS and Office documents. Office files are converted, and both the
    /// thumbnail and the visual template depend on the extension.
    /// </summary>
    [ResourceFamilyDefinition]
    public class DocumentResourceFamily : DesignResourceFamily {
        #region Private fields

        /// <summary>
        /// Document domains
        /// </summary>
        private const string XpsDocumentDomain = "Xps Document";
        private const string PdfDocumentDomain = "PDF Document";

        /// <summary>
        /// Specific version for extensions
        /// </summary>
        private string[] PDF_EXTS = { "pdf" };
        /// <summary>
        /// These are also joined into the regex in CreateConverter, so every entry has to be free
        /// of regex metacharacters.
        /// </summary>
        private string[] OFFICE_EXTS = { "ppt", "pptx", "xls", "xlsx", "doc", "docx" };
        private string[] XPS_EXTS = { "xps" };

        #endregion

        #region Overrides

        override public string Name {
            get { return "Document"; }
        }

        /// <summary>
        /// Returns the Url of the default file to associate to this resource family.
        /// </summary>
        public override string DefaultMediaUri {
            get { return "DefaultAssets/DefaultDoc.pdf"; }
        }

        /// <summary>
        /// Determines the resource domain
        /// Depends on file extension
        /// </summary>
        /// <param name="strFileName"></param>
        /// <returns></returns>
        public override string GetDomain(string strFileName) {
            // Matches any extension that ends in "xps", ignoring case; everything else, Office
            // files included, falls into the PDF domain.
            Regex regexXps = new Regex(@".*(xps)$", RegexOptions.IgnoreCase);

            // Retrieve file extension
            string strExt = Path.GetExtension(strFileName);

            if (regexXps.IsMatch(strExt)) {
                return XpsDocumentDomain;
            } else {
                return PdfDocumentDomain;
            }
        }

        /// <summary>
        /// Create the office document converter if necessary.
        /// </summary>
        override public IContentConverter CreateConverter() {
            // Builds the pattern ".*(ppt|pptx|xls|xlsx|doc|docx)$" and tests it against the whole
            // file name, ignoring case.
            Regex regexOffice = new Regex(@".*(" + string.Join("|", OFFICE_EXTS) + ")$", RegexOptions.IgnoreCase);

            // If it's a office file we return the document converter, null otherwise
            if (regexOffice.IsMatch(Filename)) {
                return new OfficeDocumentConverter();
            } else {
                return null;
            }
        }

        /// <summary>
        /// Creates a copy task for this resource
        /// </summary>
        /// <param name="currentProjectFolder"></param>
        /// <returns></returns>
        public override IAsyncCopyTask CreateCopyTask(string currentProjectFolder) {
            return new AsyncFileCopyTask(currentProjectFolder);
        }

        /// <summary>
        /// Returns the name of the folder in which the document will be placed
        /// </summary>
        override public string LocalDirectoryName {
            get { return "Documents"; }
        }

        /// <summary>
        /// Returns the supported format for a document
        /// </summary>
        public override string[] Extensions {
            get {
                // The order is PDF, then Office, then XPS: "pdf", "ppt", ..., "docx", "xps", nine
                // entries in all.
                List<string> lstExts = new List<string>();

                // We need a specific resource mashup for pdf document
                lstExts.AddRange(PDF_EXTS);

                // The file type needed for Office document template
                lstExts.AddRange(OFFICE_EXTS);

                // The file type needed for Xps document template
                lstExts.AddRange(XPS_EXTS);

                return lstExts.ToArray();
            }
        }

        /// <summary>
        /// Returns the name of the file containing the MashUp for the family.
        /// </summary>
        override public string MashUpFileName {
            // There is no single template for this family, because AddDefaultVisualForResource
            // picks one from the extension. Reading this property always throws.
            get {
                // Mashup file depends on document type
                // The presentation add the extension associated to this resource after call

                throw new InvalidProgramException();
            }
        }
        #endregion // Overrides

        #region Public Interface

        override public string Icon {
            get { return "BigIFWXpsDocumentFileIcon"; }
        }

        override public string IconOver {
            get { return "BigIFWXpsDocumentFileIconOver"; }
        }

        public override string Thumbnail {
            get {
                return "BigIFWXpsDocumentFileIcon";
            }
        }

        /// <summary>
        /// Returns a displayed name
        /// We don't want to see the extension for pdf document
        /// Use obligatorily in the case where the name of the file contains '.'
        /// </summary>
        /// <param name="strUri"></param>
        /// <returns></returns>
        public override string GetDisplayedName(string strUri) {
            // Path.GetFileName throws on invalid path characters; for a null uri it returns null,
            // and the ToUpperInvariant call below then throws.
            string strFilename = Path.GetFileName(strUri);

            // PDF Document
            if (strFilename.ToUpperInvariant().EndsWith("PDF")) {
                // Remove extension if nedded
                if (strFilename.Split('.').Length >= 3) {
                    // Dropping four characters assumes the name ends in ".pdf".
                    return strFilename.Substring(0, strFilename.Length - 4);
                }
            }

            return strFilename;
        }
        #endregion // Public Interface

        #region Thumbnails
        public override bool IsThumbnailable {
            get { return true; }
        }

        /// <summary>
        /// Missing resources or sources are skipped without a log entry. The thumbnail is set
        /// later, in the callback, so it arrives asynchronously.
        /// </summary>
        protected override void CreateThumbnailForResourceOverride(DesignResourceDefinition resource) {
            if (resource == null) {
                return;
            }

            if (resource.Source == null) {
                return;
            }

            // Anything that is not XPS maps to the PDF domain, so the warning branch below can't
            // be reached with the current GetDomain.
            string strDocDomain = GetDomain(resource.Source.OriginalString);

            // Get the presentation services to use the presentation folder locator
            IPresentationService presService = resource.ServicesLocator.Resolve<IPresentationService>();

            // Thumbnail path for documents
            string strThumbnailsFolder = Path.Combine(presService.PresentationFolders.GetAbsoluteResourcesFolder(), "Documents", "Images");

            // Callback for created thumbnail image for document
            Action<IFWAsyncDocumentPageRenderResult> callback = delegate(IFWAsyncDocumentPageRenderResult result) {
                // Create the thumbnail if rendering succeeded
                if (result.Succeed) {
                    resource.Thumbnail = result.RenderedImage;
                } else {
                    IFWLoggerHelper.WriteErrorEntry(null, "Failed to create thumbnail for resource '" + result.DocumentSource + "'.");
                }
            };

            // Pdf file
            if (strDocDomain == PdfDocumentDomain) {
                // Page 1 is rendered; the result is written under Documents/Images in the
                // presentation resources folder.
                IFWMediaHelper.GetImageFromPdf(resource.Source, 1, strThumbnailsFolder, callback);
            }
            // Xps file
            else if (strDocDomain == XpsDocumentDomain) {
                IFWMediaHelper.GetImageFromXps(resource.Source, 1, strThumbnailsFolder, callback);
            } else {
                IFWLoggerHelper.WriteWarningEntry(null, "Can't create thumbnail for document '" + resource.Source + "'");
            }
        }
        #endregion

        #region IIFWResourceDefinition

        public override ContainableVisualModel AddDefaultVisualForResource(Presentation.Model.Common.AbstractModel refContainer, DesignResourceDefinition refResource) {
            // The services locator
            ServicesLocator.Interfaces.IIFWServicesLocator refServicesLocator = refResource.ServicesLocator;
            // Every extension case assigns this value, the default included, so it never reaches
            // LoadMashup empty.
            string mashupPath = "";

            // Clone the mashup from the styles        
            string infoExt = Path.GetExtension(refResource.FilePath);
            string basefile = Path.GetDirectoryName(GetType().Assembly.Location);
            string pathResourceFolder = Path.Combine(basefile, "Resources", "DotNet", "Resources");
            // The switch ignores case, so ".XPS" gets the XPS template, as GetDomain treats it.
            switch ((infoExt ?? string.Empty).ToLowerInvariant()) {
                // XPS
                case ".xps":
                    mashupPath = Path.Combine(pathResourceFolder, XpsDocumentDomain, "Xps Document.dax");
                    break;

                // Office data
                case ".doc":
                case ".docx":
                case ".xls":
                case ".xlsx":
                case ".ppt":
                case ".pptx":
                    // Use default pdf
                // PDF
                case ".pdf":
                default:
                    // Office files use the PDF template, since they are shown as PDF.
                    mashupPath = Path.Combine(pathResourceFolder, PdfDocumentDomain, "PDF Document.dax");
                    break;
            }

            ModelsMashupModel refMashup = refServicesLocator.Resolve<Composer.Contracts.Services.IStencilsService>().LoadMashup(mashupPath);

            Dictionary<string, AbstractModel> refTobind = new Dictionary<string, AbstractModel>();
            // The template binds its resource through the "RESOURCE_REFERENCE" key, so this key
            // has to match the name used inside the .dax file.
            refTobind["RESOURCE_REFERENCE"] = refResource.Model;

            List<AbstractModel> models = refServicesLocator.Resolve<Composer.Contracts.Services.IStencilsService>().InjectMashup(refContainer, refMashup, refTobind, false);

            // Get the visual from the modelsmashup
            ContainableVisualModel created = models.OfType<ContainableVisualModel>().FirstOrDefault();
            // Null when the injected mashup contains no containable visual.
            return created;
        }
        #endregion // IIFWResourceDefinition
    }
}
