/*
 * A visual control bound to a collection view model. It can be built with or without a services
 * locator, and its `Dispose` does only what the base class does.
 */
using SellaNex.Assets.Collections;
using SellaNex.Assets.Templates;
using SellaNex.Assets.Visuals;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore;
using System.Windows.Controls;
namespace SellaNex.Assets.Controls
{
    public class IFWCollectionControl : IFWVisualControl<IFWCollectionVM>
    {
        #region Constructor

        public IFWCollectionControl()
            : base()
        {
           
        }

        public IFWCollectionControl(IIFWServicesLocator refServicesLocator)
            : base (refServicesLocator)
        {
        } 

        #endregion
       
        public override void Dispose()
        {
            base.Dispose();
        }        
    }
}
