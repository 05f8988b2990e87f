/*
 * Gives the VLC-based video asset a "Set as background" pop-up entry that turns the video into its
 * space's background video. Building the menu captures the composite's services locator and
 * attaches a lazily created command whose parameter is that composite. Running the command checks
 * the base's CanExecuteSetAsBackgroundCommand and the inherited resource. It then records a single
 * undo action that assigns the resource to the space's Video property, deletes the asset
 * composite, selects the space and publishes a request to show the property's binding. The
 * resource, space and composite fields are inherited from the base.
 */
using System.Linq;
using SellaNex.Composer.Extensibility;
using SellaNex.Composer.Common;
using SellaNex.Composer.Extension.DotNet.Sections;
using InteractivityPanel.Plugin.Composer.DesignInfos.Infos;
using SellaNex.Presentation.XmlModel.Interfaces;
using SellaNex.MVVM.ViewModel;
using SellaNex.Composer.Extension.DotNet.QuickAccess.Assets;
using SellaNex.Composer.Extensibility.Helpers;
using SellaNex.Presentation.Model.Common;
using SellaNex.Composer.Contracts.Services;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Composer.Common.Services.Events;
using SellaNex.Composer.Common.PropertiesManagement;
using SellaNex.Composer.Common.Interfaces.Services;

namespace SellaNex.Composer.Extension.DotNet
{
    public class VlcVideoDesignCompositeInfos 
        :DefaultDesignAssetVisualsInfos<AssetWithSourceSectionEditorVM, SellaNex.Composer.Assets.AssetView.VlcVideoIconDefinition, MediaQuickAccessEditorVM>
    {
        private IFWDelegateCommand m_refSetVideoAsBackgroundCommand;
        /// <summary>
        /// Created lazily once and then shared across every menu this instance builds.
        /// </summary>
        public IFWDelegateCommand SetVideoAsBackgroundCommand
        {
            get
            {
                if (m_refSetVideoAsBackgroundCommand == null)
                {
                    m_refSetVideoAsBackgroundCommand = new IFWDelegateCommand(ExecuteSetVideoAsBackgroundCommand, CanExecuteSetAsBackgroundCommand);
                }

                return m_refSetVideoAsBackgroundCommand;
            }
        }
        private void ExecuteSetVideoAsBackgroundCommand(object param)
        {
            // Execute repeats the CanExecute test because callers may invoke it directly, and it
            // also requires a resource to assign.
            if (CanExecuteSetAsBackgroundCommand(param) && m_refResourceModel != null)
            {
                // Recording wraps the property change and the deletion so one undo reverts both.
                // Stopping happens whenever this block was entered, whether or not the space was
                // found.
                UndoHelper.TryStartActionRecording(m_refServicesLocator, "Set video as space background");

                if (m_refSpaceModel != null && m_refServicesLocator != null)
                {
                    // Composites are fetched with a string tag and released via RemoveReference
                    // with that same tag, and each fetch below has its matching release.
                    var refLocalComposite = m_refServicesLocator.Resolve<IDesignCompositeManager>().GetDesignComposite(m_refSpaceModel, "VDCpIn_ESVABC_1");

                    if (refLocalComposite != null)
                    {
                        // If the Video property is missing or is not a background video property,
                        // the cast gives null and the space is left untouched.
                        var refVideoProperty = refLocalComposite.GetProperty("Video") as DesignBackgroundVideoPropertyVM;

                        if (refVideoProperty != null)
                        {
                            refVideoProperty.SetValue(new DesignResourceValueVM(m_refResourceModel));

                            if (m_refCompositeModel != null)
                            {
                                var refAssetComposite = m_refServicesLocator.Resolve<IDesignCompositeManager>().GetDesignComposite(m_refCompositeModel, "VDCpIn_ESVABC_2");
                                // Delete with true hands back an object that is released
                                // separately under the delete's own tag.
                                var refDeletedObject = refAssetComposite.Delete("VDCpIn_ESVABC_3", true);
                                if (refDeletedObject != null)
                                    refDeletedObject.RemoveReference("VDCpIn_ESVABC_3");
                                refAssetComposite.RemoveReference("VDCpIn_ESVABC_2");
                            }

                            // Selecting the space first makes it the current item when the binding
                            // message is handled.
                            m_refServicesLocator.Resolve<ISelectionService>().Select(m_refSpaceModel, true);
                            m_refServicesLocator.Resolve<IEventAggregator>().Publish(new ShowBindingTargetMessage(refVideoProperty));
                        }

                        refLocalComposite.RemoveReference("VDCpIn_ESVABC_1");
                    }
                }

                UndoHelper.TryStopActionRecording(m_refServicesLocator);
            }
        }

        public VlcVideoDesignCompositeInfos(IIFWServicesLocator refServicesLocator) : base(refServicesLocator, true) { }

        public override System.Collections.Generic.List<SellaNex.Composer.Contracts.Services.PopUpMenuItemInfos> GetPopUpMenu(SellaNex.Presentation.Model.Common.CompositeModel refComposite)
        {
            var refPopUpMenuItemInfos = base.GetPopUpMenu(refComposite);
            // Taken from the composite on each menu build, so the command always acts through the
            // locator of the composite that last opened the menu.
            m_refServicesLocator = refComposite.ServicesLocator;

            PopUpMenuItemInfos rootItemInfo = new PopUpMenuItemInfos();
            rootItemInfo.Header = "Set as background";
            rootItemInfo.IndexInMenu = 19;
            rootItemInfo.Commands.Add(SetVideoAsBackgroundCommand);
            // Passing the composite as parameter gives both CanExecute and Execute the composite
            // that opened the menu.
            rootItemInfo.CommandParameter = refComposite;
            refPopUpMenuItemInfos.Add(rootItemInfo);

            return refPopUpMenuItemInfos;
        } 
    }
}
