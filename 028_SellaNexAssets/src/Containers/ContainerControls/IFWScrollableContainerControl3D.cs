namespace SellaNex.Assets.Containers.ContainerControls
{
    using SellaNex.Assets.Attributes;
    using SellaNex.Assets.Containers;
    using SellaNex.Assets.Controller3D;


    /// <summary>
    /// Reuses the simple container's positioning for scrollable view models under the "WPF 3D"
    /// renderer.
    /// </summary>
    [IFWViewControlDefinition(InterfaceType = typeof(IFWScrollable3DContainerVM), Renderer = "WPF 3D")]
    public class IFWScrollableContainerControl3D : IFWSimpleContainerControl3D
    {
        #region AbstractControl methods

        /// <summary>
        /// This method is called when the container interface is changed. 
        /// This is the moment where you have to link or unlink your interface with this control.
        /// </summary>
        /// <param name="refOldValue"> the old interface or null.</param>
        /// <param name="refNewValue"> the new interface or null.</param>
        protected override void HandleContainerInterfaceChanged(IFWContainerVM refOldValue, IFWContainerVM refNewValue)
        {
            // Adds no behaviour; it only defers to the base class.
            base.HandleContainerInterfaceChanged(refOldValue, refNewValue);
        }
        #endregion
    }
}
