using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel.Attributes;

using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Presentation.Model.PointableObjects;

using SellaNex.Presentation.Common.GlobalCommand;
using SellaNex.Presentation.Common.GlobalCommand.GlobalCommand;
using SellaNex.Presentation.Common.IServices.CommandsManager;

using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Visuals;

namespace SellaNex.Presentation.Model.Templates.Generic
{
	/// <summary>
	/// Base type for visual templates; it adds nothing to AbstractModel.
	/// </summary>
	public class VisualTemplateModel : AbstractModel
	{
	}
}
