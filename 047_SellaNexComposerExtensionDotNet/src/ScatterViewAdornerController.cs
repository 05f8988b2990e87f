/*
 * Thin subclass of ContainerAdornerController: the constructor passes both arguments straight to
 * the base, and Dispose only calls the base.
 */
namespace SellaNex.Composer.Extension.DotNet
{
    using SellaNex.MVVM.ViewModel;
    using Scene.Plugin.Composer.Manipulation;

    public class ScatterViewAdornerController : ContainerAdornerController
    {
        public ScatterViewAdornerController(VisualManipulator refManipulator, bool bAllowNonProportionnal)
            : base(refManipulator, bAllowNonProportionnal)
        {
        }

        public override void Dispose()
        {
            base.Dispose();
        }
    }
}
