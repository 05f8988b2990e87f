/*
 * Plug-in contract that supplies an open-file dialog filter description and its extensions, and
 * loads the file at a path into a PresentationModel.
 */
using System.Collections.Generic;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.ServicesLocator.Interfaces.PlugIns;

namespace SellaNex.Presentation.Model.Extensions
{
    public interface IPresentationLoaderPlugin : IIFWPlugIn
    {
        string GetOpenFileDialogFilterDescription();
        List<string> GetOpenFileDialogFilterExtensions();
        PresentationModel LoadFile(string strPath);
    }
}
