/*
 * Registers .psd files as a "Photoshop file" resource family that can be listed but never placed
 * in a scene, because AddDefaultVisualForResource always throws. It returns no converter and no
 * copy task, has an empty default media path and empty icon keys, and points its template at the
 * Image .dax file.
 */
using System.IO;
using System.Windows.Controls;
using SellaNex.Composer.Common;
using SellaNex.Composer.Contracts.Services;
using SellaNex.Composer.Extensibility.Attributes;
using SellaNex.Composer.Services;
using SellaNex.Presentation.Model.Visuals;
using System;
using SellaNex.Presentation.Model.Common;

namespace SellaNex.Composer.Assets
{
    [ResourceFamilyDefinition]
    public class PhotoshopResourceFamily : DesignResourceFamily
    {

        public override String Name
        {
            get { return "Photoshop file"; }
        }
        public override string DefaultMediaUri
        {
            get
            {
                // An empty string: no default asset is given for this family.
                return "";
            }
        }

        public override IContentConverter CreateConverter()
        {
            return null;
        }

        public override IAsyncCopyTask  CreateCopyTask(string currentProjectFolder)
        {
            return null;
        }

        public override string LocalDirectoryName
        {
            get { return @"Photoshop"; } 
        }

        public override string[] Extensions
        {
            get { return new string[] { @"psd" }; }
        }

        public override string MashUpFileName
        { 
            get
            { 
                // Same location rule as the image family, giving <assembly
                // folder>\Resources\DotNet\Resources\Image\Image.dax.
                string strDaxDir = Path.Combine(Path.GetDirectoryName(GetType().Assembly.Location), @"Resources", @"DotNet", @"Resources");
                return Path.Combine(strDaxDir, "Image", "Image.dax"); 
            }
        }

        public override string Icon
        {
            get { return ""; }
        }

        public override string IconOver
        {
            get { return  ""; }
        }

        public override string Thumbnail
        {
            get { return ""; }
        }

        public override ContainableVisualModel AddDefaultVisualForResource(AbstractModel refContainer, DesignResourceDefinition refResource)
        {
            // Thrown on every call, before the base class is reached, so no visual is ever created
            // for a .psd resource and callers that add resources to a scene receive this
            // exception.
            throw new Exception("Cannot add a photoshop resource to scene.");
        }

    }
}
