/*
 * Generic, memberless base for template conditions over a VisualModel type T; subclasses add the
 * fields each condition needs.
 */
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel.Attributes;

using SellaNex.Presentation.Model;
using SellaNex.Presentation.Model.Actions;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.Presentation.Model.Remoting;
using SellaNex.Presentation.Model.Model.Targets;
using SellaNex.Presentation.Model.Properties;


using SellaNex.Presentation.Model.Common;

namespace SellaNex.Presentation.Model.Templates.Generic.Conditions
{
	public class TemplateConditionModel<T> : AbstractModel where T : VisualModel
	{
	}
}
