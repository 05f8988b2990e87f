#region Usings

using System.Linq;
using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.ServicesLocator.Interfaces;


using SellaNex.Composer.Contracts;
using SellaNex.Helpers;
using SellaNex.Composer.Extensibility;

using SellaNex.Composer.Common.Editors;
using SellaNex.Composer.Common.Infos;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Contracts;
using SellaNex.Composer.Common.Interfaces.Editors;
using SellaNex.Composer.Contracts.Services;
using System.Collections.Concurrent;
using SellaNex.Composer.Common.Interfaces.Services;
using SellaNex.Presentation.Model.Properties;

#endregion

namespace SellaNex.Composer.Common
{
    /// <summary>
    /// This class provides a default implementation for the 'VisualLayerDefinition[VM]' classes.
    /// Design-contracts that extend the 'VisualLayerDefinition' for the different kind of layers can
    /// derive from this class to share the code.
    /// 
    /// The model can be a 'ILocalLayer2DModel', 'ILocalLayer3DModel' or 'ILocalLayerFXModel'
    /// </summary>
    public class DesignLocalLayerDefinitionVM : DesignLocalVisualDefinitionVM
    {
        #region Creation

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="refServicesLocator">Reference to the composer services locator</param>
        /// <param name="refModel">Reference to the model from which is created the present viewModel</param>
        public DesignLocalLayerDefinitionVM(IIFWServicesLocator refServicesLocator, LayerModel refModel)
            : base(refServicesLocator, refModel)
        {
        }


        #endregion

        #region Composite Definition VM
        /// <summary>
        /// A layer adds only the non-null model requirement to the base readiness check and has no
        /// part definition of its own to wait for.
        /// </summary>
        protected override bool IsReadyForConsolidation()
        {
            return Model != null
                && base.IsReadyForConsolidation();
        }
        #endregion


    }
}
