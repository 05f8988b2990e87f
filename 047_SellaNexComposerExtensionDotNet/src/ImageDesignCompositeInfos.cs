/*
 * Design infos for image visuals, which add a "Set as background" entry to the popup menu.
 * Choosing it runs, inside one undo recording, a sequence of steps. It puts the image resource
 * into the space's background Image property and deletes the image's own composite. It then
 * selects the space and publishes a message that shows the bound property. The handler uses
 * m_refResourceModel, m_refSpaceModel and m_refCompositeModel, and GetPopUpMenu swaps the services
 * locator.
 */
using InteractivityPanel.Plugin.Composer.DesignInfos.Infos;
using SellaNex.Assets.Infos;
using SellaNex.Assets.Medias.AssetViews;
using SellaNex.Composer.Common;
using SellaNex.Composer.Common.Interfaces.Editors;
using SellaNex.Composer.Common.Interfaces.Services;
using SellaNex.Composer.Common.PropertiesManagement;
using SellaNex.Composer.Common.Services.Events;
using SellaNex.Composer.Contracts.Services;
using SellaNex.Composer.Extensibility.Helpers;
using SellaNex.Composer.Extension.DotNet.Sections;
using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Properties;
using SellaNex.Presentation.ViewModel.Visuals.Asset;
using SellaNex.ServicesLocator.Interfaces;
using System.Collections.Generic;


namespace SellaNex.Composer.Extension.DotNet
{
    /// <summary>
    /// Defines the infos about IFWImage visuals.
    /// </summary>
    public class ImageDesignCompositeInfos : DefaultDesignAssetVisualsInfos<AssetWithSourceSectionEditorVM, ImageIconDefinition, AssetWithSourceSectionEditorVM>
    {
        /// <summary>
        /// The _SetImageAsBackgroundCommand
        /// </summary>
        private IFWDelegateCommand m_refSetImageAsBackgroundCommand;

        /// <summary>
        /// Gets the set image as background command.
        /// </summary>
        public IFWDelegateCommand SetImageAsBackgroundCommand
        {
            // Created lazily on first access; every later menu reuses the same command instance.
            get
            {
                if (m_refSetImageAsBackgroundCommand == null)
                {
                    m_refSetImageAsBackgroundCommand = new IFWDelegateCommand(ExecuteSetImageAsBackgroundCommand, this.CanExecuteSetAsBackgroundCommand);
                }
                return m_refSetImageAsBackgroundCommand;
            }
        }

        /// <summary>
        /// The command parameter is the composite set in GetPopUpMenu. The can-execute check is
        /// repeated here, so an invocation that would be disabled does nothing.
        /// </summary>
        private void ExecuteSetImageAsBackgroundCommand(object param)
        {
            if (this.CanExecuteSetAsBackgroundCommand(param) && m_refResourceModel != null)
            {
                // Starts one undo recording that groups the background change and the deletion.
                // The stop below is reached whenever this start was attempted.
                UndoHelper.TryStartActionRecording(m_refServicesLocator, "Set image as space background", null, false);

                if (m_refSpaceModel != null && m_refServicesLocator != null)
                {
                    var compositeManager = m_refServicesLocator.Resolve<IDesignCompositeManager>();

                    // Each design composite fetched here is released with RemoveReference under
                    // its own matching key.
                    var refSpaceComposite = compositeManager.GetDesignComposite(m_refSpaceModel, "IDCpIn_ESIABC_1");
                    if (refSpaceComposite != null)
                    {
                        // Nothing changes unless the space exposes an Image property of type
                        // DesignBackgroundImagePropertyVM.
                        var imageProperty = refSpaceComposite.GetProperty("Image") as DesignBackgroundImagePropertyVM;
                        if (imageProperty != null)
                        {
                            imageProperty.SetValue(new DesignResourceValueVM(m_refResourceModel));

                            // Once the image is set as the background, its own composite is
                            // deleted. A view returned by Delete is released under the same key.
                            if(m_refCompositeModel != null)
                            {
                                var refImageDesignComposite = m_refServicesLocator.Resolve<IDesignCompositeManager>().GetDesignComposite(m_refCompositeModel, "IDCpIn_ESIABC_2");
                                var refViewToDelete = refImageDesignComposite.Delete("IDCpIn_ESIABC_3", true);
                                if (refViewToDelete != null)
                                {
                                    refViewToDelete.RemoveReference("IDCpIn_ESIABC_3");
                                }
                                refImageDesignComposite.RemoveReference("IDCpIn_ESIABC_2");
                            }
                            // Selection moves to the space, and the message points the UI at the
                            // Image property that now holds the resource.
                            m_refServicesLocator.Resolve<ISelectionService>().Select(m_refSpaceModel, true);
                            m_refServicesLocator.Resolve<IEventAggregator>().Publish(new ShowBindingTargetMessage(imageProperty));
                        }
                        refSpaceComposite.RemoveReference("IDCpIn_ESIABC_1");
                    }

                }

                // Closes the undo recording even when the space, its composite or the property was
                // missing, so only some steps ran.
                UndoHelper.TryStopActionRecording(m_refServicesLocator, null);
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ImageDesignCompositeInfos" /> class.
        /// </summary>
        /// <param name="refServicesLocator">The ref services locator.</param>
        public ImageDesignCompositeInfos(IIFWServicesLocator refServicesLocator)
            : base(refServicesLocator, true)
        {
        }

        /// <summary>
        /// Adds the menu item to the base menu.
        /// </summary>
        public override List<PopUpMenuItemInfos> GetPopUpMenu(CompositeModel refComposite)
        {
            List<PopUpMenuItemInfos> result = base.GetPopUpMenu(refComposite);
            // Replaces the stored services locator with the composite's own, and that locator is
            // the one the command handler later resolves services from.
            m_refServicesLocator = refComposite.ServicesLocator;                      

            var setImageAsBackgroundMenuItem = new PopUpMenuItemInfos()
            {
                Header = "Set as background",
                IndexInMenu = 19
            };
            setImageAsBackgroundMenuItem.Commands.Add(SetImageAsBackgroundCommand);
            // Hands the clicked composite to the command as its parameter.
            setImageAsBackgroundMenuItem.CommandParameter = refComposite;
            result.Add(setImageAsBackgroundMenuItem);

            return result;
        }
    }
}
