/*
 * Presents an AssetModel as a composite tree node at a given depth, adding a folder name and an
 * icon key that raise change notifications only when their value really changes.
 */
using SellaNex.Attributes;
using SellaNex.Composer.Common;
using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore;

namespace SpaceContent.Plugin.Composer.ViewModel
{
    public class AssetNodeVM : CompositeNodeVM, IContainableNode
    {
        protected string m_refFolderName = "";
        public string FolderName
        {
            get { return m_refFolderName; }
            set
            {
                if (m_refFolderName != value)
                {
                    m_refFolderName = value;
                    NotifyPropertyChanged("FolderName");
                }
            }
        }


        protected string m_refFolderIcon = "SmallIFWDirectoryIcon";
        public string FolderIcon
        {
            get { return m_refFolderIcon; }
            set
            {
                if (m_refFolderIcon != value)
                {
                    m_refFolderIcon = value;
                    NotifyPropertyChanged("FolderIcon");
                }
            }
        }

        #region Constructors

        public AssetNodeVM(AssetModel refModel, IIFWServicesLocator refServicesLocator, int level)
            : base(refServicesLocator, refModel)
        {
            // The depth comes from the creating parent; a CollectionNodeVM passes its own Level
            // plus 2.
            Level = level;
        }

        #endregion

        /// <summary>
        /// Copies the renamed resource's Name into FolderName; the sender must be a
        /// DesignResourceDefinition, or the cast yields null and reading Name throws.
        /// </summary>
        private void refResource_NameChanged(object sender, IFWPropertyChangedEventArgs<string> args)
        {
            FolderName = (sender as DesignResourceDefinition).Name;
        }

        /// <summary>
        /// Adds nothing beyond the base release.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
        }
    }
}
