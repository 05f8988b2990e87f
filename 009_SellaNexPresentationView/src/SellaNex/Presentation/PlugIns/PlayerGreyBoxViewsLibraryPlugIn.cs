/*
 * Declares a plug-in class derived from IFWGreyBoxViewsLibraryPlugIn that overrides its Author,
 * Description and Name properties with constant values and adds nothing else.
 */
using SellaNex.Assets.Common;
using SellaNex.Assets.PlugIns;
using System.Collections.Concurrent;
using SellaNex.Assets.Services;
using System.Windows;
using SellaNex.Presentation.View;

namespace SellaNex.Presentation.PlugIns
{
    class PlayerGreyBoxViewsLibraryPlugIn : IFWGreyBoxViewsLibraryPlugIn
    {
        public override string Author
        {
            get { return ""; }
        }
        public override string Description
        {
            get { return ""; }
        }
        public override string Name
        {
            get { return ""; }
        }
    }
}
