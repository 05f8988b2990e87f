using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.MashUp;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.Composer.Contracts.Services;
using SellaNex.ServicesLocator.Interfaces;
using System.Text.RegularExpressions;

namespace SellaNex.Composer.Common
{
    /// <summary>
    /// Base for a media family: says which files belong to it, how its resources are copied,
    /// converted and shown, and which mashup supplies its default visual.
    /// </summary>
    public abstract class DesignResourceFamily
    {
        #region Abstract members
            
            /// <summary>
            /// Return the name of the family (e.g: image, video, 3D).
            /// </summary>
            public abstract string Name { get; }                

            public abstract string[] Extensions { get; }
            public abstract string MashUpFileName { get; }
            public abstract IContentConverter CreateConverter();
            public abstract string LocalDirectoryName { get; }
            public abstract IAsyncCopyTask CreateCopyTask(string currentProjectFolder);
            public abstract string Icon { get; }
            public abstract string IconOver { get; }
            public abstract string Thumbnail { get; }
            public abstract string DefaultMediaUri { get; }
        #endregion Abstract members

        #region Properties and members

        /// <summary>
        /// Fixed list shared by every family, separate from Extensions. A new array is built on
        /// each read, so callers may change it freely.
        /// </summary>
        public string[] AutorizedFileExtensionsInDirectory
        {
            get
            {
                return new[]    {
                    ".jpg",".jpeg",".png",".bmp",".gif", // images
                    ".swf",".wmv",".avi",".mp4",  // videos
                    ".xps", // xps
                    ".pdf", // pdf
                    ".mp3",".wav",".cda",".aif",".aifc",".aiff",".mid",".wma"   // audio 
                };
            }
        }
        
        public String Filename;
                
        private Regex refExtensionsRegex;
        /// <summary>
        /// Built once and cached on first use. Null while Extensions is null, and nothing is cached
        /// then, so each read checks again. Example: Extensions { ".png", ".jpg" } gives
        /// ".*(.png|.jpg)$" with case ignored.
        /// </summary>
        public Regex ExtensionsRegex
        {
            get
            {
                if (refExtensionsRegex == null)
                {
                    if (Extensions != null)
                    {
                        refExtensionsRegex = new Regex(@".*(" + String.Join("|", Extensions) + ")$", RegexOptions.IgnoreCase);
                    }
                    else
                    {
                        return null;
                    }
                }
                return refExtensionsRegex;
            }
        }

        /// <summary>
        /// Example: Extensions { "png", "jpg" } gives "*.png;*.jpg;", with a trailing separator.
        /// Null Extensions gives an empty string.
        /// </summary>
        public virtual string ExtensionsFilter
        {
            get
            {
                if (Extensions == null)
                {
                    return "";
                }

                StringBuilder strBuilder = new StringBuilder();
                foreach (string strExt in Extensions)
                {
                    strBuilder.AppendFormat("*.{0};", strExt);
                }
                return strBuilder.ToString();
            }
        }

        #endregion Properties and members
        
        #region Virtual members

        /// <summary>
        /// Only the extension is tested, so a name without one never matches. A match also stores
        /// the name in Filename; a miss leaves Filename as it was.
        /// </summary>
        public virtual bool IsMatch(string strFileName)
        {           
            string extension = Path.GetExtension(strFileName);
            if (ExtensionsRegex != null && extension != null && refExtensionsRegex.IsMatch(extension))
            {
                Filename = strFileName;
                return true;
            }
            return false;
        }

        public virtual bool IsThumbnailable
        {
            get { return false; }
        }

        public virtual bool IsBitmap
        {
            get { return false; }
        }



        /// <summary>
        /// Gets the Uri and return the displayed name of this resource.
        /// </summary>
        /// <param name="strUri"></param>
        /// <returns></returns>
        public virtual string GetDisplayedName(string strUri)
        {
            return Path.GetFileName(strUri);
        }

        /// <summary>
        /// Returns the URL domain of the resource, if any. Null by default.
        /// </summary>
        /// <param name="strFileName"></param>
        /// <returns></returns>
        public virtual string GetDomain(string strFileName)
        {            
            return null;
        }

        /// <summary>
        /// Generate a thumbnail of resource if this one is thumbnailable
        /// </summary>
        /// <param name="resource"></param>
        public virtual void CreateThumbnailForResource(DesignResourceDefinition resource)
        {
            // A resource must belong to the family that makes its thumbnail.
            if (resource.Family != this)
            {
                throw new InvalidOperationException("Can't create thumbnail for a resource " + resource.Family.Name + " with family " + Name);
            }

            // Resources that are not Available keep the default thumbnail, and the override is not
            // called.
            if (resource.Status != ResourceDefinitionStatus.Available)
            {
                return; //The file doesn't exist or is not valid, the thumbnail will be the default one.
            }

            CreateThumbnailForResourceOverride(resource);
        }

        /// <summary>
        /// Creates the thumbnail of an available resource. Does nothing by default.
        /// </summary>
        /// <param name="resource"></param>
        protected virtual void CreateThumbnailForResourceOverride(DesignResourceDefinition resource)
        {
        }

        /// <summary>
        /// Adds a default instance for this family to the mashup "refContainer".
        /// If there is a resource linked to this family, it may be used inside the mashup.
        /// </summary>
        /// <param name="refContainer"></param>
        /// <param name="refResource"></param>
        /// <returns>The first containable visual injected, if any.</returns>
        public virtual ContainableVisualModel AddDefaultVisualForResource(AbstractModel refContainer, DesignResourceDefinition refResource)
        {
            IIFWServicesLocator refServicesLocator = refResource.ServicesLocator;
            // The family's mashup is loaded by MashUpFileName on every call.
            ModelsMashupModel modelMashup = refServicesLocator.Resolve<IStencilsService>().LoadMashup(this.MashUpFileName);

            Dictionary<string, AbstractModel> shortcuts = new Dictionary<string, AbstractModel>();
            // The mashup refers to the resource model through this key.
            shortcuts["RESOURCE_REFERENCE"] = refResource.Model;

            List<AbstractModel> listModels = refServicesLocator.Resolve<IStencilsService>().InjectMashup(refContainer, modelMashup, shortcuts, false);
            // Null when the injected mashup holds no containable visual.
            return listModels.OfType<ContainableVisualModel>().FirstOrDefault();
        }

        #endregion Virtual members
    }
}
