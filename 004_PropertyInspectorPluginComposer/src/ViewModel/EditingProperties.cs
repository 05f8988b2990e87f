#region Using Directives
using SellaNex.Composer.Common.Workspace.Toolbar;
using PropertyInspector.Plugin.Composer.Controls.TypeEditors;
using SellaNex.Composer.Extensibility;
using SellaNex.Composer.Extensibility.Attributes;
using System.ComponentModel.Composition;
#endregion

namespace PropertyInspector.Plugin.Composer.ViewModel
{
}
