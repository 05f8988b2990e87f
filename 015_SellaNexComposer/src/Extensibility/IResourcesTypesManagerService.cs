using System.Windows;
using SellaNex.SystemCore;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Composer.Common;
using SellaNex.Composer.Common.Infos;
using SellaNex.Composer.Extensibility.Librairies;
using SellaNex.Presentation.Model.Common;

namespace SellaNex.Composer.Extensibility
{
}
