/*
 * Exports a folder importer plug-in through MEF under IFolderImporterPlugIn, supplying only a
 * display name, an empty description and an author; all other behaviour comes from the
 * FolderImporterPlugIn base class.
 */
using System.ComponentModel.Composition;
using SellaNex.Composer.Extensibility.PlugIns;
using SellaNex.Composer.Contracts.Services;
using SellaNex.ServicesLocator.Interfaces;

namespace DefaultPowerPointImporter.Plugin.Composer
{
    [Export(typeof(IFolderImporterPlugIn))]
    public class FolderImporterDefaultPlugIn : FolderImporterPlugIn
    {
        public override string Name { get { return "Folder Importer"; } }

        public override string Description { get { return ""; } }

        public override string Author { get { return "TelveFen Composer Team"; } }
    }
}
