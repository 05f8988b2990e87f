/*
 * Catch-all resource family that accepts any file name, shows generic document icons, and offers
 * no default media, converter or copy task. Reading its mash-up file name or asking it for a
 * default visual throws, so assets cannot be built from resources it matched.
 */
using SellaNex.Composer.Contracts.Services;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Visuals;
using System;

namespace SellaNex.Composer.Common
{
    public class UnknownDesignResourceFamily : DesignResourceFamily
    {
        #region IDesignResourceFamily Membres

        public override string LocalDirectoryName
        {
            get { return "Unknown"; }
        }

        public override string Name
        {
            get { return "Unknown"; }
        }

        public override string DefaultMediaUri
        {
            get { return null; }
        }

        /// <summary>
        /// The lone "*" wildcard stands for every extension, in line with IsMatch below, which
        /// returns true for any name, including null.
        /// </summary>
        public override string[] Extensions
        {
            get { return new[] { "*" }; }
        }

        public override string MashUpFileName
        {
            get { throw new InvalidProgramException(); }
        }

        public override string Icon
        {
            get { return "DocumentFileIcon"; }
        }

        public override string IconOver
        {
            get { return "DocumentFileIcon"; }
        }

        public override string Thumbnail
        {
            get { return "DocumentThumbnail"; }
        }

        public override bool IsMatch(string strFileName)
        {
            return true;
        }

        #endregion

        /// <summary>
        /// Returns null, so no conversion is available for this family.
        /// </summary>
        public override IContentConverter CreateConverter()
        {
            return null;
        }

        public override IAsyncCopyTask CreateCopyTask(string currentProjectFolder)
        {
            return null;
        }

        public override ContainableVisualModel AddDefaultVisualForResource(AbstractModel refContainer, DesignResourceDefinition refResource)
        {
            string message = "Cannot create an asset from unknown resource family.";

            // The path is appended only for a resource with a non-blank path, so a null resource
            // still gets the base message.
            if (refResource != null && !string.IsNullOrWhiteSpace(refResource.FilePath))
                message += " Resource : '" + refResource.FilePath + "'.";

            throw new Exception(message);
        }
    }
}
