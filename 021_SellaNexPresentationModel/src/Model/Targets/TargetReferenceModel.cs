using SellaNex.Presentation.Model.Model.Interfaces;
using SellaNex.Presentation.Model.Serialization;
using SellaNex.Presentation.Model.Serialization.Interfaces;

using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.CollectionViewModel;
using SellaNex.MVVM.ViewModel.CollectionViewModel.Interfaces;
using SellaNex.MVVM.ViewModel.Specialized;
using SellaNex.MVVM.ViewModel.TreeViewModel.Attributes;
using SellaNex.MVVM.ViewModel.TreeViewModel.Interfaces;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Constants;
using SellaNex.Presentation.Model.Management;
using SellaNex.Presentation.Model.Model.Core;
using SellaNex.Presentation.Model.Model.Targets;
using SellaNex.Presentation.Model.Modeling;
using SellaNex.Presentation.Model.Properties;
using SellaNex.SystemCore;
using SellaNex.Presentation.Model.Cloning.Interfaces;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Logging;
using SellaNex.Presentation.Model.Expression;
using System.Windows.Media.Effects;
using System.Windows;
using SellaNex.Expressions.Model.Serialization;
using SellaNex.Presentation.Model.Controlers;
using SellaNex.Attributes;

namespace SellaNex.Presentation.Model.Model.Targets
{
    /// <summary>
    /// Base for every model that refers to a target; marked terminal in the tree view model.
    /// </summary>
    [IFWTerminalTreeViewModel]    
    public abstract class TargetReferenceModel : AbstractModel
	{
		/// <summary>
		/// Protected, so only subclasses can create an instance.
		/// </summary>
		protected TargetReferenceModel()
		{
		}
    }
}
