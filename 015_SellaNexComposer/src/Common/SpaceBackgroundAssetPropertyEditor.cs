/*
 * Edits a space background asset property. Video controls are shown only when the resource family
 * is "Video". The list of resources to pick from is rebuilt from the family library, sorted by
 * name, and the edition value is refreshed afterwards.
 */
using System.ComponentModel;
using System.Linq;
using SellaNex.Composer.Common.Interfaces.Services;
using SellaNex.Composer.Extensibility.Librairies;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.SystemCore;
using SellaNex.MVVM.ViewModel;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Composer.Common
{
    /// <summary>
    /// Container of design property value designed to handle a file containing the resource of the design property.
    /// Allow to get the resource from the finder or being the one designating this resource.
    /// </summary>
    public class SpaceBackgroundAssetPropertyEditor : SourcePropertyEditor
    {
        /// <summary>
        /// Backing field for AreVideoControlsVisible; it is set once by the constructor from the
        /// resource family.
        /// </summary>
        protected bool m_refAreVideoControlsVisible;

        public bool AreVideoControlsVisible
        {
            get { return m_refAreVideoControlsVisible; }
            set 
            { 
                m_refAreVideoControlsVisible = value;
                // Raises the change notice on every assignment, even when the value is unchanged.
                NotifyPropertyChanged("AreVideoControlsVisible");
            }
        }

        public SpaceBackgroundAssetPropertyEditor(IIFWServicesLocator refServicesLocator, DesignPropertyVM refProperty, CompositeModel refOwner, string strResourceFamilyName)
            : base(refServicesLocator, refProperty, refOwner, strResourceFamilyName)
        {
            // Exact, case-sensitive comparison: any other family name, such as "video", hides the
            // video controls.
            if (ResourceFamily == "Video")
            {
                AreVideoControlsVisible = true;

            }
            else
            {
                AreVideoControlsVisible = false;
            }
        }

        #region Helpers

        /// <summary>
        /// Update the list of available resources.
        /// </summary>
        protected override void UpdateResourceList()
        {
            IResourceFamilyLibrary familyLibrary = this.ServicesLocator.Resolve<IResourceFamilyLibrary>();
            DesignResourceFamily family = familyLibrary.GetResourceFamilyByName(ResourceFamily);
            // Builds a file dialog filter of the form "<family name> files|<extensions filter>",
            // taking both parts from the family found for ResourceFamily.
            m_strFileFilters = family.Name + " files|" + family.ExtensionsFilter;
            ResourceList = new IFWObservableCollection<DesignResourceDefinition>(m_refResourcesLibraryService.GetResourcesByFamilyName(ResourceFamily));
            if (ResourceList != null)
            {
                // Replaces the list with a copy ordered by resource name, so the editor always
                // lists resources alphabetically.
                ResourceList = new IFWObservableCollection<DesignResourceDefinition>(ResourceList.OrderBy(resource => resource.Name));
            }
            // Runs only after the sorted list has been assigned, so UpdateEditionValue sees the
            // final list.
            UpdateEditionValue();
        }

        #endregion
    }
}
