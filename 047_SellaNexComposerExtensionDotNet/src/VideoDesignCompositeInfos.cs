/*
 * Adds a "Set as background" entry to the video asset's pop-up menu that moves the video onto its
 * space as the background video. GetPopUpMenu stores the composite's services locator and attaches
 * the lazily built command, with the composite as its parameter. When the base's
 * CanExecuteSetAsBackgroundCommand accepts it and a resource is known, the command records one
 * undo action. Within that action it sets the space's Video property to the resource, deletes the
 * asset composite, selects the space and publishes a message to show that property's binding. The
 * resource, space and composite fields come from the base.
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
    public class VideoDesignCompositeInfos 
        :DefaultDesignAssetVisualsInfos<AssetWithSourceSectionEditorVM, SellaNex.Composer.Assets.AssetView.VideoIconDefinition, MediaQuickAccessEditorVM>
    {
        private IFWDelegateCommand m_refSetVideoAsBackgroundCommand;
        /// <summary>
        /// Built on first read and then reused, so every menu build adds the same command instance.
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
            // The base predicate is checked again here because Execute can be invoked without a
            // prior CanExecute.
            if (CanExecuteSetAsBackgroundCommand(param) && m_refResourceModel != null)
            {
                // Every edit below sits inside one recorded action, so a single undo reverts both
                // the background change and the asset deletion. The stop call runs whenever this
                // block was entered, even if the space lookup fails.
                UndoHelper.TryStartActionRecording(m_refServicesLocator, "Set video as space background");

                if (m_refSpaceModel != null && m_refServicesLocator != null)
                {
                    // Each composite is obtained with a string tag and released with
                    // RemoveReference using the same tag, so every acquisition in this method has
                    // a matching release.
                    var refLocalComposite = m_refServicesLocator.Resolve<IDesignCompositeManager>().GetDesignComposite(m_refSpaceModel, "VDCpIn_ESVABC_1");

                    if (refLocalComposite != null)
                    {
                        // The as-cast yields null when the space's Video property is not a
                        // background video property, and then nothing is changed.
                        var refVideoProperty = refLocalComposite.GetProperty("Video") as DesignBackgroundVideoPropertyVM;

                        if (refVideoProperty != null)
                        {
                            refVideoProperty.SetValue(new DesignResourceValueVM(m_refResourceModel));

                            if (m_refCompositeModel != null)
                            {
                                var refAssetComposite = m_refServicesLocator.Resolve<IDesignCompositeManager>().GetDesignComposite(m_refCompositeModel, "VDCpIn_ESVABC_2");
                                // Delete with true returns an object that must also be released
                                // under the delete's tag.
                                var refDeletedObject = refAssetComposite.Delete("VDCpIn_ESVABC_3", true);
                                if (refDeletedObject != null)
                                    refDeletedObject.RemoveReference("VDCpIn_ESVABC_3");
                                refAssetComposite.RemoveReference("VDCpIn_ESVABC_2");
                            }

                            // The space is selected before the message is published, so the
                            // binding display refers to the newly selected space.
                            m_refServicesLocator.Resolve<ISelectionService>().Select(m_refSpaceModel, true);
                            m_refServicesLocator.Resolve<IEventAggregator>().Publish(new ShowBindingTargetMessage(refVideoProperty));
                        }

                        refLocalComposite.RemoveReference("VDCpIn_ESVABC_1");
                    }
                }

                UndoHelper.TryStopActionRecording(m_refServicesLocator);
            }
        }

        public VideoDesignCompositeInfos(IIFWServicesLocator refServicesLocator) : base(refServicesLocator, true) { }

        public override System.Collections.Generic.List<SellaNex.Composer.Contracts.Services.PopUpMenuItemInfos> GetPopUpMenu(SellaNex.Presentation.Model.Common.CompositeModel refComposite)
        {
            var refPopUpMenuItemInfos = base.GetPopUpMenu(refComposite);
            // The locator is refreshed from the composite on every menu build, so the command uses
            // the locator of the last composite that opened the menu.
            m_refServicesLocator = refComposite.ServicesLocator;

            PopUpMenuItemInfos rootItemInfo = new PopUpMenuItemInfos();
            rootItemInfo.Header = "Set as background";
            rootItemInfo.IndexInMenu = 19;
            rootItemInfo.Commands.Add(SetVideoAsBackgroundCommand);
            // The composite becomes the command parameter, so both the CanExecute check and
            // Execute receive it.
            rootItemInfo.CommandParameter = refComposite;
            refPopUpMenuItemInfos.Add(rootItemInfo);

            return refPopUpMenuItemInfos;
        } 
    }
}
