using SellaNex.Composer.Common.Interfaces.Providers;
using SellaNex.Composer.Extensibility.Librairies;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Composer.Common;
using System.Windows;

namespace SellaNex.Composer.Extensibility
{
}
