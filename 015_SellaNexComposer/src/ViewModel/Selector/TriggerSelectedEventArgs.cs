using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.TextFormatting;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.Presentation.Model.Common;
using SellaNex.SystemCore;
using SellaNex.Presentation.Common;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Composer.Contracts.Services;

using SellaNex.Presentation.Model.Remoting;
using SellaNex.Composer.Common.Interfaces.Services;
using SellaNex.Composer.Common;

namespace SellaNex.Composer.ViewModel.Selector
{
    /// <summary>TriggerSelectedEventArgs contains informations about the <see cref="DesignTriggerDefinitionVM" /> trigger that's 
    /// selected</summary>	

    public class TriggerSelectedEventArgs : IFWTreeEventArgs
    {
        #region Properties

        /// <summary>
        /// The definition of the selected trigger. It may differ from the node that raised the
        /// event, which is given as the source.
        /// </summary>
        public DesignTriggerDefinitionVM TriggerDefinition
        {
            get;
            protected set;
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Creates the <see cref="TriggerSelectedEventArgs" />.
        /// </summary>
        /// <param name="refSource">
        /// The source  <see cref="IFWTreeViewModel" /> of the event.
        /// </param>
        /// <param name="refTriggerDefinition">
        /// trigger definition.
        /// </param>
        public TriggerSelectedEventArgs(IFWTreeViewModel refSource, DesignTriggerDefinitionVM refTriggerDefinition) : base(Event, refSource) 
        {
            TriggerDefinition = refTriggerDefinition;
        }

        #endregion

        /// <summary>
        /// All trigger selection events share this identity, and handlers match on this instance.
        /// </summary>
        public static IFWTreeEvent Event = new IFWTreeEvent("TriggerSelected", IFWRoutingMode.Bubbling);
    }
}
