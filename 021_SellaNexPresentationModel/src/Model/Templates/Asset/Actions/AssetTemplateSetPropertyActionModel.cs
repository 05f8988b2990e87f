using System;

using SellaNex.Presentation.Model.Visuals;
using SellaNex.Presentation.Model.Properties;

using SellaNex.Presentation.Model.Templates.Generic.Actions;
using SellaNex.Presentation.Model.Common;

namespace SellaNex.Presentation.Model.Model.Templates.Asset.Actions
{
	/// <summary>
	/// Action that allows changing a tree model's property.
	/// NestedProperty represents the modification to be applied.
	/// </summary>
	public class AssetTemplateSetPropertyActionModel : TemplateSetPropertyActionModel<AssetModel>
	{
	}
}
