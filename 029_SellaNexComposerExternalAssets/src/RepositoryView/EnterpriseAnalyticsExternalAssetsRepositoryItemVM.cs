/*
 * A repository panel item for a "Data Tracking" analytics asset that the user can add to a
 * presentation or drag from the panel. The constructor fills in the display fields and sets the
 * item itself as its drag payload. The asset-descriptor and catalog members return null. Adding to
 * a presentation raises the base class's add request inside an undo recording and shows a message
 * box if that fails. The DraggedData and CanBeDragged setters act only on a real change: first the
 * generic property notification, then a typed event carrying the old and new values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SellaNex.Composer.Common.Workspace.Panels;
using SellaNex.Composer.Common.ExternalAssets;
using SellaNex.Presentation.Common.Interfaces.Dialogs;
using SellaNex.Composer.Extensibility.Helpers;

namespace SellaNex.Composer.ExternalAssets.RepositoryView
{
    public class EnterpriseAnalyticsExternalAssetsRepositoryItemVM : AbstractRepositoryInterfaceAssetPanelItem, IDraggablePanelItemVM, IPanelItemVM
    {
        #region Fields
        // Defines what can be dragged from this panel item
        protected object m_refDraggedData;
        #endregion

        #region Properties
        /// <summary>
        /// Always false, so this item never reports that it needs deployment.
        /// </summary>
        public override bool NeedsDeployment
        {
            get { return false; }
        }

        /// <summary>
        /// Gets or sets what can be dragged from this panel item.
        /// </summary>
        public object DraggedData
        {
            get { return m_refDraggedData; }
            set
            {
                // The old value is kept before the overwrite so the typed event can report both
                // values; assigning the same object again raises nothing.
                object refOldValue = m_refDraggedData;
                if (m_refDraggedData != value)
                {
                    m_refDraggedData = value;
                    NotifyPropertyChanged("DraggedData");
                    RaiseDraggedDataChanged(refOldValue, m_refDraggedData);
                }
            }
        }
        #endregion

        #region Constructor
        public EnterpriseAnalyticsExternalAssetsRepositoryItemVM(SellaNex.ServicesLocator.Interfaces.IIFWServicesLocator refServicesLocator)
            :base(refServicesLocator)
        {
            Name = "Data Tracking";
            Description = "Collect data for use in analytics, marketing and data warehousing tools.";
            Category = "Analytics";
            Icon = AnalyticsIcon;
            IsAvailable = true;
            // The item is its own drag payload; the field starts null, so this assignment passes
            // the change check and both notifications fire here.
            DraggedData = this;
        }
        #endregion
        
        #region AbstractRepositoryInterfaceAssetPanelItem Members
        /// <summary>
        /// Callers get null, not an empty sequence, so they must check for null before enumerating.
        /// </summary>
        public override IEnumerable<ComposerExternalAssetDescriptor> GetExternalAssetDescriptors()
        {
            return null;
        }

        public override ComposerCatalogDescriptor GetCatalogDescriptor()
        {
            return null;
        }
        #endregion

        #region PanelItem Members
        protected override void ExecuteAddExternalAssetToPresentation(object param)
        {
            // Recording starts before the add request so the new instance is captured as one
            // undoable action under this label.
            UndoHelper.TryStartActionRecording(ServicesLocator, "Add a new instance of Enterprise Analytics");
            try
            {
                RaiseSharedContractInstanceToAddToPresentation();
            }
            catch (Exception)
            {
                // The message box appears only if a dialog service is registered; otherwise the
                // exception is swallowed with no feedback.
                if (ServicesLocator.HasService<SellaNex.Presentation.Common.Services.Dialogs.IDialogService>())
                {
                    ServicesLocator.Resolve<SellaNex.Presentation.Common.Services.Dialogs.IDialogService>().ShowMessageBox("Shared Contract", "Error creating Data Tracking Interface Asset.",
                                                            @"pack://application:,,,/SellaNex.Presentation.Common;Component/Resources/Images/question.png", null,
                                                            new MessageBoxAction[]
                                                            {
                                                                new MessageBoxAction
                                                                {
                                                                    Name = "OK",
                                                                    DisplayName = "OK",
                                                                    Action = () =>
                                                                    {
                                                                        return true;
                                                                    }
                                                                }
                                                            });
                }    
            }
            // Runs after the try/catch, so recording also stops when the add failed and the error
            // was handled above.
            UndoHelper.TryStopActionRecording(ServicesLocator);
        }
        #endregion

        #region IDraggablePanelItemVM Members
        public event MVVM.ViewModel.IFWPropertyChangedEventHandler<object> DraggedDataChanged;
        protected void RaiseDraggedDataChanged(object refOldValue, object refNewValue)
        {
            // The null check keeps a raise with no subscribers from throwing.
            if (DraggedDataChanged != null)
                DraggedDataChanged(this, new MVVM.ViewModel.IFWPropertyChangedEventArgs<object>(refOldValue, refNewValue));
        }
        #endregion

        #region IDraggableItemsListBoxItemVM Members
        public bool CanBeDragged
        {
            get { return m_refCanBeDragged; }
            set
            {
                bool refOldValue = m_refCanBeDragged;
                // Notifications fire only when the flag actually flips, for example true to false.
                if (m_refCanBeDragged != value)
                {
                    m_refCanBeDragged = value;
                    NotifyPropertyChanged("CanBeDragged");
                    RaiseCanBeDraggedChanged(refOldValue, m_refCanBeDragged);
                }
            }
        }
        /// <summary>
        /// Items can be dragged by default until something sets this to false.
        /// </summary>
        protected bool m_refCanBeDragged = true;

        public event MVVM.ViewModel.IFWPropertyChangedEventHandler<bool> CanBeDraggedChanged;
        protected void RaiseCanBeDraggedChanged(bool refOldValue, bool refNewValue)
        {
            if (CanBeDraggedChanged != null)
                CanBeDraggedChanged(this, new MVVM.ViewModel.IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
        }
        #endregion

        #region IDraggablePanelItemVM Members

        public string DragGhostKey
        {
            // Always null, so no ghost key is supplied for drag feedback.
            get { return null; }
        }
        #endregion

        #region Constants
        /// <summary>
        /// The pack URI points to an image resource in this assembly and is shared by all instances
        /// as the default icon.
        /// </summary>
        protected static readonly Uri AnalyticsIcon = new Uri(@"pack://application:,,,/SellaNex.Composer.ExternalAssets;Component/Resources/Images/icon_analytics_32.png", UriKind.RelativeOrAbsolute);
        #endregion
    }
}
