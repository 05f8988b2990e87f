/*
 * Icon variant of the source editor. Its list holds icon resources sorted by name, followed by the
 * property's other resources, also sorted by name. Importing adds one chosen file as an icon
 * resource inside an undo recording, rebuilds the list, selects the new resource and then raises
 * the imported event.
 */
using System;
using System.Linq;

namespace SellaNex.Composer.Common
{
    using SellaNex.Composer.Common.Services;
    using SellaNex.Composer.Contracts.Services;
    using SellaNex.Composer.Extensibility.Helpers;
    using SellaNex.Composer.Extensibility.Librairies;
    using SellaNex.Presentation.Common.Interfaces.Dialogs;
    using SellaNex.Presentation.Common.Services.Dialogs;
    using SellaNex.Presentation.Model.Resources;
    using SellaNex.ServicesLocator.Interfaces;
    using SellaNex.SystemCore;

    public class IconSourcePropertyEditor : SourcePropertyEditor
    {
        public IconSourcePropertyEditor(IIFWServicesLocator refServicesLocator, DesignPropertyVM refProperty) 
            : base (refServicesLocator, refProperty)
        {
        }

        protected override void OnImportNewResourceCommand(object param)
        {
            IDialogService refDialogService = ServicesLocator.Resolve<IDialogService>();
            IResourcesLibraryService refResourcesLibraryService = ServicesLocator.Resolve<IResourcesLibraryService>();

            // Only one existing file can be picked. The filters come from m_strFileFilters, which
            // UpdateResourceList fills.
            OpenFileDialogSettings settings = new OpenFileDialogSettings()
            {
                Filters = this.m_strFileFilters,
                Title = "Add Content",
                Multiselection = false,
                RestoreDirectory = true,
                CheckFileExists = true,
                CheckPathExists = true
            };

            if (refDialogService.ShowOpenFileDialog(settings) == DialogResult.OK)
            {
                bool bIconAdded = false;
                // With this flag raised, selecting the new resource is meant to fall under the
                // recording opened on the next line.
                m_bIgnoreSelectedValueChangesUndoRedo = true;
                UndoHelper.TryStartActionRecording(ServicesLocator, "Add a resource from icon source property editor");

                // Guards against the dialog returning OK without exactly one file name. In that
                // case, nothing is added and the event is not raised.
                if (settings.FileNames.Count() == 1)
                {
                    string strFileName = settings.FileNames[0];
                    ResourceModel refNewResource = refResourcesLibraryService.AddIconResource(strFileName, String.Empty);

                    // The list is rebuilt before the lookup so that the new resource is present to
                    // be selected.
                    UpdateResourceList();
                        
                    SelectedResource = refResourcesLibraryService.GetResourceByModel(refNewResource);
                    bIconAdded = true;
                }
                
                UndoHelper.TryStopActionRecording(ServicesLocator);
                this.m_bIgnoreSelectedValueChangesUndoRedo = bIconAdded;

                if (bIconAdded)
                {
                    // The event is raised only after the undo recording has been closed.
                    RaiseResourceImported();
                }
            }
        }

        /// <summary>
        /// Update properties ResourceList (see base class)
        /// </summary>
        protected override void UpdateResourceList()
        {
            // File filters and both resource queries take the property definition cast with "as",
            // so a definition that is not an IResourcePropertyDefinition is passed as null.
            this.m_strFileFilters = m_refResourcesLibraryService.GetFiltersWithDescription(m_refDesigPropertyDefinitionVM as IResourcePropertyDefinition);
            this.ResourceList = new IFWObservableCollection<DesignResourceDefinition>(
                m_refResourcesLibraryService.GetIconResources(m_refDesigPropertyDefinitionVM as IResourcePropertyDefinition));

            if (this.ResourceList != null)
            {
                this.ResourceList = new IFWObservableCollection<DesignResourceDefinition>(
                    this.ResourceList.OrderBy(resource => resource.Name));
            }

            // Non-icon resources are appended after the icons. For example, icons [b, a] and
            // resources [d, c] give the list a, b, c, d.
            IFWObservableCollection<DesignResourceDefinition> imagesResources = new IFWObservableCollection<DesignResourceDefinition>(
                m_refResourcesLibraryService.GetResources(m_refDesigPropertyDefinitionVM as IResourcePropertyDefinition, false)
                );

            if (imagesResources != null)
            {
                imagesResources = new IFWObservableCollection<DesignResourceDefinition>(imagesResources.OrderBy(resource => resource.Name));

                if (this.ResourceList == null)
                {
                    this.ResourceList = imagesResources;
                }
                else
                {
                    foreach (var image in imagesResources)
                    {
                        this.ResourceList.Add(image);
                    }
                }
            }

            // Update Value
            UpdateEditionValue();
        }
    }
}
