using SellaNex.Presentation.Model.Resources;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Composer.Common;
using SellaNex.Composer.Extensibility.Librairies;

namespace SellaNex.Composer.Extensibility
{
}
