/*
 * Exports, through MEF, a composer design plug-in bound to the HTML perspective; it only overrides
 * the name, description and author strings that ComposerDesignPlugIn exposes.
 */
using SellaNex.Composer.Extensibility.Attributes;
using SellaNex.Composer.Extensibility.PlugIns;
using SellaNex.Presentation.Common.Services.Dialogs;
using System.ComponentModel.Composition;

namespace SellaNex.Composer.Extension.DotNet
{
    /// <summary>
    /// Importers of IComposerDesignPlugIn discover this class; the Perspective value equals the
    /// PerspectiveName returned by Html5PlayerPerspectiveProvider.
    /// </summary>
    [Export(typeof(IComposerDesignPlugIn))]
    [AssociatedPerspective(Perspective = @"HTML")]
    public class DotNetComposerDesignPlugIn : ComposerDesignPlugIn
    {
        public override string Name
        {
            get { return "Design attributes for Html 5 player"; }
        }

        public override string Description
        {
            get { return "Design attributes of Html 5 player"; }
        }

        public override string Author
        {
            get { return "Contoso Studio Group"; }
        }
    }
}
