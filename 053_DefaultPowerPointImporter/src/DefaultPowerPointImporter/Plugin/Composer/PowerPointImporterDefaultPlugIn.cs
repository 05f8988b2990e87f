/*
 * Exposes the PowerPoint importer to the composer as a plug-in through a MEF export of
 * IPowerPointImporterPlugIn. It overrides only the name, the empty description and the author
 * shown for it.
 */
using System.ComponentModel.Composition;
using SellaNex.Composer.Extensibility.PlugIns;

namespace DefaultPowerPointImporter.Plugin.Composer
{
    [Export(typeof(IPowerPointImporterPlugIn))]
    public class PowerPointImporterDefaultPlugIn : PowerPointImporterPlugIn
    {
        public override string Name
        {
            get { return "PowerPoint Importer";}
        }


        public override string Description
        {
            get { return "";}
        }
        
        public override string Author
        {
            get { return "TelveFen Composer Team"; }
        }
    }
}
