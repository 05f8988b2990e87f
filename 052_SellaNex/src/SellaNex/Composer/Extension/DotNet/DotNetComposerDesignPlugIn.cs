/*
 * A MEF-exported composer design plug-in tied to the ".NET" perspective. When initialized with a
 * services locator, it registers default composite definition infos for assets, collections,
 * spaces and external assets, then container initializer infos, and finally passes the locator to
 * the base initialization.
 */
using InteractivityPanel.Plugin.Composer.DesignInfos.Infos;
using SellaNex.Assets.Collections.CollectionViews;
using SellaNex.Assets.Infos;
using SellaNex.Composer.Common.Infos;
using SellaNex.Composer.Extensibility;
using SellaNex.Composer.Extensibility.Attributes;
using SellaNex.Composer.Extensibility.PlugIns;
using SellaNex.ServicesLocator.Interfaces;
using System.ComponentModel.Composition;

namespace SellaNex.Composer.Extension.DotNet
{
    /// <summary>
    /// The Export attribute lets MEF composition find this class under the IComposerDesignPlugIn
    /// contract.
    /// </summary>
    [AssociatedPerspective(Perspective = ".NET")]
    [Export(typeof(IComposerDesignPlugIn))]
    public class DotNetComposerDesignPlugIn : ComposerDesignPlugIn
    {
        public override string Name { get { return "Design attributes for .NET player"; } }
        public override string Description { get { return "Design attributes of .NET player"; } }
        public override string Author { get { return "TelveFen Composer Team"; } }

        public DotNetComposerDesignPlugIn()
        {
        }        

        public override void InitializePlugIn(IIFWServicesLocator refServicesLocator)
        {
            // All four composite definition infos receive the same services locator passed in
            // here.
            RegisterAssetDesignInfos<IDesignCompositeDefinitionInfos>(new DefaultDesignAssetDefinitionInfos(refServicesLocator));
            RegisterCollectionDesignInfos<IDesignCompositeDefinitionInfos>(new DefaultDesignCollectionDefinitionInfos(refServicesLocator));
            RegisterSpaceDesignInfos<IDesignCompositeDefinitionInfos>(new DefaultDesignSpaceDefinitionInfos(refServicesLocator));
            RegisterExternalAssetDesignInfos<IDesignCompositeDefinitionInfos>(new DefaultDesignExternalAssetDefinitionInfos(refServicesLocator));

            RegisterAssetDesignInfos<IContainerInitializerDesignInfo>(new DefaultContainerInitializerDesignInfo("Default", ""));
            RegisterCollectionDesignInfos<IContainerInitializerDesignInfo>(new DefaultContainerInitializerDesignInfo("Default", ""));
            // Collections also get a "Static" initializer, registered with null and the name
            // looked up for the scatter view collection view type, unlike the "Default"
            // registrations, which take no extra arguments.
            RegisterCollectionDesignInfos<IContainerInitializerDesignInfo>(new DefaultContainerInitializerDesignInfo("Static", ""), null, IFWCollectionViewInfos.GetInfosForType(typeof(IFWScatterViewCollectionViewVM)).Name);

            base.InitializePlugIn(refServicesLocator);
        }
    }
}
