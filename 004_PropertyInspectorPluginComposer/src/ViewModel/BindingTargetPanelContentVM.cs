#region Using Directives

using SellaNex.Composer.Common.PropertiesManagement;
using SellaNex.Modelisation.Models.Connection.Definition;
using SellaNex.Modelisation.Models.Connection.Interfaces;
using SellaNex.SystemCore;

#endregion

namespace PropertyInspector.Plugin.Composer.ViewModel
{
}
