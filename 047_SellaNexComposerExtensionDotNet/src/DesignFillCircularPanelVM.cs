using SellaNex.Composer.Common;
using SellaNex.Composer.Common.Infos;
using SellaNex.Composer.Extensibility;
using SellaNex.Composer.Extensibility.Attributes;
using SellaNex.Presentation.Model.Common;
using SellaNex.ServicesLocator.Interfaces;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;


namespace SellaNex.Composer.Extension.DotNet
{    
    /// <summary>
    /// Il est généralement nécessaire de créer une sous classe de DesignPartContainerDefinitionVM 
    /// afin de rajouter un attribut permettant d'identifier la partie dans l'arborescence d'item 
    /// disponible dans la toolbox.
    /// 
    /// Le paramètre container permet de placer la partie dans une catégorie spécifique se trouvant en 
    /// dessous des parties communes (ex : Common/Cataegorie, ici Common est la catégorie commune à
    /// tous les containeurs).
    /// </summary>
    [DesignPartContainerDefinition(Container="Circular Panel/Fill")]
    public class DesignFillCircularPanelVM : DesignGenericCircularPanelVM
    {
        public override string Name
        {
            get { return "Fill"; }
        }

        public override string Description
        {
            // An empty description is returned for this part.
            get { return ""; }
        }
        
        public DesignFillCircularPanelVM(IIFWServicesLocator refServicesLocator) : base(refServicesLocator)
        {
            // The same icon names serve all sizes, one for normal and one for hover.
            base.IconsSet = new IconsSetDefinition()
            {
                Name = "CircularPanel",
                SmallIcon = "IFWCircularPanelFillIcon",
                SmallIconOver = "IFWCircularPanelFillIconSelected",
                BigIcon = "IFWCircularPanelFillIcon",
                BigIconOver = "IFWCircularPanelFillIconSelected",

                Icon = "IFWCircularPanelFillIcon",
                IconOver = "IFWCircularPanelFillIconSelected",
            };
        }
    }
}
