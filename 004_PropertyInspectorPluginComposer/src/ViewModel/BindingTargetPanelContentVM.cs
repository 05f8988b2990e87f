#region Using Directives

using SellaNex.Composer.Common.PropertiesManagement;
using SellaNex.SystemCore;

#endregion

namespace PropertyInspector.Plugin.Composer.ViewModel
{
}
