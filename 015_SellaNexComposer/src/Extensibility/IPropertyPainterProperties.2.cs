using SellaNex.Composer.Common;
using SellaNex.Composer.Extensibility.Contracts;
using SellaNex.Composer.Extensibility.Librairies;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Properties;
using SellaNex.Presentation.Model.Resources;
using SellaNex.Presentation.Model.Sequences;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Presentation.XmlModel.Interfaces;

namespace SellaNex.Composer.Extensibility
{
}
