
/*
 * An empty abstract type deriving from AbstractModel and carrying a tree view model attribute, so
 * subclasses take all their behavior from the base.
 */
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel.Attributes;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Model.Targets;
using SellaNex.Presentation.Model.Properties;
using SellaNex.SystemCore;
using SellaNex.ServicesLocator.Interfaces;
using System.Windows.Media.Effects;
using System.Windows;
using SellaNex.Attributes;

namespace SellaNex.Presentation.Model.Model.Targets
{
    [IFWTerminalTreeViewModel]    
    public abstract class TargetReferenceModel : AbstractModel
	{
		/// <summary>
		/// Protected, so only derived types can build it; the body adds nothing to the base
		/// constructor.
		/// </summary>
		protected TargetReferenceModel()
		{
		}
    }
}
