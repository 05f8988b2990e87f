/*
 * Holds container family info and a container recreation flag as settable properties; the flag
 * starts false and stays false until set.
 */
namespace SellaNex.Assets.Templates
{
    using SellaNex.Assets.Infos;

    public class IFWTemplateContext
    {
        public IFWContainerFamilyInfos ContainerFamilyInfos { get; set; }
        public bool NeedToRecreateContainer { get; set; }

        public IFWTemplateContext()
        {
            NeedToRecreateContainer = false;
        }
    }
}
