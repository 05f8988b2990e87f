#region Using Directives
using SellaNex.Composer.Common.Workspace.Toolbar;
using PropertyInspector.Plugin.Composer.Controls.TypeEditors;
using SellaNex.Composer.Common.Workspace.SerializationReplacement.Activators;
using SellaNex.Composer.Extensibility;
using SellaNex.Composer.Extensibility.Attributes;
using SellaNex.Composer.Contracts.Behaviors;
using SellaNex.Composer.Contracts.Service;
using SellaNex.Composer.Contracts.Service.Connection;
using System.ComponentModel.Composition;
using SellaNex.Modelisation.Models.Value.Visitor;
using SellaNex.Modelisation.Models.Value.Interfaces;
using SellaNex.Composer.Common.Themes;
using SellaNex.MVVM.Command;
using SellaNex.Composer.Common.Messaging;
#endregion

namespace PropertyInspector.Plugin.Composer.ViewModel
{
}
